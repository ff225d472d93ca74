/*
 * Runs SQL for PModule entities through the inherited Repository, on the connection that the
 * constructor passes to the base. LoadByQuery returns what the base maps, collected in a
 * PModuleAggregate.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class PModuleRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Static logger named after the declaring type of the static constructor that evaluates
        /// this initializer, which is PModuleRepository.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new PModuleRepository.
        /// </summary>    
        public PModuleRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of PModule using the specified Query.
        /// </summary>      
        public PModuleAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Maps the query result rows to PModule via the base, then returns them wrapped. The
            // query and trans go through unchanged.
            return new PModuleAggregate(base.LoadByQuery<PModule>(qry, trans));
        }
    }
}
