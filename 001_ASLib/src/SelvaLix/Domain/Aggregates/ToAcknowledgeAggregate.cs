/*
 * Typed collection of ToAcknowledge entities on the generic Aggregate base. It is created with
 * nothing added or from a sequence given to the inherited AddRange, and adds no behaviour besides
 * its logger.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ToAcknowledgeAggregate : Aggregate<SelvaLix.Domain.Entities.ToAcknowledge>
    {
        public ToAcknowledgeAggregate() : base()
        {

        }

        public ToAcknowledgeAggregate(IEnumerable<SelvaLix.Domain.Entities.ToAcknowledge> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
