/*
 * Typed collection of PLicence entities on the generic Aggregate base. It is built with nothing
 * added or from a sequence handed to the inherited AddRange, and adds only a logger.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class PLicenceAggregate : Aggregate<SelvaLix.Domain.Entities.PLicence>
    {
        public PLicenceAggregate() : base()
        {

        }

        public PLicenceAggregate(IEnumerable<SelvaLix.Domain.Entities.PLicence> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
