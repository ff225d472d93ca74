/*
 * Loads ASRequest entities through the inherited generic LoadByQuery and wraps them in an
 * ASRequestAggregate. That aggregate's sequence constructor hands them to AddRange.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASRequestRepository : Repository
    {
       public ASRequestRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// Both arguments reach the base call as given; nothing is checked here.
        /// </summary>
        public ASRequestAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASRequestAggregate(base.LoadByQuery<ASRequest>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
