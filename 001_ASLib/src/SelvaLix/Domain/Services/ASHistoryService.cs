/*
 * Loads ASHistory records via the generic entity service, offering a full-table aggregate that is
 * fetched once and cached, and a loader for arbitrary SQL queries that opens and closes the
 * connection only when needed.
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
    public class ASHistoryService : EntityService<ASHistoryRepository, ASHistory>
    {
        /// <summary>
        /// Lazy cache for MyAggregates; it is filled once and never cleared here.
        /// </summary>
        private ASHistoryAggregate _myAggregates;

        public ASHistoryService(IDbConnection con) : base(new ASHistoryRepository(con))
        {
            _myAggregates = null;
        }

        public ASHistoryAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASHistoryAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public ASHistoryAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASHistoryAggregate retValue = null;
            bool openConn = false;

            try
            {
                // openConn tracks whether this call opened the connection, so the finally block
                // closes it only in that case.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                // The optional transaction is passed through to the repository unchanged.
                retValue = new ASHistoryAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and null comes back.
                log.Error("Error loading ASHistory by query", ex);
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
