/*
 * Collection of PModule entities on the generic Aggregate base. The sequence constructor passes
 * its input to the inherited AddRange, and the parameterless one adds nothing.
 */
using System.Collections.Generic;

using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class PModuleAggregate : Aggregate<SelvaLix.Domain.Entities.PModule>
    {
        public PModuleAggregate() : base()
        {

        }

        public PModuleAggregate(IEnumerable<SelvaLix.Domain.Entities.PModule> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
