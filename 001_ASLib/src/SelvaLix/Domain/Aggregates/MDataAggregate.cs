/*
 * Typed collection of MData entities on the generic Aggregate base. The sequence constructor hands
 * its input to the inherited AddRange, and the parameterless one adds nothing.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class MDataAggregate : Aggregate<SelvaLix.Domain.Entities.MData>
    {
        public MDataAggregate() : base()
        {

        }
        public MDataAggregate(IEnumerable<SelvaLix.Domain.Entities.MData> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
