/*
 * Loads LicVal entities from caller-written SQL on the connection passed to the Repository base.
 * Results are returned as a LicValAggregate, and the method has only this read path.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class LicValRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Static logger. DeclaringType of the static constructor running this initializer is
        /// LicValRepository, so log output carries that name.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new LicValRepository.
        /// </summary>    
        public LicValRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of LicVal using the specified Query.
        /// </summary>      
        public LicValAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // The base call maps the rows to LicVal. The new aggregate receives that result
            // directly, and trans is forwarded unchanged.
            return new LicValAggregate(base.LoadByQuery<LicVal>(qry, trans));
        }
    }
}
