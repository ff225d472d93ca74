/*
 * Loads ASActivationSlot entities through the inherited generic LoadByQuery and returns them
 * inside an ASActivationSlotAggregate. The constructor stores nothing itself and only passes the
 * connection to the base Repository.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASActivationSlotRepository : Repository
    {
       public ASActivationSlotRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// The optional transaction defaults to null and goes to the base call as given.
        /// </summary>
        public ASActivationSlotAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASActivationSlotAggregate(base.LoadByQuery<ASActivationSlot>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
