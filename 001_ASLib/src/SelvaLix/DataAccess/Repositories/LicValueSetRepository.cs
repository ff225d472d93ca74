/*
 * Reads LicValueSet records through the Repository base, using the connection that the constructor
 * forwards. LoadByQuery turns the mapped rows into a LicValueSetAggregate, with the optional
 * transaction passed along untouched.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class LicValueSetRepository : Repository
    {
        #region Properties
        /// <summary>
        /// One static logger for the class, named from the declaring type of the static constructor
        /// that evaluates this line.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new LicValueSetRepository.
        /// </summary>    
        public LicValueSetRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of LicValueSet using the specified Query.
        /// </summary>      
        public LicValueSetAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Maps every returned row to LicValueSet through the base generic load, then builds
            // the aggregate from that sequence.
            return new LicValueSetAggregate(base.LoadByQuery<LicValueSet>(qry, trans));
        }
    }
}
