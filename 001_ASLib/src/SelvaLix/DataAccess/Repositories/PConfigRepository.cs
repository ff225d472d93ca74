/*
 * Executes a given query for PConfig entities over the connection kept by the Repository base. The
 * rows come back wrapped in a PConfigAggregate. A transaction is optional and is only passed on.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class PConfigRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Logger shared by all instances. Because the initializer runs in the static constructor,
        /// DeclaringType resolves to PConfigRepository.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new PConfigRepository.
        /// </summary>    
        public PConfigRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of PConfig using the specified Query.
        /// </summary>      
        public PConfigAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // The base maps the rows to PConfig. That result goes straight into the aggregate
            // constructor, with the query and trans forwarded as given.
            return new PConfigAggregate(base.LoadByQuery<PConfig>(qry, trans));
        }
    }
}
