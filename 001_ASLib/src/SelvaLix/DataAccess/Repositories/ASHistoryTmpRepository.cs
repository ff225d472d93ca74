/*
 * Wraps the base Repository's generic LoadByQuery for ASHistoryTmp entities and returns them as an
 * ASHistoryTmpAggregate. The connection given to the constructor is held by the base.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASHistoryTmpRepository : Repository
    {
       public ASHistoryTmpRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// qry is used verbatim; trans stays null unless the caller supplies one.
        /// </summary>
        public ASHistoryTmpAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASHistoryTmpAggregate(base.LoadByQuery<ASHistoryTmp>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
