/*
 * Loads LicValueSet rows by a query into a LicValueSetAggregate, opening the repository connection
 * only if it is closed and closing it only then.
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
	public class LicValueSetService : EntityService<LicValueSetRepository, LicValueSet>
	{
	#pragma warning disable 1591
		public LicValueSetService(IDbConnection con) : base(new LicValueSetRepository(con))
		{
		}

		#region Load Methods
		
		public LicValueSetAggregate LoadByQuery(string qry, IDbTransaction trans = null)
		{
			LicValueSetAggregate ret = null;
			bool bOpenedConnection = false; 
			try
			{
				if(Repository.Connection.State == ConnectionState.Closed)
				{
					bOpenedConnection = true;
					Repository.Connection.Open();
				}
				var tmpEnt = Repository.LoadByQuery(qry, trans);
				// Reached only if the repository load did not throw; otherwise the error is logged
				// below and null is returned.
				ret = new LicValueSetAggregate(tmpEnt);
			}
			catch(Exception ex)
			{
			    log.Error("Error loading LicValueSet by query", ex);
			}
			finally
			{
				// Leaves a connection the caller opened untouched, so the load can run inside the
				// caller's transaction.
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
