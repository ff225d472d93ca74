/*
 * Gives access to ASActivationSlot records through the generic entity service: MyAggregates loads
 * every row once and keeps it, while LoadByQuery runs a caller-supplied SQL query and wraps the
 * rows in an ASActivationSlotAggregate.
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
    public class ASActivationSlotService : EntityService<ASActivationSlotRepository, ASActivationSlot>
    {
        /// <summary>
        /// Filled on first read of MyAggregates and kept for the life of the service.
        /// </summary>
        private ASActivationSlotAggregate _myAggregates;

        public ASActivationSlotService(IDbConnection con) : base(new ASActivationSlotRepository(con))
        {
            _myAggregates = null;
        }

        public ASActivationSlotAggregate MyAggregates
        {
            get
            {
                if (_myAggregates == null)
                {
                    _myAggregates = new ASActivationSlotAggregate(base.LoadAll(null));
                }

                return _myAggregates;
            }
        }


        public ASActivationSlotAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            ASActivationSlotAggregate retValue = null;
            bool openConn = false;

            try
            {
                // Only a closed connection is opened here, and openConn makes the finally block
                // close it again, so a connection the caller opened, for instance for the
                // transaction passed in, stays open.
                if (this.Repository.Connection.State == ConnectionState.Closed)
                {
                    openConn = true;
                    this.Repository.Connection.Open();
                }

                retValue = new ASActivationSlotAggregate(this.Repository.LoadByQuery(qry, trans));
            }
            catch (Exception ex)
            {
                // Any failure is logged and null is returned.
                log.Error("Error loading ASActivationSlot by query", ex);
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
