/*
 * Reads CompanyInformation records through the inherited Repository. The constructor passes its
 * connection to the base, and LoadByQuery converts the mapped rows into a
 * CompanyInformationAggregate. No other members exist, so callers only read through this type.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class CompanyInformationRepository : Repository
    {
        #region Properties
        /// <summary>
        /// One logger per class rather than per instance. It is named after
        /// CompanyInformationRepository because the field initializer runs in that type's static
        /// constructor.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new CompanyInformationRepository.
        /// </summary>    
        public CompanyInformationRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of CompanyInformation using the specified Query.
        /// </summary>      
        public CompanyInformationAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // The rows are mapped to CompanyInformation by the base generic call before wrapping.
            // A null trans is passed straight through, just like a real transaction.
            return new CompanyInformationAggregate(base.LoadByQuery<CompanyInformation>(qry, trans));
        }
    }
}
