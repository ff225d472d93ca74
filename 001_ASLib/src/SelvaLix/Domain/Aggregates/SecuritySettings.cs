/*
 * Collection of SecuritySetting entities on the generic Aggregate base. It declares no logger,
 * just a parameterless constructor and one that hands a sequence to AddRange.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;

namespace SelvaLix.Domain.Aggregates
{
    public class SecuritySettings : Aggregate<SelvaLix.Domain.Entities.SecuritySetting>
    {
        public SecuritySettings() : base()
        {

        }

        public SecuritySettings(IEnumerable<SelvaLix.Domain.Entities.SecuritySetting> collection) : base()
        {
            this.AddRange(collection);
        }
    }
}
