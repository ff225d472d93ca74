/*
 * Loads ASProjectUser entities for a caller-supplied query and returns them inside an
 * ASProjectUserAggregate. The loading itself is left to the base Repository's generic LoadByQuery.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASProjectUserRepository : Repository
    {
       public ASProjectUserRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// The base result goes straight to the aggregate constructor without filtering.
        /// </summary>
        public ASProjectUserAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASProjectUserAggregate(base.LoadByQuery<ASProjectUser>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
