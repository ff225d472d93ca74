/*
 * Typed collection of ASCustomerInfoWASActivation entities on top of the library's generic
 * Aggregate base. It can start empty or be filled at construction from any sequence of them.
 */
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Collections.Generic;
using System.Collections;
using log4net;
using System.Reflection;

namespace SelvaLix.Domain.Aggregates
{
    public class ASCustomerInfoWASActivationAggregate : Aggregate<ASCustomerInfoWASActivation>
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ASCustomerInfoWASActivationAggregate()
		{
		}
		
		public ASCustomerInfoWASActivationAggregate(IEnumerable<ASCustomerInfoWASActivation> collection)
		{
			// Fills the new aggregate through the base AddRange, so whatever that method does with
			// the items applies here.
			AddRange(collection);
		}
	}
}
