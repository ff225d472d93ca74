/*
 * Connects one MySQL table to the table-sync engine, acting as either the source or the target of
 * a sync run. buildStructureOfTable reads the table's columns into dbfields, with primary-key
 * columns first. The INSERT, UPDATE, DELETE and lookup builders all depend on that list, so it
 * must be filled before they run. On the source side, runSyncLoop reads each source row, asks the
 * target instance for its stored timestamp, and then inserts, updates or skips the row. The
 * optional local mirror table records which keys were synced and supports deletes. The control
 * field marks rows: inserts write 2, updates write 1, resetControlField writes 0, and the
 * no-argument deleteInTarget removes rows still at 0. CurrentPK is shared instance state: each
 * key-based builder overwrites it, and log messages read it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using PelteLin.NET;
using MySql.Data;
using MySql.Data.MySqlClient;
using CaltaLia.NET;

namespace ZalviLix.EventEngine.XTableSyncModules
{
    /// <summary>
    /// MySQL-specific SyncTable; the base class holds the connection string, table name, control
    /// and timestamp field names, the dbfields list and the local-mirror settings used throughout.
    /// </summary>
    public class SyncTableMySql : SyncTable
    {
        /// <summary>
        /// One static logger for the class, named after the declaring type found through
        /// reflection.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public SyncTableMySql(string connstr, string tablename,
                              string controlField,
                              string timestampField,
                              bool isSource, int noOfRecsToInform) :
            base(connstr, tablename, controlField, timestampField, isSource, noOfRecsToInform)
        {
            // dbtype feeds TableSyncConst.getDBTypeName in every log line that names the database
            // kind.
            this.dbtype = TableSyncConst.TS_DBType.MySql;
        }

        /// <summary>
        /// Builds dbfields in two passes and overlays catalog details. FillSchema supplies the
        /// primary-key columns, numbered 0..n-1, followed by the remaining columns.
        /// INFORMATION_SCHEMA.COLUMNS then overwrites each known column's type, length, precision,
        /// scale and order. Any exception is logged and turns the result into false, including the
        /// deliberate one for a table without a primary key; dbfields may then be left partly
        /// filled.
        /// </summary>
        public override Boolean buildStructureOfTable(string timestampfield)
        {
            Boolean OK = true;

            try
            {
                log.Debug(getLogPrefix() + @"Building Structure of " + TableSyncConst.getDBTypeName(dbtype) + @" table " + Tablename + "...");
                using (MySqlConnection con = new MySqlConnection(ConnectionString))
                {
                    con.Open();

                    DataTable schema = new DataTable();
                    // The always-false condition returns no rows, so FillSchema reads only column
                    // metadata and key information, without transferring data.
                    MySqlDataAdapter dataAdapter = new MySqlDataAdapter(@"SELECT * FROM " + SWUtilMySql.fitMySqlName(Tablename) + " WHERE 1 = 0", con);
                    dataAdapter.FillSchema(schema, SchemaType.Source);

                    #region Structure of table
                    // Clearing first lets the method be called again, as alterTargetTable does
                    // after adding columns, without duplicating entries.
                    dbfields.Clear();
                    Int32 i = 0;
                    // Primary-key columns are added first with IsPrimaryField set; the WHERE
                    // clauses built later follow this list order when numbering parameters.
                    foreach (DataColumn dc in schema.PrimaryKey)
                    {
                        SyncField sf = new SyncField(dc.ColumnName,
                                                     dc.DataType.ToString(),
                                                     dc.MaxLength,
                                                     true,
                                                     dc.AllowDBNull,
                                                     i);
                        dbfields.Add(sf);
                        i++;
                    }
                    // A table with no primary key cannot be addressed row by row, so this aborts
                    // the build; the catch below converts it into a false return.
                    if (i == 0)
                    {
                        throw new Exception("Table " + Tablename + " has no PRIMARY KEY");
                    }
                    foreach (DataColumn dc in schema.Columns)
                    {
                        // Primary-key columns are already in the list from the first loop, so only
                        // non-key columns are appended here, keeping the running index i
                        // continuous.
                        SyncField df = GetDBFieldByName(dc.ColumnName);
                        if (df == null)
                        {
                            df = new SyncField(dc.ColumnName,
                                               dc.DataType.ToString(),
                                               dc.MaxLength,
                                               false,
                                               dc.AllowDBNull,
                                               i);
                            dbfields.Add(df);
                            i++;
                        }
                    }

                    // DATABASE() limits the lookup to the schema of the current connection, so a
                    // table with the same name in another schema is not picked up.
                    using (var cmd = new MySqlCommand(@"
select COLUMN_NAME, DATA_TYPE, character_maximum_length, 
        is_nullable, ordinal_position, numeric_precision, numeric_scale 
FROM INFORMATION_SCHEMA.COLUMNS IC 
WHERE TABLE_NAME = @tablename AND TABLE_SCHEMA = DATABASE()", con))
                    {
                        // The table name goes in as a parameter here, whereas the SELECT above
                        // concatenates it after fitMySqlName.
                        cmd.Parameters.AddWithValue("@tablename", Tablename);
                        using (var sdr = cmd.ExecuteReader())
                        {
                            while (sdr.Read())
                            {
                                String fieldName = SWUtilMySql.getStringFromReader(sdr, @"COLUMN_NAME", "");
                                SyncField df = GetDBFieldByName(fieldName);
                                if (df != null)
                                {
                                    // The .NET type name stored by the first pass is replaced with
                                    // a normalized MySQL type name; for example, "double" becomes
                                    // "FLOAT".
                                    df.FieldType = getNormalizedFieldType(SWUtilMySql.getStringFromReader(sdr, "DATA_TYPE", ""));
                                    // -1 is the default passed to the reader helper, the value
                                    // MaxLength takes when this column yields no length, as with
                                    // numeric types.
                                    df.MaxLength = SWUtilMySql.getLongFromReader(sdr, @"character_maximum_length", -1);
                                    df.Precision = Convert.ToInt32(SWUtilMySql.getLongFromReader(sdr, @"numeric_precision", -1));
                                    df.Scale = Convert.ToInt32(SWUtilMySql.getLongFromReader(sdr, @"numeric_scale", -1));
                                    // Order switches from the running index i to the catalog's
                                    // ordinal_position, so key columns keep their list position
                                    // but report their real column position.
                                    df.Order = Convert.ToInt32(SWUtilMySql.getLongFromReader(sdr, @"ordinal_position", -1));
                                }
                                else
                                {
                                    // A catalog column that the schema pass did not return keeps
                                    // no SyncField; it is only logged and is then ignored by every
                                    // statement builder.
                                    log.Warn(getLogPrefix() + "Table " + Tablename + ": DBField for column " + fieldName + @" could not be found!");
                                }
                            }
                        }
                    }
                    #endregion

                    #region Timestamp
                    // The timestamp column is tagged with the pseudo type "#timestamp#",
                    // overriding the normalized type set above.
                    if (!String.IsNullOrEmpty(timestampfield))
                    {
                        SyncField df = GetDBFieldByName(timestampfield);
                        if (df != null)
                        {
                            df.FieldType = "#timestamp#";
                        }
                    }
                    #endregion
                }

                // Logs the finished field list, one line per field, as a readable record of what
                // the sync will use.
                log.Debug(String.Format(@"{0}--> Structure of {1} table {2} is:",
                                        getLogPrefix(), TableSyncConst.getDBTypeName(dbtype), Tablename));
                foreach (var sf in dbfields)
                {
                    // Columns printed in this order: order, name, type, NOT NULL, PK flag, length
                    // (blank when not positive), precision/scale.
                    log.Debug(String.Format(@"{0}   {6,-3}:{1,-32}: {2,-20} {3,-8} {4,-2} {5,-5} {7}/{8}",
                                            getLogPrefix(),
                                            sf.Fieldname,
                                            sf.FieldType,
                                            sf.AllowDBNull ? "" : "NOT NULL",
                                            sf.IsPrimaryField ? "PK" : "",
                                            sf.MaxLength > 0 ? sf.MaxLength.ToString() : "",
                                            sf.Order,
                                            sf.Precision,
                                            sf.Scale));
                }

            }
            catch (Exception e)
            {
                // Every failure in the build, including connection errors and the missing-key
                // exception, ends here and yields false.
                log.Error(getLogPrefix() + @"Error building structure for " + TableSyncConst.getDBTypeName(dbtype) + @" table " + Tablename, e);
                OK = false;
            }
            return OK;
        }

        /// <summary>
        /// Translates INFORMATION_SCHEMA DATA_TYPE names into the type names this module uses.
        /// Matching ignores case via ToUpper, but an unmatched name is returned exactly as given.
        /// For example, "mediumtext" becomes "longtext", "longblob" becomes "varbinary", and "int"
        /// stays "int".
        /// </summary>
        private string getNormalizedFieldType(string mysqlFieldtype)
        {
            string res = mysqlFieldtype;
            switch (mysqlFieldtype.ToUpper())
            {
                case "DOUBLE":
                    res = "FLOAT";
                    break;
                case "DDATETIME":
                    res = "DATETIME2";
                    break;
                case "TIMESTAMP":
                    res = "smalldatetime";
                    break;
                case "TINYTEXT":
                    res = "longtext";
                    break;
                case "TEXT":
                    res = "longtext";
                    break;
                case "MEDIUMTEXT":
                    res = "longtext";
                    break;
                case "TINYBLOB":
                    res = "varbinary";
                    break;
                case "BLOB":
                    res = "varbinary";
                    break;
                case "MEDIUMBLOB":
                    res = "varbinary";
                    break;
                case "LONGBLOB":
                    res = "varbinary";
                    break;
                default:
                    break;
            }
            return res;
        }
        /// <summary>
        /// Runs on the target instance and receives the source instance and its current reader row.
        /// When many changes are not expected, the full source row is fetched again with lookup1Row
        /// and used to build the insert; otherwise the loop reader's row is used directly. The
        /// columns in that loop reader come from getSelectFields(ExpectManyChanges). Returns true
        /// only when exactly one row is inserted.
        /// </summary>
        public override Boolean insertIntoTarget(DbDataReader dr, bool expectManyChanges, SyncTable stSrc)
        {
            Boolean OK = false;
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                con.Open();
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.Connection = con;
                    if (!expectManyChanges)
                    {
                        // lookup1Row opens its own connection with CloseConnection behavior, so
                        // disposing tdr below also closes that connection.
                        DbDataReader tdr = stSrc.lookup1Row(dr);
                        tdr.Read();
                        buildInsertCommand(cmd, tdr, stSrc);
                        tdr.Dispose();
                    }
                    else
                    {
                        buildInsertCommand(cmd, dr, stSrc);
                    }
                    // Exceptions from the command are not caught here; runSyncLoop's per-row catch
                    // counts them as errors.
                    OK = (cmd.ExecuteNonQuery() == 1);
                }
            }
            return OK;
        }

        /// <summary>
        /// Same flow as insertIntoTarget, but builds an UPDATE keyed on the primary key; true only
        /// when exactly one row matches and is reported as affected.
        /// </summary>
        public override Boolean updateInTarget(DbDataReader dr, bool expectManyChanges, SyncTable stSrc)
        {
            Boolean OK = false;
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                con.Open();
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.Connection = con;
                    if (!expectManyChanges)
                    {
                        DbDataReader tdr = stSrc.lookup1Row(dr);
                        tdr.Read();
                        buildUpdateCommand(cmd, tdr, stSrc);
                        tdr.Dispose();
                    }
                    else
                    {
                        buildUpdateCommand(cmd, dr, stSrc);
                    }
                    // MySQL's affected-row count for an UPDATE can be 0 when a matching row
                    // already holds the same values, which also makes the result false.
                    OK = (cmd.ExecuteNonQuery() == 1);
                }
            }
            return OK;
        }

        /// <summary>
        /// Called on the target to add columns that the source table has and this table lacks. When
        /// an ALTER is needed, expectManyChanges is forced to true through the ref parameter, and
        /// dbfields is rebuilt so the new columns join later statements. Exceptions thrown by
        /// getAlterStmtTo for key or nullability mismatches are not caught here.
        /// </summary>
        internal override Boolean alterTargetTable(SyncTable stSrc, ref Boolean expectManyChanges)
        {
            Boolean OK = true;
            // alter table (add all missing columns at other table)
            string alterStmt = getAlterStmtTo(stSrc);
            if (!String.IsNullOrEmpty(alterStmt))
            {
                expectManyChanges = true;
                // execQuery's result is read as success when it is zero or greater; a failed ALTER
                // is only logged, and the rebuild below still runs.
                if (SWUtilMySql.execQuery(this.ConnectionString, alterStmt) >= 0)
                {
                    log.Debug(getLogPrefix() + @"Modifying table " + Tablename + @" seems to have succeeded.");
                }
                else
                {
                    log.Warn(getLogPrefix() + @"Modifying table " + Tablename + @" seems to have failed!");
                }

                // Re-reading the structure after the ALTER is what makes newly added columns
                // appear in dbfields.
                Boolean structureBuilt = this.buildStructureOfTable(TimestampField);
                if (structureBuilt)
                {
                    log.Debug(getLogPrefix() + @"Analyzing " + TableSyncConst.getDBTypeName(dbtype) + " table " + Tablename + " succeeded.");
                }
                else
                {
                    log.Error(getLogPrefix() + @"Analyzing " + TableSyncConst.getDBTypeName(dbtype) + " table " + Tablename + " failed.");
                }
            }
            else
            {
                log.Debug(getLogPrefix() + @"Syncing " + Tablename + ": Target table " + Tablename + " does not have to be altered.");
            }

            return OK;
        }

        internal void buildUpdateCommand(MySqlCommand cmd, DbDataReader dr, SyncTable stSrc)
        {
            string q = @"UPDATE " + SWUtilMySql.fitMySqlName(Tablename) + @" SET ";
            string qFields = string.Empty;
            string qFilter = string.Empty;
            Int32 iParamname = 0;
            foreach (SyncField sf in dbfields)
            {
                if (sf.IsPrimaryField)
                {
                    // Every key column goes into the WHERE clause, joined with AND; its value
                    // comes from the reader column of the same name.
                    qFilter = StringExtensions.LocalAddIfNotEmpty(qFilter, SWUtilMySql.fitMySqlName(sf.Fieldname) + " = @param" + iParamname, " AND ");
                    cmd.Parameters.AddWithValue(@"param" + iParamname, dr[sf.Fieldname]);
                    iParamname++;
                }
                else
                {
                    if (sf.UseAtTarget)
                    {
                        // The control field is excluded from the copied columns because it is
                        // written once after the loop with a fixed value.
                        if (sf.Fieldname.ToLower() != this.ControlField.ToLower())
                        {
                            qFields = StringExtensions.LocalAddIfNotEmpty(qFields, SWUtilMySql.fitMySqlName(sf.Fieldname) + " = @param" + iParamname, ", ");
                            // The timestamp column is written as the source's formatted timestamp
                            // string, not the raw reader value, so later comparisons in
                            // runSyncLoop match that format.
                            if (sf.Fieldname.ToLower() == this.TimestampField.ToLower())
                            {
                                cmd.Parameters.AddWithValue("param" + iParamname, stSrc.getTimestampContent(dr));
                            }
                            else
                            {
                                cmd.Parameters.AddWithValue("param" + iParamname, dr[sf.Fieldname]);
                            }
                            iParamname++;
                        }
                        else
                        {
                            log.Debug(getLogPrefix() + @"Ignoring delete control field " + sf.Fieldname + @" for update at table " + Tablename + ".");
                        }
                    }
                    else
                    {
                        log.Debug(getLogPrefix() + @"Ignoring field " + sf.Fieldname + @" for update at table " + Tablename +
                                  @" due to it is not used at target.");
                    }
                }
            }
            // Setting the control field to 1 marks the row as touched in this run, so the later
            // delete of rows still at 0 spares it.
            if (!String.IsNullOrEmpty(ControlField))
            {
                qFields = StringExtensions.LocalAddIfNotEmpty(qFields, SWUtilMySql.fitMySqlName(ControlField) + " = @param" + iParamname, ", ");
                cmd.Parameters.AddWithValue(@"param" + iParamname, 1);
                iParamname++;
            }
            // Wrapping the key filter in parentheses keeps a multi-column key as a single
            // condition.
            q += qFields + @" WHERE (" + qFilter + @")";
            cmd.CommandText = q;
        }

        /// <summary>
        /// Returns true only if a connection can be opened; any exception is logged and yields
        /// false.
        /// </summary>
        internal override bool checkConnection()
        {
            Boolean OK = false;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    log.Debug(getLogPrefix() + @"Successfully opened connection to MySql Database " + conn.Database + ".");
                    OK = true;
                }
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + @"Error checking connection", e);
                OK = false;
            }
            return OK;
        }
        /// <summary>
        /// Same check, but also returns the connected database name through dbname, which stays
        /// unchanged when opening fails.
        /// </summary>
        internal override Boolean checkConnection(ref String dbname)
        {
            Boolean OK = false;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    dbname = conn.Database;
                }
                OK = true;
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + @"Error opening connection", e);
                OK = false;
            }
            return OK;
        }

        /// <summary>
        /// Returns a code with three cases: -3 on any exception, -1 when the target table does not
        /// exist, otherwise the row count. The count is run by getLongByQuery on its own
        /// connection, with -1 as its default.
        /// </summary>
        internal override Int64 checkConnectionAndGetNoOfRowsInTarget()
        {
            Int64 NoRows = -3;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    log.Debug(getLogPrefix() + @"Successfully opened connection to target Database " + conn.Database + ".");

                    Boolean existsTable = false;
                    using (MySqlCommand cmd = new MySqlCommand("", conn))
                    {
                        existsTable = SWUtilMySql.existsTable(cmd, this.Tablename);
                    }
                    if (existsTable)
                    {
                        NoRows = SWUtilMySql.getLongByQuery(this.ConnectionString,
                                                    @"SELECT COUNT(*) as ANZ FROM " + SWUtilMySql.fitMySqlName(this.Tablename), "ANZ", -1);
                    }
                    else
                    {
                        // -1 here signals a missing table, separate from the -3 error code, so
                        // callers can decide to create the table.
                        NoRows = -1;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(@"Error checking target table " + Tablename, e);
                NoRows = -3;
            }
            return NoRows;
        }
        /// <summary>
        /// Creates the table from getCreateStmt, which also marks every passed field as
        /// UseAtTarget. Success requires execQuery to return exactly 0, the affected-row count of a
        /// DDL statement. Exceptions from opening the connection are not caught here.
        /// </summary>
        internal override bool createTargetTable(List<SyncField> theFields)
        {
            Boolean OK = true;
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                string createtablestmt = getCreateStmt(theFields);
                if (SWUtilMySql.execQuery(conn, createtablestmt) == 0)
                {
                    OK = true;
                }
                else
                {
                    log.Error(String.Format("Error creating MySql Target Table with statement {0}", createtablestmt));
                    OK = false;
                }
            }
            return OK;
        }
        /// <summary>
        /// Deletes every target row whose control field is still 0, meaning neither insert (2) nor
        /// update (1) touched it during the run. Returns the deleted count, or -1 on an exception.
        /// </summary>
        internal override Int32 deleteInTarget()
        {
            Int32 affected = -1;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    affected = SWUtilMySql.execQuery(conn,
                                          @"DELETE FROM " + SWUtilMySql.fitMySqlName(Tablename) + @" WHERE " + SWUtilMySql.fitMySqlName(ControlField) + @" = 0");
                }
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + @" Error deleting", e);
                affected = -1;
            }
            return affected;
        }

        /// <summary>
        /// Deletes the single target row whose key matches the reader row; true only when exactly
        /// one row was removed.
        /// </summary>
        internal override Boolean deleteInTarget(DbDataReader dr)
        {
            bool OK = false;
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                using (var cmd = getDeleteCommand(conn, dr))
                {
                    OK = (cmd.ExecuteNonQuery() == 1);
                }
            }
            return OK;
        }

        /// <summary>
        /// Source-side delete pass for local-mirror mode. It first counts mirror rows with no
        /// matching filtered source row, then loops over them. For each one it deletes the row on
        /// the target and removes the key from the mirror. Per-row exceptions are logged and
        /// counted under "Errors" without stopping the loop. The result is true once the loop
        /// reader opens, false if the setup fails.
        /// </summary>
        internal override Boolean deletesFromLocalMirror(SyncTable stTarget, CounterItems cis)
        {
            bool OK = false;
            try
            {
                string qToDel = getQueryUsingLocalMirrorToDel(this.LocalMirrorTable.LocalMirrorTablename, this.WhereFilter, true);

                // The count query gets -1 as its default, and the 64-bit result is narrowed to int
                // for the counter.
                cis["ToDeleteLM"].value = (int)SWUtilMySql.getLongByQuery(this.ConnectionString,
                                              qToDel, "anz", -1);

                log.Debug(getLogPrefix() + @"There are " + cis["ToDeleteLM"].value +
                          " records that do not exists in the source table and will be deleted...");

                // Same query as the count but selecting m.*, so the reader exposes the mirror's
                // key columns under the source column names.
                String qToDelLoop = getQueryUsingLocalMirrorToDel(this.LocalMirrorTable.LocalMirrorTablename, this.WhereFilter, false);

                using (MySqlConnection con = new MySqlConnection(ConnectionString))
                {
                    con.Open();
                    using (var cmd = new MySqlCommand(qToDelLoop, con))
                    {
                        using (var ldr = cmd.ExecuteReader())
                        {
                            OK = true;
                            if (ldr.HasRows)
                            {
                                while (ldr.Read())
                                {
                                    try
                                    {
                                        cis["LoopedDelLM"].Inc();
                                        // The target delete reads key values from the mirror row,
                                        // which works because the mirror table was created with
                                        // the same key column names.
                                        bool bDel = stTarget.deleteInTarget(ldr);
                                        if (bDel) cis["DeletedOnTargetLM"].value++;
                                        // A second connection is opened for the mirror delete
                                        // because the first still has ldr open, and a MySQL
                                        // connection runs one command at a time while a reader is
                                        // active.
                                        using (MySqlConnection con2 = new MySqlConnection(ConnectionString))
                                        {
                                            con2.Open();
                                            using (var cmdDel = getDeleteLMCommand(con2, ldr))
                                            {
                                                // Adds the affected count rather than incrementing,
                                                // so a delete that matches nothing adds 0.
                                                cis["DeletedInLM"].value += cmdDel.ExecuteNonQuery();
                                            }
                                        }
                                        // Logs progress on every 50th processed row, showing the
                                        // key that getDeleteLMCommand last stored in CurrentPK.
                                        if ((cis["LoopedDelLM"].value % 50) == 0)
                                        {
                                            log.Debug(getLogPrefix() + "Now deleting row " + cis["LoopedDelLM"].value +
                                                      " with pk " + this.CurrentPK + "...");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // CurrentPK reflects the most recent key-based builder
                                        // that ran on this instance, which may belong to an
                                        // earlier row if the failure came before
                                        // getDeleteLMCommand.
                                        log.Error(getLogPrefix() + @"Error deleting row with pk " + this.CurrentPK, e);
                                        cis["Errors"].Inc();
                                    }
                                }
                            }
                            else
                            {
                                log.Debug(getLogPrefix() + "No rows found to delete ");
                            }
                            ldr.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + @"Error deleting from local mirror", e);
                OK = false;
            }
            return OK;
        }

        public MySqlCommand getDeleteCommand(MySqlConnection con, DbDataReader dr)
        {
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = con;
            this.CurrentPK = "";
            string q = string.Format("DELETE FROM {0} WHERE ",
                                   SWUtilMySql.fitMySqlName(this.Tablename));
            string qFilter = string.Empty;
            Int32 iParamname = 0;
            foreach (SyncField sf in dbfields)
            {
                if (sf.IsPrimaryField)
                {
                    qFilter = StringExtensions.LocalAddIfNotEmpty(qFilter, string.Format("{0} = @param{1}", SWUtilMySql.fitMySqlName(sf.Fieldname), iParamname), " AND ");

                    cmd.Parameters.AddWithValue(string.Format("param{0}", iParamname), dr[sf.Fieldname]);
                    this.CurrentPK = StringExtensions.LocalAddIfNotEmpty(this.CurrentPK, string.Format("{0}={1}", sf.Fieldname, dr[sf.Fieldname].ToString()), ",");
                    iParamname++;
                }
            }
            q += qFilter;
            cmd.CommandText = q;
            return cmd;
        }
        /// <summary>
        /// Same as getDeleteCommand, but targets the local mirror table, so a key removed from the
        /// source is also dropped from the mirror.
        /// </summary>
        public MySqlCommand getDeleteLMCommand(MySqlConnection con, DbDataReader dr)
        {
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = con;
            this.CurrentPK = "";
            string q = string.Format("DELETE FROM {0} WHERE ",
                                   SWUtilMySql.fitMySqlName(this.LocalMirrorTable.LocalMirrorTablename));
            string qFilter = string.Empty;
            Int32 iParamname = 0;
            foreach (SyncField sf in dbfields)
            {
                if (sf.IsPrimaryField)
                {
                    qFilter = StringExtensions.LocalAddIfNotEmpty(qFilter, string.Format("{0} = @param{1}", SWUtilMySql.fitMySqlName(sf.Fieldname), iParamname), " AND ");

                    cmd.Parameters.AddWithValue(string.Format("param{0}", iParamname), dr[sf.Fieldname]);
                    this.CurrentPK = StringExtensions.LocalAddIfNotEmpty(this.CurrentPK, string.Format("{0}={1}", sf.Fieldname, dr[sf.Fieldname].ToString()), ",");
                    iParamname++;
                }
            }
            q += qFilter;
            cmd.CommandText = q;
            return cmd;
        }

        /// <summary>
        /// Deletes by key from this table, or from aTablename when that is given, and returns the
        /// raw affected count, which may be 0. CurrentPK is updated as in the other key builders.
        /// </summary>
        internal override Int32 deleteWithPK(DbDataReader dr, String aTablename = "")
        {
            Int32 affected = 0;
            using (MySqlConnection con = new MySqlConnection(ConnectionString))
            {
                con.Open();
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.Connection = con;
                    this.CurrentPK = "";
                    string q = @"DELETE FROM ";
                    if (!String.IsNullOrEmpty(aTablename))
                    {
                        q += SWUtilMySql.fitMySqlName(aTablename);
                    }
                    else
                    {
                        q += SWUtilMySql.fitMySqlName(Tablename);
                    }

                    q += @" WHERE ";
                    string qFilter = string.Empty;
                    Int32 iParamname = 0;
                    foreach (SyncField sf in dbfields)
                    {
                        if (sf.IsPrimaryField)
                        {
                            qFilter = StringExtensions.LocalAddIfNotEmpty(qFilter, SWUtilMySql.fitMySqlName(sf.Fieldname) + " = @param" + iParamname, " AND ");

                            cmd.Parameters.AddWithValue(@"param" + iParamname, dr[sf.Fieldname]);
                            this.CurrentPK = StringExtensions.LocalAddIfNotEmpty(this.CurrentPK, sf.Fieldname + "=" + dr[sf.Fieldname].ToString(), ",");
                            iParamname++;
                        }
                    }
                    q += qFilter;
                    cmd.CommandText = q;
                    affected = cmd.ExecuteNonQuery();
                }
            }
            return affected;
        }
        /// <summary>
        /// Drops the table; execQuery's result is discarded, so the caller gets no success
        /// indication.
        /// </summary>
        internal override void dropTargetTable()
        {
            SWUtilMySql.execQuery(this.ConnectionString, @"DROP TABLE " + SWUtilMySql.fitMySqlName(this.Tablename));
        }
        /// <summary>
        /// Exposes this class's MySQL name quoting to the shared base-class logic.
        /// </summary>
        internal override string fitFieldname(string fieldname)
        {
            return SWUtilMySql.fitMySqlName(fieldname);
        }
        /// <summary>
        /// Builds the ALTER TABLE needed for this table to hold every column of otherdbtable, or
        /// returns an empty string. Missing non-key columns are added with the source's MySQL
        /// definition. A missing key column, or a shared column whose key or nullability flags
        /// differ, throws and asks for the target to be dropped. Column types of shared columns are
        /// not compared. Example: source id(PK), a, b against target id, a gives "ALTER TABLE t ADD
        /// COLUMN &lt;b definition&gt;" plus the control column if needed.
        /// </summary>
        internal override string getAlterStmtTo(SyncTable otherdbtable)
        {
            string alterStmt = string.Empty;
            Boolean handledControlFieldInFields = false;
            Int32 identicalFields = 0;
            foreach (SyncField sf in otherdbtable.DBFields)
            {
                SyncField df = this.GetDBFieldByName(sf.Fieldname);
                if (df == null)
                {
                    if (sf.IsPrimaryField)
                    {
                        throw new Exception(@"The Column " + sf.Fieldname +
                                                     @" of table " + Tablename + @" belongs to the PRIMARY KEY but does not exist in the target table. It can not be added. Please drop target table");
                    }

                    // The first missing column opens the statement; each later one is appended
                    // with ", ADD COLUMN", producing a single multi-column ALTER.
                    if (String.IsNullOrEmpty(alterStmt))
                    {
                        alterStmt += @"ALTER TABLE " + SWUtilMySql.fitMySqlName(Tablename) +
                                     @" ADD COLUMN " + sf.getColumnDefinitionForMySql();
                    }
                    else
                    {
                        alterStmt += @", ADD COLUMN " + sf.getColumnDefinitionForMySql();
                    }
                    // When the source itself has a column named like the control field and it is
                    // added above, the INTEGER control column must not be added a second time
                    // below.
                    if (!String.IsNullOrEmpty(this.ControlField) && (sf.Fieldname.ToLower() == this.ControlField.ToLower()))
                        handledControlFieldInFields = true;
                }
                else
                {
                    if (sf.IsPrimaryField != df.IsPrimaryField)
                    {
                        throw new Exception(@"The Column " + sf.Fieldname +
                                                     @" of table " + Tablename + @" is inconsistent regarding the PRIMARY KEY setting. Please drop target table");
                    }
                    if (sf.AllowDBNull != df.AllowDBNull)
                    {
                        throw new Exception(@"The Column " + sf.Fieldname +
                                                     @" of table " + Tablename + @" is inconsistent regarding the NOT NULL setting. Please drop target table");
                    }
                    // Counts columns present in both tables with matching key and null flags; used
                    // only for the log line.
                    identicalFields++;
                }
            }
            log.Debug(identicalFields + " columns exist and are identical in table " + Tablename + ".");

            // The control field must exist on the target for the insert/update marking; if neither
            // table supplies it, it is added as INTEGER.
            if (!String.IsNullOrEmpty(this.ControlField) && !handledControlFieldInFields)
            {
                SyncField sfCntrl = this.GetDBFieldByName(this.ControlField);
                if (sfCntrl == null)
                {
                    if (String.IsNullOrEmpty(alterStmt))
                    {
                        alterStmt += @"ALTER TABLE " + SWUtilMySql.fitMySqlName(Tablename);
                    }
                    else
                    {
                        alterStmt += @", ";
                    }
                    alterStmt += @"ADD COLUMN " + SWUtilMySql.fitMySqlName(ControlField) + @" INTEGER";
                }
                else
                {
                    // A key column cannot act as the control field, because the sync rewrites its
                    // value on every insert and update.
                    if (sfCntrl.IsPrimaryField)
                    {
                        throw new Exception("The PrimaryKey field " + sfCntrl.Fieldname +
                            " in table " + Tablename + " can not be used as DeleteControlField.");

                    }
                }
            }
            return alterStmt;
        }

        /// <summary>
        /// Builds the CREATE statement for the local mirror, based on this table's dbfields. It
        /// holds only the key columns plus LocalMirrorTS (the source timestamp at the last sync)
        /// and LastChanged. IF NOT EXISTS leaves an existing mirror untouched. The key column list
        /// ends with a comma, which separates it from the added columns.
        /// </summary>
        internal override string getCreateForLocalMirror(string localMirrorTablename)
        {
            string createtablestmt = @"CREATE TABLE IF NOT EXISTS " + SWUtilMySql.fitMySqlName(localMirrorTablename) + @"(";
            var pkfields = String.Empty;
            foreach (var sf in dbfields)
            {
                if (sf.IsPrimaryField)
                {
                    pkfields = StringExtensions.LocalAddIfNotEmpty(pkfields, SWUtilMySql.fitMySqlName(sf.Fieldname), ", ");
                    createtablestmt += sf.getColumnDefinitionForMySql() + ",";
                }
            }
            createtablestmt += SWUtilMySql.fitMySqlName("LocalMirrorTS") + " TIMESTAMP, ";
            createtablestmt += SWUtilMySql.fitMySqlName("LastChanged") + " DateTime, ";
            createtablestmt += @"PRIMARY KEY(" + pkfields + "))";

            log.Debug(getLogPrefix() + "Create Statement for local mirror table " + Tablename + " is " + createtablestmt);
            return createtablestmt;
        }

        /// <summary>
        /// Builds the CREATE TABLE statement for a target from the given field list, marking each
        /// field UseAtTarget as a side effect so later insert and update builders include it. The
        /// control column is checked against this instance's dbfields, not theFields, and is added
        /// as INTEGER when missing. A control field that is a key column throws.
        /// </summary>
        internal override string getCreateStmt(List<SyncField> theFields)
        {
            string createtablestmt = @"CREATE TABLE IF NOT EXISTS " + SWUtilMySql.fitMySqlName(Tablename) + @"(";
            var pkfields = String.Empty;
            foreach (var sf in theFields)
            {
                sf.UseAtTarget = true;
                if (sf.IsPrimaryField)
                {
                    pkfields = StringExtensions.LocalAddIfNotEmpty(pkfields, SWUtilMySql.fitMySqlName(sf.Fieldname), ", ");
                }
                // Each column definition is followed by a comma, so the PRIMARY KEY clause
                // appended last closes the list without an extra separator.
                createtablestmt += sf.getColumnDefinitionForMySql() + ",";
            }
            if (!String.IsNullOrEmpty(ControlField))
            {
                SyncField dbfCntrl = GetDBFieldByName(ControlField);
                if (dbfCntrl == null)
                {
                    createtablestmt += SWUtilMySql.fitMySqlName(ControlField) + " INTEGER, ";
                }
                else
                {
                    if (dbfCntrl.IsPrimaryField)
                    {
                        throw new Exception("The PrimaryKey field " + dbfCntrl.Fieldname + " can not be used as DeleteControlField.");
                    }
                }

            }
            createtablestmt += @"PRIMARY KEY(" + pkfields + "))";
            log.Debug(getLogPrefix() + "Create Table Statement for " + TableSyncConst.getDBTypeName(dbtype) + " table " + Tablename + " is " + createtablestmt);
            return createtablestmt;
        }

        /// <summary>
        /// Counts the source rows this run will process: the whole filtered table, or in mirror
        /// mode only new and changed rows. An exception is logged and leaves 0; getLongByQuery's
        /// own default is -1.
        /// </summary>
        internal override Int64 getNoOfSourceRowsToSync()
        {
            Int64 NoRows = 0;
            try
            {
                string q = "";
                if (!LocalMirrorTable.UseLocalMirror)
                {
                    q = @"SELECT  count(*) as anz FROM " + SWUtilMySql.fitMySqlName(Tablename) + " ";
                    if (!string.IsNullOrEmpty(WhereFilter))
                    {
                        q += getWhereFilterWithPrefix("", Tablename, WhereFilter);
                    }
                }
                else
                {
                    q = this.getQueryUsingLocalMirror(this.LocalMirrorTable.LocalMirrorTablename, this.WhereFilter, true);
                }
                NoRows = SWUtilMySql.getLongByQuery(ConnectionString,
                                            q, "anz", -1);
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + "Error getting no of source Rows to Sync", e);
            }
            return NoRows;
        }

        /// <summary>
        /// Returns the SELECT that runSyncLoop reads row by row; its column list comes from
        /// getSelectFields(ExpectManyChanges), which is why insert and update may need lookup1Row
        /// to get the full row.
        /// </summary>
        internal override string getQueryToLoopThroughSource()
        {
            string q = "";
            if (!LocalMirrorTable.UseLocalMirror)
            {
                string Fields = getSelectFields(this.ExpectManyChanges);
                q = @"SELECT " + Fields + " FROM " + SWUtilMySql.fitMySqlName(Tablename) + " ";
                if (!string.IsNullOrEmpty(WhereFilter))
                {
                    q += getWhereFilterWithPrefix("", Tablename, WhereFilter);
                }
            }
            else
            {
                q = this.getQueryUsingLocalMirror(this.LocalMirrorTable.LocalMirrorTablename, this.WhereFilter, false);
            }
            return q;
        }

        /// <summary>
        /// Selects source rows that are new or changed relative to the mirror. The first UNION
        /// branch finds keys missing from the mirror (the LEFT JOIN leaves the mirror key NULL).
        /// The second finds keys whose timestamp differs from the stored LocalMirrorTS. Joining
        /// that key set back to the table as q applies the WHERE filter and returns the count or
        /// full rows. An exception while building is logged and an empty string is returned.
        /// </summary>
        internal override string getQueryUsingLocalMirror(string localMirrorTable, string filter, bool onlyCount)
        {
            string q = "";
            try
            {
                q = string.Format(@"
SELECT count(*) as anz 
FROM {0} q 
	INNER JOIN (
		SELECT {1}
		FROM {0} a 
			LEFT JOIN {2} m ON {3} 
		WHERE m.{4} IS NULL 
        UNION ALL 
		SELECT {5} 
		FROM {0} a 
			INNER JOIN {2} m ON {3}
		WHERE a.{6} <> m.LocalMirrorTS
	) x ON {7}
{8}",
                    SWUtilMySql.fitMySqlName(Tablename),
                    getListOfPrimaryFieldsWithPrefix("a"),
                    SWUtilMySql.fitMySqlName(localMirrorTable),
                    getMatchesForPK("a", "m"),
                    SWUtilMySql.fitMySqlName(getFirstPKField()),
                    getListOfPrimaryFieldsWithPrefix("a"),
                    SWUtilMySql.fitMySqlName(TimestampField),
                    getMatchesForPK("q", "x"),
                    getWhereFilterWithPrefix("q", Tablename, filter));
                // The count text appears once in the template, so the Replace swaps only that
                // select list and turns the query into the row query returning all columns of q.
                if (!onlyCount)
                {
                    q = q.Replace("count(*) as anz", "q.*");
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("{0}Error getting query for new or changed rows in table {1} using local Mirror",
                    getLogPrefix(), Tablename), e);
            }
            return q;
        }

        /// <summary>
        /// Finds mirror rows whose key no longer exists in the filtered source. The filtered source
        /// subquery is RIGHT JOINed to the mirror, so mirror rows without a partner have a NULL
        /// first key column. A row that still exists but falls outside the filter is also reported
        /// as deletable.
        /// </summary>
        internal override string getQueryUsingLocalMirrorToDel(string localMirrorTable, string filter, bool onlyCount)
        {
            string q = "";
            try
            {
                q = string.Format(@"
SELECT count(*) as anz 
FROM (
	SELECT * 
	FROM {0} 
	{1}
	) a RIGHT JOIN {2} m ON {3}
WHERE  a.{4} IS NULL",
                                   SWUtilMySql.fitMySqlName(Tablename),
                                   getWhereFilterWithPrefix("", Tablename, filter),
                                   SWUtilMySql.fitMySqlName(localMirrorTable),
                                   getMatchesForPK("a", "m"),
                                   SWUtilMySql.fitMySqlName(getFirstPKField()));
                if (!onlyCount)
                {
                    // Returning m.* makes each row carry the key columns that getDeleteCommand and
                    // getDeleteLMCommand read by field name.
                    q = q.Replace("count(*) as anz", "m.*");
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("{0}Error getting query to determine deleted rows in table {1} using local Mirror",
                    getLogPrefix(), Tablename), e);
            }
            return q;
        }

        /// <summary>
        /// Plain row count of the table, -1 when the query yields no value.
        /// </summary>
        internal override long getRowsInTable()
        {
            return SWUtilMySql.getLongByQuery(ConnectionString,
                                          @"SELECT COUNT(*) as ANZ FROM " + SWUtilMySql.fitMySqlName(Tablename), "ANZ", -1);
        }

        /// <summary>
        /// The timestamp column must hold a DateTime: a DBNull or other value type makes the cast
        /// throw, which the per-row catch in runSyncLoop counts as an error.
        /// </summary>
        internal override string getTimestampContent(DbDataReader dr)
        {
            return SyncTableMySql.TimeStampToString((DateTime)dr[this.TimestampField]);
        }

        /// <summary>
        /// Returns a reader over the full row matching the key in dr, on a connection this method
        /// opens and does not dispose. CommandBehavior.CloseConnection closes that connection when
        /// the reader is closed, so the caller must dispose the reader. The caller also calls Read
        /// to reach the row.
        /// </summary>
        internal override DbDataReader lookup1Row(DbDataReader dr)
        {
            MySqlConnection con = new MySqlConnection(ConnectionString);
            using (MySqlCommand cmd = new MySqlCommand())
            {
                cmd.Connection = con;
                string q = @"SELECT * FROM " + SWUtilMySql.fitMySqlName(Tablename) + @" WHERE ";
                string qFilter = string.Empty;
                Int32 iParamname = 0;
                foreach (SyncField sf in dbfields)
                {
                    if (sf.IsPrimaryField)
                    {
                        qFilter = StringExtensions.LocalAddIfNotEmpty(qFilter, SWUtilMySql.fitMySqlName(sf.Fieldname) + " = @param" + iParamname, " AND ");

                        cmd.Parameters.AddWithValue(@"param" + iParamname, dr[sf.Fieldname]);
                        iParamname++;
                    }
                }
                q += qFilter;
                cmd.CommandText = q;
                con.Open();
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
        }

        /// <summary>
        /// Target-side probe used for every source row. It returns the target row's timestamp as
        /// text, or "*" when there is no timestamp field but the row exists. An empty string means
        /// the row is absent (the empty default given to getStringByQuery); runSyncLoop reads empty
        /// as "insert" and "*" as "identical". It also sets CurrentPK for progress and error logs.
        /// </summary>
        internal override string lookupTimestamp(DbDataReader dr)
        {
            string retVal = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.Connection = conn;
                    this.CurrentPK = "";
                    // Without a timestamp field the query selects all columns, because it only
                    // needs to know whether the row exists.
                    string q = string.Format(@"SELECT {0} FROM {1} WHERE ",
                                            String.IsNullOrEmpty(TimestampField) ? "*" : SWUtilMySql.fitMySqlName(TimestampField),
                                            SWUtilMySql.fitMySqlName(Tablename));
                    string qFilter = string.Empty;
                    Int32 iParamname = 0;
                    foreach (SyncField sf in dbfields)
                    {
                        if (sf.IsPrimaryField)
                        {
                            qFilter = StringExtensions.LocalAddIfNotEmpty(qFilter, string.Format("{0} = @param{1}", SWUtilMySql.fitMySqlName(sf.Fieldname), iParamname), " AND ");

                            cmd.Parameters.AddWithValue(string.Format("param{0}", iParamname), dr[sf.Fieldname]);
                            this.CurrentPK = StringExtensions.LocalAddIfNotEmpty(this.CurrentPK, string.Format("{0}={1}", sf.Fieldname, dr[sf.Fieldname].ToString()), ",");
                            iParamname++;
                        }
                    }
                    q += qFilter;
                    cmd.CommandText = q;
                    if (!String.IsNullOrEmpty(TimestampField))
                    {
                        retVal = SWUtilMySql.getStringByQuery(cmd, TimestampField, "");
                    }
                    else
                    {
                        retVal = SWUtilMySql.existsRecord(cmd) ? "*" : string.Empty;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Upserts the key and raw source timestamp into the local mirror, so the next run's
        /// new-or-changed query skips this row while its timestamp is unchanged. Parameter names
        /// built with fitForParamname must match the placeholders getParamsForPK writes into
        /// VALUES. MySQL reports 1 for a new row and 2 for an updated one, and both count as
        /// success. Exceptions are logged, with the statement text, and return false.
        /// </summary>
        internal override bool markLocalMirrorRecord(string localMirrorTable, DbDataReader dr)
        {
            bool OK = false;
            string q = String.Empty;
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    string stmt = @"
INSERT INTO " + SWUtilMySql.fitMySqlName(localMirrorTable) + @"
    ( " + getListOfPrimaryFieldsWithPrefix("") + @",
          LocalMirrorTS, LastChanged
    )
VALUES
    ( " + getParamsForPK() + @",
        @parTS, now()
    )
ON DUPLICATE KEY 
UPDATE 
    LocalMirrorTS = @parTS,
    LastChanged = now()
";
                    using (MySqlCommand cmd = new MySqlCommand(stmt, conn))
                    {
                        foreach (SyncField sf in dbfields)
                        {
                            if (sf.IsPrimaryField)
                            {
                                cmd.Parameters.AddWithValue("@par" + fitForParamname(sf.Fieldname), dr[sf.Fieldname]);
                            }
                        }
                        // The mirror stores the reader's native timestamp value, not the formatted
                        // string, so the SQL comparison against the source column stays
                        // type-consistent.
                        cmd.Parameters.AddWithValue("@parTS", dr[this.TimestampField]);
                        q = cmd.CommandText;
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            OK = true;
                        }
                        else
                        {
                            log.Error(getLogPrefix() + "Marking record in local mirror " + localMirrorTable + " failed.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + "Error marking local mirror record at " + localMirrorTable, e);
                if (!String.IsNullOrEmpty(q))
                {
                    log.Error(string.Format("{0}Failed statement is {1}", getLogPrefix(), q));
                }
            }
            return OK;
        }
        /// <summary>
        /// Sets the control field to 0 on every row, the starting state that lets the no-argument
        /// deleteInTarget later remove rows the run never touched. Returns execQuery's result.
        /// </summary>
        internal override Int64 resetControlField()
        {
            return SWUtilMySql.execQuery(this.ConnectionString,
                                         @"UPDATE " + SWUtilMySql.fitMySqlName(Tablename) +
                                         @" SET " + SWUtilMySql.fitMySqlName(ControlField) + @" = 0"
                                        );
        }
        /// <summary>
        /// Source-side main loop: reads each row of getQueryToLoopThroughSource and reconciles it
        /// with stTarget. After the loop it either deletes untouched target rows or runs the
        /// local-mirror delete pass, then reports final progress. Per-row exceptions are counted in
        /// "Errors" and the loop continues. An exception outside the rows yields
        /// ERRCODE_RunningSyncLoopFailed; otherwise ERRCODE_Ok, even when rows failed.
        /// </summary>
        internal override int runSyncLoop(SyncTable stTarget, CounterItems cis)
        {
            int retval = TableSyncConst.ERRCODE_UnknownError;
            try
            {
                DateTime timeToInform = DateTime.Now;
                Boolean hadErrorsAtSyncing = false;
                // Progress label is the table name, prefixed with "Thread<id> " when a thread id
                // is set.
                this.MyWorker.Progress(String.Format("{1}{0}", this.Tablename, String.IsNullOrEmpty(this.ThreadId) ? string.Empty : string.Format("Thread{0} ", this.ThreadId)),
                                0, this.NoOfSourceRows, false);
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    conn.Open();
                    string q = getQueryToLoopThroughSource();
                    log.Debug(string.Format("{0}Starting to process the {1} source records...", getLogPrefix(), this.NoOfSourceRows));
                    using (MySqlCommand cmd = new MySqlCommand(q, conn))
                    {
                        using (var dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    try
                                    {
                                        cis["Looped"].Inc();
                                        // Looked up before the progress check so that the progress
                                        // log can show the key stTarget.CurrentPK just stored.
                                        String target_Ts = stTarget.lookupTimestamp(dr);
                                        // A positive NoOfRecsToInform reports every N rows; a
                                        // negative value reports by time instead, e.g. -5 means
                                        // every 5 minutes; 0 disables progress messages.
                                        if ((this.NoOfRecsToInform > 0) && ((cis["Looped"].value % this.NoOfRecsToInform) == 0))
                                        {
                                            log.Debug(string.Format("{0}Now processing row {1} with pk {2}...", getLogPrefix(), cis["Looped"].value, stTarget.CurrentPK));
                                            this.MyWorker.Progress(String.Format("{1}{0}", this.Tablename, String.IsNullOrEmpty(this.ThreadId) ? string.Empty : string.Format("Thread{0} ", this.ThreadId)),
                                                            cis["Looped"].value, this.NoOfSourceRows, false);
                                        }
                                        else if ((this.NoOfRecsToInform < 0) && (timeToInform.AddMinutes(-this.NoOfRecsToInform) <= DateTime.Now))
                                        {
                                            timeToInform = DateTime.Now;
                                            log.Debug(string.Format("{0}Now processing row {1} with pk {2}...", getLogPrefix(), cis["Looped"].value, stTarget.CurrentPK));
                                            this.MyWorker.Progress(String.Format("{1}{0}", this.Tablename, String.IsNullOrEmpty(this.ThreadId) ? string.Empty : string.Format("Thread{0} ", this.ThreadId)),
                                                            cis["Looped"].value, this.NoOfSourceRows, false);
                                        }
                                        // An empty target timestamp means the row is missing on
                                        // the target, so it is inserted; a failed insert only sets
                                        // hadErrorsAtSyncing.
                                        if (string.IsNullOrEmpty(target_Ts))
                                        {
                                            cis["New"].Inc();
                                            if (stTarget.insertIntoTarget(dr, this.ExpectManyChanges, this))
                                            {
                                                cis["NewSucceeded"].value++;
                                            }
                                            else
                                            {
                                                hadErrorsAtSyncing = true;
                                            }
                                        }
                                        else
                                            if (!string.IsNullOrEmpty(TimestampField))
                                            {
                                                // Both sides are compared as strings: the target's
                                                // stored value against the source's value formatted
                                                // by TimeStampToString.
                                                if (target_Ts == getTimestampContent(dr))
                                                {
                                                    cis["Identical"].Inc();
                                                    // An unchanged row is still updated when plain
                                                    // deletes are active, so its control field becomes 1
                                                    // and the later delete of rows still at 0 does not
                                                    // remove it.
                                                    if (this.DoDeletes && !this.LocalMirrorTable.UseLocalMirror) stTarget.updateInTarget(dr, this.ExpectManyChanges, this);
                                                }
                                                else
                                                {
                                                    cis["Changed"].Inc();
                                                    if (stTarget.updateInTarget(dr, this.ExpectManyChanges, this))
                                                    {
                                                        cis["ChangedSucceeded"].value++;
                                                    }
                                                    else
                                                    {
                                                        hadErrorsAtSyncing = true;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // With no timestamp field, any existing target row
                                                // counts as identical, because changes cannot be
                                                // detected.
                                                cis["Identical"].Inc();
                                                if (this.DoDeletes && !this.LocalMirrorTable.UseLocalMirror) stTarget.updateInTarget(dr, this.ExpectManyChanges, this);
                                            }
                                        // The mirror is marked after every processed row, whatever
                                        // the insert or update outcome.
                                        if (this.LocalMirrorTable.FillLocalMirror)
                                        {
                                            if (markLocalMirrorRecord(this.LocalMirrorTable.LocalMirrorTablename, dr))
                                            {
                                                cis["MarkLocalMirrorSucceeded"].Inc();
                                            }
                                            else
                                            {
                                                cis["MarkLocalMirrorFailed"].Inc();
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error(string.Format("{0}Error syncing at row with pk {1}", getLogPrefix(), stTarget.CurrentPK), e);
                                        cis["Errors"].Inc();
                                    }
                                }
                            }
                            else
                            {
                                log.Debug(getLogPrefix() + "No rows found to sync.");
                            }
                            dr.Close();
                        }
                    }
                    // Untouched-row deletion runs only without the local mirror and only when no
                    // row threw an exception; failed inserts or updates that returned false do not
                    // block it.
                    if (this.DoDeletes && (!this.LocalMirrorTable.UseLocalMirror))
                    {
                        if (cis["Errors"].value == 0)
                        {
                            log.Debug(getLogPrefix() + "Now deleting the untouched records on target...");
                            cis["Deleted"].value = stTarget.deleteInTarget();
                            log.Debug(getLogPrefix() + cis["Deleted"].value + " untouched records on targte have been deleted.");
                        }
                        else
                        {
                            log.Debug(getLogPrefix() + "Due to the occurred " + cis["Errors"].value + " errors the untouched records on target will NOT be deleted.");
                        }
                    }
                    // In mirror mode, deletes are found through the mirror instead of the control
                    // field.
                    if (this.LocalMirrorTable.UseLocalMirror)
                    {
                        log.Debug(getLogPrefix() + "Checking for Deletes in local mirror table ...");
                        deletesFromLocalMirror(stTarget, cis);
                    }
                }
                // A position of -1 in the final progress call signals that the run had failed
                // rows; 0 signals a clean run.
                this.MyWorker.Progress(String.Format("{1}{0}", this.Tablename, String.IsNullOrEmpty(this.ThreadId) ? string.Empty : string.Format("Thread{0} ", this.ThreadId)),
                                        hadErrorsAtSyncing || cis["Errors"].value > 0 ? -1 : 0, this.NoOfSourceRows, true);
                retval = TableSyncConst.ERRCODE_Ok;
            }
            catch (Exception e)
            {
                log.Error(getLogPrefix() + "Error running SyncLoop", e);
                retval = TableSyncConst.ERRCODE_RunningSyncLoopFailed;
            }
            return retval;
        }
        private void buildInsertCommand(MySqlCommand cmd, DbDataReader dr, SyncTable stSrc)
        {
            string q = @"INSERT INTO " + SWUtilMySql.fitMySqlName(Tablename) + @" (";
            string qFields = string.Empty;
            string qValues = string.Empty;
            Int32 iParamname = 0;
            foreach (SyncField sf in dbfields)
            {
                if (sf.UseAtTarget)
                {
                    if (sf.Fieldname.ToLower() != this.ControlField.ToLower())
                    {
                        qFields = StringExtensions.LocalAddIfNotEmpty(qFields, SWUtilMySql.fitMySqlName(sf.Fieldname), ", ");
                        qValues = StringExtensions.LocalAddIfNotEmpty(qValues, @"@param" + iParamname, ", ");

                        if (sf.Fieldname.ToLower() == stSrc.TimestampField.ToLower())
                        {
                            cmd.Parameters.AddWithValue(@"param" + iParamname, stSrc.getTimestampContent(dr));
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue(@"param" + iParamname, dr[sf.Fieldname]);
                        }

                        iParamname++;
                    }
                    else
                    {
                        log.Debug(getLogPrefix() + @"Ignoring delete control field " + sf.Fieldname + @" for insert at table " + Tablename + ".");
                    }
                }
                else
                {
                    log.Debug(getLogPrefix() + @"Ignoring field " + sf.Fieldname + @" for insert at table " + Tablename +
                              @" due to it is not used at target.");
                }
            }

            // Writing 2 marks rows inserted in this run, separately from 1 for updated rows;
            // either way the row is no longer 0 and survives deleteInTarget.
            if (!String.IsNullOrEmpty(ControlField))
            {
                qFields = StringExtensions.LocalAddIfNotEmpty(qFields, SWUtilMySql.fitMySqlName(ControlField), ", ");
                qValues = StringExtensions.LocalAddIfNotEmpty(qValues, @"@param" + iParamname, ", ");

                cmd.Parameters.AddWithValue(@"param" + iParamname, 2);
                iParamname++;
            }

            q += qFields + @") VALUES (" + qValues + @")";
            cmd.CommandText = q;
        }
        /// <summary>
        /// Formats a timestamp with a 24-hour clock and four fractional-second digits; this exact
        /// text is what update and insert write and what runSyncLoop compares.
        /// </summary>
        public static String TimeStampToString(DateTime tstamp)
        {
            return tstamp.ToString("yyyy-MM-dd HH:mm:ss.ffff");
        }
        /// <summary>
        /// Replaces the local-mirror helper with a MySQL one bound to this table's connection,
        /// timestamp field and the given mode and mirror table name.
        /// </summary>
        internal override void setLocalMirror(int localMirrorMode, string localMirrorTablename)
        {
            this.LocalMirrorTable = new LocalMirrorTableMySql(this.ConnectionString, this.TimestampField,
                                                                localMirrorMode, localMirrorTablename, this);
        }
    }
}
