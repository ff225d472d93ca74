/*
 * Turns the results of a caller-supplied query into an ASActivationAggregate by wrapping the base
 * Repository's generic LoadByQuery. The constructor only forwards the connection to the base.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASActivationRepository : Repository
    {
       public ASActivationRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// qry and trans pass through unchanged; trans is null unless the caller supplies one.
        /// </summary>
        public ASActivationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASActivationAggregate(base.LoadByQuery<ASActivation>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
