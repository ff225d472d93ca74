/*
 * Gives access to AccessList records through the generic entity service, either as a full-table
 * aggregate loaded once on demand or as the result of a caller-supplied SQL query.
 */
using System;

using PelteLin.NET.Dapper.Domain.Services;

using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

using System.Reflection;
using log4net;

using System.Data;

namespace SelvaLix.Domain.Services
{
    public class AccessListService : EntityService<AccessListRepository, AccessList>
    {
        /// <summary>
        /// Holds the aggregate built on first read of MyAggregates; it stays until the service is
        /// discarded.
        /// </summary>
        private AccessListAggregate _myAggregates;

        public AccessListService(IDbConnection con) : base(new AccessListRepository(con))
        {
            _myAggregates = null;
        }

        public AccessListAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new AccessListAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public AccessListAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            AccessListAggregate retValue = null;
            bool openConn = false;

            try
            {
                // If the caller already opened the connection it is reused and left open;
                // otherwise it is opened here and openConn makes the finally block close it.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new AccessListAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // Exceptions end as a log entry and a null return value.
                log.Error("Error loading AccessList by query", ex);
            }
            finally
            {
                if (openConn)
                    this.Repository.Connection.Close();
            }

            return retValue;
        }

        #region Logging
        private static readonly ILog log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
