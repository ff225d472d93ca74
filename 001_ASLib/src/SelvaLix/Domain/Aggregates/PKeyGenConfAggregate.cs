/*
 * Collection of PKeyGenConf entities on the generic Aggregate base. It is created with nothing
 * added or from a sequence passed to the inherited AddRange, and has no behaviour of its own.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class PKeyGenConfAggregate : Aggregate<SelvaLix.Domain.Entities.PKeyGenConf>
    {
        public PKeyGenConfAggregate() : base()
        {

        }
        public PKeyGenConfAggregate(IEnumerable<SelvaLix.Domain.Entities.PKeyGenConf> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
