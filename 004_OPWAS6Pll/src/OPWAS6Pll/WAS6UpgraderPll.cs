using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using MySql.Data.MySqlClient;
using PelteLin.NET;
using CaltaLia.NET;
using SelvaLix.Impl;
using ZalviLix.EventEngine.XTableSyncModules;
using ProgressMadeEvent;

namespace WAS2MySqlPll
{
    /// <summary>
    /// Migrates an ActivationServer 5 ("WAS") database on MS SQL Server to MySql for ActivationServer 6 in three steps:
    /// 1 copy every table (XTableSync, several tables at the same time), 2 run the prepare script on the copy,
    /// 3 create the activation slots. startAt is the step to begin with (0 = 1), so that a run can be resumed.
    /// </summary>
    public class WAS6UpgraderPll
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int STEP_COPY = 1;
        public const int STEP_SCRIPT = 2;
        public const int STEP_SLOTS = 3;

        public const string PREPARING_DATA = "Preparing Data";

        // a progress line every 1000 rows of a table
        private const int NO_OF_RECS_TO_INFORM = 1000;

        // the copy commits each row on its own: the speed levels let the MySql server flush its logs less often while
        // copying and preparing (level 0 leaves the server as it is)
        private static readonly string[] SPEEDLEVEL_SETTINGS =
        {
            "",
            "SET GLOBAL innodb_flush_log_at_trx_commit = 2",
            "SET GLOBAL innodb_flush_log_at_trx_commit = 2, GLOBAL sync_binlog = 0",
            "SET GLOBAL innodb_flush_log_at_trx_commit = 0, GLOBAL sync_binlog = 0"
        };

        // rows copied and prepared per minute at speed level 0 and 3, activations provided with slots per minute
        // (one thread, 25000 rows and 5000 activations)
        private const double ROWS_PER_MINUTE_SPEEDLEVEL0 = 15000.0;
        private const double ROWS_PER_MINUTE_SPEEDLEVEL3 = 25000.0;
        private const double ACTIVATIONS_PER_MINUTE = 5000.0;

        private string csMSSQL;
        private string csMySql;
        private CountHelpers timers = new CountHelpers();
        private object eventLock = new object();

        public event EventHandler<ProgressMadeEventArgs> ProgressMade;
        public event EventHandler<ProgressCounterEventArgs> ProgressCounter;

        public WAS6UpgraderPll(string csMSSQL, string csMySql)
        {
            this.csMSSQL = csMSSQL;
            this.csMySql = csMySql;
        }

        public TimeSpan Timespan_Copied { get { return timers.GetDuration("Copied"); } }
        public TimeSpan Timespan_Script { get { return timers.GetDuration("Script"); } }
        public TimeSpan Timespan_Slots { get { return timers.GetDuration("Slots"); } }

        /// <summary>
        /// Steps 1 and 2: copies all tables of the MS SQL database to MySql with noThreads threads and runs the script on them
        /// </summary>
        public bool copyAll2MySql(string scriptFile, int noThreads, int speedLevel, int startAt)
        {
            bool bOk = true;
            string restore = setSpeedLevel(speedLevel);
            try
            {
                if (startAt <= STEP_COPY)
                {
                    bOk = copyTables(noThreads);
                }
                else
                {
                    onProgressMade(0, string.Format("Starting at step {0}, the steps before are skipped.", startAt));
                }
                if (bOk && startAt <= STEP_SCRIPT)
                {
                    bOk = runScript(scriptFile);
                }
            }
            finally
            {
                if (!string.IsNullOrEmpty(restore))
                {
                    SWUtilMySql.execQuery(csMySql, restore);
                }
            }
            return bOk;
        }

        /// <summary>
        /// Step 3: provides every activation with its slots (SlotUpdater, going live)
        /// </summary>
        public bool slotCreation(int startAt)
        {
            if (startAt > STEP_SLOTS)
            {
                return true;
            }
            timers.Start("Slots", "Creating slots");
            int n = new SlotUpdater(csMySql).processSlotUpdate(true);
            timers.End("Slots");
            if (n < 0)
            {
                onProgressMade(2, "Creating the slots failed.");
                return false;
            }
            onProgressMade(0, string.Format("{0} activations were provided with slots.", n));
            return true;
        }

        /// <summary>
        /// Estimates the minutes a run takes from the rows of the MS SQL database: minMinutes at the lowest speed level,
        /// maxMinutes at the highest
        /// </summary>
        public bool getExpectedMinutes(ref double minMinutes, ref double maxMinutes)
        {
            Dictionary<string, long> rows = getRowsOfTables();
            if (rows == null)
            {
                return false;
            }
            long total = rows.Values.Sum();
            long activations = 0;
            rows.TryGetValue("tblWASActivation", out activations);
            onProgressMade(0, string.Format("The MS SQL database holds {0} rows in {1} tables, {2} of them activations.", total, rows.Count, activations));
            minMinutes = total / ROWS_PER_MINUTE_SPEEDLEVEL0 + activations / ACTIVATIONS_PER_MINUTE;
            maxMinutes = total / ROWS_PER_MINUTE_SPEEDLEVEL3 + activations / ACTIVATIONS_PER_MINUTE;
            return true;
        }

        /// <summary>
        /// The tables of the MS SQL database with their number of rows, null if they can not be read
        /// </summary>
        private Dictionary<string, long> getRowsOfTables()
        {
            try
            {
                using (SqlConnection con = new SqlConnection(csMSSQL))
                {
                    con.Open();
                }
            }
            catch (Exception ex)
            {
                log.Error("Connecting to the MS SQL database failed", ex);
                onProgressMade(2, string.Format("The MS SQL database can not be reached: {0}", ex.Message));
                return null;
            }
            Dictionary<string, long> rows = new Dictionary<string, long>();
            foreach (string table in SWUtilDB.getStringsByQuery(csMSSQL, "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", "TABLE_NAME", 0))
            {
                rows[table] = SWUtilDB.getLongByQuery(csMSSQL, "SELECT COUNT(*) AS anz FROM " + SWUtilDB.fitMSSQLName(table), "anz", -1);
                if (rows[table] < 0)
                {
                    onProgressMade(2, string.Format("The rows of table {0} can not be counted.", table));
                    return null;
                }
            }
            return rows;
        }

        private bool copyTables(int noThreads)
        {
            Dictionary<string, long> rows = getRowsOfTables();
            if (rows == null)
            {
                return false;
            }
            timers.Start("Copied", "Copying tables");
            onProgressMade(0, string.Format("Copying {0} tables with {1} rows...", rows.Count, rows.Values.Sum()));
            // the largest first
            Queue<string> tables = new Queue<string>(rows.OrderByDescending(r => r.Value).Select(r => r.Key));
            bool bOk = true;
            List<Thread> threads = new List<Thread>();
            for (int i = 1; i <= noThreads; i++)
            {
                string threadId = i.ToString();
                Thread t = new Thread(() =>
                {
                    string table;
                    while ((table = nextTable(tables)) != null)
                    {
                        if (!copyTable(table, threadId))
                        {
                            bOk = false;
                        }
                    }
                });
                threads.Add(t);
                t.Start();
            }
            threads.ForEach(t => t.Join());
            timers.End("Copied");
            return bOk;
        }

        private static string nextTable(Queue<string> tables)
        {
            lock (tables)
            {
                return tables.Count > 0 ? tables.Dequeue() : null;
            }
        }

        private bool copyTable(string table, string threadId)
        {
            XTableSyncWorker worker = new XTableSyncWorker(csMSSQL, table, TableSyncConst.TS_DBType.MSSQL, csMySql, table, TableSyncConst.TS_DBType.MySql,
                "", "", "", TableSyncConst.LOCALMIRRORMODE_IGNORE, "", false);
            worker.ThreadId = threadId;
            worker.NoOfRecsToInform = NO_OF_RECS_TO_INFORM;
            worker.SyncProgress += (s, e) => onProgressCounter(e.SourceTableName, e.CurrentRow, e.TotalRows, e.Done);
            worker.SyncMessage += (s, e) => onProgressMade(2, e.Message);
            string msg = "";
            int rc = worker.DoTheSync(ref msg);
            if (rc != 0)
            {
                onProgressMade(2, msg);
            }
            return rc == 0;
        }

        private bool runScript(string scriptFile)
        {
            bool bOk = false;
            long length = 0;
            timers.Start("Script", "Running " + scriptFile);
            try
            {
                string script = File.ReadAllText(scriptFile);
                length = script.Length;
                // ALTER TABLE on a large table takes longer than the default timeout of 30 seconds
                MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder(csMySql);
                csb.DefaultCommandTimeout = 0;
                using (MySqlConnection con = new MySqlConnection(csb.ConnectionString))
                {
                    con.Open();
                    MySqlScript ms = new MySqlScript(con, script);
                    ms.StatementExecuted += (s, e) => onProgressCounter(PREPARING_DATA, e.Position, length, false);
                    ms.Execute();
                }
                bOk = true;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Running script {0} failed", scriptFile), ex);
                onProgressMade(2, string.Format("Running script {0} failed: {1}", scriptFile, ex.Message));
            }
            timers.End("Script");
            onProgressCounter(PREPARING_DATA, bOk ? 0 : -1, length, true);
            return bOk;
        }

        /// <summary>
        /// Sets the MySql server's log flushing for the speed level; returns the statement that sets it back, or ""
        /// </summary>
        private string setSpeedLevel(int speedLevel)
        {
            if (speedLevel <= 0)
            {
                return "";
            }
            string restore = SWUtilMySql.getStringByQuery(csMySql, @"
SELECT CONCAT('SET GLOBAL innodb_flush_log_at_trx_commit = ', @@GLOBAL.innodb_flush_log_at_trx_commit,
              ', GLOBAL sync_binlog = ', @@GLOBAL.sync_binlog) AS restore", "restore", "");
            if (restore == "" || SWUtilMySql.execQuery(csMySql, SPEEDLEVEL_SETTINGS[speedLevel]) < 0)
            {
                onProgressMade(1, string.Format("Speed level {0} can not be set on the MySql server (see the log file), going on without.", speedLevel));
                return "";
            }
            log.Info(string.Format("Speed level {0}: {1}", speedLevel, SPEEDLEVEL_SETTINGS[speedLevel]));
            return restore;
        }

        private void onProgressMade(int actiontype, string description)
        {
            lock (eventLock)
            {
                EventHandler<ProgressMadeEventArgs> handler = ProgressMade;
                if (handler != null)
                    handler(this, new ProgressMadeEventArgs { Actiontype = actiontype, Description = description });
            }
        }

        private void onProgressCounter(string description, long current, long total, bool done)
        {
            lock (eventLock)
            {
                EventHandler<ProgressCounterEventArgs> handler = ProgressCounter;
                if (handler != null)
                    handler(this, new ProgressCounterEventArgs { Description = description, Current = current, Total = total, Done = done });
            }
        }
    }
}
