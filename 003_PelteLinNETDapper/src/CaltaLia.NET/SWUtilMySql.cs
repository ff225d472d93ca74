using System;
using System.Collections.Generic;

using System.Text;

using System.Data;
using System.Globalization;

using log4net;
using System.Reflection;

using MySql.Data.MySqlClient;

namespace CaltaLia.NET
{
    public class SWUtilMySql
    {
        // instantiate the logger
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This class only holds static helpers; instances should not be created.
        /// </summary>
        public SWUtilMySql()
        {
        }

        public static string getStringByQuery(string connectionStr, string sql, string field, string defValue)
        { 
            string ret = defValue;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                { 
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();

                        if (reader.Read())
                        {
                            int indField = reader.GetOrdinal(field);

                            if (reader.IsDBNull(indField))
                            {
                                ret = "";
                            }
                            else
                            {
                                ret = reader.GetString(reader.GetOrdinal(field));
                            }
                        }
                        else
                        {
                            ret = defValue;
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting string value", ex);
                log.Error("Failed query is " + sql);
            }

            return ret;
        }


        /// <summary>
        /// get a string value 
        /// </summary>
        /// <param name="cmd"> command already prepared</param>
        /// <param name="field"> fieldname for which value should be delivered</param>
        /// <param name="defValue"> default value in case of no rows or db null</param>
        /// <returns>delivered string value</returns>
        /// <remarks> connection of command must be prepared outside</remarks>
        public static string getStringByQuery(MySqlCommand cmd, string field, string defValue)
        {
            // re-use value
            string ret = defValue;

            try
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {

                    if (reader.HasRows)
                    {

                        if (reader.Read())
                        {
                            int indField = reader.GetOrdinal(field);

                            if (reader.IsDBNull(indField))
                            {
                                ret = "";
                            }
                            else
                            {

                                ret = reader.GetString(reader.GetOrdinal(field));
                            }
                        }
                        else
                        {
                            ret = defValue;
                        }
                    }

                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting string value", ex);
            }

            return ret;
        }


        ///  <summary>
        /// Get a list of strings for the delivered query (limit by maxRows : 0 = unlimited)
        ///  </summary>
        public static List<string> getStringsByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<string> strList = new List<string>();

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        int rowcount = 0;

                        MySqlDataReader reader = cmd.ExecuteReader();
                        while ((maxRows == 0 || rowcount < maxRows) && reader.Read())
                        {
                            rowcount++;

                            int indValue = reader.GetOrdinal(field);

                            if (!reader.IsDBNull(indValue))
                            {
                                strList.Add(getStringFromReader(reader, field));
                            }
                            else if (!ignoreNulls) // DB value is null
                            {
                                strList.Add("");
                            }

                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting strings", ex);
            }

            return strList;
        }


        /// <summary>
        /// get one integer value from database
        /// </summary>
        /// <param name="connectionStr">connectionstring to sql server</param>
        /// <param name="sql">sql select query</param>
        /// <param name="field">requested field</param>
        /// <param name="defValue"> default value if value can not be found</param>
        /// <returns>integer value</returns>
        public static int getIntegerByQuery(string connectionStr, string sql, string field, int defValue = 0)
        {
            int ret = defValue;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                { 
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();

                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                ret = getIntFromReader(reader, field, defValue);
                            }

                        }
                        else
                        {
                            ret = defValue;
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting integer value", ex);
            }

            return ret;
        }


        /// <summary>
        /// get an integer value 
        /// </summary>
        /// <param name="cmd"> command already prepared</param>
        /// <param name="field"> fieldname for which value should be delivered</param>
        /// <param name="defValue"> default value in cae of no rows or db null</param>
        /// <returns>delivered integer value</returns>
        /// <remarks> connection of command must be prepared outside</remarks>
        public static int getIntegerByQuery(MySqlCommand cmd, string field, int defValue)
        {
            // re-use value
            int ret = defValue;

            try
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {

                    if (reader.HasRows)
                    {

                        if (reader.Read())
                        {
                            ret = getIntFromReader(reader, field, defValue);
                        }
                    }
                    else
                    {
                        ret = defValue;
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting integer value", ex);
            }

            return ret;
        }


        /// <summary>
        /// Get a list of integers for the delivered query (limit by maxRows : 0 = unlimited)
        /// </summary>
        public static List<int> getIntegersByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<int> intList = new List<int>();
            
            // iterate over query and fill values in list
            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        int rowcount = 0;

                        MySqlDataReader reader = cmd.ExecuteReader();
                        while ((maxRows == 0 || rowcount < maxRows) && reader.Read())
                        {
                            rowcount++;
                            
                            int indValue = reader.GetOrdinal(field);

                            if (!reader.IsDBNull(indValue))
                            {
                                intList.Add(reader.GetInt32(reader.GetOrdinal(field)));
                            }
                            else if (!ignoreNulls)
                            {
                                intList.Add(0);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting integers", ex);
            }

            return intList;
        }


        /// <summary>
        /// get one long integer value from database
        /// </summary>
        /// <param name="connectionStr">connectionstring to sql server</param>
        /// <param name="sql">sql select query</param>
        /// <param name="field">requested field</param>
        /// <param name="defValue"> default value if value can not be found</param>
        /// <returns>long integer value</returns>
        public static long getLongByQuery(string connectionStr, string sql, string field, long defValue)
        {
            long ret = defValue;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                { 
                    throw new Exception("No connection string delivered");
                }

                // same procedure as every time
                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();

                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                ret = getLongFromReader(reader, field, defValue);
                            }
                        }
                        else
                        {
                            ret = defValue;
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting long integer value", ex);
            }

            return ret;
        }


        /// <summary>
        /// get an long integer value 
        /// </summary>
        /// <param name="cmd"> command already prepared</param>
        /// <param name="field"> fieldname for which value should be delivered</param>
        /// <param name="defValue"> default value in cae of no rows or db null</param>
        /// <returns>delivered long integer value</returns>
        /// <remarks> connection of command must be prepared outside</remarks>
        public static long getLongByQuery(MySqlCommand cmd, string field, long defValue)
        {
            // re-use value
            long ret = defValue;

            try
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {

                    if (reader.HasRows)
                    {

                        if (reader.Read())
                        {
                            ret = getLongFromReader(reader, field, defValue);
                        }
                    }
                    else
                    {
                        ret = defValue;
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting long value", ex);
            }

            return ret;
        }



        /// <summary>
        /// Get a list of longs for the delivered query (limit by maxRows : 0 = unlimited)
        /// </summary>
        public static List<long> getLongsByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<long> longList = new List<long>();

            // iterate over query and fill values in list
            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        int rowcount = 0;

                        MySqlDataReader reader = cmd.ExecuteReader();
                        while ((maxRows == 0 || rowcount < maxRows) && reader.Read())
                        {
                            rowcount++;

                            int indValue = reader.GetOrdinal(field);

                            if (!reader.IsDBNull(indValue))
                            {
                                longList.Add(getLongFromReader(reader, field));
                            }
                            else if (!ignoreNulls)
                            {
                                longList.Add(0);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting longs", ex);
            }

            return longList;
        }


        /// <summary>
        /// get one DateTime value from database
        /// </summary>
        /// <param name="connectionStr">connectionstring to sql server</param>
        /// <param name="sql">sql select query</param>
        /// <param name="field">requested field</param>
        /// <param name="defValue"> default value if value can not be found</param>
        /// <returns>DateTime value</returns>
        public static DateTime getDateTimeByQuery(string connectionStr, string sql, string field, DateTime defValue)
        {
            DateTime ret = defValue;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();

                        if (reader.HasRows)
                        {
                            if (reader.Read())
                            {
                                ret = getDateTimeFromReader(reader, field, defValue);
                            }
                        }
                        else
                        {
                            ret = defValue;
                        }

                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting DateTime value", ex);
            }

            return ret;
        }


        /// <summary>
        /// get an DateTime value 
        /// </summary>
        /// <param name="cmd"> command already prepared</param>
        /// <param name="field"> fieldname for which value should be delivered</param>
        /// <param name="defValue"> default value in cae of no rows or db null</param>
        /// <returns>delivered DateTime value</returns>
        /// <remarks> connection of command must be prepared outside</remarks>
        public static DateTime getDateTimeByQuery(MySqlCommand cmd, string field, DateTime defValue)
        {
            // re-use value
            DateTime ret = defValue;

            try
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {

                    if (reader.HasRows)
                    {

                        if (reader.Read())
                        {
                            ret = getDateTimeFromReader(reader, field, defValue);
                        }
                    }
                    else
                    {
                        ret = defValue;
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting DateTime value", ex);
            }

            return ret;
        }


        /// <summary>
        /// Get a list of DateTimes for the delivered query (limit by maxRows : 0 = unlimited)
        /// </summary>
        public static List<DateTime> getDateTimesByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<DateTime> dtList = new List<DateTime>();

            // iterate over query and fill values in list
            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        int rowcount = 0;

                        MySqlDataReader reader = cmd.ExecuteReader();
                        while ((maxRows == 0 || rowcount < maxRows) && reader.Read())
                        {
                            rowcount++;

                            int indValue = reader.GetOrdinal(field);

                            if (!reader.IsDBNull(indValue))
                            {
                                dtList.Add(getDateTimeFromReader(reader, field, DateTime.MinValue));
                            }
                            else if (!ignoreNulls)
                            {
                                dtList.Add(DateTime.MinValue);
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting DateTimes", ex);
            }

            return dtList;
        }


        /// <summary>
        /// get one double precision floating value out of query
        /// </summary>
        /// <param name="connectionStr">connection to sql server</param>
        /// <param name="sql">query</param>
        /// <param name="field"> desired field</param>
        /// <param name="defValue"> default value if value can not be retrieved</param>
        /// <returns> parsed float value</returns>
        public static double getDoubleByQuery(string connectionStr, string sql, string field, double defValue)
        {
            double ret = defValue;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();

                        if (reader.HasRows)
                        {

                            if (reader.Read())
                            {
                                ret = getFloatFromReader(reader, field, defValue);

                            }
                        }
                        else
                        {
                            ret = defValue;
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting Double value", ex);
            }

            return ret;
        }


        /// <summary>
        /// get an Double value 
        /// </summary>
        /// <param name="cmd"> command already prepared</param>
        /// <param name="field"> fieldname for which value should be delivered</param>
        /// <param name="defValue"> default value in cae of no rows or db null</param>
        /// <returns>delivered Double value</returns>
        /// <remarks> connection of command must be prepared outside</remarks>
        public static double getDoubleByQuery(MySqlCommand cmd, string field, double defValue)
        {
            // re-use value
            double ret = defValue;

            try
            {
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {

                    if (reader.HasRows)
                    {

                        if (reader.Read())
                        {
                            ret = getFloatFromReader(reader, field, defValue);

                        }
                    }
                    else
                    {
                        ret = defValue;
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting Double value", ex);
            }

            return ret;
        }



        /// <summary>
        /// Get a list of Doubles for the delivered query (limit by maxRows : 0 = unlimited)
        /// </summary>
        public static List<double> getDoublesByQuery(string connectionStr, string sql, string field, int maxRows, bool ignoreNulls = true)
        {
            List<double> floatList = new List<double>();

            // iterate over query and fill values in list
            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        int rowcount = 0;

                        MySqlDataReader reader = cmd.ExecuteReader();
                        while ((maxRows == 0 || rowcount < maxRows) && reader.Read())
                        {
                            rowcount++;

                            int indValue = reader.GetOrdinal(field);

                            if (!reader.IsDBNull(indValue)) // value is not null in DB
                            {
                                floatList.Add(getFloatFromReader(reader, field));
                            }
                            else if (!ignoreNulls)
                            {
                                floatList.Add(0);
                            }

                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting Doubles", ex);
            }

            return floatList;
        }


        /// <summary>
        /// execute an insert query and return the id of the new record
        /// </summary>
        /// <param name="connectionStr">connection to database</param>
        /// <param name="sql">insert query</param>
        /// <returns>id of new record</returns>
        public static int execInsertAndGetID(string connectionStr, string sql)
        {
            int returnID = -1;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                { // its not allowd to work without database connection string
                    throw new Exception("No connection string delivered");
                }

                // create select in line
                if (sql != null && !sql.TrimEnd().EndsWith(";"))
                {
                    sql += ";";
                }

                sql += " SELECT  LAST_INSERT_ID() AS id;";

                // we do not have transactions here!
                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        cn.Open();
                        Object returnObj = cmd.ExecuteScalar();
                        if (returnObj != null)
                        {
                            returnID = Convert.ToInt32(returnObj);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error executing insert Query", ex);
                log.Error("Failed query is " + sql);
            }

            return returnID;
        }


        /// <summary>
        /// exec insert, update or delete query in a certain database
        /// </summary>
        /// <param name="connectionStr">connection to database</param>
        /// <param name="sql"> the sql query</param>
        /// <returns>number of affected rows, -1 on error</returns>
        public static int execQuery(string connectionStr, string sql)
        {
            int ret = -1;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                { // its not allowd to work without database connection string
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        cn.Open();
                        ret = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error executing Query", ex);
                log.Error("Failed query is " + sql);
            }

            return ret;

        }

        /// <summary>
        /// exec prepared query in a certain database
        /// </summary>
        /// <param name="connectionStr">connection to database</param>
        /// <param name="cmd"> the sql command object with preapred statement is being used</param>
        /// <returns>number of affected rows, -1 on error</returns>
        public static int execQuery(string connectionStr, MySqlCommand cmd)
        {
            int ret = -1;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                { // its not allowd to work without database connection string
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {

                    cmd.Connection = cn;
                    cn.Open();
                    ret = cmd.ExecuteNonQuery();
                }

            }
            catch (Exception ex)
            {
                log.Error("Error executing Query", ex);
                log.Error("Failed query is " + cmd.CommandText);
            }

            return ret;

        }


        /// <summary>
        /// exec insert, update or delete query using a existing connection
        /// </summary>
        /// <param name="con">existing sql connection</param>
        /// <param name="sql">sql to be executed</param>
        /// <returns> query result</returns>
        public static int execQuery(MySqlConnection con, string sql)
        {
            int ret = -1;

            try
            {
                if (con == null)
                {
                    throw new Exception("No connection delivered");
                }

                if (con.State != ConnectionState.Open)
                {
                    throw new Exception("Connection is not open");
                }

                using (MySqlCommand cmd = new MySqlCommand(sql, con))
                {
                    ret = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                log.Error("Error executing Query", ex);
                log.Error("Failed query is " + sql);
            }

            return ret;


        }


        /// <summary>
        /// exec insert, update or delete query using a existing connection
        /// </summary>
        /// <param name="con">existing sql connection</param>
        /// <param name="trans">transaction the query runs in</param>
        /// <param name="sql">sql to be executed</param>
        /// <returns> query result</returns>
        public static int execQuery(MySqlConnection con, MySqlTransaction trans, string sql)
        {
            int ret = -1;

            try
            {
                if (con == null)
                {
                    throw new Exception("No connection delivered");
                }

                if (con.State != ConnectionState.Open)
                {
                    throw new Exception("Connection is not open");
                }

                using (MySqlCommand cmd = new MySqlCommand(sql, con, trans))
                {
                    ret = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error executing Query in transaction {0}", sql), ex);
            }

            return ret;
        }


        /// <summary>
        /// transform a string into an usable Sql-String
        /// </summary>
        /// <param name="s"> source string</param>
        /// <returns> string quoted by ', backslashes doubled and single quotes inside replaced by two single quotes.</returns>
        public static string asSQLString(string s)
        {
            string escaped = s.Replace("\\", "\\\\").Replace("'", "''");
            return "'" + escaped + "'";
        }

        /// <summary>
        /// transform string into SQL-string with maximum length
        /// </summary>
        public static string asSQLString(string s, int len)
        {
            string escaped = s.Replace("\\", "\\\\").Replace("'", "''");

            if (escaped.Length > len)
            {
                escaped = escaped.Substring(0, len);
                // never leave a dangling escape character at the end
                while (escaped.EndsWith("\\") && (escaped.Length - escaped.TrimEnd('\\').Length) % 2 == 1)
                {
                    escaped = escaped.Substring(0, escaped.Length - 1);
                }
                int quotes = escaped.Length - escaped.TrimEnd('\'').Length;
                if (quotes % 2 == 1)
                {
                    escaped = escaped.Substring(0, escaped.Length - 1);
                }
            }

            return "'" + escaped + "'";
        }


        /// <summary>
        /// transform a double value to a usable sql string
        /// </summary>
        /// <param name="d"> source double</param>
        /// <returns> string with english decimal point (all languages where tested on server, but not on client)</returns>
        public static string asSQLFloat(double d)
        {
            return d.ToString("G", new CultureInfo("en-us"));
        }

        /// <summary>
        /// transform DateTime to a usable Sql-date-String with leading and tailing ' ... year 4 digit, other 2 digit and a leading 0 if needed
        /// </summary>
        /// <param name="dt"> DateTime source</param>
        /// <returns>date string quoted by '</returns>
        public static string asSQLDateString(DateTime dt)
        {
            return string.Format("'{0}-{1}-{2}'", dt.Year.ToString("D4"), dt.Month.ToString("D2"), dt.Day.ToString("D2"));
        }

        /// <summary>
        /// transform DateTime to a usable Sql-DateTime-String with leading and tailing ' ... 
        /// </summary>
        /// <param name="dt"> DateTime source</param>
        /// <returns>string quoted by '</returns>
        public static string asSQLDateTimeString(DateTime dt)
        {
            // Add time inside apostrophes
            return string.Format("'{0}-{1}-{2} {3}:{4}:{5}'",
                dt.Year.ToString("D4"), dt.Month.ToString("D2"), dt.Day.ToString("D2"),
                dt.Hour.ToString("D2"), dt.Minute.ToString("D2"), dt.Second.ToString("D2"));
        }

        /// <summary>
        /// transforms a date string to an sql date string
        /// </summary>
        /// <param name="dateStr">ISO 8601 encoded date string</param>
        /// <returns>sql statement inside quotes</returns>
        public static string asSQLDateinQuery(string dateStr)
        {
            string ret = "";
            if (string.IsNullOrEmpty(dateStr))
            {
                ret = "NULL";
            }
            else
            {
                DateTime dt = SWUtil.getDateTimeFromISOString(dateStr);
                if (dt == DateTime.MinValue)
                {
                    ret = "NULL";
                }
                else
                {
                    ret = asSQLDateString(dt);
                }
            }

            return ret;
        }

        /// <summary>
        /// check if a record exists with the delivered sql.
        /// </summary>
        /// <param name="connectionStr"> the connection string to db</param>
        /// <param name="sql"> command string </param>
        /// <returns>true if a record was found</returns>
        public static bool existsRecord(string connectionStr, string sql)
        {
            bool ret = false;

            try
            {
                if (string.IsNullOrEmpty(connectionStr))
                {
                    throw new Exception("No connection string delivered");
                }

                using (MySqlConnection cn = new MySqlConnection(connectionStr))
                {
                    cn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, cn))
                    {
                        MySqlDataReader reader = cmd.ExecuteReader();

                        if (reader.HasRows)
                        {
                            ret = reader.Read();
                        }
                        else
                        {
                            ret = false;
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("existsRecord failed", ex);
                log.Error("Failed query is " + sql);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// check if a record exists with the delivered prepared sql command
        /// </summary>
        /// <param name="cmd"> command ready connected by connection and prepared</param>
        /// <remarks> connection of command must be prepared outside</remarks>
        /// <returns>true if one or more records were found</returns>
        public static bool existsRecord(MySqlCommand cmd)
        {
            bool ret = false;

            try
            {
                MySqlDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    ret = reader.Read();
                }
                else
                {
                    ret = false;
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                log.Error("existsRecord failed", ex);
                log.Error("Failed query is " + cmd.CommandText);
                ret = false;
            }

            return ret;
        }


        /// <summary>
        /// check if an index exists for a delivered table
        /// </summary>
        /// <param name="cmd">sql command with prepared and active connection</param>
        /// <param name="theTablename">name of table</param>
        /// <param name="theIndexname">name of index</param>
        /// <returns>true if exists</returns>
        /// <remarks> connection of command must be prepared outside</remarks>
        public static bool existsIndex(MySqlCommand cmd, string theTablename, string theIndexname)
        {
            bool ret = false;
            object OBJ = null;
            string strOBJ = "";

            cmd.CommandText = "\r\nSELECT index_name FROM information_schema.statistics \r\nWHERE table_name = @tableName" +
                              " \r\nAND index_name = @indexName AND table_schema = DATABASE()";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tableName", theTablename ?? "");
            cmd.Parameters.AddWithValue("@indexName", theIndexname ?? "");
            OBJ = cmd.ExecuteScalar();

            if (OBJ == null)
            {
                strOBJ = "";
            }
            else
            {
                strOBJ = OBJ.ToString();
            }

            if (strOBJ.Equals(""))
            {
                ret = false;
            }
            else
            {
                ret = true;
            }

            return ret;
        }


        /// <summary>
        /// check if foreign key / constraint exists
        /// </summary>
        /// <param name="cmd">sql command with prepared and active connection</param>
        /// <param name="constraintname">name of constraint</param>
        /// <returns>true if exists</returns>
        public static bool existsConstraint(MySqlCommand cmd, string constraintname)
        {
            if (string.IsNullOrEmpty(constraintname))
            {
                throw new Exception("Constraint name isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_NAME = @constraintName";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@constraintName", constraintname);
            object OBJ = cmd.ExecuteScalar();
            return (OBJ != null && OBJ.ToString() != String.Empty);
        }


        /// <summary>
        /// check if a table exists within a database
        /// </summary>
        /// <param name="cmd">sql command with prepared and active connection</param>
        /// <param name="tablename">the name of the table</param>
        /// <returns>true if exists</returns>
        public static bool existsTable(MySqlCommand cmd, string tablename)
        {
            if (string.IsNullOrEmpty(tablename))
            {
                throw new Exception("Table name isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName AND TABLE_SCHEMA = DATABASE()";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tableName", tablename);
            object OBJ = cmd.ExecuteScalar();
            return (OBJ != null && OBJ.ToString() != String.Empty);
        }


        /// <summary>
        /// check if a field exists within a table of a database
        /// </summary>
        /// <param name="cmd">sql command with prepared and active connection</param>
        /// <param name="tablename">the name of the table</param>
        /// <param name="fieldname">the name of the field</param>
        /// <returns>true if exists</returns>
        public static bool existsField(MySqlCommand cmd, string tablename, string fieldname)
        {
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname))
            {
                throw new Exception("Table or field name isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName AND  COLUMN_NAME = @columnName AND TABLE_SCHEMA = DATABASE()";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@tableName", tablename);
            cmd.Parameters.AddWithValue("@columnName", fieldname);
            object OBJ = cmd.ExecuteScalar();
            return (OBJ != null && OBJ.ToString() != String.Empty);
        }


        /// <summary>
        /// check if a data element exists within a table of a database
        /// </summary>
        /// <param name="cmd">sql command with prepared and active connection</param>
        /// <param name="tablename">the name of the table</param>
        /// <param name="fieldname">the name of the field</param>
        /// <param name="data">data to be checked</param>
        /// <returns>true if exists</returns>
        public static bool existsData(MySqlCommand cmd, string tablename, string fieldname, string data)
        {
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname) || string.IsNullOrEmpty(data))
            {
                throw new Exception("Table name, field name or data isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM " + SWUtilMySql.fitMySqlName(tablename) + " WHERE " +
                SWUtilMySql.fitMySqlName(fieldname) + " = @data";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@data", data);

            object OBJ = cmd.ExecuteScalar();
            return (OBJ != null && OBJ.ToString() != String.Empty);
        }


        /// <summary>
        /// check if a data element exists within a table of a database
        /// </summary>
        /// <param name="cmd">sql command with prepared and active connection</param>
        /// <param name="tablename">the name of the table</param>
        /// <param name="fieldname1">the name of the field</param>
        /// <param name="data1">data to be checked</param>
        /// <param name="fieldname2">the name of the second field</param>
        /// <param name="data2">second data to be checked</param>
        /// <returns>true if exists</returns>
        public static bool existsData(MySqlCommand cmd, string tablename, string fieldname1, string data1, string fieldname2, string data2)
        {
            if (string.IsNullOrEmpty(tablename) || string.IsNullOrEmpty(fieldname1) || string.IsNullOrEmpty(data1) || string.IsNullOrEmpty(fieldname2) || string.IsNullOrEmpty(data2))
            {
                throw new Exception("Table name, field name or data isn't specified!");
            }

            cmd.CommandText = "SELECT * FROM " + SWUtilMySql.fitMySqlName(tablename) + " WHERE " +
                SWUtilMySql.fitMySqlName(fieldname1) + " = @data1 AND " + SWUtilMySql.fitMySqlName(fieldname2) + " = @data2";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@data1", data1);
            cmd.Parameters.AddWithValue("@data2", data2);

            object OBJ = cmd.ExecuteScalar();
            return (OBJ != null && OBJ.ToString() != String.Empty);
        }
        

        /// <summary>
        /// get a string value from a field 
        /// </summary>
        /// <param name="reader">data reader in correct position</param>
        /// <param name="fieldname">name of the field</param>
        /// <param name="nullValue">deliver this value in case of nulls in db</param>
        /// <returns> the value as string</returns>
        public static string getStringFromReader(MySqlDataReader reader, string fieldname, string nullValue = "")
        {
            string ret = nullValue;

            int ind = -1;
            try
            {
                ind = reader.GetOrdinal(fieldname);
            }
            catch (Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if (ind >= 0 && !reader.IsDBNull(ind))
            {
                ret = reader.GetString(ind);
            }

            return ret;

        }

        /// <summary>
        /// get a integer value from a field 
        /// </summary>
        /// <param name="reader">data reader in correct position</param>
        /// <param name="fieldname">name of the field</param>
        /// <param name="nullValue">deliver this value in case of nulls in db</param>
        /// <returns> the value as integer</returns>
        public static int getIntFromReader(MySqlDataReader reader, string fieldname, int nullValue = 0)
        {
            int ret = nullValue;

            int ind = -1;
            try
            {
                ind = reader.GetOrdinal(fieldname);
            }
            catch (Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if (ind >= 0 && !reader.IsDBNull(ind))
            {
                if (reader.GetFieldType(ind) == typeof(int))
                {
                    ret = reader.GetInt32(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(Int16))
                {
                    ret = reader.GetInt16(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(byte))
                {
                    ret = reader.GetByte(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(sbyte))
                {
                    ret = reader.GetSByte(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(ushort))
                {
                    ret = reader.GetUInt16(ind);
                }
                else
                {
                    throw new Exception("DataType of field " + fieldname + " seems not to be a 8, 16 or 32 bit integer.");
                }
            }

            return ret;

        }


        /// <summary>
        /// get a long integer value from a field 
        /// </summary>
        /// <param name="reader">data reader in correct position</param>
        /// <param name="fieldname">name of the field</param>
        /// <param name="nullValue">deliver this value in case of nulls in db</param>
        /// <returns> the value as long</returns>
        public static long getLongFromReader(MySqlDataReader reader, string fieldname, long nullValue = 0)
        {
            long ret = nullValue;

            int ind = -1;
            try
            {
                ind = reader.GetOrdinal(fieldname);
            }
            catch (Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if (ind >= 0 && !reader.IsDBNull(ind))
            {
                if (reader.GetFieldType(ind) == typeof(long))
                {
                    ret = reader.GetInt64(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(int))
                {
                    ret = reader.GetInt32(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(short))
                {
                    ret = reader.GetInt16(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(byte))
                {
                    ret = reader.GetByte(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(sbyte))
                {
                    ret = reader.GetSByte(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(ulong))
                {
                    ret = Convert.ToInt64(reader.GetUInt64(ind));
                }
                else if (reader.GetFieldType(ind) == typeof(uint))
                {
                    ret = reader.GetUInt32(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(ushort))
                {
                    ret = reader.GetUInt16(ind);
                }
                else
                {
                    throw new Exception(string.Format("DataType {1} of field {0} seems not to be an int.", fieldname, reader.GetFieldType(ind)));
                }
            }

            return ret;

        }


        /// <summary>
        /// get a double float value from a field 
        /// </summary>
        /// <param name="reader">data reader in correct position</param>
        /// <param name="fieldname">name of the field</param>
        /// <param name="nullValue">deliver this value in case of nulls in db</param>
        /// <returns> the value as double</returns>
        public static double getFloatFromReader(MySqlDataReader reader, string fieldname, double nullValue = 0)
        {
            double ret = nullValue;

            int ind = -1;
            try
            {
                ind = reader.GetOrdinal(fieldname);
            }
            catch (Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if (ind >= 0 && !reader.IsDBNull(ind))
            {

                if (reader.GetFieldType(ind) == typeof(double))
                {
                    ret = reader.GetDouble(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(float))
                {
                    ret = reader.GetFloat(ind);
                }
                else if (reader.GetFieldType(ind) == typeof(decimal))
                {
                    // decimals neeed to be converted to something more general
                    ret = Convert.ToDouble( reader.GetDecimal(ind));
                }
                else if (reader.GetFieldType(ind).IsPrimitive)
                {
                    // integer columns
                    ret = Convert.ToDouble(reader.GetValue(ind));
                }
            }

            return ret;

        }

        /// <summary>
        /// get a DateTime value from a field
        /// </summary>
        /// <param name="reader">data reader in correct position</param>
        /// <param name="fieldname">name of the field</param>
        /// <param name="nullValue">deliver this value in case of nulls in db and default for exceptions</param>
        /// <returns> the value as DateTime</returns>
        public static DateTime getDateTimeFromReader(MySqlDataReader reader, string fieldname, DateTime nullValue)
        {
            DateTime ret = nullValue;

            int ind = -1;

            try
            {
                ind = reader.GetOrdinal(fieldname);
            }
            catch (Exception ex)
            {
                log.Error("The fieldname '" + fieldname + "' does not exist in reader", ex);
            }

            if (ind >= 0 && !reader.IsDBNull(ind))
            {
                ret = reader.GetDateTime(ind);
            }

            return ret;

        }





        /// <summary>
        /// quote a dbname or table name
        /// </summary>
        /// <param name="name">name to be quoted</param>
        /// <returns>quoted sql name</returns>
        public static string fitMySqlName(string name)
        {
            return "`" + (name ?? "").Replace("`", "``") + "`";
        }

    }
}
