/*
 * Wraps the base Repository's generic LoadByQuery for ASCustomerInfo, so callers receive an
 * ASCustomerInfoAggregate instead of a plain sequence. The connection belongs to the base.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASCustomerInfoRepository : Repository
    {
       public ASCustomerInfoRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// Whatever the base returns is passed straight to the aggregate's sequence constructor.
        /// </summary>
        public ASCustomerInfoAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASCustomerInfoAggregate(base.LoadByQuery<ASCustomerInfo>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
