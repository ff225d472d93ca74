/*
 * Reads ASCustomerInfoWASActivation records through the generic entity service, with a lazily
 * cached full-table aggregate and a query loader that manages the connection itself.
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
    public class ASCustomerInfoWASActivationService : EntityService<ASCustomerInfoWASActivationRepository, ASCustomerInfoWASActivation>
    {
        /// <summary>
        /// Null until MyAggregates is first read; after that the same aggregate is returned, so it
        /// reflects the table as of that first load.
        /// </summary>
        private ASCustomerInfoWASActivationAggregate _myAggregates;

        public ASCustomerInfoWASActivationService(IDbConnection con) : base(new ASCustomerInfoWASActivationRepository(con))
        {
            _myAggregates = null;
        }

        public ASCustomerInfoWASActivationAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASCustomerInfoWASActivationAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public ASCustomerInfoWASActivationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASCustomerInfoWASActivationAggregate retValue = null;
            bool openConn = false;

            try
            {
                // A closed connection is opened and flagged in openConn; one that is already open,
                // as with a caller's transaction, is used as is and not closed afterwards.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new ASCustomerInfoWASActivationAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown; the caller receives null.
                log.Error("Error loading ASCustomerInfoWASActivation by query", ex);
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
