/*
 * Runs caller-written SQL for CustomerInfoReferenceId entities on the connection held by the
 * Repository base. Each call returns the mapped rows collected in a
 * CustomerInfoReferenceIdAggregate. Callers supply the complete query text and, optionally, a
 * transaction.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class CustomerInfoReferenceIdRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Class-wide logger created once. GetCurrentMethod in a static initializer resolves to the
        /// static constructor, whose declaring type names this logger.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new CustomerInfoReferenceIdRepository.
        /// </summary>    
        public CustomerInfoReferenceIdRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of CustomerInfoReferenceId using the specified Query.
        /// </summary>      
        public CustomerInfoReferenceIdAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Delegates mapping to the base LoadByQuery with CustomerInfoReferenceId as the row
            // type, then wraps the result in the aggregate.
            return new CustomerInfoReferenceIdAggregate(base.LoadByQuery<CustomerInfoReferenceId>(qry, trans));
        }
    }
}
