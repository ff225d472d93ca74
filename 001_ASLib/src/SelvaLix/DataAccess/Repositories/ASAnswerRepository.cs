/*
 * Gives callers the ASAnswer results of an arbitrary query string as an ASAnswerAggregate. The
 * loading is delegated to the base Repository, which received the connection in the constructor.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASAnswerRepository : Repository
    {
       public ASAnswerRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// No filtering or checks happen here; qry and trans reach the base unchanged.
        /// </summary>
        public ASAnswerAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASAnswerAggregate(base.LoadByQuery<ASAnswer>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
