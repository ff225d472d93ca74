/*
 * Wraps the generic entity service for ASActivation records and offers three ways to reach them.
 * MyAggregates loads the whole table once and caches it. LoadByQuery runs a caller-supplied SQL
 * query on the service's connection. The static getByQuery and save helpers open a private MySQL
 * connection for each call. Failures are logged through log4net and reported as null or false
 * instead of being thrown.
 */
using System;

using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

using System.Reflection;
using log4net;

using System.Data;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace SelvaLix.Domain.Services
{
    public class ASActivationService : EntityService<ASActivationRepository, ASActivation>
    {
        /// <summary>
        /// Cache behind MyAggregates; nothing here resets it, so rows written after the first read
        /// are not visible through it.
        /// </summary>
        private ASActivationAggregate _myAggregates;

        public ASActivationService(IDbConnection con) : base(new ASActivationRepository(con))
        {
            _myAggregates = null;
        }

        public ASActivationAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASActivationAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }

        public ASActivationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASActivationAggregate retValue = null;
            bool openConn = false;

            try
            {
                // Opens the connection only when it is closed and records that in openConn, so the
                // finally block closes only what this call opened and leaves a caller's open
                // connection untouched.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new ASActivationAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the method then returns null, so callers must
                // test the result.
                log.Error("Error loading ASActivation by query", ex);
            }
            finally
            {
                if (openConn)
                    this.Repository.Connection.Close();
            }

            return retValue;
        }

        public static ASActivationAggregate getByQuery(string connectionString, string qry)
        {
            ASActivationAggregate retValue = null;
            try
            {
                using (var conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    // The connection is already open, so LoadByQuery will not close it; disposal
                    // at the end of the using block does.
                    ASActivationService srv = new ASActivationService(conn);
                    retValue = srv.LoadByQuery(qry);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error getting Activations by query"), ex);
            }
            return retValue;
        }

        public static bool save(string connectionString, ASActivation obj)
        {
            bool retValue = false;

            try
            {
                using (var conn = new MySqlConnection(connectionString))
                {
                    conn.Open();
                    ASActivationService srv = new ASActivationService(conn);
                    retValue = srv.Save(obj);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error saving ASActivation"), ex);
            }

            return retValue;
        }

        #region Logging
        private static readonly ILog log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
