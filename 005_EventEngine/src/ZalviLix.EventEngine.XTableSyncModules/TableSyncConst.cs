/*
 * Holds the status codes, the source/target database type with helpers to parse and display it,
 * and the mirror mode values that LocalMirrorTable.prepareLocalMirrorTable compares against.
 */
using System;

namespace ZalviLix.EventEngine.XTableSyncModules {
    public static class TableSyncConst {

        #region Return Value / Status
        /// <summary>
        /// Has no initializer, so its value is 0.
        /// </summary>
        internal static readonly int ERRCODE_Ok;
        internal static readonly int ERRCODE_UnknownError = -1;
        internal static readonly int ERRCODE_ConnectionCanNotBeOpened = 10;
        internal static readonly int ERRCODE_PreparingSyncFailed = 11;
        internal static readonly int ERRCODE_RunningSyncLoopFailed = 21;
        internal static readonly int ERRCODE_ReadStructureFailed = 31;
        #endregion



        #region Type of source/target system
        public enum TS_DBType { MSSQL = 0, MySql = 1 }

        public static string getDBTypeName(TS_DBType dbtype) {
            string v = "";
            switch (dbtype) {
                case TS_DBType.MSSQL: v = "MS SQL"; break;
                case TS_DBType.MySql: v = "MySql"; break;
                default: v = "UNKNOWN"; break;
            }
            return v;
        }

        /// <summary>
        /// Case and surrounding spaces are ignored, so "  MySQL " gives MySql. Any unrecognized
        /// string, such as "oracle", falls back to MSSQL. A null argument throws.
        /// </summary>
        public static TS_DBType getDBType(string dbtypeString) {
            TS_DBType dbtype = TS_DBType.MSSQL;
            dbtypeString = dbtypeString.ToLower().Trim();
            if ((dbtypeString == "mssql") || (dbtypeString == "ms sql") || (dbtypeString == "ms")) dbtype = TS_DBType.MSSQL;
            if ((dbtypeString == "mysql") || (dbtypeString == "my sql") || (dbtypeString == "my")) dbtype = TS_DBType.MySql;

            return dbtype;
        }
        #endregion



        #region Mode for use of local mirror table 
        public const int LOCALMIRRORMODE_IGNORE = 0;
        public const int LOCALMIRRORMODE_USE = 1;
        public const int LOCALMIRRORMODE_REBUILD = 2;
        /// <summary>
        /// Named aliases that carry exactly the same values as the three mode constants above.
        /// </summary>
        public static class TS_LocalMirrorMode { public const int NotUsed = LOCALMIRRORMODE_IGNORE, Update = LOCALMIRRORMODE_USE, Rebuild = LOCALMIRRORMODE_REBUILD; }
        #endregion
    }
}
