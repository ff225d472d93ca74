/*
 * Wraps the base Repository's query loading for ASProject entities and returns an
 * ASProjectAggregate. This class holds no connection or state of its own besides its logger.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASProjectRepository : Repository
    {
       public ASProjectRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// trans defaults to null and is forwarded as given.
        /// </summary>
        public ASProjectAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASProjectAggregate(base.LoadByQuery<ASProject>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
