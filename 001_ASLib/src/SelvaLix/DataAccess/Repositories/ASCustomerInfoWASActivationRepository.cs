/*
 * Loads ASCustomerInfoWASActivation entities for a caller-supplied query through the base
 * Repository and packs them into an ASCustomerInfoWASActivationAggregate. The constructor only
 * forwards the connection.
 */
using System.Data;

using Dapper;
using PelteLin.NET.Dapper.DataAccess.Repositories;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.DataAccess.Repositories
{
    public class ASCustomerInfoWASActivationRepository : Repository
    {
       public ASCustomerInfoWASActivationRepository(IDbConnection con) : base(con)
       {

       }

        /// <summary>
        /// trans defaults to null and is handed to the base call as given, together with qry.
        /// </summary>
        public ASCustomerInfoWASActivationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new ASCustomerInfoWASActivationAggregate(base.LoadByQuery<ASCustomerInfoWASActivation>(qry, trans));
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
