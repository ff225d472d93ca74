/*
 * Loads LicVal rows by a query into a LicValAggregate, and writes an aggregate back by deleting or
 * saving each entry under the caller's transaction. Both methods open their connection only when
 * it is closed and close only what they opened.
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
	public class LicValService : EntityService<LicValRepository, LicVal>
	{
	#pragma warning disable 1591
		public LicValService(IDbConnection con) : base(new LicValRepository(con))
		{
		}

		#region Load Methods
		
		public LicValAggregate LoadByQuery(string qry, IDbTransaction trans = null)
		{
			LicValAggregate ret = null;
			bool bOpenedConnection = false; 
			try
			{
				if(Repository.Connection.State == ConnectionState.Closed)
				{
					bOpenedConnection = true;
					Repository.Connection.Open();
				}
				var tmpEnt = Repository.LoadByQuery(qry, trans);
				ret = new LicValAggregate(tmpEnt);
			}
			catch(Exception ex)
			{
			    // Any failure leaves the result null, so callers can tell a failed load from an
			    // empty one only by checking for null.
			    log.Error("Error loading LicVal by query", ex);
			}
			finally
			{
				if (bOpenedConnection)
					Repository.Connection.Close();
			}
			return ret;			
		}
		
		#endregion Load Methods

		#region Save Methods

		/// <summary>
		/// stores the LicVals of an aggregate: deletes those marked for deletion, saves (inserts or updates) the others
		/// </summary>
		/// <returns>true, if all LicVals were stored</returns>
		public bool storeLicVals(IDbConnection con, IDbTransaction trans, LicValAggregate agg)
		{
			bool ret = true;
			bool bOpenedConnection = false;
			try
			{
				if (con.State == ConnectionState.Closed)
				{
					bOpenedConnection = true;
					con.Open();
				}
				// A failed entry does not stop the loop: once false, ret stays false, the rest are
				// still tried and nothing is undone here. An empty aggregate yields true.
				foreach (LicVal lv in agg)
				{
					if (lv.hasToBeDeleted())
						ret &= Delete(lv, trans);
					else
						ret &= Save(lv, trans);
				}
			}
			catch (Exception ex)
			{
				log.Error("Error storing LicVals", ex);
				// An exception also reports failure, even if some entries were already written.
				ret = false;
			}
			finally
			{
				if (bOpenedConnection)
					con.Close();
			}
			return ret;
		}

		#endregion Save Methods

		#pragma warning restore 1591
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
