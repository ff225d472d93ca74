/*
 * Wraps the generic Repository base so FieldMapping queries come back as a FieldMappingAggregate.
 * The connection is stored by the base through the constructor, and the one load method forwards
 * the SQL and optional transaction to it.
 */
namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    public class FieldMappingRepository : Repository
    {
        #region Properties
        /// <summary>
        /// Static logger named after FieldMappingRepository, because the initializer's current
        /// method is this type's static constructor.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new FieldMappingRepository.
        /// </summary>    
        public FieldMappingRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of FieldMapping using the specified Query.
        /// </summary>      
        public FieldMappingAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            // Each row the base call returns becomes a FieldMapping. The aggregate constructor
            // then takes that whole result.
            return new FieldMappingAggregate(base.LoadByQuery<FieldMapping>(qry, trans));
        }
    }
}
