using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using log4net;

namespace CaltaLia.NET
{
	/// <summary>
	/// The MySQL session of the row objects (PelteLinObject(s)): connection string, current user,
	/// a pool of SJQuery objects and the SQL literals of the database.
	/// </summary>
	public class SJDBProperty
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private string connectionString;
		private string currentUser;
		/// <summary>
		/// The pool only grows, up to PelteLinConstants.MAXSJQUERIES, and is never shrunk. Each
		/// entry owns its own MySqlConnection, so pooled queries do not share a reader.
		/// </summary>
		private List<SJQuery> queries = new List<SJQuery>();

		/// <param name="connectionString">MySQL connection string</param>
		/// <param name="currentUser">user written into CreatedBy/ModifiedBy</param>
		public SJDBProperty(string connectionString, string currentUser)
		{
			this.connectionString = connectionString;
			this.currentUser = currentUser;
		}

		/// <summary>
		/// user written into CreatedBy/ModifiedBy
		/// </summary>
		public string CurrentUser
		{
			get
			{
				return currentUser;
			}
		}

		/// <summary>
		/// a free query of the pool (null if all MAXSJQUERIES are in use); give it back by setFree()
		/// </summary>
		public SJQuery SJQuery
		{
			get
			{
				// Finding a free query, adding a new one and marking it QRY_USED all happen under
				// one lock. Without it, two threads could take the same query or push the pool
				// past the limit.
				lock (queries)
				{
					// A query that was handed back is reused before a new one is created, so
					// connections are only opened as demand needs them.
					SJQuery qry = queries.Find(q => q.Mode == PelteLinConstants.QRY_NEW || q.Mode == PelteLinConstants.QRY_FREE);
					if (qry == null)
					{
						if (queries.Count >= PelteLinConstants.MAXSJQUERIES)
						{
							log.Error("SJDBProperty: all " + queries.Count + " queries are in use!");
							// Callers must check for null. A query comes back to the pool only
							// through setFree().
							return null;
						}
						qry = new SJQuery(connectionString);
						queries.Add(qry);
					}
					qry.Mode = PelteLinConstants.QRY_USED;
					return qry;
				}
			}
		}

		/// <summary>
		/// integer value of a field of the first row of a query (0 if there is no row)
		/// </summary>
		public int getInt(string sql, string field)
		{
			// Only the first row is read. Both "no row" and a NULL column give 0. GetOrdinal
			// throws if the result has no column with that name.
			int ret = 0;
			SJQuery qry = this.SJQuery;
			try
			{
				qry.SQL = sql;
				qry.open();
				if (qry.ResultSet.Read() && !qry.ResultSet.IsDBNull(qry.ResultSet.GetOrdinal(field)))
				{
					ret = Convert.ToInt32(qry.ResultSet[field]);
				}
			}
			finally
			{
				// The query is freed even when open() or Read() throws. Otherwise its slot would
				// stay QRY_USED and count toward the limit for good.
				qry.setFree();
			}
			return ret;
		}

		public string getSQLBoolean(bool b)
		{
			// Booleans are written as 1/0 for MySQL TINYINT columns.
			return b ? "1" : "0";
		}

		public string getSQLDouble(double d)
		{
			// Round-trip format with the invariant culture, so the separator is always '.'
			// whatever the thread culture. For example, 1234.5 gives "1234.5", not "1234,5".
			return d.ToString("R", CultureInfo.InvariantCulture);
		}

		public string getSQLDecimal(decimal d)
		{
			// Invariant culture keeps '.' as the separator and the scale is kept, so 1.50m gives
			// "1.50".
			return d.ToString(CultureInfo.InvariantCulture);
		}

		public string getSQLTimestamp(DateTime dt)
		{
			return SWUtil.getDateTimeToMySqlStr(dt);
		}
	}
}
