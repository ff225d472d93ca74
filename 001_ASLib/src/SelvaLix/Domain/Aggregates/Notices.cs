/*
 * Collection of Notice entities on the generic Aggregate base. It declares no logger, only a
 * parameterless constructor and one that passes a sequence to AddRange.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;

namespace SelvaLix.Domain.Aggregates
{
    public class Notices : Aggregate<SelvaLix.Domain.Entities.Notice>
    {
        public Notices() : base()
        {

        }

        public Notices(IEnumerable<SelvaLix.Domain.Entities.Notice> collection) : base()
        {
            this.AddRange(collection);
        }
    }
}
