/*
 * Wraps the Repository base for PKeyGenConf reads. The constructor hands the connection to the
 * base, and LoadByQuery returns the rows mapped by the base as a PKeyGenConfAggregate for the
 * given SQL and optional transaction.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class PKeyGenConfRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Static, per-type logger. GetCurrentMethod here is the static constructor, so
        /// DeclaringType names this repository.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new PKeyGenConfRepository.
        /// </summary>    
        public PKeyGenConfRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of PKeyGenConf using the specified Query.
        /// </summary>      
        public PKeyGenConfAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Uses the base generic load with PKeyGenConf as the target type, then wraps the
            // mapped rows in the aggregate returned to the caller.
            return new PKeyGenConfAggregate(base.LoadByQuery<PKeyGenConf>(qry, trans));
        }
    }
}
