/*
 * Typed collection of PConfig entities on the generic Aggregate base. The sequence constructor
 * hands its input to the inherited AddRange, and the parameterless one adds nothing.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class PConfigAggregate : Aggregate<SelvaLix.Domain.Entities.PConfig>
    {
        public PConfigAggregate() : base()
        {

        }
        public PConfigAggregate(IEnumerable<SelvaLix.Domain.Entities.PConfig> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
