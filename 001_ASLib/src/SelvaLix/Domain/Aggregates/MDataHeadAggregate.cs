/*
 * Collection of MDataHead entities on the generic Aggregate base. It is created with nothing added
 * or from a sequence passed to the inherited AddRange, and has no further members besides its
 * logger.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class MDataHeadAggregate : Aggregate<SelvaLix.Domain.Entities.MDataHead>
    {
        public MDataHeadAggregate() : base()
        {

        }
        public MDataHeadAggregate(IEnumerable<SelvaLix.Domain.Entities.MDataHead> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
