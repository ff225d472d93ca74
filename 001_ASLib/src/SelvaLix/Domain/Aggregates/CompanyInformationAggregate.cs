/*
 * Collection of CompanyInformation entities on the generic Aggregate base, with the entity type
 * named by its full namespace. It is created with nothing added or filled from a sequence through
 * the inherited AddRange.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;

namespace SelvaLix.Domain.Aggregates
{
    public class CompanyInformationAggregate : Aggregate<SelvaLix.Domain.Entities.CompanyInformation>
    {
        public CompanyInformationAggregate() : base()
        {

        }

        public CompanyInformationAggregate(IEnumerable<SelvaLix.Domain.Entities.CompanyInformation> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
