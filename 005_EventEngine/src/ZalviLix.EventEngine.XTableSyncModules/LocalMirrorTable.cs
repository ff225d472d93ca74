/*
 * Decides for each sync run whether a local mirror table should only be filled or also read from,
 * based on the configured mode and the table's current state. prepareLocalMirrorTable drives the
 * abstract checks that the database-specific subclasses implement: an optional drop in rebuild
 * mode, an existence check, then either creation or a field check with drop-and-recreate, and
 * finally a row count. The chosen action is stored in localMirrorAction, and FillLocalMirror and
 * UseLocalMirror read it from there. Before the first prepareLocalMirrorTable call both properties
 * are false and NoOfRows is -1.
 */
using log4net;
using MySql.Data.MySqlClient;
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace ZalviLix.EventEngine.XTableSyncModules {
    public abstract class LocalMirrorTable {

        #region Constants representing the different actions of the local mirror functionality
        /// <summary>
        /// Values that prepareLocalMirrorTable returns and stores; lgaUNKNOWN is returned only when
        /// preparation throws, and it is never stored in localMirrorAction.
        /// </summary>
        public static int lgaUNKNOWN = -1;
        public static int lgaDO_NOT_USE = 0;
        public static int lgaONLY_FILL = 1 ;
        public static int lgaUSE_AND_FILL = 2;
        #endregion



        #region Parameters and local variables
        private string connectionstr = "";
        private string timestampFieldname = "TIMESTAMP";
        private string localMirrorTable = "";
        private int localMirrorMode = 0;
        /// <summary>
        /// Only prepareLocalMirrorTable changes this; the default keeps FillLocalMirror and
        /// UseLocalMirror false until it has run.
        /// </summary>
        private int localMirrorAction = lgaDO_NOT_USE;

        private SyncTable stSrc;
        /// <summary>
        /// -1 until prepareLocalMirrorTable has counted rows; ignore mode never counts, so the
        /// value stays -1 there.
        /// </summary>
        private long recordsInLocalMirror = -1;

        #endregion



        #region Constructor(s)
        public LocalMirrorTable(string constr, string tsField, int loclMirrorMode, string loclMirrorTable, SyncTable stSrc) {
            this.connectionstr = constr;
            this.timestampFieldname = tsField;
            this.localMirrorMode = loclMirrorMode;
            this.localMirrorTable = loclMirrorTable;
            this.stSrc = stSrc;
        }
        #endregion



        #region Acess public parameters and variables
        public string ConnectionString {
            get { return connectionstr; }
        }

        public bool FillLocalMirror {
            // Filling happens in both lgaONLY_FILL and lgaUSE_AND_FILL, while UseLocalMirror is
            // true only for the latter.
            get { return localMirrorAction == lgaONLY_FILL || localMirrorAction == lgaUSE_AND_FILL; }
        }

        public bool UseLocalMirror {
            get { return localMirrorAction == lgaUSE_AND_FILL; }
        }

        public SyncTable DBSourceTable { get { return stSrc; } set { stSrc = value; } }

        public string LocalMirrorTablename {
            get { return localMirrorTable; }
        }

        public int LocalMirrorMode {
            get { return localMirrorMode; } set { localMirrorMode = value; } }

        public long NoOfRows {
            get { return recordsInLocalMirror; } 
        }
        #endregion



        #region "Abstract" methods that haveto be implemented in the sub classes
        internal abstract bool hasTableAllNecessaryFields();
        internal abstract bool createLocalMirrorTable();
        internal abstract bool existsLocalMirrorTable();
        internal abstract bool removeLocalMirrorTable();
        internal abstract long getRecordsInLocalMirror(string connectionstr, string localMirrorTablename);
        #endregion



        #region Public Methods
        /// <summary>
        /// The earlier assignments to retval are overwritten by the row count step, so a successful
        /// run returns only lgaONLY_FILL or lgaUSE_AND_FILL, depending on the count alone. The
        /// boolean results of the subclass calls are not checked. Any exception returns lgaUNKNOWN
        /// and leaves localMirrorAction at its previous value.
        /// </summary>
        public int prepareLocalMirrorTable() {
            int retval = lgaUNKNOWN;
            try {
                if (localMirrorMode == TableSyncConst.LOCALMIRRORMODE_IGNORE) {  // Ignore local mirror table, do not use it...
                    log.Debug(stSrc.getLogPrefix() + "No local mirror table functionality is used.");
                    localMirrorAction = lgaDO_NOT_USE;
                    return localMirrorAction;
                }

                log.Debug(stSrc.getLogPrefix() + "Preparing local Mirror table " + this.LocalMirrorTablename + "...");

                // Dropping first makes the existence check below fail, so the table is recreated
                // empty and the count then selects lgaONLY_FILL.
                if (localMirrorMode == TableSyncConst.LOCALMIRRORMODE_REBUILD) {  // Remove local mirror table before starting...
                    removeLocalMirrorTable();
                    retval = lgaONLY_FILL;  // only filling in this run - in next run the Mirror table shoul bw used
                    log.Debug(stSrc.getLogPrefix() + "Local Mirror table " + this.LocalMirrorTablename + " will be rebuild...");
                }

                if (!existsLocalMirrorTable()) {
                    log.Debug(stSrc.getLogPrefix() + "Local Mirror table " + this.LocalMirrorTablename + " does not exist.");
                    createLocalMirrorTable();
                    retval = lgaONLY_FILL;  // only filling in this run - in next run the Mirror table shoul bw used
                } else {
                    if (hasTableAllNecessaryFields()) {
                        log.Debug(stSrc.getLogPrefix() + "Local Mirror table " + this.LocalMirrorTablename + " has all necessary fields.");
                    } else {
                        log.Debug(stSrc.getLogPrefix() + "Local Mirror table " + this.LocalMirrorTablename + " is missing some necessary fields and has to be rebuild.");
                        // A table missing required columns is dropped with its rows and recreated,
                        // so it is filled from scratch again.
                        removeLocalMirrorTable();
                        createLocalMirrorTable();
                        retval = lgaONLY_FILL;  // only filling in this run - in next run the Mirror table shoul bw used
                    }
                }

                recordsInLocalMirror = getRecordsInLocalMirror(connectionstr, this.LocalMirrorTablename);
                // Example: 0 rows gives lgaONLY_FILL and 1500 rows gives lgaUSE_AND_FILL; a
                // negative count is handled the same as an empty table.
                if (recordsInLocalMirror<= 0) {
                    retval = lgaONLY_FILL;
                    log.Debug(stSrc.getLogPrefix() + "Local Mirror Table is empty and will now be initially filled.");
                } else {
                    retval = lgaUSE_AND_FILL;
                    log.Debug(stSrc.getLogPrefix() + "Local Mirror Table contains " + recordsInLocalMirror + " records and will be used...");
                }
                this.localMirrorAction = retval;

            } catch (Exception ex) {
                log.Error(stSrc.getLogPrefix() + "Error preparing local mirror table", ex);
                retval = lgaUNKNOWN;
            }
            return retval;
        }
        #endregion



        #region Statid variables
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
