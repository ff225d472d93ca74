/*
 * Wraps one IDbConnection and maps rows to Entity subclasses through Dapper. Loading and saving
 * clear each entity's ChangedAttributes, so the set only holds edits made since. Save picks insert
 * or update from the auto-increment key property; Save and Delete log failures and return false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Dapper;
using log4net;
using MySql.Data.MySqlClient;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.DataAccess.Impl;
using PelteLin.NET.Dapper.Domain.Entities;

namespace PelteLin.NET.Dapper.DataAccess.Repositories
{
    /// <summary>
    /// Loads, saves and deletes entities over one connection with the statements of EntityDBHelper.
    /// </summary>
    public abstract class Repository
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDbConnection _connection;

        protected Repository(IDbConnection con)
        {
            _connection = con;
        }

        public IDbConnection Connection
        {
            get { return _connection; }
        }

        protected IEnumerable<T> LoadByQuery<T>(string qry, IDbTransaction trans = null, object param = null) where T : Entity, new()
        {
            List<T> list = Connection.Query<T>(qry, param, trans).ToList();
            foreach (T obj in list)
            {
                // Dapper calls the property setters while it fills each object, so the set is
                // emptied here and a freshly loaded entity reports no changes.
                obj.ChangedAttributes.Clear();
            }
            return list;
        }

        protected internal IEnumerable<T> LoadAll<T>(IDbTransaction trans = null) where T : Entity, new()
        {
            // The new T only supplies the table name; select * relies on Dapper matching column
            // names to property names.
            return LoadByQuery<T>("select * from " + new T().Tablename, trans);
        }

        protected internal bool Save<T>(T obj, IDbTransaction trans = null) where T : Entity, new()
        {
            try
            {
                PropertyInfo key = typeof(T).GetProperties().FirstOrDefault(pi => AttributeHelper.IsPKAutoInc(pi));
                // A key value of 0 marks an entity not yet stored, and Convert.ToInt64 accepts any
                // integer key type. A type without an auto-increment key always takes the update
                // branch.
                if (key != null && Convert.ToInt64(key.GetValue(obj, null)) == 0)
                {
                    string sql = EntityDBHelper.CreateInsertStatement<T>(obj, !(Connection is MySqlConnection));
                    object id = Connection.ExecuteScalar(sql, obj, trans);
                    // The scalar from the insert is converted to the key property's own type
                    // before it is set, so the entity carries its new id.
                    key.SetValue(obj, Convert.ChangeType(id, key.PropertyType), null);
                }
                else
                {
                    string sql = EntityDBHelper.CreateUpdateStatement<T>(obj);
                    // An empty statement means there is nothing to write; the entity still counts
                    // as saved.
                    if (!string.IsNullOrEmpty(sql))
                    {
                        Connection.Execute(sql, obj, trans);
                    }
                }
                // This is reached only on success; after an exception the changed names stay, so a
                // later retry writes them again.
                obj.ChangedAttributes.Clear();
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Error saving " + typeof(T).FullName + ": " + ex.Message, ex);
                return false;
            }
        }

        protected internal bool Delete<T>(T obj, IDbTransaction trans = null) where T : Entity, new()
        {
            try
            {
                Connection.Execute(EntityDBHelper.CreateDeleteStatement<T>(obj), obj, trans);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Error deleting " + typeof(T).FullName + ": " + ex.Message, ex);
                return false;
            }
        }
    }
}
