/*
 * Loads ASUser rows through the shared Repository base and hands them back wrapped in an
 * ASUserAggregate. The connection given to the constructor is passed to the base, and each query
 * runs on it.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class ASUserRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Static logger shared by every instance. The initializer runs inside the type's static
        /// constructor, so DeclaringType is ASUserRepository.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new ASUserRepository.
        /// </summary>    
        public ASUserRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of ASUser using the specified Query.
        /// </summary>      
        public ASUserAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // The base generic load maps each row to ASUser. The aggregate is built from whatever
            // comes back. The query text and the transaction are handed on unchanged.
            return new ASUserAggregate(base.LoadByQuery<ASUser>(qry, trans));
        }
    }
}
