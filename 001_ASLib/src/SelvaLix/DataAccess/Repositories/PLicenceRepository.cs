/*
 * Loads PLicence entities by running a caller-built query on the connection kept by the Repository
 * base. The mapped rows come back as a PLicenceAggregate, and this is the class's only data
 * method.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class PLicenceRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Class-level logger, resolved once. The static constructor running this initializer has
        /// PLicenceRepository as its declaring type.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new PLicenceRepository.
        /// </summary>    
        public PLicenceRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of PLicence using the specified Query.
        /// </summary>      
        public PLicenceAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // The base maps the rows to PLicence and the aggregate wraps them. The transaction
            // argument, null or not, is forwarded as is.
            return new PLicenceAggregate(base.LoadByQuery<PLicence>(qry, trans));
        }
    }
}
