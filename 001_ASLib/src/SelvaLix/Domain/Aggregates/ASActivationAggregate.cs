/*
 * Typed collection of ASActivation entities on top of the library's generic Aggregate base. It can
 * start empty or be filled at construction from any sequence of ASActivation.
 */
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Collections.Generic;
using System.Collections;
using log4net;
using System.Reflection;

namespace SelvaLix.Domain.Aggregates
{
    public class ASActivationAggregate : Aggregate<ASActivation>
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ASActivationAggregate()
		{
		}
		
		public ASActivationAggregate(IEnumerable<ASActivation> collection)
		{
			// Fills the new aggregate through the base AddRange, so whatever that method does with
			// the items applies here.
			AddRange(collection);
		}
	}
}
