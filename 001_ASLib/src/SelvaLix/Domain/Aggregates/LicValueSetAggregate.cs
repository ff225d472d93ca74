/*
 * Collection of LicValueSet entities on the generic Aggregate base. It is created with nothing
 * added or filled from a sequence through the inherited AddRange, and adds no behaviour of its
 * own.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;

namespace SelvaLix.Domain.Aggregates
{
    public class LicValueSetAggregate : Aggregate<SelvaLix.Domain.Entities.LicValueSet>
    {
        public LicValueSetAggregate() : base()
        {

        }

        public LicValueSetAggregate(IEnumerable<SelvaLix.Domain.Entities.LicValueSet> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
