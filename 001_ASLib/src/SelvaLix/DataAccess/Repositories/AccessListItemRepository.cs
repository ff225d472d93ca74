/*
 * Gives the AccessListItem results of a caller-supplied query as an AccessListItemAggregate by
 * wrapping the inherited generic LoadByQuery. The connection belongs to the base Repository.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class AccessListItemRepository : Repository
    {
       public AccessListItemRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// Nothing is added to qry; trans stays null unless the caller supplies one.
        /// </summary>
        public AccessListItemAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new AccessListItemAggregate(base.LoadByQuery<AccessListItem>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
