using System;
using System.Data;
using System.Reflection;
using log4net;
using MySql.Data.MySqlClient;

namespace CaltaLia.NET
{
	/// <summary>
	/// A query of the pool of a SJDBProperty: one MySqlCommand on its own connection and the reader of its last open().
	/// Get it by SJDBProperty.SJQuery, give it back by setFree().
	/// </summary>
	public class SJQuery
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The command and its connection are created once in the constructor. open() and execSQL()
		/// reopen the connection after setFree() has closed it.
		/// </summary>
		private MySqlCommand statement;
		private MySqlDataReader resultSet;
		/// <summary>
		/// A query starts as QRY_NEW, so the pool can hand it out the first time it looks.
		/// </summary>
		private int mode = PelteLinConstants.QRY_NEW;

		internal SJQuery(string connectionString)
		{
			statement = new MySqlCommand("", new MySqlConnection(connectionString));
		}

		/// <summary>
		/// the SQL statement to run
		/// </summary>
		public string SQL
		{
			get
			{
				return statement.CommandText;
			}
			set
			{
				statement.CommandText = value;
			}
		}

		/// <summary>
		/// the command (e.g. for its CommandTimeout)
		/// </summary>
		public MySqlCommand Statement
		{
			get
			{
				return statement;
			}
		}

		/// <summary>
		/// the reader of the last open()
		/// </summary>
		public MySqlDataReader ResultSet
		{
			get
			{
				return resultSet;
			}
		}

		internal int Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
			}
		}

		/// <summary>
		/// runs SQL as a query: the rows are in ResultSet
		/// </summary>
		public void open()
		{
			// The reader of the previous run must be closed first, because a MySqlConnection
			// allows only one open reader at a time.
			closeResultSet();
			// The connection is only opened when it is not already open, so calls in a row reuse
			// it.
			openConnection();
			resultSet = statement.ExecuteReader();
		}

		/// <summary>
		/// runs SQL as a statement without rows
		/// </summary>
		public void execSQL()
		{
			closeResultSet();
			openConnection();
			statement.ExecuteNonQuery();
		}

		/// <summary>
		/// closes the reader and the connection and gives the query back to the pool
		/// </summary>
		public void setFree()
		{
			// Errors on close are logged, not thrown, so setFree() can run in a finally block
			// without hiding the first exception.
			try
			{
				closeResultSet();
				statement.Connection.Close();
			}
			catch (Exception e)
			{
				log.Error("Error in SJQuery.setFree().", e);
			}
			// This is set outside the try, so the query goes back to the pool even if closing
			// failed.
			mode = PelteLinConstants.QRY_FREE;
		}

		private void openConnection()
		{
			if (statement.Connection.State != ConnectionState.Open)
			{
				statement.Connection.Open();
			}
		}

		private void closeResultSet()
		{
			if (resultSet != null)
			{
				if (!resultSet.IsClosed) resultSet.Close();
				// After this, ResultSet is null rather than a closed reader, and a second call
				// does nothing.
				resultSet = null;
			}
		}
	}
}
