/*
 * Reads the attributes on one entity property and turns them into yes/no decisions and values used
 * to build SQL. Each method looks up the DatabaseAttribute and, where needed, the data annotation
 * attributes Timestamp, Key, Editable and StringLength on a single PropertyInfo. A property
 * without a DatabaseAttribute is written and treated as nullable. The IsAutoUpdateOn methods can
 * write DateTime.Now into the object as a side effect, so a caller that asks them first gets the
 * stamped value into its parameters. IsPKAutoInc builds on IsPK, and both insert and update checks
 * use it to keep database-generated keys out of the written columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace PelteLin.NET.Dapper.Attributes
{
    public class AttributeHelper
    {
        /// <summary>
        /// Fallback that Length returns when a property has no StringLengthAttribute.
        /// </summary>
        private const int DEFAULT_VARCHAR_LENGTH = 255;

        /// <summary>
        /// Decides whether a property's column goes into an INSERT, checking in this order: a
        /// Timestamp attribute or an auto-increment key is left to the database, then an ignored or
        /// related-table property is skipped, then a null value is skipped when
        /// IgnorePropertyOnInsertWhenNull is set. That flag defaults to true, so a property marked
        /// [Database] whose value is null is left out, while an unmarked property with a null value
        /// is still inserted.
        /// </summary>
        public static bool IsUpdateableOnInsert<T>(T obj, PropertyInfo pi) where T : Domain.Entities.Entity
        {
            TimestampAttribute ta = Attribute.GetCustomAttribute(pi,
            typeof(TimestampAttribute)) as TimestampAttribute;

            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            //the timestamp is always handled by the database - so don't update it
            if (ta != null)
            {
                return false;
            }

            //The auto property will be updated by the database - so don't update it on insert
            if (IsPKAutoInc(pi))
            {
                return false;
            }

            //only handle non-ignored properties
            if (dba != null)
            {
                // The property getter is only invoked through reflection when the null rule below
                // is reached, after both ignore flags have been checked.
                if (dba.IgnoreProperty)
                {
                    return false;
                }
                else if (dba.RelatedTable)
                {
                    return false;
                }
                else if (dba.IgnorePropertyOnInsertWhenNull && pi.GetValue(obj, null) == null)
                {
                    return false;
                }

                return true;
            }

            //if there is no attribute then we will do the insert/update
            return true;
        }

		//updates do not differentiate for null
        public static bool IsUpdateableOnUpdate(PropertyInfo pi)
        {
            // Same order of checks as the insert variant, but without the related-table and
            // null-value rules. A RelatedTable property that is not also IgnoreProperty therefore
            // counts as updateable here; the caller narrows the set further by changed attributes.
            TimestampAttribute ta = Attribute.GetCustomAttribute(pi,
            typeof(TimestampAttribute)) as TimestampAttribute;
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            //the timestamp is always handled by the database - so don't update it
            if (ta != null)
            {
                return false;
            }

            //The auto property will be updated by the database - so don't update it on update
            if (IsPKAutoInc(pi))
            {
                return false;
            }

            //only handle non-ignored properties
            if (dba != null)
            {
                if (dba.IgnoreProperty)
                {
                    return false;
                }

                return true;
            }

            //if there is no attribute then we will do the insert/update
            return true;
        }

        /// <summary>
        /// Returns true and stamps the local DateTime.Now into the property when the column must be
        /// filled on insert. A DatabaseAttribute takes precedence: when one is present, only
        /// SetCurrentDateTimeOnInsert triggers the stamp, even if a Timestamp attribute is also
        /// there. A Timestamp attribute causes the stamp only on a property without a
        /// DatabaseAttribute.
        /// </summary>
        public static bool IsAutoUpdateOnInsert<T>(T obj, PropertyInfo pi) where T : Domain.Entities.Entity
        {
            TimestampAttribute ta = Attribute.GetCustomAttribute(pi,
            typeof(TimestampAttribute)) as TimestampAttribute;

            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
            typeof(DatabaseAttribute)) as DatabaseAttribute;

            DataTypeAttribute dta = Attribute.GetCustomAttribute(pi,
            typeof(DataTypeAttribute)) as DataTypeAttribute;

            if (dba != null)
            {
                if (dba.IgnoreProperty)
                {
                    return false;
                }
                else if (dba.SetCurrentDateTimeOnInsert)
                {
                    pi.SetValue(obj, DateTime.Now, null);
                    return true;
                }

                return false;
            }
            else if (ta != null)
            {
                pi.SetValue(obj, DateTime.Now, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update counterpart of IsAutoUpdateOnInsert: only a DatabaseAttribute with
        /// SetCurrentDateTimeOnUpdate, and without IgnoreProperty, stamps DateTime.Now. A Timestamp
        /// attribute alone has no effect here.
        /// </summary>
        public static bool IsAutoUpdateOnUpdate<T>(T obj, PropertyInfo pi) where T : Domain.Entities.Entity
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
            typeof(DatabaseAttribute)) as DatabaseAttribute;

            DataTypeAttribute dta = Attribute.GetCustomAttribute(pi,
            typeof(DataTypeAttribute)) as DataTypeAttribute;

            if (dba != null)
            {
                if (dba.IgnoreProperty)
                {
                    return false;
                }
                else if (dba.SetCurrentDateTimeOnUpdate)
                {
                    pi.SetValue(obj, DateTime.Now, null);
                    return true;
                }

                return false;
            }

            return false;
        }

        public static bool IgnoreAttribute(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
            typeof(DatabaseAttribute)) as DatabaseAttribute;

            return dba != null && dba.IgnoreProperty;
        }

        /// <summary>
        /// A property with no DatabaseAttribute counts as nullable; only NotNull = true forbids
        /// null.
        /// </summary>
        public static bool NullAllowed(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi, 
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            return dba == null || !dba.NotNull;
        }

        public static bool IsUnicode(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            return dba != null && dba.Unicode;
        }

        public static bool IsForeignKey(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            // A null or empty table name both mean there is no foreign key.
            return dba != null && !string.IsNullOrEmpty(dba.ForeignKeyTable);
        }

        /// <summary>
        /// Returns string.Empty only when the attribute is absent; when the attribute exists but
        /// ForeignKeyTable was never set, the field keeps its default null and that null is
        /// returned.
        /// </summary>
        public static string ForeignKeyTable(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            if (dba != null)
            {
                return dba.ForeignKeyTable;
            }
            else
            {
                return string.Empty;
            }
        }

        public static string ForeignKeyField(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            if (dba != null)
            {
                return dba.ForeignKeyField;
            }
            else
            {
                return string.Empty;
            }
        }

        public static bool IsRelatedTable(PropertyInfo pi)
        {
            DatabaseAttribute dba = Attribute.GetCustomAttribute(pi,
                typeof(DatabaseAttribute)) as DatabaseAttribute;

            return dba != null && dba.RelatedTable;
        }

        public static bool IsPK(PropertyInfo pi)
        {
            return Attribute.GetCustomAttribute(pi,
                typeof(KeyAttribute)) is KeyAttribute;
        }

        /// <summary>
        /// An auto-increment key is marked by combining [Key] with [Editable(false)]. With
        /// Editable(true), or with no Editable attribute, the key stays a plain value that the
        /// caller supplies.
        /// </summary>
        public static bool IsPKAutoInc(PropertyInfo pi)
        {
            EditableAttribute ea = Attribute.GetCustomAttribute(pi,
                typeof(EditableAttribute)) as EditableAttribute;

            return IsPK(pi) && ea != null && !ea.AllowEdit;
        }

        /// <summary>
        /// For example, [StringLength(50)] gives 50, and no attribute gives 255.
        /// </summary>
        public static int Length(PropertyInfo pi)
        {
            StringLengthAttribute sla = Attribute.GetCustomAttribute(pi,
                typeof(StringLengthAttribute)) as StringLengthAttribute;

            if (sla != null)
            {
                return sla.MaximumLength;
            }
            else
            {
                return DEFAULT_VARCHAR_LENGTH;
            }
        }
    }
}
