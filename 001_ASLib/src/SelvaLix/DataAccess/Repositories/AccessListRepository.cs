/*
 * Wraps the base Repository's query loading for AccessList entities and returns them as an
 * AccessListAggregate. The constructor only forwards the connection to the base.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class AccessListRepository : Repository
    {
       public AccessListRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// The base result goes straight into the aggregate's sequence constructor.
        /// </summary>
        public AccessListAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new AccessListAggregate(base.LoadByQuery<AccessList>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
