/*
 * Wraps SqlClient calls to SQL Server in static helpers that run SQL text or a prepared SqlCommand
 * and return one typed value, a capped list of values, a row count, an inserted identity or a
 * yes/no answer. The overloads that take a connection string open a fresh SqlConnection for each
 * call. The SqlCommand overloads rely on the caller's command already having an open connection.
 * Typed values come from the getXxxFromReader helpers, which the query methods call after Read has
 * positioned the reader on a row. The query and exec methods catch every exception, log it through
 * the shared log4net logger and return a default or -1. The schema and data existence checks let
 * exceptions through to the caller. The asSQL helpers and fitMSSQLName build literal and
 * identifier fragments for SQL text that is assembled by string concatenation.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections.Generic;
using CaltaLia.NET;

namespace PelteLin.NET
{
    /// <summary>
    /// Stateless holder: every member is static, and the only field is the logger.
    /// </summary>
    public class SWUtilDB
    {
        /// <summary>
        /// There is no state to set up; all work goes through the static members.
        /// </summary>
        public SWUtilDB() { }

        #region Load Queries

        /// <summary>
        /// Get a string value from the database
        /// </summary>
        /// <param name="connectionStr">The connection to be used</param>
        /// <param name="sql">The SELECT statement</param>
        /// <param name="field">The desired field in the result record</param>
        /// <param name="defValue">The default return string value</param>
        public static string getStringByQuery(string connectionStr, string sql, string field, string defValue)
        {
            // Starting from defValue means any exception caught below leaves defValue as the
            // result.
            string retValue = defValue;
            try
            {
                // Thrown on purpose so that an empty connection string goes through the same
                // catch-and-log path as database errors and ends with defValue.
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader( );
                        // HasRows separates two cases: an empty result returns defValue, while a
                        // first row whose field is NULL returns an empty string instead of
                        // defValue.
                        if(reader.HasRows)
                        {
                            if(reader.Read( ))
                            {
                                // GetOrdinal throws IndexOutOfRangeException when field is not in
                                // the result. That ends in the catch and yields defValue.
                                int ord = reader.GetOrdinal(field);
                                // GetString does no conversion, so a number or date column throws
                                // InvalidCastException, and the method logs it and returns
                                // defValue.
                                if(reader.IsDBNull(ord)) { retValue = ""; }
                                else { retValue = reader.GetString(reader.GetOrdinal(field)); }
                            }
                        }
                        else { retValue = defValue; }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting string value", ex);
                // Writes the full statement text as a second log entry next to the exception.
                log.Error("Failed query is " + sql);
            }
            return retValue;
        }//getStringByQuery

        /// <summary>
        /// Command overload: cmd must already have its Connection set and open, because nothing
        /// here opens or closes it. The connection stays with the caller afterwards.
        /// </summary>
        public static string getStringByQuery(SqlCommand cmd, string field, string defValue)
        {
            string retValue = defValue;
            try
            {
                // The using block disposes the reader even when reading throws, so the caller's
                // connection is not left with an open reader.
                using(SqlDataReader reader = cmd.ExecuteReader())
                {
                    if(reader.HasRows)
                    {
                        if(reader.Read())
                        {
                            int ord = reader.GetOrdinal(field);
                            // Same rule as the connection-string overload: NULL in the first row
                            // gives an empty string, and no rows gives defValue.
                            if(reader.IsDBNull(ord)) { retValue = ""; }
                            else { retValue = reader.GetString(reader.GetOrdinal(field)); }
                        }
                    }
                    else { retValue = defValue; }
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                // Only the exception is logged here, not the command text.
                log.Error("Error getting string value", ex);
            }
            return retValue;
        }//getStringByQuery

        /// <summary>
        /// Reads field from each row up to maxRows, where 0 means no limit. On failure the list
        /// holds whatever was collected before the exception, so the caller gets an empty or
        /// partial list rather than an exception.
        /// </summary>
        public static List<string> getStringsByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<string> retList = new List<string>();
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        int recCount = 0;
                        SqlDataReader reader = cmd.ExecuteReader( );
                        // The limit is tested before Read, so no extra row is consumed. recCount
                        // counts rows read, not values added, so NULL rows skipped under
                        // ignoreNulls still use up the limit. With maxRows 3 and rows NULL, 'a',
                        // NULL, 'b' the result is just ['a']. A negative maxRows reads nothing.
                        while((maxRows == 0 || recCount < maxRows) && reader.Read( ))
                        {
                            recCount++;
                            // A missing field throws on the first row, and the catch then returns
                            // an empty list.
                            int ord = reader.GetOrdinal(field);
                            if(reader.IsDBNull(ord))
                            {
                                // With ignoreNulls false a NULL keeps its place as an empty
                                // string, so list positions stay aligned with the rows read.
                                if(!ignoreNulls)
                                    retList.Add("");
                            }
                            else
                            {
                                // getStringFromReader repeats the lookup and the NULL test. Its
                                // nullValue never applies here because NULL was handled above.
                                retList.Add(getStringFromReader(reader, field, ""));
                            }
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting strings", ex);
            }
            return retList;
        }//getStringsByQuery

        /// <summary>
        /// Returns the first row's field as an int through getIntFromReader, which accepts int,
        /// smallint and tinyint columns. NULL in that row and an empty result both give defValue.
        /// </summary>
        public static int getIntegerByQuery(string connectionStr, string sql, string field, int defValue)
        {
            int retValue = defValue;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader( );
                        if(reader.HasRows)
                        {
                            if(reader.Read( ))
                            {
                                // A bigint, decimal or other non-integer column makes
                                // getIntFromReader throw. That lands in the catch below, which
                                // returns defValue.
                                retValue = getIntFromReader(reader, field, defValue);
                            }
                        }
                        else { retValue = defValue; }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting integer value", ex);
            }
            return retValue;
        }//getIntegerByQuery

        /// <summary>
        /// Same conversion as the connection-string overload, but on a caller-supplied command
        /// whose connection must already be open.
        /// </summary>
        public static int getIntegerByQuery(SqlCommand cmd, string field, int defValue)
        {
            int retValue = defValue;
            try
            {
                using(SqlDataReader reader = cmd.ExecuteReader())
                {
                    if(reader.HasRows)
                    {
                        if(reader.Read())
                        {
                            retValue = getIntFromReader(reader, field, defValue);
                        }
                        else
                        {
                            // Reached only when HasRows was true but Read found nothing. With no
                            // rows at all, retValue simply keeps its initial defValue.
                            retValue = defValue;
                        }
                    }
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting integer value", ex);
            }
            return retValue;
        }//getIntegerByQuery

        /// <summary>
        /// Integer counterpart of getStringsByQuery with the same maxRows and ignoreNulls rules. A
        /// NULL row adds 0 when ignoreNulls is false.
        /// </summary>
        public static List<int> getIntegersByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<int> retList = new List<int>();
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open();
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        int recCount = 0;
                        SqlDataReader reader = cmd.ExecuteReader();
                        while((maxRows == 0 || recCount < maxRows) && reader.Read())
                        {
                            recCount++;
                            int ord = reader.GetOrdinal(field);
                            if(reader.IsDBNull(ord))
                            {
                                if(!ignoreNulls)
                                    retList.Add(0);
                            }
                            else
                            {
                                // A column type other than int, smallint or tinyint throws inside
                                // the helper. That ends the loop through the catch, keeping the
                                // values already added.
                                retList.Add(getIntFromReader(reader, field, 0));
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting integers", ex);
            }
            return retList;
        }//getIntegersByQuery

        /// <summary>
        /// Reads bigint directly and widens int, smallint and tinyint columns to long, through
        /// getLongFromReader.
        /// </summary>
        public static long getLongByQuery(string connectionStr, string sql, string field, long defValue)
        {
            long retValue = defValue;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader( );
                        // When HasRows is false the else below is not reached, but retValue
                        // already holds defValue from its initialization, so the result is the
                        // same.
                        if(reader.HasRows)
                        {
                            if(reader.Read( ))
                            {
                                retValue = getLongFromReader(reader, field, defValue);
                            }
                            else { retValue = defValue; }
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting long integer value", ex);
            }
            return retValue;
        }//getLongByQuery

        /// <summary>
        /// Command-based variant: the caller's connection must be open, and it remains open
        /// afterwards.
        /// </summary>
        public static long getLongByQuery(SqlCommand cmd, string field, long defValue)
        {
            long retValue = defValue;
            try
            {
                using(SqlDataReader reader = cmd.ExecuteReader())
                {
                    if(reader.HasRows)
                    {
                        if(reader.Read())
                        {
                            retValue = getLongFromReader(reader, field, defValue);
                        }
                        else { retValue = defValue; }
                    }
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting long integer value", ex);
            }
            return retValue;
        }//getLongByQuery

        /// <summary>
        /// A NULL row adds 0 when ignoreNulls is false. For example, maxRows 2 over rows 5, NULL, 7
        /// gives [5] with ignoreNulls and [5, 0] without it.
        /// </summary>
        public static List<long> getLongsByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<long> retList = new List<long>();

            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        int recCount = 0;
                        SqlDataReader reader = cmd.ExecuteReader( );
                        while((maxRows == 0 || recCount < maxRows) && reader.Read( ))
                        {
                            recCount++;
                            int ord = reader.GetOrdinal(field);
                            if(reader.IsDBNull(ord))
                            {
                                if(!ignoreNulls)
                                    retList.Add(0);
                            }
                            else
                                retList.Add(getLongFromReader(reader, field, 0));
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting long integers", ex);
            }

            return retList;
        }//getLongsByQuery

        /// <summary>
        /// Reads the first row's field with GetDateTime through getDateTimeFromReader. A NULL
        /// there, an empty result or any error all return defValue.
        /// </summary>
        public static DateTime getDateTimeByQuery(string connectionStr, string sql, string field, DateTime defValue)
        {
            DateTime retValue = defValue;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader( );
                        if(reader.HasRows)
                        {
                            if(reader.Read( ))
                            {
                                // GetDateTime needs a date/time column. A text column holding a
                                // date throws and is logged; it is not parsed.
                                retValue = getDateTimeFromReader(reader, field, defValue);
                            }
                            else { retValue = defValue; }
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting DateTime value", ex);
            }
            return retValue;
        }//getDateTimeByQuery

        /// <summary>
        /// Command-based variant with the same rules; the connection stays owned and open by the
        /// caller.
        /// </summary>
        public static DateTime getDateTimeByQuery(SqlCommand cmd, string field, DateTime defValue)
        {
            DateTime retValue = defValue;
            try
            {
                using(SqlDataReader reader = cmd.ExecuteReader())
                {
                    if(reader.HasRows)
                    {
                        if(reader.Read())
                        {
                            retValue = getDateTimeFromReader(reader, field, defValue);
                        }
                        else { retValue = defValue; }
                    }
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting DateTime value", ex);
            }
            return retValue;
        }//getDateTimeByQuery

        /// <summary>
        /// A NULL row adds DateTime.MinValue when ignoreNulls is false, so such entries equal
        /// DateTime.MinValue in the returned list.
        /// </summary>
        public static List<DateTime> getDateTimesByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<DateTime> retList = new List<DateTime>();
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        int recCount = 0;
                        SqlDataReader reader = cmd.ExecuteReader( );
                        while((maxRows == 0 || recCount < maxRows) && reader.Read( ))
                        {
                            recCount++;
                            int ord = reader.GetOrdinal(field);
                            if(reader.IsDBNull(ord))
                            {
                                if(!ignoreNulls)
                                    retList.Add(DateTime.MinValue);
                            }
                            else
                                retList.Add(getDateTimeFromReader(reader, field, DateTime.MinValue));
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting DateTimes", ex);
            }
            return retList;
        }//getDateTimesByQuery

        /// <summary>
        /// Uses getFloatFromReader, which accepts float, real, decimal and integer columns. Any
        /// other column type, such as text, leaves defValue without an exception.
        /// </summary>
        public static double getDoubleByQuery(string connectionStr, string sql, string field, double defValue)
        {
            double retValue = defValue;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open();
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader();
                        if(reader.HasRows)
                        {
                            if(reader.Read())
                            {
                                retValue = getFloatFromReader(reader, field, defValue);
                            }
                            else { retValue = defValue; }
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting double value", ex);
            }
            return retValue;
        }//getDoubleByQuery

        /// <summary>
        /// Command-based variant: the reader is disposed here, but the connection belongs to the
        /// caller.
        /// </summary>
        public static double getDoubleByQuery(SqlCommand cmd, string field, double defValue)
        {
            double retValue = defValue;
            try
            {
                using(SqlDataReader reader = cmd.ExecuteReader())
                {
                    if(reader.HasRows)
                    {
                        if(reader.Read())
                        {
                            retValue = getFloatFromReader(reader, field, defValue);
                        }
                        else { retValue = defValue; }
                    }
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting double value", ex);
            }
            return retValue;
        }//getDoubleByQuery

        /// <summary>
        /// A NULL row adds 0d when ignoreNulls is false. Text columns also add 0d for each row,
        /// because getFloatFromReader falls back to its nullValue for unsupported types.
        /// </summary>
        public static List<double> getDoublesByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<double> retList = new List<double>();
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        int recCount = 0;
                        SqlDataReader reader = cmd.ExecuteReader( );
                        while((maxRows == 0 || recCount < maxRows) && reader.Read())
                        {
                            recCount++;
                            int ord = reader.GetOrdinal(field);
                            if(reader.IsDBNull(ord))
                            {
                                if(!ignoreNulls)
                                    retList.Add(0d);
                            }
                            else
                            retList.Add(getFloatFromReader(reader, field, 0d));
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting doubles", ex);
            }
            return retList;
        }//getDoublesByQuery

        /// <summary>
        /// Uses getDecimalFromReader, which calls GetDecimal with no conversion. The column must
        /// therefore be decimal, numeric or money; an int or float column throws and defValue is
        /// returned.
        /// </summary>
        public static decimal getDecimalByQuery(string connectionStr, string sql, string field, decimal defValue)
        {
            decimal retValue = defValue;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open( );
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader( );
                        if(reader.HasRows)
                        {
                            if(reader.Read( ))
                            {
                                retValue = getDecimalFromReader(reader, field, defValue);
                            }
                            else { retValue = defValue; }
                        }
                        reader.Close( );
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting decimal value", ex);
            }
            return retValue;
        }//getDecimalByQuery

        /// <summary>
        /// Command-based variant: same decimal-only rule, on a command whose connection is already
        /// open.
        /// </summary>
        public static decimal getDecimalByQuery(SqlCommand cmd, string field, decimal defValue)
        {
            decimal retValue = defValue;
            try
            {
                using(SqlDataReader reader = cmd.ExecuteReader())
                {
                    if(reader.HasRows)
                    {
                        if(reader.Read())
                        {
                            retValue = getDecimalFromReader(reader, field, defValue);
                        }
                        else { retValue = defValue; }
                    }
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting decimal value", ex);
            }
            return retValue;
        }//getDecimalByQuery

        /// <summary>
        /// A NULL row adds decimal.Zero when ignoreNulls is false. A non-decimal column throws on
        /// its first non-NULL row, and the catch returns only the entries gathered before it.
        /// </summary>
        public static List<decimal> getDecimalsByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<decimal> retList = new List<decimal>();
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open();
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        int recCount = 0;
                        SqlDataReader reader = cmd.ExecuteReader();
                        while((maxRows == 0 || recCount < maxRows) && reader.Read())
                        {
                            recCount++;
                            int ord = reader.GetOrdinal(field);
                            if(reader.IsDBNull(ord))
                            {
                                if (!ignoreNulls)
                                    retList.Add(decimal.Zero);
                            }
                            else
                                retList.Add(getDecimalFromReader(reader, field, decimal.Zero));
                        }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error getting decimals", ex);
            }
            return retList;
        }//getDecimalsByQuery

        #endregion

        #region Exec Queries

        /// <summary>
        /// Execute a query and return the inserted ID (of an IDENTITY column)
        /// </summary>
        /// <param name="connectionStr">The connection to be used</param>
        /// <param name="sql">The SQL statement to be executed</param>
        public static int execInsertAndGetID(string connectionStr, string sql)
        {
            // -1 is returned when the statement throws, when ExecuteScalar gives null, and when
            // the identity cannot be converted to int.
            int retValue = -1;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }
                // Appending SELECT SCOPE_IDENTITY() to the same batch returns the identity
                // generated in this scope, so values created by triggers are not picked up. The
                // leading space keeps it apart from the caller's last token.
                sql = sql + " SELECT SCOPE_IDENTITY() AS id";
                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        con.Open( );
                        // ExecuteScalar reads the first column of the first row of the first
                        // result set. That is the appended SELECT as long as sql itself produces
                        // no result set.
                        Object obj = cmd.ExecuteScalar( );
                        if(obj != null)
                        {
                            // SCOPE_IDENTITY yields a numeric value, or NULL (DBNull) when the
                            // batch inserted no identity. Convert.ToInt32 throws on DBNull and on
                            // values above int.MaxValue, and both end in the catch with -1.
                            retValue = Convert.ToInt32(obj);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error executing insert Query", ex);
                // The logged text includes the appended SELECT, because sql was reassigned above.
                log.Error("Failed query is " + sql);
            }
            return retValue;
        }//execInsertAndGetID

        /// <summary>
        /// Execute a query and return the number of records affected. -1 indicates an error.
        /// </summary>
        /// <param name="connectionStr">The connection to be used</param>
        /// <param name="sql">The SQL statement to be executed</param>
        public static int execQuery(string connectionStr, string sql)
        {
            // ExecuteNonQuery itself also returns -1 for statements whose rows are not counted,
            // such as DDL or batches under SET NOCOUNT ON. So -1 alone does not prove an error.
            int retValue = -1;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }
                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        con.Open();
                        retValue = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("Error executing Query", ex);
                log.Error("Failed query is " + sql);
            }
            return retValue;
        }//execQuery

        /// <summary>
        /// Execute a query and return the number of records affected. -1 indicates an error.
        /// </summary>
        /// <param name="connectionStr">The connection to be used</param>
        /// <param name="cmd">The SQL command to be executed</param>
        public static int execQuery(string connectionStr, SqlCommand cmd)
        {
            // Attaches the caller's command to a new connection for this one execution. After the
            // using block disposes that connection, cmd still references it, so reusing cmd
            // requires setting Connection again.
            int retValue = -1;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }
                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    cmd.Connection = con;
                    con.Open( );
                    retValue = cmd.ExecuteNonQuery( );
                }
            }
            catch(Exception ex)
            {
                log.Error("Error executing Query", ex);
                // Only cmd.CommandText is logged, not the parameter values.
                log.Error("Failed query is " + cmd.CommandText);
            }
            return retValue;
        }//execQuery

        /// <summary>
        /// Execute a query and return the number of records affected. -1 indicates an error.
        /// </summary>
        /// <param name="con">The SQLConnection to use</param>
        /// <param name="sql">The SQL statement to be executed</param>
        public static int execQuery(SqlConnection con, string sql)
        {
            // The caller owns con: it must be open, and it is neither opened nor closed here, so
            // several statements can share one connection.
            int retValue = -1;
            try
            {
                if(con == null) { throw new Exception("No connection delivered"); }
                if(con.State != ConnectionState.Open) { throw new Exception("Connection is not open"); }

                using(SqlCommand cmd = new SqlCommand(sql, con))
                {
                    retValue = cmd.ExecuteNonQuery( );
                }
            }
            catch(Exception ex)
            {
                log.Error("Error executing Query", ex);
                log.Error("Failed query is " + sql);
            }
            return retValue;
        }//execQuery

        /// <summary>
        /// Execute a query and return the number of records affected. -1 indicates an error.
        /// </summary>
        /// <param name="con">The SQLConnection to use</param>
        /// <param name="trans">The transaction in use</param>
        /// <param name="sql">The SQL statement to be executed</param>
        public static int execQuery(SqlConnection con, SqlTransaction trans, string sql)
        {
            // trans must belong to con. SqlClient rejects a command on a connection with a pending
            // local transaction unless the command carries that transaction, as this one does.
            int retValue = -1;
            try
            {
                if(con == null) { throw new Exception("No connection delivered"); }
                if(con.State != ConnectionState.Open) { throw new Exception("Connection is not open"); }

                using(SqlCommand cmd = new SqlCommand(sql, con, trans))
                {
                    retValue = cmd.ExecuteNonQuery();
                }
            }
            catch(Exception ex)
            {
                // Here the statement text goes into the message itself rather than a separate log
                // line.
                log.Error(String.Format("Error executing Query in transaction {0}", sql), ex);
            }
            return retValue;
        }//execQuery

        #endregion

        #region Convert Helper

        /// <summary>
        /// Converts a string value to an SQL-valid one
        /// </summary>
        /// <param name="s">The string to validate</param>
        public static string asSQLString(string s)
        {
            // Doubling each single quote keeps the value one T-SQL literal, so it's becomes
            // 'it''s'. A null s throws NullReferenceException, which is not caught.
            string retS = s.Replace("'", "''");
            return "'" + retS + "'";
        }//asSQLString

        /// <summary>
        /// Converts a string value to an SQL-valid one with specified max length
        /// </summary>
        /// <param name="s">The string to validate</param>
        /// <param name="len">The maximum allowed length of the string</param>
        public static string asSQLString(string s, int len)
        {
            // Truncation happens before quotes are doubled, so len limits the raw text and the
            // returned literal can be longer. For ab'cd with len 3 the result is 'ab'''. A
            // negative len makes Substring throw.
            string retS = s;
            if (retS.Length > len) retS = retS.Substring(0, len);
            retS = retS.Replace("'", "''");
            return "'" + retS + "'";
        }//asSQLString

        /// <summary>
        /// Converts a double value to a string value fitting to an SQL REAL type (with . for decimal separator)
        /// </summary>
        /// <param name="d">The value to convert</param>
        public static string asSQLFloat(double d)
        {
            // G with the en-US culture uses a point as decimal separator whatever the thread
            // culture, so 1234.5 gives 1234.5. Very large or small values switch to exponent form
            // such as 1E+20.
            return d.ToString("G", new System.Globalization.CultureInfo("en-us"));
        }//asSQLFloat

        /// <summary>
        /// Converts a decimal value to a string value fitting to an SQL Decimal type (with . for decimal separator)
        /// </summary>
        /// <param name="d">The value to convert</param>
        public static string asSQLDecimal(decimal d)
        {
            // Decimal keeps its scale under G and never uses exponent form, so 12.50m yields
            // 12.50.
            return d.ToString("G", new System.Globalization.CultureInfo("en-us"));
        }//asSQLDecimal

        /// <summary>
        /// Converts a DateTime value to a string value fitting to an SQL DATE type
        /// </summary>
        /// <param name="dt">The DateTime value to convert</param>
        public static string asSQLDateString(DateTime dt)
        {
            // Only the date part is kept. Any time of day in dt is dropped, so the result compares
            // as midnight.
            return "convert(datetime, '" + dt.ToString("yyyy-MM-dd") + "', 102)";
        }//asSQLDateString

        /// <summary>
        /// Converts a DateTime value to a string value fitting to an SQL DATE type (with '!)
        /// </summary>
        /// <param name="dt">The DateTime value to convert</param>
        public static string asSQLDateTimeString(DateTime dt)
        {
            //e.g. convert(datetime, '2004-01-01 01:02:03', 120)
            return "convert(datetime, '" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)";
        }//asSQLDateTimeString

        /// <summary>
        /// Brings a YYYY-MM-DD ISOString into the correct SQL query options (as string (uses ' signs)). NULL if its no date string.
        /// </summary>
        /// <param name="dateStr">The ISO-formatted date string</param>
        public static string asSQLDateinQuery(string dateStr) // mit allem Drum und Dran!
        {
            // Returns the unquoted keyword NULL rather than a quoted string, so the result can be
            // spliced straight into INSERT or UPDATE text.
            string retStr = "";
            if (string.IsNullOrEmpty(dateStr))
            {
                retStr = "NULL";
            }else{
                // The parser result is compared with DateTime.MinValue, and any input for which
                // SWUtil returns that value becomes NULL as well.
                DateTime theDate = SWUtil.getDateTimeFromISOString(dateStr);
                if (theDate==DateTime.MinValue)
                {
                    retStr = "NULL";
                }else{
                    retStr = asSQLDateString(theDate);
                }
            }
            return retStr;
        }//asSQLDateinQuery

        #endregion

        #region Indicator Queries

        /// <summary>
        /// Checks whether there is a record for the given SQL statement
        /// </summary>
        /// <param name="connectionStr">The connection to be used</param>
        /// <param name="sql">The SQL statement</param>
        public static bool existsRecord(string connectionStr, string sql)
        {
            // false covers both an empty result and any failure, including an empty connection
            // string. Only the log tells the two apart.
            bool retValue = false;
            try
            {
                if(string.IsNullOrEmpty(connectionStr)) { throw new Exception("No connection string delivered"); }

                using(SqlConnection con = new SqlConnection(connectionStr))
                {
                    con.Open();
                    using(SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        SqlDataReader reader = cmd.ExecuteReader();
                        if(reader.HasRows)
                        {
                            // Read is still called after HasRows, so true means a row was actually
                            // positioned.
                            retValue = reader.Read();
                        }
                        else { retValue = false; }
                        reader.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error("existsRecord failed", ex);
                log.Error("Failed query is " + sql);
                retValue = false;
            }
            return retValue;
        }//existsRecord

        /// <summary>
        /// Checks whether there is a record for the given SQL statement
        /// </summary>
        /// <param name="cmd">The command to be executed</param>
        public static bool existsRecord(SqlCommand cmd)
        {
            // cmd must come with an open connection, which stays open afterwards. Any failure is
            // logged along with the command text and gives false.
            bool retValue = false;
            try
            {
                SqlDataReader reader = cmd.ExecuteReader();
                if(reader.HasRows)
                {
                    retValue = reader.Read();
                }

                reader.Close();
            }
            catch(Exception ex)
            {
                log.Error("existsRecord failed", ex);
                log.Error("Failed query is " + cmd.CommandText);
                retValue = false;
            }
            return retValue;
        }//existsRecord

        /// <summary>
        /// Checks, if a specific index exists
        /// </summary>
        /// <param name="cmd">The SqlCommand to use in this method</param>
        /// <param name="theTablename">The table name for the index</param>
        /// <param name="theIndexname">The index name to check</param>
        public static bool existsIndex(SqlCommand cmd, string theTablename, string theIndexname)
        {
            object obj;
            string sResult;
            bool retValue = false;

            // Replaces whatever CommandText cmd held, and does not restore it. The lookup joins
            // the sysindexes and sysobjects catalog views by object id and matches table and index
            // by name only, ignoring schema. Query exceptions are not caught here.
            cmd.CommandText = "select i.name from dbo.sysindexes i inner join dbo.sysobjects t on t.id = i.id" +
                " where t.name = @existsTableName and i.name = @existsIndexName";
            // A null name is sent as an empty string instead of a null parameter value.
            obj = execScalarWithParameters(cmd,
                new SqlParameter("@existsTableName", (object)theTablename ?? string.Empty),
                new SqlParameter("@existsIndexName", (object)theIndexname ?? string.Empty));

            // ExecuteScalar returns null when no row matches, and DBNull when the name column is
            // NULL. Both end as an empty string and so as false.
            if(obj == null) { sResult = ""; }
            else { sResult = obj.ToString(); }

            if(sResult.Equals(""))
            {
                retValue = false;
            }
            else
            {
                retValue = true;
            }

            return retValue;
        }//existsIndex

        /// <summary>
        /// Looks only at INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS, which lists foreign-key
        /// constraints. Primary-key, unique or check constraints of the same name are not found.
        /// </summary>
        public static bool existsConstraint(SqlCommand cmd, string constraintname)
        {
            if (string.IsNullOrEmpty(constraintname))
            {
                // An empty name throws instead of returning false. This exception, like query
                // errors, is not caught here.
                throw new Exception("Constraint name isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_NAME = @existsConstraintName";
            object obj = execScalarWithParameters(cmd, new SqlParameter("@existsConstraintName", constraintname));

            // With SELECT *, ExecuteScalar returns the first column of the first matching row, and
            // a null result means no match.
            if (obj != null && obj.ToString() != string.Empty) 
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Checks, whether an certain table exists in this database or not
        /// </summary>
        /// <param name="cmd">The SqlCommand to be used</param>
        /// <param name="tablename">The name of the table to be checked to exist</param>
        public static bool existsTable(SqlCommand cmd, string tablename)
        {
            if (string.IsNullOrEmpty(tablename))
            {
                throw new Exception("Table name isn't specified!");
            }

            // INFORMATION_SCHEMA.TABLES lists views as well as base tables, and the match is on
            // the name alone in any schema. A view with that name also gives true.
            cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @existsTableName";
            object obj = execScalarWithParameters(cmd, new SqlParameter("@existsTableName", tablename));

            if(obj != null && obj.ToString() != string.Empty) { return true; }
            else { return false; }
        }//existsTable

        /// <summary>
        /// Checks, whether a certain field in a certain table exists or not
        /// </summary>
        /// <param name="cmd">The SqlCommand to use</param>
        /// <param name="tablename">The tablename in which the field may be</param>
        /// <param name="fieldname">The field or column name to check</param>
        public static bool existsField(SqlCommand cmd, string tablename, string fieldname)
        {
            // Both names are required. An empty one throws before cmd's CommandText is touched.
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname))
            {
                throw new Exception("Table or field name isn't specified!");
            }

            // Matching on TABLE_NAME and COLUMN_NAME alone means a table of the same name in
            // another schema that has the column also counts.
            cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @existsTableName AND " +
                " COLUMN_NAME = @existsFieldName";
            object obj = execScalarWithParameters(cmd,
                new SqlParameter("@existsTableName", tablename),
                new SqlParameter("@existsFieldName", fieldname));

            if(obj != null && obj.ToString() != string.Empty) { return true; }
            else { return false; }
        }//existsField

        /// <summary>
        /// Checks, whether a certain set of data exists in the specified field in the specified table
        /// </summary>
        /// <param name="cmd">The SqlCommand to use</param>
        /// <param name="tablename">The table to search in</param>
        /// <param name="fieldname">The field to compare</param>
        /// <param name="data">The value to look for</param>
        public static bool existsData(SqlCommand cmd, string tablename, string fieldname, string data)
        {
            // Empty data throws as well, so this overload cannot look for an empty-string value.
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname) || string.IsNullOrEmpty(data))
            {
                throw new Exception("Table name, field name or data isn't specified!");
            }

            // Only the table and field names are spliced into the text, after fitMSSQLName wraps
            // them in brackets; Order Items becomes [Order Items]. The compared value travels as
            // the @existsData1 parameter.
            cmd.CommandText = "SELECT * FROM " + fitMSSQLName(tablename) + " WHERE " + fitMSSQLName(fieldname) + " = @existsData1";
            object obj = execScalarWithParameters(cmd, new SqlParameter("@existsData1", data));

            // A matching row counts only when the first column of the first matched row is neither
            // NULL nor empty, because DBNull and an empty string both turn into an empty string
            // here.
            if(obj != null && obj.ToString() != string.Empty) { return true; }
            else { return false; }
        }//existsData

        /// <summary>
        /// Two-column version: both conditions must hold in the same row, joined with AND, and all
        /// five text arguments must be non-empty.
        /// </summary>
        public static bool existsData(SqlCommand cmd, string tablename, string fieldname1, string data1, string fieldname2, string data2)
        {
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname1) || string.IsNullOrEmpty(data1) || string.IsNullOrEmpty(fieldname2) || string.IsNullOrEmpty(data2))
            {
                throw new Exception("Table name, field name or data isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM " + fitMSSQLName(tablename) + " WHERE " + fitMSSQLName(fieldname1) + " = @existsData1 AND " + fitMSSQLName(fieldname2) + " = @existsData2";
            object obj = execScalarWithParameters(cmd,
                new SqlParameter("@existsData1", data1),
                new SqlParameter("@existsData2", data2));

            if (obj != null && obj.ToString() != string.Empty) { return true; }
            else { return false; }
        }//existsData

        /// <summary>
        /// Executes the command with the given parameters and removes them again afterwards
        /// </summary>
        private static object execScalarWithParameters(SqlCommand cmd, params SqlParameter[] parameters)
        {
            // The parameters are added only for this call. The finally block removes them even
            // when ExecuteScalar throws, so the same cmd carries none of them into the next check.
            cmd.Parameters.AddRange(parameters);
            try
            {
                // Exceptions are not caught here; they reach the caller after the cleanup.
                return cmd.ExecuteScalar();
            }
            finally
            {
                foreach (SqlParameter p in parameters) cmd.Parameters.Remove(p);
            }
        }//execScalarWithParameters

        #endregion

        #region SQLDataReader GetValues
        /// <summary>
        /// Reads fieldname from the reader's current row, so Read must already have returned true.
        /// A missing field is logged and answered with nullValue, and so is a NULL value.
        /// </summary>
        public static string getStringFromReader(SqlDataReader reader, string fieldname, string nullValue="")
        {
            string st = nullValue;
            int iTemp = -1;
            try
            {
                // GetOrdinal throws IndexOutOfRangeException for an unknown name. Catching it
                // leaves iTemp at -1, which turns the failed lookup into nullValue rather than an
                // exception.
                iTemp = reader.GetOrdinal(fieldname);
            }
            catch(Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }
            if(iTemp >= 0)
            {
                if(!reader.IsDBNull(iTemp))
                {
                    // GetString is not guarded, so a non-text column still throws to the caller.
                    st = reader.GetString(iTemp);
                }
            }

            return st;
        }//getStringFromReader

        /// <summary>
        /// Accepts the field types the reader reports for int, smallint and tinyint and widens them
        /// to int. NULL or a missing field gives nullValue.
        /// </summary>
        public static int getIntFromReader(SqlDataReader reader, string fieldname, int nullValue = 0)
        {
            int retIntVal = nullValue;

            int iTemp = -1;
            try
            {
                iTemp = reader.GetOrdinal(fieldname);
            }
            catch(Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if(iTemp >= 0)
            {
                if(!reader.IsDBNull(iTemp))
                {
                    // The field type is checked first because GetInt32 does not convert a smallint
                    // or tinyint column.
                    if(reader.GetFieldType(iTemp) == typeof(int))
                    {
                        retIntVal = reader.GetInt32(iTemp);
                    }
                    else if(reader.GetFieldType(iTemp) == typeof(short))
                    {
                        retIntVal = reader.GetInt16(iTemp);
                    }
                    else if (reader.GetFieldType(iTemp) == typeof(byte))
                    {
                        retIntVal = reader.GetByte(iTemp);
                    }
                    else
                    {
                        // Any other type, such as bigint or decimal, throws rather than being
                        // converted. The query methods above catch this and return their default.
                        throw new Exception("DataType of field " + fieldname + " seems not to be a 8, 16 or 32 bit integer.");
                    }
                }
            }

            return retIntVal;
        }

        /// <summary>
        /// Same lookup pattern as getIntFromReader, with bigint tried before the narrower integer
        /// types, so all four widen to long without loss.
        /// </summary>
        public static long getLongFromReader(SqlDataReader reader, string fieldname, long nullValue = 0)
        {
            long retIntVal = nullValue;

            int iTemp = -1;
            try
            {
                iTemp = reader.GetOrdinal(fieldname);
            }
            catch(Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if(iTemp >= 0)
            {
                if(!reader.IsDBNull(iTemp))
                {
                    if(reader.GetFieldType(iTemp) == typeof(long))
                    {
                        retIntVal = reader.GetInt64(iTemp);
                    }
                    else if(reader.GetFieldType(iTemp) == typeof(int))
                    {
                        retIntVal = reader.GetInt32(iTemp);
                    }
                    else if(reader.GetFieldType(iTemp) == typeof(short))
                    {
                        retIntVal = reader.GetInt16(iTemp);
                    }
                    else if (reader.GetFieldType(iTemp) == typeof(byte))
                    {
                        retIntVal = reader.GetByte(iTemp);
                    }
                    else
                    {
                        // Decimal, float and text columns end up here.
                        throw new Exception("DataType of field " + fieldname + " seems not to be an int.");
                    }
                }
            }

            return retIntVal;
        }

        /// <summary>
        /// Unlike the integer readers it does not throw for an unexpected type. A non-primitive
        /// type other than decimal, such as a string or DateTime, passes every branch and returns
        /// nullValue.
        /// </summary>
        public static double getFloatFromReader(SqlDataReader reader, string fieldname, double nullValue= 0.0)
        {
            double dTemp = nullValue;

            int iTemp = -1;
            try
            {
                iTemp = reader.GetOrdinal(fieldname);
            }
            catch(Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if(iTemp >= 0)
            {
                if(!reader.IsDBNull(iTemp))
                {
                    // The reader reports SQL float as Double, real as Single, and decimal, numeric
                    // and money as Decimal.
                    if (reader.GetFieldType(iTemp) == typeof(Double))
                    {
                        dTemp = reader.GetDouble(iTemp);
                    }
                    else if (reader.GetFieldType(iTemp) == typeof(float))
                    {
                        dTemp = reader.GetFloat(iTemp);
                    }
                    else if (reader.GetFieldType(iTemp) == typeof(Decimal))
                    {
                        // Types not matched so far drop to the IsPrimitive branch below. That
                        // branch covers the integer types and also bool, so a bit column yields 1
                        // or 0.
                        dTemp = Convert.ToDouble(reader.GetDecimal(iTemp));
                    }
                    else if (reader.GetFieldType(iTemp).IsPrimitive)
                    {
                        // integer columns
                        dTemp = Convert.ToDouble(reader.GetValue(iTemp));
                    }
                }
            }
            return dTemp;
        }

        /// <summary>
        /// Delegates entirely to getFloatFromReader, so it follows the same type rules and returns
        /// nullValue for an unsupported type.
        /// </summary>
        public static double getDoubleFromReader(SqlDataReader reader, string fieldname, double nullValue = 0.0)
        { // same as Float
            return getFloatFromReader(reader, fieldname, nullValue);
        }

        /// <summary>
        /// Reads with GetDecimal only and no type check, so the field must be reported as Decimal.
        /// Any other type throws InvalidCastException to the caller.
        /// </summary>
        public static decimal getDecimalFromReader(SqlDataReader reader, string fieldname, decimal nullValue= 0.0M)
        {
            decimal retDecVal = nullValue;

            int iTemp = -1;
            try
            {
                iTemp = reader.GetOrdinal(fieldname);
            }
            catch(Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if(iTemp >= 0)
            {
                if(!reader.IsDBNull(iTemp))
                {
                    retDecVal = reader.GetDecimal(iTemp);
                }
            }

            return retDecVal;
        }

        /// <summary>
        /// nullValue has no default here, so each caller chooses what a NULL or missing field
        /// returns: defValue in the query methods, DateTime.MinValue in the list method.
        /// </summary>
        public static DateTime getDateTimeFromReader(SqlDataReader reader, string fieldname, DateTime nullValue)
        {
            DateTime dt = nullValue;
            int iTemp = -1;
            try
            {
                iTemp = reader.GetOrdinal(fieldname);
            }
            catch(Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }
            if(iTemp >= 0)
            {
                if(!reader.IsDBNull(iTemp))
                {
                    // GetDateTime reads date, datetime, datetime2 and smalldatetime columns.
                    // datetimeoffset or text columns throw.
                    dt = reader.GetDateTime(iTemp);
                }
            }
            return dt;
        }
        #endregion

        #region MSSQL Stuff
        /// <summary>
        /// Wraps an identifier in square brackets for concatenated SQL, adding only the bracket
        /// that is missing. Orders becomes [Orders], [Orders] stays unchanged, and [Orders becomes
        /// [Orders].
        /// </summary>
        public static string fitMSSQLName(string name)
        {
            // stripping spaces
            string retStr = name.Trim();

            // A null name throws at Trim. An empty or all-blank name skips both checks and comes
            // back as an empty string.
            if (retStr.Length >= 1)
            {
                if (retStr.Left(1) != "[") retStr = "[" + retStr;
            }
            // Length is read again after the opening bracket is added, so a one-letter name x
            // first becomes [x and then [x]. Only a lone [ is left without a closing bracket.
            if (retStr.Length > 1)
            {
                if (retStr.Right(1) != "]") retStr += "]";
            }
            return retStr;
        }//fitMSSQLName


        /// <summary>
        /// Shared by every method in the class and named after SWUtilDB through the declaring type
        /// of the static initializer. As a static field initializer it is set before any static
        /// method uses it.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }//SWUtilDB
}
