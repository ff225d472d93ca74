/*
 * Returns ASHistory entities for a caller-supplied query as an ASHistoryAggregate. All loading is
 * left to the inherited generic LoadByQuery of the base Repository.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASHistoryRepository : Repository
    {
       public ASHistoryRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// Both arguments pass through unchanged; this class adds no query text or parameters of
        /// its own.
        /// </summary>
        public ASHistoryAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASHistoryAggregate(base.LoadByQuery<ASHistory>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
