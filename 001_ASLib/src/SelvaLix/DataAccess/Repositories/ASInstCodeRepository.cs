/*
 * Loads ASInstCode entities for any query the caller passes and wraps them in an
 * ASInstCodeAggregate. The work is delegated to the base Repository, built on the forwarded
 * connection.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASInstCodeRepository : Repository
    {
       public ASInstCodeRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// There is no extra logic here: the base result feeds the aggregate's sequence
        /// constructor.
        /// </summary>
        public ASInstCodeAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASInstCodeAggregate(base.LoadByQuery<ASInstCode>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
