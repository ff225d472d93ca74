/*
 * Loads ASAnswer records through the generic entity service, either all at once into a cached
 * aggregate via MyAggregates or by a caller-supplied SQL query via LoadByQuery.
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
    public class ASAnswerService : EntityService<ASAnswerRepository, ASAnswer>
    {
        private ASAnswerAggregate _myAggregates;

        public ASAnswerService(IDbConnection con) : base(new ASAnswerRepository(con))
        {
            _myAggregates = null;
        }

        public ASAnswerAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // Runs only on the first access; later reads return the same aggregate without
                    // querying again.
                    _myAggregates = new ASAnswerAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public ASAnswerAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASAnswerAggregate retValue = null;
            bool openConn = false;

            try
            {
                // The connection is opened only if closed, and openConn ensures it is closed again
                // in finally even when the query throws.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new ASAnswerAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so a failed query shows up only as a null result
                // and a log entry.
                log.Error("Error loading ASAnswer by query", ex);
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
