/*
 * Serves ToAcknowledge entities through a repository on the caller's connection and wraps the
 * results in a ToAcknowledgeAggregate. The MyAggregates getter loads everything once and keeps it.
 * LoadByQuery runs its query on each call, optionally inside the caller's transaction.
 */
using System;
using System.Data;
using System.Reflection;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;

using PelteLin.NET.Dapper.Domain.Services;

using log4net;

namespace SelvaLix.Domain.Services
{
	public class ToAcknowledgeService : EntityService<ToAcknowledgeRepository, ToAcknowledge>
	{
	#pragma warning disable 1591
		ToAcknowledgeAggregate _myAggregates;
		public ToAcknowledgeService(IDbConnection con) : base(new ToAcknowledgeRepository(con))
		{
			_myAggregates = null;
		}
		
		#region Aggregates

		public ToAcknowledgeAggregate MyAggregates
		{
			get
			{
				// Filled only on the first read, so later reads return the same aggregate even if
				// the rows change.
				if (_myAggregates == null)
					_myAggregates = new ToAcknowledgeAggregate(LoadAll());
				return _myAggregates;
			}
		}
		
		#endregion Aggregates

		#region Load Methods
		
		public ToAcknowledgeAggregate LoadByQuery(string qry, IDbTransaction trans = null)
		{
			ToAcknowledgeAggregate ret = null;
			bool bOpenedConnection = false; 
			try
			{
				// A closed connection is opened here and closed again in finally, and an open one
				// stays open.
				if(Repository.Connection.State == ConnectionState.Closed)
				{
					bOpenedConnection = true;
					Repository.Connection.Open();
				}
				var tmpEnt = Repository.LoadByQuery(qry, trans);
				ret = new ToAcknowledgeAggregate(tmpEnt);
			}
			catch(Exception ex)
			{
			    // The exception is logged and not rethrown, so a failed load returns null.
			    log.Error("Error loading ToAcknowledge by query", ex);
			}
			finally
			{
				if (bOpenedConnection)
					Repository.Connection.Close();
			}
			return ret;			
		}
		
		#endregion Load Methods

		#pragma warning restore 1591
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
