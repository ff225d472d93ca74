/*
 * Wraps the base Repository's generic LoadByQuery for ASShop entities and hands the result to
 * ASShopAggregate's sequence constructor. The constructor here only forwards the connection.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;


namespace SelvaLix.DataAccess.Repositories
{
    public class ASShopRepository : Repository
    {
       public ASShopRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// qry is used verbatim and trans defaults to null.
        /// </summary>
        public ASShopAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASShopAggregate(base.LoadByQuery<ASShop>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
