/*
 * Returns ASShopArticle entities for any caller-supplied query as an ASShopArticleAggregate.
 * Loading is delegated to the base Repository, which received the connection.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;


namespace SelvaLix.DataAccess.Repositories
{
    public class ASShopArticleRepository : Repository
    {
       public ASShopArticleRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// The aggregate's sequence constructor adds the base result through AddRange.
        /// </summary>
        public ASShopArticleAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASShopArticleAggregate(base.LoadByQuery<ASShopArticle>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
