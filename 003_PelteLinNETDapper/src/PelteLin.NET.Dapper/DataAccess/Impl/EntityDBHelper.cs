/*
 * Builds parameterised INSERT, UPDATE and DELETE text for an entity by reflecting over the
 * properties of typeof(T) and asking AttributeHelper which ones take part. Column and parameter
 * names are both the property name, so the statement is run with the entity itself supplying the
 * parameters. Building an insert or update can write timestamps into the object, so it has to
 * happen before the statement is executed. SetIdentity reads the last generated key back over an
 * open connection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Reflection;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using Dapper;
using log4net;

namespace PelteLin.NET.Dapper.DataAccess.Impl
{
    public static class EntityDBHelper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static string CreateInsertStatement<T>(T obj, bool isSQLServer = true) where T : Entity
        {
            string fields = string.Empty;
            string values = string.Empty;

            string autoIncrement = string.Empty;

            Type type = typeof(T);
            foreach(PropertyInfo pi in type.GetProperties())
            {
				if (AttributeHelper.IsPKAutoInc(pi))
				{
					if (isSQLServer)
					{
						autoIncrement = ";select cast(SCOPE_IDENTITY() as int)";
					}
					else
					{
						autoIncrement = ";SELECT CAST(LAST_INSERT_ID() AS UNSIGNED)";
					}
				}
				else if (AttributeHelper.IsAutoUpdateOnInsert<T>(obj, pi) ||
				   (AttributeHelper.IsUpdateableOnInsert<T>(obj, pi))) {
					// IsAutoUpdateOnInsert runs first and short-circuits, so a stamped column is
					// included even when its Timestamp attribute would make IsUpdateableOnInsert
					// reject it.
					if (!string.IsNullOrEmpty(fields)) 
					{
						fields += ", ";
					}
					fields += pi.Name;

					// This check runs after stamping, so a NotNull column just filled by
					// IsAutoUpdateOnInsert passes.
					if (!AttributeHelper.NullAllowed(pi) && (pi.GetValue(obj, null) == null)) 
					{
						throw new Exception("The field " + pi.Name + " in " + type.FullName + " mustn't be null!");
					}

					if (!string.IsNullOrEmpty(values)) 
					{
						values += ", ";
					}

					values = values + "@" + pi.Name;
				}
            }

            if (!string.IsNullOrEmpty(fields))
            {
                log.Debug(MethodBase.GetCurrentMethod().Name + " Insert Statement: insert into " + obj.Tablename + " (" + fields + ") values (" + values + ")" + autoIncrement);
                return "insert into " + obj.Tablename + " (" + fields + ") values (" + values + ")" + autoIncrement;
            }

            return string.Empty;
        }

        public static string CreateUpdateStatement<T>(T obj) where T : Entity
        {
            string values = string.Empty;
            string pk = string.Empty;

            Type type = typeof(T);

            foreach(PropertyInfo pi in type.GetProperties())
            {
                // The key test comes first, so a key never lands in the SET list, even when it has
                // changed.
                if (AttributeHelper.IsPK(pi))
                {
					if (!AttributeHelper.NullAllowed(pi) && (pi.GetValue(obj, null) == null)) 
					{
			              throw new Exception("The field " + pi.Name + " in " + type.FullName + " mustn't be null!");
					}

                    if (!string.IsNullOrEmpty(pk))
                    {
                        pk += " and ";
                    }
                    pk = pk + pi.Name + " = @" + pi.Name;
                
                }
                else if (AttributeHelper.IsAutoUpdateOnUpdate<T>(obj, pi))
                {
                    if (!string.IsNullOrEmpty(values))
                    {
                        values += ", ";
                    }

                    values = values + pi.Name + " = @" + pi.Name;
                }
                else if (AttributeHelper.IsUpdateableOnUpdate(pi) && obj.ChangedAttributes.Contains(pi.Name))
                {
					if (!AttributeHelper.NullAllowed(pi) && (pi.GetValue(obj, null) == null)) 
					{
			              throw new Exception("The field " + pi.Name + " in " + type.FullName + " mustn't be null!");
					}

                    if (!string.IsNullOrEmpty(values))
                    {
                        values += ", ";
                    }

                    values = values + pi.Name + " = @" + pi.Name;
                }
            }

			// A missing key throws, so no update is ever built without a WHERE clause.
			if (string.IsNullOrEmpty(pk)) 
			{
			    log.Error("Error creating update statement for " + type.FullName + ": a PK is required!");
				throw new Exception("Can not build update statement for there is no PK for " + type.FullName);
			}
			
			// A stamped column alone makes values non-empty, so an entity with an on-update stamp
			// always produces a statement, even when nothing else has changed.
			if (string.IsNullOrEmpty(values)) 
			{
				log.Debug("CreateUpdateStatement for " + type.FullName + ": no field has changed.");
				return string.Empty;
			}

			string sql = "update " + obj.Tablename + " set " + values + " where " + pk;
			log.Debug("The update statement for " + type.FullName + " is: " + sql);
			return sql;
        }

        /// <summary>
        /// Uses only key properties and matches rows on all of them; other values in obj are not
        /// read.
        /// </summary>
        public static string CreateDeleteStatement<T>(T obj) where T : Entity, new()
        {
            string pk = string.Empty;

            Type type = typeof(T);

            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (AttributeHelper.IsPK(pi))
                {
                    if (!string.IsNullOrEmpty(pk))
                    {
                        pk += " and ";
                    }

                    pk = pk + pi.Name + " = @" + pi.Name;
                
                }
            }

			if (string.IsNullOrEmpty(pk)) 
			{
			    log.Error("Error creating delete statement for " + type.FullName + ": a PK is required!");
				throw new Exception("Can not build delete statement for there is no PK for " + type.FullName);
			}

			string sql = "delete from " + obj.Tablename + " where " + pk;
			log.Debug("The delete statement for " + type.FullName + " is: " + sql);
			return sql;
        }

        /// <summary>
        /// Asks the connection for the last identity value, takes the Id column of the single
        /// returned row and passes it, cast to T, to setId. It has to run on the same connection
        /// right after the insert, and T must match the runtime type that the provider returns, or
        /// the cast fails.
        /// </summary>
        public static void SetIdentity<T>(IDbConnection connection, Action<T> setId)
        {

            var id = connection.Query("SELECT @@IDENTITY AS Id").Single();
            T newId = (T)id.Id;
            setId(newId);
        }

    }
}
