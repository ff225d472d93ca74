/*
 * Runs one table synchronisation from a source database table to a target table and reports the
 * outcome. XTableSyncWorker stores the settings passed to its constructor. DoTheSync then builds a
 * source and a target SyncTable through getSyncTable and hands both a reference back to the
 * worker. It runs prepareSync and, only if that returns the ok code, runSyncLoop, then logs a
 * summary from the shared CounterItems and returns 0, 1 or -1 together with a message.
 * StringExtensions holds small string helpers for left and right truncation, an MD5 hex digest and
 * delimiter joining.
 */
using log4net;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using PelteLin.NET;
using CaltaLia.NET;

namespace ZalviLix.EventEngine.XTableSyncModules
{
    #region TableSynchronizer Event Argument Classes

    /// <summary>
    /// Progress data for one source table as passed to Progress: CurrentRow out of TotalRows, with
    /// Done copied unchanged from the caller.
    /// </summary>
    public class XTableSyncProgressEventArgs : EventArgs
    {
        public string SourceTableName { get; set; }
        public long CurrentRow { get; set; }
        public long TotalRows { get; set; }
        public bool Done { get; set; }
    }

    /// <summary>
    /// Carries one free-text status line to SyncMessage subscribers, for example for a user
    /// interface.
    /// </summary>
    public class XTableSyncInfoEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
    #endregion

    /// <summary>
    /// The central class to execute a sync. An instance should be created for each sync to allow parallel sync processes
    /// </summary>
    public class XTableSyncWorker
    {
        /// <summary>
        /// Static, so every worker instance writes to the same logger, including syncs running in
        /// parallel.
        /// </summary>
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        #region events
        public event EventHandler<XTableSyncProgressEventArgs> SyncProgress;
        public event EventHandler<XTableSyncInfoEventArgs> SyncMessage;

        protected virtual void OnXTableSyncProgress(XTableSyncProgressEventArgs e)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException; with no subscribers
            // nothing is raised.
            EventHandler<XTableSyncProgressEventArgs> handler = SyncProgress;
            if (handler != null)
                handler(this, e);
        }
        protected virtual void OnXTableSyncInfo(XTableSyncInfoEventArgs e)
        {
            // Same local-copy pattern as the progress event, so raising SyncMessage with no
            // subscribers is a no-op.
            EventHandler<XTableSyncInfoEventArgs> handler = SyncMessage;
            if (handler != null)
                handler(this, e);
        }    

        /// <summary>
        /// Passed as the last constructor argument to both SyncTable objects in DoTheSync, so a new
        /// value only takes effect if it is set before DoTheSync runs; the constructor sets it to
        /// 50.
        /// </summary>
        public int NoOfRecsToInform { get; set; }

        /// <summary>
        /// Wraps a message in event args and raises SyncMessage; DoTheSync uses it to report a
        /// failed preparation.
        /// </summary>
        public void Inform(string message)
        {
            XTableSyncInfoEventArgs e = new XTableSyncInfoEventArgs();
            e.Message = message;
            OnXTableSyncInfo(e);
        }

        /// <summary>
        /// Packs the four values unchanged into event args and raises SyncProgress.
        /// </summary>
        public void Progress(string table, long current, long total, bool done)
        {        
            XTableSyncProgressEventArgs e = new XTableSyncProgressEventArgs();
            e.SourceTableName = table;
            e.CurrentRow = current;
            e.TotalRows = total;
            e.Done = done;
            OnXTableSyncProgress(e);
        }
        #endregion

        /// <summary>
        /// Source settings; the DB type selects which SyncTable subclass getSyncTable creates.
        /// </summary>
        private TableSyncConst.TS_DBType dbtype_source;
        private string connectionstr_source = "";
        private string tablename_source = "";

        /// <summary>
        /// The MySql default is always overwritten by the constructor.
        /// </summary>
        private TableSyncConst.TS_DBType dbtype_target = TableSyncConst.TS_DBType.MySql;
        private string connectionstr_target = "";
        private string tablename_target = "";

        /// <summary>
        /// The "TS" default is replaced by the constructor's tsField; the same field name is passed
        /// to both source and target tables.
        /// </summary>
        private string timestampFieldname = "TS";
        private string targetTable = "";
        /// <summary>
        /// When empty, DoTheSync logs that no target rows will be deleted; otherwise it names this
        /// source field as the delete control.
        /// </summary>
        private string controlFieldname = "";
        /// <summary>
        /// Applied only to the source table; the target table gets no filter.
        /// </summary>
        private string whereFilter = "";

        /// <summary>
        /// Passed as a plain int, together with the table name, to SourceTable.setLocalMirror; the
        /// target table gets no mirror settings.
        /// </summary>
        private int localMirrorMode = -1;
        private string localMirrorTablename = "";

        private bool ignoreSizeDifference = false;
        /// <summary>
        /// Set by the constructor and copied onto the source table; it also decides whether the
        /// size-difference note is logged when a mirror is used.
        /// </summary>
        private bool ignoreSizeDifferences;

        /// <summary>
        /// The simplest variant of a Call to run a Sync. Make sure the timestamp field in MySQL has the correct type 'timestamp'
        /// and the correct default values!
        /// If there are missing rows on target just rerun the sync or use:
        /// Set Source.last_update_ts = now () WHERE Source.alias = 'Z07';
        /// This also should never be used together mit an other sync since it has no where condition.
        /// </summary>
        public XTableSyncWorker(
          string constr_source, string table_source, TableSyncConst.TS_DBType dbtyp_source,
          string constr_target, string table_target, TableSyncConst.TS_DBType dbtyp_target,
          string tsField, string ctrlField, string whereFilt, int loclMirrorMode, string loclMirrorTable, 
          bool ignoreSzeDiffrence)
        {         
            // Defaults that callers can override through the public properties before calling
            // DoTheSync.
            NoOfRecsToInform = 50;
            ThreadId = string.Empty;

            // The constructor only stores values: no connection is opened and nothing is
            // validated. An unsupported DB type only surfaces in DoTheSync, where getSyncTable
            // throws.
            this.dbtype_source = dbtyp_source;
            this.connectionstr_source = constr_source;
            this.tablename_source = table_source;

            this.dbtype_target = dbtyp_target;
            this.connectionstr_target = constr_target;
            this.tablename_target = table_target;

            this.timestampFieldname = tsField;
            this.controlFieldname = ctrlField;
            this.whereFilter = whereFilt;

            this.localMirrorMode = loclMirrorMode;
            this.localMirrorTablename = loclMirrorTable;

            this.ignoreSizeDifferences = ignoreSzeDiffrence;
        }

        /// <summary>
        /// This ID should be unique for paralle running Sync Processes.
        /// If this ID is set it can be used as a Prefix in Log4Net Logs to show which process wrote the log entry
        /// </summary>
        public string ThreadId { get; set; }


        /// <summary>
        /// Starts the sync.
        /// The main entry point after an instance of this class was created
        /// </summary>
        public int DoTheSync(ref string returnmessage)
        {
            // Stays -1 when preparation fails or an exception is thrown; otherwise it becomes 0
            // with no record errors and 1 when the Errors counter is above zero.
            int ret = -1;
            try
            {                    
                // One counter set shared by the sync loop and the summary below, which reads
                // entries such as "Looped", "Errors" and "Deleted" by key.
                CounterItems ci = new CounterItems();

                // create instance of both syncing tables
                SyncTable SourceTable = getSyncTable(this.dbtype_source, connectionstr_source, tablename_source, timestampFieldname, controlFieldname, true, NoOfRecsToInform);
                // The mirror, size-difference flag, filter and thread id are set on the source
                // only, and before prepareSync, which receives the target table.
                SourceTable.setLocalMirror(this.localMirrorMode, this.localMirrorTablename);
                SourceTable.IgnoreSizeDifferences = this.ignoreSizeDifferences;
                SourceTable.WhereFilter = this.whereFilter;
                SourceTable.ThreadId = ThreadId;

                // isSource is false here, which is the only constructor argument that differs from
                // the source call apart from the connection settings.
                SyncTable TargetTable = getSyncTable(this.dbtype_target, connectionstr_target, tablename_target, timestampFieldname, controlFieldname, false, NoOfRecsToInform);

                // attach local method to send info events
                // to also show informations to a user interface
                SourceTable.MyWorker = this;
                // Both tables get a reference back to this worker so they can reach its Inform and
                // Progress methods.
                TargetTable.MyWorker = this;

                // thread id is used for parallel running syncs
                TargetTable.ThreadId = ThreadId;

                // Debug Start Syncing
                log.Debug("Syncing source " + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                                    + SourceTable.Tablename + " to" + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                                    + TargetTable.Tablename + " using timestamp field " + timestampFieldname);

                // These branches only write debug log lines; they do not change how the sync runs.
                if (string.IsNullOrEmpty(this.whereFilter))
                {
                    log.Debug(SourceTable.getLogPrefix() + "The source table is not filtered by a where condition.");
                }
                else
                {
                    log.Debug(SourceTable.getLogPrefix() + "The source table is filtered by this where condition: " + this.whereFilter);
                }

                // log some informatins about local mirror
                if (SourceTable.LocalMirrorTable.LocalMirrorMode == TableSyncConst.TS_LocalMirrorMode.NotUsed)
                {
                    log.Debug(SourceTable.getLogPrefix() + "A local mirror table is not used.");
                    if (string.IsNullOrEmpty(this.controlFieldname))
                    {
                        log.Debug(SourceTable.getLogPrefix() + "Due to an unset delete control field, no records in the Target Table will be deleted.");
                    }
                    else
                    {
                        log.Debug(SourceTable.getLogPrefix() + "The delete control field " + this.controlFieldname + " in the source table will be used to delete obsolete rows");
                    }

                }
                else
                {
                    if (SourceTable.LocalMirrorTable.LocalMirrorMode == TableSyncConst.TS_LocalMirrorMode.Rebuild)
                        log.Debug(SourceTable.getLogPrefix() + "The local mirror table " + SourceTable.LocalMirrorTable.LocalMirrorTablename + " will be rebuild.");

                    if (SourceTable.LocalMirrorTable.LocalMirrorMode == TableSyncConst.TS_LocalMirrorMode.Update)
                        log.Debug(SourceTable.getLogPrefix() + "The local mirror table " + SourceTable.LocalMirrorTable.LocalMirrorTablename + " will be used.");


                    if (this.ignoreSizeDifferences)
                        log.Debug(SourceTable.getLogPrefix() + "Size differences between local mirror table " + SourceTable.LocalMirrorTable.LocalMirrorTablename +
                            " and target table " + this.targetTable + " will be ignored!");
                }

                // Timing starts after both tables are created, so the runtime covers preparation
                // and the sync loop only.
                DateTime start = System.DateTime.Now;

                // The loop runs only on the ok code; on any other code the counters are never read
                // and the summary skips straight to the failure message.
                int err = SourceTable.prepareSync(TargetTable);
                if (err == TableSyncConst.ERRCODE_Ok)
                {
                    SourceTable.runSyncLoop(TargetTable, ci);
                }
                else
                {
                    log.Error(SourceTable.getLogPrefix() +  " Preparing Sync failed with error " + err);
                    // Besides the log entry, this raises SyncMessage so a listening interface also
                    // sees the failure.
                    Inform(String.Format("Preparing table {0} failed!", this.tablename_source));
                }

                // Debug Summary
                TimeSpan runtime = DateTime.Now - start;

                log.Debug("Summary of syncing "
                    + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                    + SourceTable.Tablename + " to "
                    + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                    + TargetTable.Tablename + ":"
                    );
                log.Debug(" Running time: " + runtime.ToString());

                // Counter details, the return code and the success or failure message are produced
                // only when preparation succeeded.
                if (err == TableSyncConst.ERRCODE_Ok)
                {
                    log.Debug("  " + ci["Looped"].value + " source records where processed");
                    log.Debug("  " + ci["Identical"].value + " source records where identical on target");
                    log.Debug("  " + ci["New"].value + " records should have been inserted on target table");
                    log.Debug("  " + ci["NewSucceeded"].value + " records were successfully inserted on target table");
                    log.Debug("  " + ci["Changed"].value + " records should have been updated on target table");
                    log.Debug("  " + ci["ChangedSucceeded"].value + " records were successfully updated on target table");
                    log.Debug("  " + ci["MarkLocalMirrorSucceeded"].value + " records were successfully marked in the local mirror table");
                    log.Debug("  " + ci["MarkLocalMirrorFailed"].value + " records failed to be marked in the local mirror table");
                    log.Debug("  " + ci["LoopedDelLM"].value + " target records were processed to delete");
                    // Compares rows deleted on the target with rows removed from the mirror; with
                    // 10 and 8, for example, the second message reports both numbers so the gap is
                    // visible.
                    if (ci["DeletedOnTargetLM"].value == ci["DeletedInLM"].value)
                        log.Debug("  " + ci["DeletedOnTargetLM"].value + " records were successfully deleted from target table and removed from the local mirror table");
                    else
                        log.Debug("  " + ci["DeletedOnTargetLM"].value + " records were successfully deleted from target table but " +
                            ci["DeletedInLM"].value + " were removed from the local mirror table");

                    log.Debug("  " + ci["Deleted"].value + " target records where deleted");

                    if (ci["Errors"].value > 0)
                    {
                        log.Debug("  Fail - " + ci["Errors"].value + " records failed to be processed!");
                    }
                    else
                    {
                        log.Debug("  Success - no records failed to be processed.");
                    }

                    // Counts both source rows looped and target rows looped for deletion; for
                    // example, 120 and 30 give 150.
                    int all_records = ci["Looped"].value + ci["LoopedDelLM"].value;

                    // Guards against dividing by zero. The int is divided by a double, so no
                    // integer division occurs: 150 records in 45 seconds gives 150 / 45 * 60 =
                    // 200, which "#.##" prints as "200".
                    if (all_records > 0 && runtime.TotalSeconds > 0)
                    {
                        Double rpm = all_records / runtime.TotalSeconds * 60;
                        log.Debug("  Performance: " + rpm.ToString("#.##") + " records per minute");
                    }

                    // Any single failed record turns the whole result into 1, even if all other
                    // records succeeded.
                    ret = ci["Errors"].value == 0 ? 0 : 1;

                    if (ret == 0)
                    {
                        log.Debug("Syncing "
                            + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                            + SourceTable.Tablename + " to "
                            + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                            + TargetTable.Tablename + " was successful.");

                        // With no errors and nothing looped, the caller gets a distinct "Nothing
                        // to do" message instead of a count of 0.
                        if (all_records == 0)
                        {
                            returnmessage = "Syncing "
                                + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                                + SourceTable.Tablename + ": Nothing to do";
                        }
                        else
                        {
                            returnmessage = "Syncing "
                                + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                                + SourceTable.Tablename + ": " + all_records + " recs where successfully processed";
                        }
                    }
                    else
                    {
                        // Only reached when ret is 1, so the logged and returned error is always 1
                        // here, not a database error code.
                        log.Warn("Syncing "
                            + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                            + SourceTable.Tablename + " to "
                            + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                            + TargetTable.Tablename + " failed with error " + ret);

                        returnmessage = "Syncing "
                                + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                                + SourceTable.Tablename + " to "
                                + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                                + TargetTable.Tablename + " FAILED: "
                                + all_records + " recs were processed, error is " + ret;
                    }
                }
                else
                {
                    // Preparation failed: ret stays -1 and the message carries the prepareSync
                    // error code instead.
                    log.Error("Syncing "
                        + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                        + SourceTable.Tablename + " to "
                        + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                        + TargetTable.Tablename + " failed with error " + err + ". Tables could not be prepared.");

                    returnmessage = "Syncing "
                            + TableSyncConst.getDBTypeName(SourceTable.dbtype) + " table "
                            + SourceTable.Tablename + " to "
                            + TableSyncConst.getDBTypeName(TargetTable.dbtype) + " table "
                            + TargetTable.Tablename + " failed with error " + err + ". Tables could not be prepared.";
                }
            }
            catch (Exception e)
            {
                // Catches anything from table creation, preparation or the loop, including the
                // unsupported-type exception, so DoTheSync itself does not throw; ret stays -1.
                log.Error("Error on syncing " + tablename_source, e);
                returnmessage = "Error on syncing " + tablename_source + ": " + e.Message;
            }

            return ret;
        }



        /// <summary>
        /// The subclass constructors take controlFieldname before timestampFieldname, in the
        /// opposite order to this method's parameters, so keep the two orders in mind when editing
        /// the calls.
        /// </summary>
        private SyncTable getSyncTable(TableSyncConst.TS_DBType dbtype, string connectionstr, string tablename, string timestampFieldname, 
                                    string controlFieldname, bool isSource, int noOfRecsToInform)
        {
            SyncTable ret = null;

            switch (dbtype)
            {                    
                case TableSyncConst.TS_DBType.MSSQL:
                    ret = new SyncTableMSSQL(connectionstr, tablename, controlFieldname, timestampFieldname, isSource, noOfRecsToInform);
                    break;
                case TableSyncConst.TS_DBType.MySql:
                    ret = new SyncTableMySql(connectionstr, tablename, controlFieldname, timestampFieldname, isSource, noOfRecsToInform);
                    break;
                default:
                    // This throw is caught by DoTheSync's catch block and turned into a -1 result
                    // with the message text.
                    throw new Exception("Unsupported DBType " + dbtype);
            }

            return ret;
        }
    }

    /// <summary>
    /// Extension helpers on string; each returns early for null or empty input instead of throwing.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Get a substring of the first N characters.
        /// </summary>
        public static string LocalLeft(this string value, int maxLength)
        {
            // Null and "" are returned unchanged, so null stays null rather than becoming an empty
            // string.
            if (string.IsNullOrEmpty(value)) return value;

            // A negative length is treated as its magnitude, so "abcdef".LocalLeft(-3) gives
            // "abc".
            maxLength = Math.Abs(maxLength);

            // A length at or beyond the string length returns the whole string: "abc".LocalLeft(5)
            // is "abc".
            return (value.Length <= maxLength
                   ? value
                   : value.Substring(0, maxLength)
                   );
        }

        /// <summary>
        /// Get a substring of the last N characters.
        /// </summary>
        public static string LocalRight(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;

            maxLength = Math.Abs(maxLength);

            // For "abcdef" with 2 the start index is 6 - 2 = 4, giving "ef".
            return (value.Length <= maxLength
                   ? value
                   : value.Substring(value.Length - maxLength, maxLength)
                   );
        }


        /// <summary>
        /// Hash a string using MD5 
        /// </summary>  
        public static string LocalMD5Hash(this string value)
        {
            // Null or "" gives an empty string rather than the digest of an empty input.
            if (string.IsNullOrEmpty(value)) return string.Empty;

            System.Security.Cryptography.MD5CryptoServiceProvider x = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The bytes depend on the platform's default encoding, so the same text can hash
            // differently where that encoding differs.
            byte[] bs = System.Text.Encoding.Default.GetBytes(value);
            // The 16-byte digest becomes uppercase hex pairs joined by hyphens: 32 hex digits plus
            // 15 hyphens, 47 characters in total.
            return System.BitConverter.ToString(x.ComputeHash(bs));
        }

        /// <summary>
        /// Add a string if it is not empty, otherwise return original
        /// </summary>
        public static string LocalAddIfNotEmpty(this string value, string toAdd, string delimeter)
        {
            // With an empty start value only toAdd is returned, with no leading delimiter:
            // "".LocalAddIfNotEmpty("b", ",") is "b", while "a" gives "a,b". An empty toAdd still
            // appends the delimiter, so "a" gives "a,".
            if (string.IsNullOrEmpty(value)) return toAdd;
            else
            {                
                return string.Format("{0}{1}{2}", value, delimeter, toAdd);
            }
            

            
        }
    }

}
