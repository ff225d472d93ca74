/*
 * Typed collection of MDataSection entities on the generic Aggregate base. It is built with
 * nothing added or from a sequence handed to the inherited AddRange, and adds no behaviour besides
 * its logger.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class MDataSectionAggregate : Aggregate<SelvaLix.Domain.Entities.MDataSection>
    {
        public MDataSectionAggregate() : base()
        {

        }
        public MDataSectionAggregate(IEnumerable<SelvaLix.Domain.Entities.MDataSection> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
