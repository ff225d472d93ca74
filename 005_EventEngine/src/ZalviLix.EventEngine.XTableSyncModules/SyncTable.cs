/*
 * Holds the shared state and SQL-building helpers for one side of a table sync, either the source
 * or the target, while concrete subclasses supply every database-specific statement through the
 * abstract members. prepareSync is called on the source instance with the target instance. It
 * checks the connection, reads the source structure, counts rows on both sides, then decides
 * whether the target must be dropped, created or altered, and finally resets the target's control
 * field. The fragment helpers walk dbfields in list order and format each column name through the
 * subclass's fitFieldname, so column order in generated SQL follows that list.
 */
using log4net;
using PelteLin.NET;
using CaltaLia.NET;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;

namespace ZalviLix.EventEngine.XTableSyncModules
{
    /// <summary>
    /// Abstract base for any (e.g.) MySql or MariaDB
    /// </summary>
    public abstract class SyncTable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region "Fields"
        /// <summary>
        /// Column list that every fragment builder below iterates in order; it is exposed as
        /// DBFields and handed to createTargetTable so the target is created with the source's
        /// columns.
        /// </summary>
        internal List<SyncField> dbfields = new List<SyncField>();
        #endregion

        #region "Public properties"
        /// <summary>
        /// Flag if this instance is the source
        /// </summary>
        public bool IsSource { get; set; }
        /// <summary>
        /// Name of table to be synced
        /// </summary>
        public string Tablename { get; set; }
        /// <summary>
        /// Connection string to be used
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Field for deletes, especially for using local mirror mode
        /// </summary>
        public string ControlField { get; set; }
        /// <summary>
        /// Field to use as timestamp
        /// </summary>
        public string TimestampField { get; private set; }
        /// <summary>
        /// Filter to be applied to the table to sync
        /// </summary>
        public string WhereFilter { get; set; }
        /// <summary>
        /// DBType
        /// </summary>
        public TableSyncConst.TS_DBType dbtype { get; set; }
        /// <summary>
        /// Local Mirror table
        /// </summary>
        public LocalMirrorTable LocalMirrorTable { get; set; }
        /// <summary>
        /// Flag if no recreation should be made if number of rows differ
        /// </summary>
        public bool IgnoreSizeDifferences { get; set; }
        /// <summary>
        /// Deletes are enabled just by giving a non-empty ControlField; prepareSync combines this
        /// with UseLocalMirror to decide whether to mark the control field on the target.
        /// </summary>
        public bool DoDeletes
        {
            get
            {
                return !string.IsNullOrEmpty(ControlField);
            }
        }
        public string CurrentPK { get; set; }
        public List<SyncField> DBFields { get { return dbfields; } }
        /// <summary>
        /// Some syncs can expect many changes, e.g. when target table does not exist yet, changes have to be expected.
        /// </summary>
        public bool ExpectManyChanges { get; set; }
        /// <summary>
        /// Set by prepareSync from getNoOfSourceRowsToSync and used there as the base of the
        /// ExpectManyChanges ratio.
        /// </summary>
        public long NoOfSourceRows { get; set; }
        public int NoOfRecsToInform { get; set; }
        public string ThreadId { get; set; }
        public XTableSyncWorker MyWorker { get; set; }
        #endregion

        #region "Constructors"
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connstr">connstr</param>
        /// <param name="tablename">tablename</param>
        /// <param name="controlField">controlField</param>
        /// <param name="timestampField">timestampField</param>
        /// <param name="isSource">isSource</param>
        public SyncTable(string connstr, string tablename, string controlField, string timestampField, bool isSource, int noOfRecsToInform)
        {
            // dbtype, LocalMirrorTable, ThreadId and MyWorker are not set here; prepareSync
            // dereferences LocalMirrorTable, so if it is still null the resulting exception is
            // caught there and reported as ERRCODE_PreparingSyncFailed.
            ConnectionString = connstr;
            Tablename = tablename;
            ControlField = controlField;
            // TimestampField has a private setter, so this constructor is the only place it is
            // assigned.
            TimestampField = timestampField;
            IsSource = isSource;
            IgnoreSizeDifferences = false;
            ExpectManyChanges = false;
            NoOfRecsToInform = noOfRecsToInform;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Case-insensitive match made by lower-casing both sides; returns the first matching field
        /// in list order, or null if none matches.
        /// </summary>
        public SyncField GetDBFieldByName(string columnName)
        {
            SyncField fieldByName = null;
            foreach (SyncField part in dbfields)
            {
                if (part.Fieldname.ToLower() == columnName.ToLower())
                {
                    fieldByName = part;
                    break;
                }
            }

            return fieldByName;
        }

        /// <summary>
        /// With expectManyChanges the query reads all columns via "*"; otherwise only primary-key
        /// columns and the timestamp column are read, each formatted by fitFieldname and joined
        /// with ", ". For fields Id (PK), Name and Changed (timestamp) the result is
        /// fitFieldname("Id") + ", " + fitFieldname("Changed"). An empty dbfields list yields "".
        /// </summary>
        public string getSelectFields(bool expectManyChanges)
        {
            string fields = "";

            if (expectManyChanges)
            {
                fields = "*";
            }
            else
            {
                foreach (SyncField field in dbfields)
                {
                    // TimestampField.ToLower() runs only for non-key fields because of the
                    // short-circuit, but for those TimestampField must not be null.
                    if (field.IsPrimaryField || field.Fieldname.ToLower() == TimestampField.ToLower())
                    {
                        if (!string.IsNullOrEmpty(fields))
                        {
                            fields = fields + ", ";
                        }

                        fields = fields + fitFieldname(field.Fieldname);
                    }
                }
            }

            return fields;
        }


        /// <summary>
        /// Returns "" for an empty filter; otherwise every literal occurrence of the table name
        /// followed by a dot is removed, or replaced by the prefix followed by a dot. Example:
        /// filter "orders.status = 1", tablename "orders", prefix "s" gives "WHERE s.status = 1";
        /// with no prefix it gives "WHERE status = 1". The replacement is case-sensitive plain
        /// text.
        /// </summary>
        public string getWhereFilterWithPrefix(string prefix, string tablename, string filter)
        {
            string wherefilter = "";
            if (!string.IsNullOrEmpty(filter))
            {
                if (string.IsNullOrEmpty(prefix))
                {
                    wherefilter = "WHERE " + filter.Replace(tablename + ".", "");
                }
                else
                {
                    wherefilter = "WHERE " + filter.Replace(tablename + ".", prefix + ".");
                }
            }

            return wherefilter;
        }

        /// <summary>
        /// Returns the raw, unformatted name of the first primary-key field in list order, or "" if
        /// the table has no key field.
        /// </summary>
        internal string getFirstPKField()
        {
            string firstPKField = "";

            foreach (SyncField field in dbfields)
            {
                if (field.IsPrimaryField)
                {
                    firstPKField = field.Fieldname;
                    break;
                }
            }

            return firstPKField;
        }


        /// <summary>
        /// Strips spaces, hyphens and plus signs, so "Order-No +1" becomes "OrderNo1". This is
        /// stricter than fitFieldnameForParam, which only removes spaces.
        /// </summary>
        internal string fitForParamname(string fieldname)
        {
            string fitted = fieldname.Replace(" ", "").Replace("-", "").Replace("+", "");
            // The loop repeats the replacement until a pass changes nothing; since Replace already
            // removes every occurrence, the second pass only confirms the string is stable.
            for (string oldfitted = ""; fitted != oldfitted; fitted = fitted.Replace(" ", "").Replace("-", "").Replace("+", ""))
            {
                oldfitted = fitted;
            }

            return fitted;
        }

        /// <summary>
        /// Builds prefixes such as "Thread3 Syncing from &lt;db type name&gt; orders: "; the thread
        /// part is left out when ThreadId is empty, and the direction word follows IsSource.
        /// </summary>
        public string getLogPrefix()
        {
            if (IsSource)
            {
                return string.Format("{2}Syncing from {0} {1}: ", TableSyncConst.getDBTypeName(dbtype)
                    , Tablename, string.IsNullOrEmpty(ThreadId) ? string.Empty : string.Format("Thread{0} ", ThreadId));
            }

            return string.Format("{2}Syncing to {0} {1}: ", TableSyncConst.getDBTypeName(dbtype), Tablename,
                string.IsNullOrEmpty(ThreadId) ? string.Empty : string.Format("Thread{0} ", ThreadId));
        }


        /// <summary>
        /// Early returns report a failed connection or structure read. Once the source structure is
        /// read, the result stays ERRCODE_Ok even when later steps only log a failure, such as a
        /// failed createTargetTable. Any exception replaces it with ERRCODE_PreparingSyncFailed.
        /// </summary>
        internal int prepareSync(SyncTable stTarget)
        {
            int retcode = TableSyncConst.ERRCODE_UnknownError;
            try
            {
                if (checkConnection())
                {
                    if (buildStructureOfTable(TimestampField))
                    {
                        retcode = TableSyncConst.ERRCODE_Ok;

                        //Prepare structure of Tables, Create if LocalMirrorMode = REBUILD
                        LocalMirrorTable.prepareLocalMirrorTable();

                        //Get number of rows to decide if to do a DROP TABLE or if the existence is knowm to XTableSync
                        NoOfSourceRows = getNoOfSourceRowsToSync();
                        log.Debug(getLogPrefix() + "In the source table " + Tablename + " " + NoOfSourceRows + " rows have to be synced.");

                        bool dropTargetTable = false;

                        // The target count doubles as a status: -1 means the table is missing and
                        // will be created, zero or more is the real count, and any other negative
                        // value means it cannot be accessed and is scheduled for dropping.
                        long noOfTargetRows = stTarget.checkConnectionAndGetNoOfRowsInTarget();
                        if (noOfTargetRows == -1)
                        {
                            log.Debug(getLogPrefix() + "Target table " + stTarget.Tablename + " does not exists and will be created.");
                        }
                        else if (noOfTargetRows >= 0)
                        {
                            log.Debug(getLogPrefix() + "In the target table " + stTarget.Tablename + " are already " + noOfTargetRows + " rows.");
                        }
                        else
                        {
                            log.Warn(getLogPrefix() + "Target table " + stTarget.Tablename + " can not be accessed, it will be rebuild.");
                            dropTargetTable = true;
                        }

                        // REBUILD always forces the target to be dropped so it is rebuilt together
                        // with the local mirror.
                        if (LocalMirrorTable.LocalMirrorMode == TableSyncConst.LOCALMIRRORMODE_REBUILD)
                        {
                            log.Debug(getLogPrefix() + "LocalMirrorMode is REBUILD, so the target table " + stTarget.Tablename + " will be rebuilt.");
                            dropTargetTable = true;
                        }

                        // Only in USE mode, and only when the mirror reports a positive row count
                        // that differs from the target count. Unless IgnoreSizeDifferences is set,
                        // the mirror is switched to REBUILD and prepared again, and the target is
                        // dropped, so both are rebuilt. A mirror count of zero skips this check.
                        if (LocalMirrorTable.LocalMirrorMode == TableSyncConst.LOCALMIRRORMODE_USE && noOfTargetRows != LocalMirrorTable.NoOfRows && LocalMirrorTable.NoOfRows > 0)
                        {
                            if (IgnoreSizeDifferences)
                            {
                                log.Debug(getLogPrefix() + "Number of rows in target (" + noOfTargetRows + ") is different to the number of rows in the local Mirror Table (" + LocalMirrorTable.NoOfRows + "). Due to the setting IgnoreSizeDifference no rebuilding will occur.");
                            }
                            else
                            {
                                log.Debug(getLogPrefix() + "Number of rows in target (" + noOfTargetRows + ") is different to the number of rows in the local Mirror Table (" + LocalMirrorTable.NoOfRows + "). Both will be rebuild...");
                                dropTargetTable = true;
                                LocalMirrorTable.LocalMirrorMode = TableSyncConst.LOCALMIRRORMODE_REBUILD;
                                LocalMirrorTable.prepareLocalMirrorTable();
                            }
                        }

                        //Do the prepared Drop Table
                        if (dropTargetTable)
                        {
                            log.Debug(getLogPrefix() + "Target table " + stTarget.Tablename + " will be dropped. Notice that it is ok that the DROP may fail if the target table does not exist on the target database...");
                            stTarget.dropTargetTable();
                            // After dropping, the target is treated as missing so the creation
                            // branch below runs.
                            noOfTargetRows = -1;
                        }

                        // Many changes are expected when the counts differ by more than a quarter
                        // of the source rows. Example: 1000 source and 700 target gives 300*4=1200
                        // > 1000, so true; 1000 and 900 gives 400, so false. With both counts 0 it
                        // is false.
                        ExpectManyChanges = Math.Abs(NoOfSourceRows - noOfTargetRows) * 4 > NoOfSourceRows;

                        if (noOfTargetRows == -1)
                        {
                            log.Debug(getLogPrefix() + "It seems that the target table " + stTarget.Tablename + " does not exist in the target database. It will be created...");
                            ExpectManyChanges = true;
                            // The target is created from this source's field list, so its columns
                            // follow the source structure.
                            if (stTarget.createTargetTable(DBFields))
                            {
                                log.Debug(getLogPrefix() + "Creating " + TableSyncConst.getDBTypeName(stTarget.dbtype) + " table " + stTarget.Tablename + " seems to have succeeded.");
                            }
                            else
                            {
                                log.Warn(getLogPrefix() + "Creating " + TableSyncConst.getDBTypeName(stTarget.dbtype) + " table " + stTarget.Tablename + " seems to have failed.");
                            }
                        }
                        else
                        {
                            log.Debug(getLogPrefix() + TableSyncConst.getDBTypeName(stTarget.dbtype) + " table " + stTarget.Tablename + " already exists.");
                        }

                        //Now alter the Target table
                        //Prepare structure of Tables
                        if (stTarget.buildStructureOfTable(stTarget.TimestampField))
                        {
                            //Alter the Database
                            bool expectmanychanges = ExpectManyChanges;
                            // C# cannot pass a property by ref, so the flag is copied to a local,
                            // possibly raised by alterTargetTable while comparing against this
                            // source, and written back.
                            stTarget.alterTargetTable(this, ref expectmanychanges);
                            ExpectManyChanges = expectmanychanges;
                        }
                        else
                        {
                            log.Debug(getLogPrefix() + TableSyncConst.getDBTypeName(stTarget.dbtype) + " table " + stTarget.Tablename + " does not have to be altered.");
                        }



                        // Control-field marking happens only when deletes are enabled and no local
                        // mirror is in use; resetControlField returns the number of target records
                        // it marked.
                        if (DoDeletes && !LocalMirrorTable.UseLocalMirror)
                        {
                            log.Debug(getLogPrefix() + "Deletes on Target may be possible. Preparing field " + ControlField + "...");
                            long marked = stTarget.resetControlField();
                            log.Debug(getLogPrefix() + marked + " records were marked in field " + stTarget.ControlField + " on " + TableSyncConst.getDBTypeName(stTarget.dbtype) + " table + " + stTarget.Tablename + ".");
                        }
                    }
                    else
                    {
                        return TableSyncConst.ERRCODE_ReadStructureFailed;
                    }
                }
                else
                {
                    return TableSyncConst.ERRCODE_ConnectionCanNotBeOpened;
                }

            }
            catch (Exception ex)
            {
                // Any exception after the structure read overrides the already-set ERRCODE_Ok.
                log.Error(getLogPrefix() + "Error preparing Sync", ex);
                retcode = TableSyncConst.ERRCODE_PreparingSyncFailed;
            }

            return retcode;
        }

        internal string getMergeParamsForPK()
        {
            string mergeParams = "";

            foreach (SyncField field in dbfields)
            {
                if (field.IsPrimaryField)
                {
                    mergeParams = mergeParams.LocalAddIfNotEmpty("@par" + fitFieldnameForParam(field.Fieldname) + " " + fitFieldname(field.Fieldname), ", ");
                }
            }

            return mergeParams;
        }

        internal string getParamsForPK()
        {
            string pkparams = "";

            foreach (SyncField field in dbfields)
            {
                if (field.IsPrimaryField)
                {
                    pkparams = pkparams.LocalAddIfNotEmpty(string.Format("@par{0}", fitFieldnameForParam(field.Fieldname)), ", ");
                }
            }

            return pkparams;
        }

        /// <summary>
        /// Trims and removes inner spaces only, so "Order No" becomes "OrderNo" while hyphens and
        /// plus signs are kept.
        /// </summary>
        private string fitFieldnameForParam(string fieldname)
        {
            return fieldname.Trim().Replace(" ", "");
        }

        /// <summary>
        /// Join condition over all key columns, e.g. prefixes "s" and "t" with keys Id and Sub give
        /// "s.Id = t.Id AND s.Sub = t.Sub", each column formatted by fitFieldname. It is "" when no
        /// key exists.
        /// </summary>
        internal string getMatchesForPK(string prefix1, string prefix2)
        {
            string matchesForPK = "";

            foreach (SyncField field in dbfields)
            {
                if (field.IsPrimaryField)
                {
                    matchesForPK = matchesForPK.LocalAddIfNotEmpty(prefix1 + "." + fitFieldname(field.Fieldname) + " = " + prefix2 + "." + fitFieldname(field.Fieldname), " AND ");
                }
            }

            return matchesForPK;
        }

        /// <summary>
        /// Key columns as a ", "-separated list, each qualified with the prefix and a dot unless
        /// the prefix is empty.
        /// </summary>
        internal string getListOfPrimaryFieldsWithPrefix(string prefix)
        {
            string fields = "";

            foreach (SyncField field in dbfields)
            {
                if (field.IsPrimaryField)
                {
                    if (string.IsNullOrEmpty(prefix))
                    {
                        fields = fields.LocalAddIfNotEmpty(fitFieldname(field.Fieldname), ", ");
                    }
                    else
                    {
                        fields = fields.LocalAddIfNotEmpty(prefix + "." + fitFieldname(field.Fieldname), ", ");
                    }
                }
            }
            return fields;
        }
        #endregion

        #region "MustOverride"
        /// <summary>
        /// prepareSync relies on these overrides on the source side (buildStructureOfTable,
        /// getNoOfSourceRowsToSync) and the target side. checkConnectionAndGetNoOfRowsInTarget must
        /// return -1 for a missing table and another negative value for an inaccessible one;
        /// dropTargetTable, createTargetTable, alterTargetTable and resetControlField are also
        /// called on the target. A false result from buildStructureOfTable on the source is treated
        /// as a structure-read failure.
        /// </summary>
        abstract public bool buildStructureOfTable(string timestampfield);
        abstract public bool insertIntoTarget(DbDataReader dr, bool expectManyChanges, SyncTable stSrc);
        abstract public bool updateInTarget(DbDataReader dr, bool expectManyChanges, SyncTable stSrc);
        abstract internal bool createTargetTable(List<SyncField> theFields);
        abstract internal string getCreateStmt(List<SyncField> theFields);
        abstract internal void dropTargetTable();
        abstract internal bool alterTargetTable(SyncTable stSrc, ref bool expectManyChanges);
        abstract internal string getAlterStmtTo(SyncTable otherdbtable);
        /// <summary>
        /// Every fragment builder above formats column names through this override, so quoting or
        /// escaping rules belong to the subclass.
        /// </summary>
        abstract internal string fitFieldname(string fieldname);
        abstract internal string getTimestampContent(DbDataReader dr);
        abstract internal string getCreateForLocalMirror(string localMirrorTablename);
        abstract internal void setLocalMirror(int localMirrorMode, string localMirrorTablename);

        /// <summary>
        /// The ref overload also hands back a database name; prepareSync uses the parameterless
        /// overload.
        /// </summary>
        abstract internal bool checkConnection(ref string dbname);
        abstract internal long getRowsInTable();
        abstract internal string lookupTimestamp(DbDataReader dr);
        abstract internal DbDataReader lookup1Row(DbDataReader dr);
        abstract internal string getQueryUsingLocalMirror(string localMirrorTable, string filter, bool onlyCount);
        abstract internal string getQueryUsingLocalMirrorToDel(string localMirrorTable, string filter, bool onlyCount);
        abstract internal int deleteWithPK(DbDataReader dr, string aTablename = "");
        abstract internal bool markLocalMirrorRecord(string localMirrorTable, DbDataReader dr);
        abstract internal long getNoOfSourceRowsToSync();
        abstract internal long checkConnectionAndGetNoOfRowsInTarget();
        abstract internal long resetControlField();
        abstract internal bool checkConnection();

        abstract internal int runSyncLoop(SyncTable stTarget, CounterItems cis);

        abstract internal string getQueryToLoopThroughSource();
        abstract internal int deleteInTarget();
        abstract internal bool deletesFromLocalMirror(SyncTable stTarget, CounterItems cis);
        abstract internal bool deleteInTarget(DbDataReader dr);
        #endregion
    }
}
