/*
 * Gives the ASLPM results of a caller-supplied query as an ASLPMAggregate by wrapping the
 * inherited generic LoadByQuery. The constructor only passes the connection on.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASLPMRepository : Repository
    {
       public ASLPMRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// qry and the optional trans reach the base call unchanged.
        /// </summary>
        public ASLPMAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASLPMAggregate(base.LoadByQuery<ASLPM>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
