using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;

namespace SelvaLix.Domain.Aggregates
{
    public class FieldMappingAggregate : Aggregate<SelvaLix.Domain.Entities.FieldMapping>
    {
        public FieldMappingAggregate() : base()
        {

        }

        /// <summary>
        /// Fills the aggregate from collection in enumeration order; the parameterless constructor
        /// leaves it empty.
        /// </summary>
        public FieldMappingAggregate(IEnumerable<SelvaLix.Domain.Entities.FieldMapping> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
