/*
 * Implements the same mirror-table operations for MySQL through SWUtilMySql. Unlike the SQL Server
 * version, the create statement runs without an existence guard, and a negative execQuery result
 * counts as failure. Existence is checked with SWUtilMySql.existsTable on a freshly opened
 * connection. The drop uses DROP TABLE IF EXISTS. The field check applies the same rules: every
 * source primary key column, plus LocalMirrorTS and LastChanged, must be present.
 */
using log4net;
using MySql.Data.MySqlClient;
using CaltaLia.NET;
using System;
using System.Reflection;

namespace ZalviLix.EventEngine.XTableSyncModules {
    public class LocalMirrorTableMySql : LocalMirrorTable {
        public LocalMirrorTableMySql(string constr, string tsField, int loclMirrorMode, string loclMirrorTable, SyncTable stSrc) : base(constr, tsField, loclMirrorMode, loclMirrorTable, stSrc) { }


        #region Abstract methods implementation
        internal override bool createLocalMirrorTable() {
            bool retval = true;
            try {
                // No existence guard is added here; prepareLocalMirrorTable calls this only after
                // the table was found absent or was just dropped.
                string cmdStr = this.DBSourceTable.getCreateForLocalMirror(this.LocalMirrorTablename);

                int resnum = SWUtilMySql.execQuery(this.ConnectionString, cmdStr);
                // Zero is accepted as success; only a negative result from execQuery is treated as
                // failure and makes the method return false.
                if (resnum >= 0) {
                    log.Debug(this.DBSourceTable.getLogPrefix() + "Successfully created local mirror table " + this.LocalMirrorTablename);
                } else {
                    log.Warn(string.Format("{0}Can not create the local mirror table {1}", this.DBSourceTable.getLogPrefix(), this.LocalMirrorTablename));
                    retval = false;
                }

            } catch (Exception ex) {
                log.Error(this.DBSourceTable.getLogPrefix() + "Error creating local mirror table", ex);
                retval = false;
            }
            return retval;
        }

        internal override bool existsLocalMirrorTable() {
            bool retval = false;
            try {
                // existsTable is handed a command bound to this open connection; the command text
                // starts empty and is left to the helper.
                using (MySqlConnection cntMySql = new MySqlConnection(this.ConnectionString)) {
                    cntMySql.Open();

                    using (MySqlCommand cmd = new MySqlCommand("", cntMySql)) {

                        retval = (SWUtilMySql.existsTable(cmd, this.LocalMirrorTablename));
                    }
                }

            } catch (Exception ex) {
                log.Error(this.DBSourceTable.getLogPrefix() + "Error checking local mirror table for existance", ex);
                retval = false;
            }
            return retval;
        }

        internal override long getRecordsInLocalMirror(string connectionstr, string localMirrorTablename) {
            // Unlike the SQL Server version, this uses the table name parameter but still takes
            // the connection from the property; prepareLocalMirrorTable passes
            // LocalMirrorTablename, so both refer to the same table. The count is not caught here.
            string cmdStr = "SELECT count(*) as anz FROM " + SWUtilMySql.fitMySqlName(localMirrorTablename);
            return SWUtilMySql.getLongByQuery(this.ConnectionString, cmdStr, "anz", -1);
        }

        internal override bool hasTableAllNecessaryFields() {
            bool retval = false;
            try {

                // Reads the mirror's own structure with LocalMirrorTS as its timestamp field, so
                // its columns can be looked up by name below.
                SyncTable stlm = new SyncTableMySql(this.ConnectionString, this.LocalMirrorTablename, "", "LocalMirrorTS", true, 50);

                using (MySqlConnection cntMySql = new MySqlConnection(this.ConnectionString)) {
                    cntMySql.Open();

                    if (stlm.buildStructureOfTable("")) {
                        retval = true;
                        // Only source primary key fields are required, and the first missing one
                        // ends the loop; the two bookkeeping checks below still run and log.
                        foreach (SyncField field in this.DBSourceTable.DBFields) {

                            if (field.IsPrimaryField && stlm.GetDBFieldByName(field.Fieldname) == null) {
                                log.Warn(this.DBSourceTable.getLogPrefix() + "PK Field " + field.Fieldname + " of source table " + this.DBSourceTable.Tablename + " is missing in local mirror table!");
                                retval = false;
                                break;
                            }
                        }

                        if (stlm.GetDBFieldByName("LocalMirrorTS") == null) {
                            log.Warn(this.DBSourceTable.getLogPrefix() + "LocalMirrorTS Field is missing in local mirror table!");
                            retval = false;
                        }

                        if (stlm.GetDBFieldByName("LastChanged") == null) {
                            log.Warn(this.DBSourceTable.getLogPrefix() + "LastChanged Field is missing in local mirror table!");
                            retval = false;
                        }

                    } else log.Error(this.DBSourceTable.getLogPrefix() + "Building structure of LocalMirror Table fails.");
                }

            } catch (Exception ex) {
                log.Error(this.DBSourceTable.getLogPrefix() + "Error checking local mirror table", ex);
                retval = false;
            }
            return retval;
        }

        internal override bool removeLocalMirrorTable() {
            bool retval = true;
            try {
                // IF EXISTS keeps the statement from failing when the table is absent; the name is
                // quoted through fitMySqlName.
                string cmdStr = $"DROP TABLE IF EXISTS {SWUtilMySql.fitMySqlName(this.LocalMirrorTablename)}";

                int resnum = SWUtilMySql.execQuery(this.ConnectionString, cmdStr);
                // resnum only chooses the log message; retval stays true unless an exception
                // occurs.
                if (resnum > 0) {
                    log.Debug(this.DBSourceTable.getLogPrefix() + "Successfully removed local mirror table " + this.LocalMirrorTablename);
                } else {
                    log.Debug(this.DBSourceTable.getLogPrefix() + "Local mirror table " + this.LocalMirrorTablename + " does not seem to exist, so no dropping.");
                }

            } catch (Exception ex) {
                log.Error(this.DBSourceTable.getLogPrefix() + "Error removing local mirror table", ex);
                retval = false;
            }
            return retval;
        }
        #endregion



        #region "Static" variables
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
