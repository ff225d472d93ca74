/*
 * Typed collection of ASUserNotification entities. ASUserNotificationRepository.LoadByQuery
 * creates one through the sequence constructor, which passes its input to the inherited AddRange;
 * the parameterless form adds nothing.
 */
using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;

namespace SelvaLix.Domain.Aggregates
{
    public class ASUserNotificationAggregate : Aggregate<ASUserNotification>
    {
        public ASUserNotificationAggregate() : base()
        {

        }

        public ASUserNotificationAggregate(IEnumerable<ASUserNotification> collection) : base()
        {
            this.AddRange(collection);
        }
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
