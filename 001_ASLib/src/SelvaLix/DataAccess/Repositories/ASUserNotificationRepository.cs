/*
 * Loads ASUserNotification entities for a caller-supplied query and packs them into an
 * ASUserNotificationAggregate through its sequence constructor. The loading itself is delegated to
 * the base Repository.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;


namespace SelvaLix.DataAccess.Repositories
{
    public class ASUserNotificationRepository : Repository
    {
       public ASUserNotificationRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// trans and qry go to the base call unchanged; no state is kept between calls.
        /// </summary>
        public ASUserNotificationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASUserNotificationAggregate(base.LoadByQuery<ASUserNotification>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
