/*
 * Declares per-property persistence options that AttributeHelper reads when SQL is built for an
 * entity. Each option is a plain property over a private field with no validation, so it can be
 * set by name where the attribute is applied, and the constructor fixes the defaults.
 */
using System;

namespace PelteLin.NET.Dapper.Attributes
{
    /// <summary>
    /// Applies only to properties, the only members that AttributeHelper queries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class DatabaseAttribute : Attribute
    {
        private bool _ignoreProperty;
        private bool _ignorePropertyOnInsertWhenNull;
        private bool _setCurrentDateTimeOnUpdate;
        private bool _setCurrentDateTimeOnInsert;
        private bool _notNull;
        private bool _unicode;
        private string _foreignKeyTable;
        private string _foreignKeyField;
        private bool _relatedTable;

        /// <summary>
        /// Checked first by every AttributeHelper decision that reads this attribute, so setting it
        /// overrides the stamping, null and related-table options.
        /// </summary>
        public bool IgnoreProperty
        {
            get
            {
                return this._ignoreProperty;
            }
            set
            {
                this._ignoreProperty = value;
            }
        }

        /// <summary>
        /// When true, a null property value leaves the column out of INSERT statements; updates
        /// ignore this flag.
        /// </summary>
        public bool IgnorePropertyOnInsertWhenNull
        {
            get
            {
                return this._ignorePropertyOnInsertWhenNull;
            }
            set
            {
                this._ignorePropertyOnInsertWhenNull = value;
            }
        }
                
        /// <summary>
        /// Makes the update builder always include the column with a fresh local timestamp, even
        /// when the property is not among the changed attributes.
        /// </summary>
        public bool SetCurrentDateTimeOnUpdate
        {
            get
            {
                return this._setCurrentDateTimeOnUpdate;
            }
            set
            {
                this._setCurrentDateTimeOnUpdate = value;
            }
        }
        /// <summary>
        /// Stamps on insert only when the property is not also marked IgnoreProperty, because the
        /// ignore check runs first.
        /// </summary>
        public bool SetCurrentDateTimeOnInsert
        {
            get
            {
                return this._setCurrentDateTimeOnInsert;
            }
            set
            {
                this._setCurrentDateTimeOnInsert = value;
            }
        }

        /// <summary>
        /// Enforced by the statement builders, which throw when a written column with this set
        /// holds null.
        /// </summary>
        public bool NotNull
        {
            get
            {
                return _notNull;
            }
            set
            {
                _notNull = value;
            }
        }

        public bool Unicode
        {
            get
            {
                return _unicode;
            }
            set
            {
                _unicode = value;
            }
        }

        public string ForeignKeyTable
        {
            get
            {
                return _foreignKeyTable;
            }
            set
            {
                _foreignKeyTable = value;
            }
        }

        public string ForeignKeyField
        {
            get
            {
                return _foreignKeyField;
            }
            set
            {
                _foreignKeyField = value;
            }
        }

        /// <summary>
        /// Excludes the property from inserts, but on updates only IgnoreProperty excludes it.
        /// </summary>
        public bool RelatedTable 
        {
            get
            {
                return _relatedTable;
            }
            set
            {
                _relatedTable = value;
            }
        }

        /// <summary>
        /// set default values for a property
        /// </summary>
        public DatabaseAttribute()
        {
            this._ignoreProperty = false;
            // Defaults to true, so any property carrying this attribute with a null value is
            // skipped on insert unless the usage sets it to false.
            this._ignorePropertyOnInsertWhenNull = true;
            
            this._setCurrentDateTimeOnInsert = false;
            this._setCurrentDateTimeOnUpdate = false;

            this._notNull = false;
            this._unicode = false;
            
            // The foreign key strings are not assigned here, so they stay null until set in the
            // attribute usage.
            this._relatedTable = false;
        }
    }
}
