/*
 * Reads ToAcknowledge entities with a caller-provided query over the connection kept by the
 * Repository base. Results are wrapped in a ToAcknowledgeAggregate, and the optional transaction
 * is forwarded to the base call.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class ToAcknowledgeRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Logger created once for the whole class. Since this initializer runs in the static
        /// constructor, DeclaringType gives ToAcknowledgeRepository.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new ToAcknowledgeRepository.
        /// </summary>    
        public ToAcknowledgeRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of ToAcknowledge using the specified Query.
        /// </summary>      
        public ToAcknowledgeAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // The base generic load maps each row to ToAcknowledge. The aggregate constructor
            // takes that result, so callers always receive the aggregate.
            return new ToAcknowledgeAggregate(base.LoadByQuery<ToAcknowledge>(qry, trans));
        }
    }
}
