/*
 * Turns the result of a caller-supplied query into an ASRequestActivationLinkAggregate by
 * delegating to the base Repository's generic LoadByQuery. The constructor only forwards the
 * connection.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASRequestActivationLinkRepository : Repository
    {
       public ASRequestActivationLinkRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// qry and trans pass through unchanged; trans is null unless the caller supplies one.
        /// </summary>
        public ASRequestActivationLinkAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASRequestActivationLinkAggregate(base.LoadByQuery<ASRequestActivationLink>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
