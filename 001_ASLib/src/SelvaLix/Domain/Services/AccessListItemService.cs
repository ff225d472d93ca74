/*
 * Provides AccessListItem records through the generic entity service: MyAggregates caches the
 * whole table on first use, and LoadByQuery runs caller-supplied SQL on the shared connection and
 * wraps the result in an AccessListItemAggregate.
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
    public class AccessListItemService : EntityService<AccessListItemRepository, AccessListItem>
    {
        private AccessListItemAggregate _myAggregates;

        public AccessListItemService(IDbConnection con) : base(new AccessListItemRepository(con))
        {
            _myAggregates = null;
        }

        public AccessListItemAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    // The full table is read only on the first access to this property.
                    _myAggregates = new AccessListItemAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public AccessListItemAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            AccessListItemAggregate retValue = null;
            bool openConn = false;

            try
            {
                // Opening only a closed connection lets callers share an already open connection;
                // the openConn flag restricts the close in finally to connections opened here.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new AccessListItemAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // A failure is logged and leaves retValue null, which is what the method returns.
                log.Error("Error loading AccessListItem by query", ex);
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
