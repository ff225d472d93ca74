/*
 * Serves PModule entities through a repository built on the caller's connection, and offers two
 * ways to get them as a PModuleAggregate. MyAggregates builds one from LoadAll on its first read
 * and keeps it. LoadByQuery builds a new one for each query, opening the connection only if it was
 * closed and closing only what it opened.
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
	public class PModuleService : EntityService<PModuleRepository, PModule>
	{
	#pragma warning disable 1591
		PModuleAggregate _myAggregates;
		public PModuleService(IDbConnection con) : base(new PModuleRepository(con))
		{
			_myAggregates = null;
		}
		
		#region Aggregates

		public PModuleAggregate MyAggregates
		{
			get
			{
				if (_myAggregates == null)
					_myAggregates = new PModuleAggregate(LoadAll());
				return _myAggregates;
			}
		}
		
		#endregion Aggregates

		#region Load Methods
		
		public PModuleAggregate LoadByQuery(string qry, IDbTransaction trans = null)
		{
			PModuleAggregate ret = null;
			// Records whether this call opened the connection, so that a connection the caller
			// left open is not closed here.
			bool bOpenedConnection = false; 
			try
			{
				if(Repository.Connection.State == ConnectionState.Closed)
				{
					bOpenedConnection = true;
					Repository.Connection.Open();
				}
				var tmpEnt = Repository.LoadByQuery(qry, trans);
				ret = new PModuleAggregate(tmpEnt);
			}
			catch(Exception ex)
			{
			    log.Error("Error loading PModule by query", ex);
			}
			finally
			{
				if (bOpenedConnection)
					Repository.Connection.Close();
			}
			// Still null if opening, querying or building the aggregate threw.
			return ret;			
		}
		
		#endregion Load Methods

		#pragma warning restore 1591
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
