/*
 * Gives read access to LVSActivation entities. A query string and optional transaction go to the
 * Repository base on the connection supplied at construction, and the mapped rows come back inside
 * an LVSActivationAggregate.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class LVSActivationRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Logger shared across instances. Its name comes from the declaring type of the static
        /// constructor that runs this initializer, which is this class.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new LVSActivationRepository.
        /// </summary>    
        public LVSActivationRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of LVSActivation using the specified Query.
        /// </summary>      
        public LVSActivationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Maps the rows to LVSActivation via the base generic load. The result is wrapped, so
            // the caller always gets the aggregate type.
            return new LVSActivationAggregate(base.LoadByQuery<LVSActivation>(qry, trans));
        }
    }
}
