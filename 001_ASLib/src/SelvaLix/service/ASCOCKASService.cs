using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;

namespace SelvaLix.service
{
	/// <summary>
	/// Offering the methods of the webservice soap interface
	/// </summary>
	public class DataWorker
	{
		/// <summary>
		/// log4net-object to protocol messages
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// identification of this worker
		/// </summary>
		public string requestID = "";
		/// <summary>
		/// object of the request-values
		/// </summary>
		public ASRequestBO req_bo;
		/// <summary>
		/// connection string for the product database
		/// </summary>
		private string connectionString;
		/// <summary>
		/// ASActivationAggregate - List of entries of table tblWASActivation
		/// </summary>
		ASActivationAggregate acts;
		/// <summary>
		/// Entry for tblWASActivation
		/// </summary>
		public ASActivation act;
        /// <summary>
        /// slot for tblWASActivationSlot
        /// </summary>
		public ASActivationSlot slot;
		/// <summary>
		/// entry for table tblToAcknowledge
		/// </summary>
		ToAcknowledge toack;
		/// <summary>
		/// ASAnswerAggregate - List of entries of table tblWAnswer
		/// </summary>
		ASAnswerAggregate answs;
		/// <summary>
		/// entry for tblWASRequestActivationLink
		/// </summary>
		ASRequestActivationLink reqactlink;
        /// <summary>
        /// read value for idWASActivation of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        int backup_idxRequestForInstcodes = -1;
        /// <summary>
        /// read value for idWASActivation of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        int backup_idxRequestOfLastActivation = -1;
        /// <summary>
        /// read value for idWASActivation of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        int backup_idxRequestOfLastReactivation = -1;
        /// <summary>
        /// read field NoOfActivations of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        int backup_NoOfActivations = -1;
        /// <summary>
        /// read field NoOfReactivations of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        int backup_NoOfReactivations = -1;
        /// <summary>
        /// read field Hostname of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        string backup_Hostname = "";
        /// <summary>
        /// read field Hosttype of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        int backup_Hosttype = -1;
        /// <summary>
        /// read field Active of backup, which can be used when a classical rollback will be performed by a later acknowledgement
        /// </summary>
        bool backup_Active = false;

        /// <summary>
        /// licuploader is created in createObjects. When useLicUploader is true, storeAll stores
        /// the uploaded data against act.
        /// </summary>
        public LicUploader licuploader = null;
        public bool useLicUploader = false;
        /// <summary>
        /// When an answer of Mode>0 is sent the id of the record in table tblLicValueSet is entered here
        /// </summary>
        public int downloadedLVS = 0;
        /// <summary>
        /// When an uploaded is received the id of the record in table tblLicValueSet is entered here
        /// </summary>
        public int uploadedLVS = 0;
        /// <summary>
        /// is set to true if the activation was done 
        /// </summary>
        public bool itIsAReactivation = false;
        /// <summary>
        /// is set to true if the activation was done with key copyprotection 0, usually for very old instances
        /// Pay attention here! When this value is set true, a performance critical setting is used.
        /// </summary>
        public bool doNotStoreActivationAndHist = false;
        /// <summary>
        /// is set to true if the activation was not done at all but the request should be stored for tracing purposes
        /// </summary>
        public bool onlyStoreRequest = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connstring"></param>
        /// <param name="reqID"></param>
        public DataWorker( string connstring, string reqID )
        {
            connectionString = connstring;
            requestID = reqID;
            doNotStoreActivationAndHist = false;
        }

        /// <summary>
        /// escapes a value to be placed inside a quoted SQL string literal
        /// </summary>
        /// <param name="value">value to escape</param>
        /// <returns>escaped value</returns>
        private static string escapeSql(string value)
        {
            // null stays null. Any other value is escaped for use inside single quotes, and the
            // caller still adds the quotes. Example: O'Neil becomes O\'Neil.
            return (value == null) ? null : MySqlHelper.EscapeString(value);
        }

        /// <summary>
        /// Start of an UPD_ASS request
        /// </summary>
        /// <param name="webreq">The dataset for this request</param>
        /// <returns>true, if ok</returns>
        public bool protocolRequest(string ip, LPRequest webreq, int systemtype)
        {
            // A null result from webreq means the request was not recorded, and false is returned.
            // Everything else in this class needs req_bo to be set.
            req_bo = webreq.protocolRequest(connectionString, ip, systemtype);
            return (req_bo != null);
        }

        /// <summary>
        /// Same as protocolRequest, for the advanced request type.
        /// </summary>
        public bool protocolAdvRequest(string ip, LPAdvRequest webreq, int systemtype)
        {
            req_bo = webreq.protocolRequest(connectionString, ip, systemtype);
            return (req_bo != null);
        }

        /// <summary>
        /// create the entity-objects for the insert of datasets
        /// </summary>
        /// <returns>true, if ok</returns>
        public bool createObjects()
        {
            // This must run after protocolRequest, because later methods use reqactlink, toack and
            // answs without null checks.
            if (req_bo != null)
            {
                reqactlink = new ASRequestActivationLink();
                reqactlink.idxWASRequest = req_bo.request.idWASRequest;
                reqactlink.idxWASActivation = null;
                reqactlink.idxWASActivationSlot = null;

                toack = new ToAcknowledge();
                // analyze_for_action is the default ack type. processCheckLicence switches it to
                // do_not_acknowledge for most errors.
                toack.AckType = (int)ToAcknowledge.EnumAckType.analyze_for_action;
                toack.idxWASRequest = req_bo.request.idWASRequest;
                // Each step appends its undo SQL to this script. storeAll stores the ToAcknowledge
                // row only when the script is not empty.
                toack.RollbackScript = "";

                answs = new ASAnswerAggregate();
                acts = new ASActivationAggregate();
                licuploader = new LicUploader(connectionString);
                return true;
            }
            else
            {
                log.Error("No request-object availlable in DataWorker!");
                return false;
            }
        }


        /// <summary>
        /// creates a SQL-String to select entries from tblWASActivation 
        /// </summary>
        /// <param name="project">project to check</param>
        /// <param name="module">module to check</param>
        /// <param name="entrykey">key to check</param>
        /// <param name="keytype">type of entry to check</param>
        /// <returns>string for the query</returns>
        public static string getSQLforActivation(string project, string module, string entrykey, int keytype)
        {
            string sqry = "select * from tblWASActivation "
                        + " where Projectname = '" + escapeSql(project) + "' ";
            // module and entrykey must not be null, because Equals is called on them. An empty
            // module also matches rows whose ModuleID is null, empty or 'Licence'.
            if (module.Equals(""))
            {
                sqry += " and ((ModuleID is null) or (ModuleID = N'') or (ModuleID = N'Licence')) ";
            }
            else
            {
                sqry += " and ModuleID = '" + escapeSql(module) + "' ";
            }
            // An empty key matches rows whose Entrykey is null or empty.
            if (entrykey.Equals(""))
            {
                sqry += " and ((Entrykey is null) or (Entrykey = N'')) ";
            }
            else
            {
                sqry += " and Entrykey = '" + escapeSql(entrykey) + "' ";
            }
            sqry += " and Keytype = " + keytype;
            return sqry;
        }

        /// <summary>
        /// check if there is an entry in tblWASActivation concerning the parameter
        /// </summary>
        /// <param name="project">project to check</param>
        /// <param name="module">module to check</param>
        /// <param name="entrykey">key to check</param>
        /// <param name="keytype">type of entry to check</param>
        /// <returns>-1: query error, -2: exception 0 or greater: number of entrys in tblWASActivation</returns>
        public int getNumberOfActivations(string project, string module, string entrykey, int keytype)
        {
            int retCode = -1;
            string sqry = getSQLforActivation(project, module, entrykey, keytype);
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASActivationService actserv = new ASActivationService(con);
                    // acts is kept as a side effect. processFoundActivation later reads its first
                    // row.
                    acts = actserv.LoadByQuery(sqry, null);
                    retCode = acts.Count;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error at reading from tblWASActivation", ex);
                retCode = -2;
            }
            return retCode;
        }

        /// <summary>
        /// Get the entries for checkLicence
        /// </summary>
        /// <param name="project">project to check</param>
        /// <param name="entrykey">key to check</param>
        /// <returns>-1: query error, -2: exception 0 or greater: number of entrys in tblWASActivation</returns>
        public int getNumberOfActivationsForCheckLicence(string project, string entrykey)
        {
            int retCode = -1;
            string sqry = getSQLforLicenceEntry(project, entrykey);
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASActivationService actserv = new ASActivationService(con);
                    // acts is kept as a side effect, as in getNumberOfActivations.
                    acts = actserv.LoadByQuery(sqry, null);
                    retCode = acts.Count;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error at reading from tblWASActivation", ex);
                retCode = -2;
            }
            return retCode;
        }

        /// <summary>
        /// copy all information into the transaction dataset and execute the commands on the database
        /// </summary>
		/// <param name="errCode">Error, which occured during analyzing</param>
		/// <param name="ackId">Id of the entry in table ToAcknowledges</param>
		/// <param name="doNotUseAcknowledge">If set to true, no acknowledgement will be stored</param>
        /// <returns>0: ok greater 0: error</returns>
        public int storeAll(int errCode, ref int ackId, bool doNotUseAcknowledge )
        {
            // The return value is 0 or 3008. errCode is not returned; it is written into the
            // request's Result.
            int result = 0;
            // ackId stays -1 unless a ToAcknowledge row is actually stored.
            ackId = -1;

            log.Debug("Now storing data...");
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    log.Debug("START TRANSACTION");
                    // A single transaction covers every write in this method, in this order:
                    // activation, slot, link, answers, ToAcknowledge, lic data, and finally the
                    // WASRequest. Only the final commit makes any of them visible.
                    MySqlTransaction st_bo = con.BeginTransaction();
                    try
                    {
                        // With onlyStoreRequest set, all activation, answer and lic writes are
                        // skipped, and only the WASRequest row is written.
                        if (onlyStoreRequest == false)
                        {
                            log.Debug("Storing all data...");

                            if (result == 0)
                            {
                                ASActivationService actserv = new ASActivationService(con);
                                // The activation must be saved before the slot. The slot and the
                                // link take act.idWASActivation, which a newly created activation
                                // only has after this Save.
                                if ((act != null) && (doNotStoreActivationAndHist == false))
                                {
                                    if (actserv.Save(act, st_bo) == false)
                                    {
                                        log.Error("Storing of WASActivation failed.");
                                        result = 3008;
                                    }
                                    else
                                    {
                                        ASActivationSlotService slotserv = new ASActivationSlotService(con);
                                        if ((slot != null) && (doNotStoreActivationAndHist == false))
                                        {
                                            // createWASActivation leaves idxWASActivation at -1,
                                            // and that marks the slot as belonging to the
                                            // activation saved just above. A slot that already has
                                            // a positive parent id keeps it.
                                            if (slot.idxWASActivation <= 0)
                                            {
                                                slot.idxWASActivation = act.idWASActivation;
                                            }
                                            if (slotserv.Save(slot, st_bo) == false)
                                            {
                                                log.Error("Storing of WASActivationSlot failed.");
                                                result = 3008;
                                            }
                                            else
                                            {
                                                // The link ids are only filled in when they are
                                                // still null or not positive. A link already pointed
                                                // at an activation by processFoundActivation or
                                                // processDeactivate keeps that id.
                                                if ((reqactlink.idxWASActivation == null) || (reqactlink.idxWASActivation <= 0))
                                                {
                                                    reqactlink.idxWASActivation = act.idWASActivation;
                                                }
                                                if ((reqactlink.idxWASActivationSlot == null) || (reqactlink.idxWASActivationSlot <= 0))
                                                {
                                                    reqactlink.idxWASActivationSlot = slot.idWASActivationSlot;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            log.Debug("No WASActivationSlot to store...");
                                        }
                                    }
                                }
                                else
                                {
                                    log.Debug("No WASActivation to store...");
                                }
                            }

                            if (result == 0)
                            {
                                ASRequestActivationLinkService reqactlinkserv = new ASRequestActivationLinkService(con);
                                if ((reqactlink != null) && (doNotStoreActivationAndHist == false))
                                {
                                    if (reqactlinkserv.Save(reqactlink, st_bo) == false)
                                    {
                                        log.Error("Storing of RequestActivationLink failed.");
                                        result = 3008;
                                    }
                                }
                                else
                                {
                                    log.Debug("No RequestActivationLink to store...");
                                }
                            }
                            // With a non-zero errCode, no answers, acknowledgement or lic data are
                            // written. Only the activation, slot and link above and the request
                            // itself are stored.
                            if (errCode == 0)
                            {
                                if (result == 0)
                                {
                                    if (answs != null)
                                    {
                                        log.Debug(string.Format("{0} records of Answers...", answs.Count));
                                        ASAnswerService answserv = new ASAnswerService(con);
                                        foreach (ASAnswer ans in answs)
                                        {
                                            if (answserv.Save(ans, st_bo) == false)
                                            {
                                                log.Error("Storing of Answer failed.");
                                                result = 3008;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        log.Debug("No records of Answers to store...");
                                    }
                                }
                                if (result == 0)
                                {
                                    if (toack != null)
                                    {
                                        if (!doNotUseAcknowledge)
                                        {
                                            // The placeholders are replaced here, after all saves,
                                            // because only now are the ids of the new rows known.
                                            // An empty script stores no ToAcknowledge row, and
                                            // ackId then stays -1.
                                            if (!string.IsNullOrEmpty(toack.RollbackScript))
                                            {
                                                // Example: with act id 57, "DELETE FROM
                                                // tblWASActivation WHERE idWASActivation =
                                                // %%actid%%;" becomes "... = 57;". A missing act,
                                                // slot or link is replaced with 0.
                                                toack.RollbackScript = toack.RollbackScript.Replace("%%reqid%%", req_bo.request.idWASRequest.ToString());
                                                toack.RollbackScript = toack.RollbackScript.Replace("%%actid%%", (act != null ? act.idWASActivation.ToString() : "0"));
                                                toack.RollbackScript = toack.RollbackScript.Replace("%%slotid%%", (slot != null ? slot.idWASActivationSlot.ToString() : "0"));
                                                toack.RollbackScript = toack.RollbackScript.Replace("%%linkid%%", (reqactlink != null ? reqactlink.idWASRequestActivationLink.ToString() : "0"));
                                                ToAcknowledgeService toackserv = new ToAcknowledgeService(con);
                                                if (toackserv.Save(toack, st_bo) == false)
                                                {
                                                    log.Error("Storing of ToAcknowledge failed.");
                                                    result = 3008;
                                                }
                                                else
                                                {
                                                    ackId = toack.idToAcknowledge;
                                                    log.Debug(string.Format("Successfully stored RollbackScript in record idToAcknowledge {0}: {1}", ackId, toack.RollbackScript));
                                                }
                                            }
                                            else
                                            {
                                                log.Debug("No Acknowledge due to empty Rollback-Script");
                                            }
                                        }
                                        else
                                        {
                                            log.Debug("No Acknowledge has to be made");
                                        }
                                    }
                                    else
                                    {
                                        log.Debug("No records of ToAcknowledges to store...");
                                    }
                                }

                                // When useLicUploader is true, act must be set, because its id is
                                // read here. On failure uploadedLVS is reset to 0, so no
                                // LastUploaded mark is written.
                                if ((result == 0) && (useLicUploader == true))
                                {
                                    int retcode = licuploader.storeUploadedLic(this.connectionString, con, st_bo, act.idWASActivation, null, false);
                                    if (retcode != 0)
                                    {
                                        uploadedLVS = 0;
                                        log.Warn(string.Format("Storing uploaded lic data failed with error {0}", retcode));
                                        result = 3008;
                                    }
                                    else
                                    {
                                        uploadedLVS = licuploader.getIDofLicValueSet();
                                    }
                                }
                                if (result == 0)
                                {
                                    // Only ids greater than 0 are marked. The Downloaded and
                                    // Uploaded flags are set on the request before it is saved
                                    // below, so they are committed or rolled back together with
                                    // everything else.
                                    if (downloadedLVS > 0)
                                    {
                                        req_bo.request.Downloaded = true;
                                        string qry1 = string.Format("UPDATE tblLicValueSet SET LastDownloaded = NOW() WHERE idLicValueSet = {0}",downloadedLVS);
                                        if (SWUtilMySql.execQuery(con, st_bo, qry1) < 0)
                                        {
                                            log.Warn("Storing LastDownloaded of lic data failed with error.");
                                            result = 3008;
                                        }
                                    }
                                    if (uploadedLVS > 0)
                                    {
                                        req_bo.request.Uploaded = true;
                                        string qry1 = string.Format("UPDATE tblLicValueSet SET LastUploaded = NOW() WHERE idLicValueSet = {0}", uploadedLVS);
                                        if (SWUtilMySql.execQuery(con, st_bo, qry1) < 0)
                                        {
                                            log.Warn("Storing LastUploaded of lic data failed with error.");
                                            result = 3008;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            log.Debug("Storing only the WASRequest...");
                        }

                        // A failed step sets result to 3008. The whole transaction is then rolled
                        // back and a new one is started, so every activation, slot, link, answer
                        // and lic write from this request is discarded. The WASRequest row is
                        // still stored below, with Result 3008.
                        if (result == 3008)
                        {
                            log.Debug("ROLLBACK");
                            st_bo.Rollback();
                            req_bo.request.Result = 3008;
                            log.Debug("START TRANSACTION");
                            st_bo = con.BeginTransaction();
                        }
                        else
                        {
                            req_bo.request.Result = errCode;
                            // The reseller of the activation is copied only when the request has
                            // none of its own. This does not happen on the 3008 path.
                            if (string.IsNullOrEmpty(req_bo.request.Reseller))
                            {
                                if (act != null)
                                {
                                    req_bo.request.Reseller = act.Reseller;
                                }
                                else {
                                    log.Warn("No Activation object to check for reseller");
                                }
                            }
                            else {
                                log.Debug("Reseller in Request already set.");
                            }
                        }
                        // The request is saved on every path that reaches this point:
                        // onlyStoreRequest, success, and after the 3008 rollback. If this save
                        // fails, nothing of the request is kept.
                        ASRequestService reqserv = new ASRequestService(con);
                        if (reqserv.Save(req_bo.request, st_bo) == false)
                        {
                            log.Error("WASRequest could not be stored.");
                            result = 3008;

                            log.Debug("ROLLBACK");
                            st_bo.Rollback();
                        }
                        else
                        {
                            log.Debug("COMMIT");
                            st_bo.Commit();
                            // The lic values are written asynchronously and only after the commit,
                            // outside the transaction. They use the LicValueSet id that was
                            // assigned inside it, so a failure there does not undo the commit.
                            if ((licuploader != null) &&
                                (licuploader.myLVS != null) &&
                                (licuploader.myLVS.myLicValueSet != null) &&
                                (licuploader.myLVS.myLicValueSet.idLicValueSet > 0))
                            {
                                 licuploader.myLVS.SaveLicValsAsync(connectionString, licuploader.myLVS.myLicValueSet.idLicValueSet);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Roll back and rethrow. The outer catch turns any exception into 3008,
                        // and in that case the request row is not stored either.
                        st_bo.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("store to Database failed.",ex);
                result = 3008;
            }
            return result;
        }

        /// <summary>
        /// get the id of the request just processed for assigning the new AnswerKey
        /// </summary>
        /// <returns>the key of the request</returns>
        public int getWASRequestID()
        {
            return req_bo.request.idWASRequest;
        }

        /// <summary>
        /// create a (new) entry for an activation, it is used if the key is not found, when analyzing an activation-wish
        /// </summary>
        /// <param name="project">name of project</param>
        /// <param name="module">always - is not needed</param>
        /// <param name="entrykey">key to protocol</param>
        /// <param name="keytype">always 2 - is not needed</param>
        /// <param name="days">number of days which can be used till expiration</param>
        /// <param name="licenceinfo">an information to be stored in the table, no used for anything else</param>
        /// <param name="maxversion">Maximum allowed version for the key</param>
        /// <returns>true, if ok</returns>
        public bool createWASActivation(string project, string module, string entrykey, int keytype, int days, string licenceinfo, string maxversion)
        {
            // Tries starts at 1 because this request is the first use of the key. MaxTries and
            // CheckLicenceDays stay null, so the project values apply.
            act = new ASActivation();
            act.Projectname = project;
            act.ModuleID = module;
            act.Keytype = keytype;
            act.Entrykey = entrykey;
            act.IsLocked = false;
            act.Tries = 1;
            act.MaxTries = null;
            act.CheckLicenceDays = null;

            slot = new ASActivationSlot();
            // If the request has no hostname, its IP address is used as the slot's host.
            slot.Hostname = (string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname);
            slot.Hosttype = req_bo.request.Hosttype;
            slot.Active = true;
            slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
            slot.idxRequestOfLastActivation = req_bo.request.idWASRequest;
            // -1 tells storeAll to give the slot the id of the activation once that is saved.
            slot.idxWASActivation = -1;
            slot.NoOfActivations = 1;
            slot.NoOfReactivations = 0;

            reqactlink.idxWASActivation = null;
            reqactlink.idxWASActivationSlot = null;

            // The rollback deletes the link and the slot before the activation, because they point
            // to it.
            toack.RollbackScript += "DELETE FROM tblWASRequestActivationLink WHERE idxWASActivation = %%actid%%;";
            toack.RollbackScript += "DELETE FROM tblWASActivationSlot WHERE idxWASActivation = %%actid%%;";
            toack.RollbackScript += "DELETE FROM tblWASActivation WHERE idWASActivation = %%actid%%;";

            // Only a positive day count sets an expiry. 0 or less leaves the key without an expiry
            // date.
            if (days > 0)
            {
                act.ExpiresAfterDays = days;
                act.ExpiresAt = DateTime.Now.AddDays(days);
            }
            act.LicenceInfo = licenceinfo;
            act.MaxVersion = maxversion;

            return true;
        }

        /// <summary>
        /// is used, when an activation is not needed, because the key is already registered in tblWASActivatione
        /// </summary>
        /// <returns>always 0</returns>
        public int processFoundActivation()
        {
            // This needs acts from an earlier lookup that counted at least one row. Only the first
            // row is used.
            act = acts[0];

            reqactlink.idxWASActivation = act.idWASActivation;

            return 0;
        }

        /// <summary>
        /// return the id of the activation entry
        /// </summary>
        /// <returns></returns>
        public int getWASActivationID()
        {
            return act.idWASActivation;
        }

        /// <summary>
        /// process entering of all values to the activation wish
        /// </summary>
        /// <returns>always true</returns>
        public bool enterLinkForActivation()
        {
            // The rollback entry is written with the old Tries before the increment, so the order
            // matters. Example: Tries 2 gives a rollback "SET Tries = 2" and an in-memory Tries of
            // 3. A null Tries is treated as 0.
            toack.RollbackScript += string.Format("UPDATE tblWASActivation SET Tries = {0} WHERE idWASActivation = %%actid%%;", act.Tries ?? 0);

            act.Tries = (act.Tries ?? 0) + 1;

            // The expiry is set only on the first use that finds ExpiresAfterDays > 0 and no
            // ExpiresAt. Inside this branch ExpiresAt is unset, so the rollback resets it to NULL.
            // Example: 30 days on 1 March gives 31 March at the same time of day.
            if (((act.ExpiresAfterDays ?? 0) > 0) && LPUtils.isDateNotSet(act.ExpiresAt))
            {
                toack.RollbackScript += string.Format("UPDATE tblWASActivation SET ExpiresAt = {0} WHERE idWASActivation = %%actid%%;",
                                                      (LPUtils.isDateNotSet(act.ExpiresAt) ? "NULL" : SWUtilMySql.asSQLDateTimeString(act.ExpiresAt)));
                act.ExpiresAt = DateTime.Now.AddDays(act.ExpiresAfterDays ?? 0);

                log.Debug(string.Format("Setting expiry date to {0}", act.ExpiresAt));
            }

            if (slot != null)
            {
                // This snapshot of the slot goes into the rollback script. Ids that are null or
                // not positive are written as NULL. The hostname is escaped because it sits inside
                // quotes.
                toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET NoOfActivations = {0}, NoOfReactivations = {1}, idxRequestForInstcodes = {2}, idxRequestOfLastActivation = {3}, Hostname = '{4}', Hosttype = {5}, Active = {6} WHERE idWASActivationSlot = %%slotid%%;", slot.NoOfActivations, slot.NoOfReactivations, ((slot.idxRequestForInstcodes ?? 0) <= 0) ? "NULL" : slot.idxRequestForInstcodes.ToString(), ((slot.idxRequestOfLastActivation ?? 0) <= 0) ? "NULL" : slot.idxRequestOfLastActivation.ToString(), escapeSql(slot.Hostname), slot.Hosttype, slot.Active);

                // These backups let invalidateTry undo this activation in memory. Null ids are
                // kept as 0, which invalidateTry turns back into null.
                backup_idxRequestForInstcodes = slot.idxRequestForInstcodes ?? 0;
                backup_idxRequestOfLastActivation = slot.idxRequestOfLastActivation ?? 0;
                backup_NoOfActivations = slot.NoOfActivations;
                backup_NoOfReactivations = slot.NoOfReactivations;
                backup_Hostname = slot.Hostname;
                backup_Hosttype = slot.Hosttype;
                backup_Active = slot.Active;

                slot.NoOfActivations += 1;
                // A fresh activation on a slot starts its reactivation count again at 0.
                slot.NoOfReactivations = 0;
                slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
                slot.idxRequestOfLastActivation = req_bo.request.idWASRequest;
                slot.Hostname = (string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname);
                slot.Hosttype = req_bo.request.Hosttype;
                slot.Active = true;
            }
            else
            {
                log.Warn(string.Format("No slot availlable!"));
            }

            req_bo.request.IsReactivation = false;

            return true;
        }

        /// <summary>
        /// process entering of all values to the reactivation wish
        /// </summary>
        /// <returns>always true</returns>
        public bool enterLinkForReactivation()
        {
            // A reactivation leaves act.Tries unchanged, so it does not use up a try. This method
            // needs slot to be set; unlike enterLinkForActivation it has no null check.
            if (((act.ExpiresAfterDays ?? 0) > 0) && LPUtils.isDateNotSet(act.ExpiresAt))
            {
                toack.RollbackScript += string.Format("UPDATE tblWASActivation SET ExpiresAt = {0} WHERE idWASActivation = %%actid%%;", (LPUtils.isDateNotSet(act.ExpiresAt) ? "NULL"  : SWUtilMySql.asSQLDateTimeString(act.ExpiresAt)) );
                act.ExpiresAt = DateTime.Now.AddDays(act.ExpiresAfterDays ?? 0);
                log.Debug(string.Format("Setting expiry date to {0}", act.ExpiresAt));
            }

            // This snapshot of the slot goes into the rollback script, with the same NULL and
            // escaping rules as for an activation.
            toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET NoOfReactivations = {0}, idxRequestForInstcodes = {1}, idxRequestOfLastReactivation = {2}, Hostname = '{3}', Hosttype = {4}, Active = {5} WHERE idWASActivationSlot = %%slotid%%;", slot.NoOfReactivations, ((slot.idxRequestForInstcodes ?? 0) <= 0) ? "NULL" : slot.idxRequestForInstcodes.ToString(), ((slot.idxRequestOfLastReactivation ?? 0) <= 0) ? "NULL" : slot.idxRequestOfLastReactivation.ToString(), escapeSql(slot.Hostname), slot.Hosttype, slot.Active);

            backup_idxRequestForInstcodes = slot.idxRequestForInstcodes ?? 0;
            backup_idxRequestOfLastReactivation = slot.idxRequestOfLastReactivation ?? 0;
            backup_NoOfReactivations = slot.NoOfReactivations;
            backup_Hostname = slot.Hostname;
            backup_Hosttype = slot.Hosttype;
            backup_Active = slot.Active;

            slot.NoOfReactivations += 1;
            slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
            slot.idxRequestOfLastReactivation = req_bo.request.idWASRequest;
            slot.Hostname = (string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname);
            slot.Hosttype = req_bo.request.Hosttype;
            slot.Active = true;
            req_bo.request.IsReactivation = true;

            return true;
        }

        /// <summary>
        /// sets the part of the ToAcknowledge entry to Acknowledge of may be different, depending on the command and result
        /// </summary>
        /// <param name="acktype">required ack value</param>
        public void setAckType(int acktype)
        {
            toack.AckType = acktype;
        }

        /// <summary>
        /// Process the checkLicence request of a request
        /// </summary>
        /// <param name="project">Product, from instance data</param>
        /// <param name="entrykey">Key, to be checked</param>
        /// <param name="product">Product, to analyze</param>
        /// <param name="regname">Registered name</param>
        /// <param name="usedCopyProtection">Checksum level, used by instance data</param>
        /// <param name="instcode">Code of instance data</param>
        /// <param name="proj">Web project configuration</param>
        /// <param name="keys">keys, create by this function</param>
        /// <param name="errormessage">Error text, returned by this function</param>
        /// <param name="isAbused">Will be set to true, if this key is abused, used by Admin-Interface</param>
        /// <param name="days">curent number of days till new licence check</param>
        /// <param name="licenceinfo">an information to be stored in the table WASActivation, no used for anything else</param>
        /// <param name="maxversion">Maximum allowed version for the key</param>
        /// <param name="currentversion">the current cersion for the key, used to compare with the maxversion of db and the maxversion of the current request</param>
        /// <returns>0 for ok, greater 0 for interface-errors; errors from genereating instance data are in this case errors of this webservice!</returns>
        public int processCheckLicence(string project, string entrykey, string product, string regname, int usedCopyProtection,
                                        string instcode, WebProject proj, ref string keys, ref string errormessage, ref bool isAbused,
                                        int days, string licenceinfo, string maxversion, string currentversion)
        {
            int err = 0;

            try
            {
                int numberOfActs = getNumberOfActivationsForCheckLicence(project, entrykey);

                // A negative count means the read failed, which is reported as 3009.
                if (numberOfActs >= 0)
                {
                    if (numberOfActs == 0)
                    {
                        onlyStoreRequest = false;
                        if (err == 0)
                        {
                            // With EntryRequired set, an unknown key is not created. Only the
                            // request is stored, with error 3015.
                            if (proj.EntryRequired == true)
                            {
                                log.Warn(String.Format("Key {0} could not be found in database! Configuration says it has to be inserted before it can be used!", entrykey));
                                onlyStoreRequest = true;
                                err = 3015;
                            }
                            else
                            {
                                log.Debug(String.Format("Key {0} is a new one.", entrykey));
                                onlyStoreRequest = false;
                                // Module "Licence" and keytype 3 are the values
                                // getSQLforLicenceEntry searches for, so the new row is found by
                                // later checks of this key.
                                createWASActivation(project, "Licence", entrykey, 3, days, licenceinfo, maxversion);
                            }
                        }
                    }
                    else
                    {
                        onlyStoreRequest = false;
                        processFoundActivation();

                        int testvalue = checkKeyOk(act, proj.NoOfAllowedEntryOccur, ref isAbused, currentversion);
                        switch (testvalue)
                        {
                            case -1: // if Maxtries has been exceeded
                                // The reactivation check also runs when AllowReactivation is off.
                                // In that case it returns false, but it may still choose
                                // this.slot, append to the rollback script or correct Tries.
                                // MaxTries of the activation is used when non-zero, otherwise the
                                // project value.
                                bool reactivationFound = isThisAReActivation(getWASActivationID(), req_bo, proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes, proj.IgnoreLocalInstCodes, proj.SimpleDeactivateMatching, proj.UseHostnameMatching, act.Tries ?? 0, ((act.MaxTries ?? 0) == 0) ? proj.NoOfAllowedEntryOccur : act.MaxTries ?? 0, false, proj.AllowReactivation);
                                if (proj.AllowReactivation == true)
                                {
                                    if (reactivationFound)
                                    {
                                        itIsAReactivation = true;
                                        log.Info(String.Format("Usage of key {0} is a Reactivation", entrykey));
                                        enterLinkForReactivation();
                                    }
                                    else
                                    {
                                        log.Info(String.Format("Key {0} is already used and the call does not match an AllowReactivation condition", entrykey));
                                        err = 3010;
                                    }
                                }
                                else
                                {
                                    log.Info(String.Format("Key {0} is already used and AllowReactivation is turned off", entrykey));
                                    err = 3010;
                                }
                                break;
                            case -2: // if the key is locked
                                log.Info(string.Format("Key {0} is locked", entrykey));
                                err = 3018;
                                break;
                            case -3: // unknown error
                                log.Warn("Unknown error in CheckKeyOk");
                                err = 3010;
                                break;
                            case -4: // expired key
                                log.Info(string.Format("Key {0} has expired", entrykey));
                                err = 3019;
                                break;
                            case -5:
                                log.Info(string.Format("Key {0} version is outdated", entrykey));
                                err = 3021;
                                break;
                            case 0: // if this key can be used for another time
                            case 1: // if this key can be used for infinite times
                                // infiniteSlots is true only for result 1, which checkKeyOk gives
                                // for maxTries -1. Any other result reaching here is an activation
                                // on a free, reused or new slot.
                                if (isThisAReActivation(getWASActivationID(), req_bo, proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes, proj.IgnoreLocalInstCodes, proj.SimpleDeactivateMatching, proj.UseHostnameMatching, act.Tries ?? 0, ((act.MaxTries ?? 0) == 0) ? proj.NoOfAllowedEntryOccur : act.MaxTries ?? 0, (testvalue==1)?true: false, proj.AllowReactivation))
                                {
                                    itIsAReactivation = true;
                                    log.Debug(String.Format("Key {0} exists and is now reactivated", entrykey));
                                    enterLinkForReactivation();
                                }
                                else
                                {
                                    log.Debug(String.Format("Key {0} exists but can be used another time", entrykey));
                                    enterLinkForActivation();
                                }

                                break;

                            default:
                                log.Debug(string.Format("Unknown returncode of checkKeyok: {0}", testvalue));
                                err = 3998;
                                break;
                        }

                    }
                }
                else
                {
                    log.Error("Error at reading from tblWASActivation");
                    err = 3009;
                }

                // err 0 here means act is set, either newly created or found. CheckLicenceDays of
                // the activation overrides the project value when non-zero.
                if (err == 0)
                {
                    int useDays = 0;
                    if ((act.CheckLicenceDays ?? 0) != 0)
                    {
                        useDays = act.CheckLicenceDays ?? 0;
                    }
                    else
                    {
                        useDays = proj.CheckLicenceDays;
                    }
                    // A positive day count is sent as an ISO date that many days ahead. Anything
                    // else is sent as the plain number. Example: 30 gives a date 30 days from now,
                    // and 0 gives "0".
                    if (useDays > 0)
                    {
                        TimeSpan tSpan = new TimeSpan(useDays, 0, 0, 0);
                        DateTime newDate = DateTime.Now.Add(tSpan);
                        keys = SWUtil.getDateTimeToISOStr(newDate);
                    }
                    else
                    {
                        keys = useDays.ToString();
                    }

                    // an empty product is sent for the check at the startup of the application, before the application is chosen
                    if (!product.Equals(""))
                    {
                        ALGkeys mykeys = new ALGkeys();

                        int err2 = KeyGeneration.createActivationKeys(proj, product, instcode, usedCopyProtection, mykeys);
                        if (err2 == 0)
                        {
                            string retKeys = "";
                            err = mykeys.returnAndProtocollAnswerKeys(this, usedCopyProtection, ref retKeys);
                            // keys becomes "<date or days>;<answer keys>".
                            keys += ";" + retKeys;
                            log.Debug(string.Format("returnAndProtocollAnswerKeys returns {0}", err));
                        }
                        else
                        {
                            log.Error(string.Format("createActivationKeys for product {0} failed",product));
                            err = err2;
                            errormessage = string.Format("Creating keys failed with error {0}", err2);
                        }
                    }
                    else
                    {
                        log.Warn(string.Format("Product is empty!"));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("processCheckLicence failed.",ex);
                // An exception keeps any error already set. Only an error-free run is changed to
                // 3998.
                if (err == 0)
                {
                    err = 3998;
                }
            }

            // Success and the locked (3018), expired (3019) and outdated (3021) results keep the
            // ack type. Every other error is marked as not to be acknowledged.
            switch (err)
            {
                case 0:
                case 3018:
                case 3019:
                case 3021:
                    break;
                default:
                    toack.AckType = (int)ToAcknowledge.EnumAckType.do_not_acknowledge;
                    break;
            }

            return err;
        }


        /// <summary>
        /// Process the Deactivation request of a request
        /// </summary>
        /// <param name="project">project concerned by deactivation</param>
        /// <param name="module">module concerned by deactivation</param>
        /// <param name="entrykey">key of activation to deactivate</param>
        /// <param name="keytype">entrykeytype - GUIkey or not</param>
        /// <returns>0: ok; greater 0: error</returns>
        public int processDeactivate(string project, string module, string entrykey, int keytype, WebProject proj, string GUIuser)
        {
            int err = 0;

            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASActivationService actserv = new ASActivationService(con);
                    acts = actserv.LoadByQuery(getSQLforActivation(project, module, entrykey, keytype), null);

                    // Only the first activation found is used.
                    if (acts.Count > 0)
                    {
                        act = acts[0];
                        reqactlink.idxWASActivation = act.idWASActivation;
                        onlyStoreRequest = false;

                        ASRequestService reqserv = new ASRequestService(con);
                        ASInstCodeService instservv = new ASInstCodeService(con);

                        ASActivationSlotService slotserv = new ASActivationSlotService(con);
                        ASActivationSlotAggregate tmpslots = slotserv.LoadByQuery(string.Format( @"
SELECT * 
FROM tblWASActivationSlot
WHERE idxWASActivation = {0}", act.idWASActivation), null);

                        List<ASSlotBO> blist = new List<ASSlotBO>();
                        // A slot whose request or instcodes cannot be loaded throws. The catch
                        // below then returns 3009 and stores only the request.
                        foreach (ASActivationSlot slot in tmpslots)
                        {
                            ASSlotBO b = new ASSlotBO();
                            b.slot = slot;
                            if (!b.LoadRequestAndInstcodes(reqserv, instservv))
                            {
                                throw new Exception(string.Format("Error loading request WASActivationSlot {0}", slot.idWASActivationSlot));
                            }
                            blist.Add(b);
                        }

                        ASSlotBO inactiveButMatchingSlot = null;
                        // The first active matching slot is deactivated and ends the loop. An
                        // inactive match is kept only as a fallback, and a later one replaces an
                        // earlier one.
                        foreach (ASSlotBO slot in blist)
                        {
                            int theMatchType = slot.matchesRequestWithType(req_bo,
                                                    proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes,
                                                    proj.IgnoreLocalInstCodes, proj.UseHostnameMatching);
                            if (theMatchType != (int)SLOT_MATCHING_ALGORITHM.MATCHS_NOTHING)
                            {
                                if (slot.slot.Active == true)
                                {
                                    this.slot = slot.slot;
                                    // The slot already exists, so the rollback uses its literal id
                                    // rather than a placeholder.
                                    toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET ReactRecogType = '{1}', Active = {2}, idxRequestOfLastDeactivation = {3} WHERE idWASActivationSlot = {0};",
                                        this.slot.idWASActivationSlot,
                                        this.slot.ReactRecogType,
                                        this.slot.Active,
                                        (this.slot.idxRequestOfLastDeactivation ?? 0) > 0 ? this.slot.idxRequestOfLastDeactivation.ToString() : "NULL"
                                        );
                                    this.slot.ReactRecogType = LPWebConstants.convertMatchType(theMatchType);
                                    this.slot.Active = false;
                                    this.slot.idxRequestOfLastDeactivation = req_bo.request.idWASRequest;
                                    // The instcodes of this deactivating request now become the
                                    // slot's reference.
                                    this.slot.idxRequestForInstcodes = req_bo.request.idWASRequest;
                                    this.slot.Hostname = (string.IsNullOrEmpty(req_bo.request.Hostname) ? req_bo.request.IPAddress : req_bo.request.Hostname);
                                    this.slot.Hosttype = req_bo.request.Hosttype;
                                    break;
                                }
                                else
                                {
                                    inactiveButMatchingSlot = slot;
                                    inactiveButMatchingSlot.slot.ReactRecogType = LPWebConstants.convertMatchType(theMatchType);
                                }
                            }
                        }
                        if (this.slot != null)
                        {
                            err = saveForDeactivation(true, GUIuser);
                        }
                        else if (inactiveButMatchingSlot != null)
                        {
                            // Only an inactive slot matched. slot stays null, so
                            // saveForDeactivation stores no slot and does not decrease Tries.
                            err = saveForDeactivation(false, GUIuser);
                        }
                        else 
                        {
                            // A deactivation without any matching slot is still answered with 0.
                            log.Info(string.Format("A matching slot for this deactivation could not be found. Nevertheless this request will be allowed,"));
                            err = 0;
                            // in this section we try to clear the situation this way: if there are less active slots than registered tries, decrease tries by one
                            int activeslots = (int) SWUtilMySql.getLongByQuery(ASConfiguration.ConnectionString, string.Format( @"
SELECT count(*) as cnt 
FROM tblWASActivationSlot 
WHERE idxWASActivation = {0}
AND ifnull(Active, 0) <> 0", act.idWASActivation), "cnt", -1);
                            // A null Tries never compares as greater, so it is never decreased.
                            // Example: 2 active slots and Tries 3 give Tries 2. The update runs at
                            // once, outside any transaction and without a rollback entry.
                            if (activeslots < act.Tries)
                            {
                                log.Debug(string.Format( "In the Activation {0} are less active slots ({1}) than registered tries({2}). Due to this Deactivation the Tries will be decreased.",act.idWASActivation,activeslots,act.Tries));
                                act.Tries = (act.Tries == null) ? null : (int?)act.Tries - 1;
                                SWUtilMySql.execQuery(ASConfiguration.ConnectionString, string.Format( @"
UPDATE tblWASActivation
SET Tries = {0}
WHERE idWASActivation = {1}", act.Tries, act.idWASActivation));  
                            }
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("Key {0} to deactivate can not be found.", entrykey));
                        // An unknown key is answered with 3015, and only the request is stored.
                        err = 3015;
                        onlyStoreRequest = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error at reading from tblWASActivation"), ex);
                err = 3009;
                onlyStoreRequest = true;
            }
            return err;
        }

        /// <summary>
        /// execute all storing-actions for a deactivation with an activation entry - no validation was done because of GUI-user 
        /// </summary>
        /// <param name="useActiveSlot">true, if an active slot is to be used</param>
        /// <param name="GUIuser">name of user if the GUI is used, else empty</param>
        /// <returns>0 for ok, >0 for error</returns>
        private int saveForDeactivation( bool useActiveSlot, string GUIuser)
        {
            int err = 3998;
            log.Debug(string.Format("Saving for Deactivation..."));
            using (MySqlConnection con = new MySqlConnection(connectionString))
            {
                con.Open();

                ASActivationService actserv = new ASActivationService(con);
                ASRequestService reqserv = new ASRequestService(con);
                ASActivationSlotService slotserv = new ASActivationSlotService(con);
                ASRequestActivationLinkService linkserv = new ASRequestActivationLinkService(con);

                reqactlink.idxWASActivation = act.idWASActivation;
                if (useActiveSlot)
                {
                    reqactlink.idxWASActivationSlot = slot.idWASActivationSlot;
                    // Tries is decreased only when an active slot was freed and Tries is above 0,
                    // so it never goes below 0. The rollback restores the old value by literal id.
                    if ((act.Tries ?? 0) > 0)
                    {
                        toack.RollbackScript += string.Format("UPDATE tblWASActivation SET Tries = {1} WHERE idWASActivation = {0};", act.idWASActivation,act.Tries ?? 0 );
                        act.Tries = (act.Tries ?? 0) - 1;
                    }
                }
                // The deactivation time and its source are set on the request before the
                // transaction starts.
                req_bo.request.Deactivated = DateTime.Now;
                if (string.IsNullOrEmpty(GUIuser))
                {
                    // "WebService" marks a deactivation that did not come from the GUI.
                    req_bo.request.DeactivatedBy = "WebService";
                }
                else
                {
                    req_bo.request.DeactivatedBy = GUIuser;
                }

                // The activation, the slot and the link are saved in one transaction. Any failure
                // rolls them back and returns 3009.
                MySqlTransaction st_bo = con.BeginTransaction();
                try
                {
                    if (actserv.Save(act, st_bo) == false)
                    {
                        throw new Exception("Saving WASActivation failed.");
                    }

                    if (slot != null)
                    {
                        if (slotserv.Save(slot, st_bo) == false)
                        {
                            throw new Exception("Saving WASActivationSlot failed.");
                        }
                    }
                    else
                    {
                        log.Debug(string.Format("No slot to save"));
                    }
                    if (linkserv.Save(reqactlink, st_bo) == false)
                    {
                        throw new Exception("Saving WASRequestActivationLink failed.");
                    }

                    if (reqserv.Save(req_bo.request, null) == false)
                    {
                        throw new Exception("Saving WASRequest failed.");
                    }
                    st_bo.Commit();
                    err = 0;
                }
                catch (Exception ex)
                {
                    st_bo.Rollback();
                    log.Error(string.Format("Error saving dataset at processing a deactivation"), ex);
                    err = 3009;
                }
            }
            return err;
        }

        /// <summary>
        /// creates a SQL-String to select entries from tblWASActivation implicitly giving modulenames in the format Licence
        /// </summary>
        /// <param name="project">project to check</param>
        /// <param name="entrykey">key to check</param>
        /// <returns>string for the query</returns>
        private string getSQLforLicenceEntry(string project, string entrykey)
        {
            // The module is fixed to 'Licence', empty or null, and the keytype to 3. These are the
            // rows that processCheckLicence creates through createWASActivation.
            string sqry = @"select * from tblWASActivation " +
                        " where Projectname = '" + escapeSql(project) + "' " +
                        " and ((ModuleID = N'Licence') " +
                        " or (ModuleID = N'') or (ModuleID is null)) ";
            if (entrykey.Equals(""))
            {
                sqry += " and ((Entrykey is null) or (Entrykey = N'')) ";
            }
            else
            {
                sqry += " and Entrykey = '" + escapeSql(entrykey) + "' ";
            }
            sqry += " and Keytype = " + 3;
            return sqry;
        }

        /// <summary>
        /// creates a SQL-String to select entries from tblWASActivation
        /// </summary>
        /// <param name="project">project to check</param>
        /// <param name="module">module to check</param>
        /// <param name="entrykey">key to check</param>
        /// <returns>string for the query</returns>
        private string getSQLforModuleEntry(string project, string module, string entrykey)
        {
            string sqry = "select * from tblWASActivation " +
                        " where Projectname = '" + escapeSql(project) + "' " +
                        " and Module = '" + escapeSql(module) + "' ";
            if (entrykey.Equals(""))
            {
                sqry += " and ((Entrykey is null) or (Entrykey = N'')) ";
            }
            else
            {
                sqry += " and Entrykey = '" + escapeSql(entrykey) + "' ";
            }
            // The keytype is fixed at 2.
            sqry += " and Keytype = " + 2;
            return sqry;
        }


        /// <summary>
        /// resets the activation and slot values to the backup taken before the last (re)activation
        /// </summary>
        /// <param name="cmd">command of the request</param>
        /// <param name="itWasAReactivation">true, if the try to invalidate was a reactivation</param>
        /// <returns>always true</returns>
        public bool invalidateTry( int cmd, bool itWasAReactivation)
        {
            // Nothing is undone when Tries is 0 or null. The slot fields go back to the backups
            // taken by enterLinkForActivation or enterLinkForReactivation, so slot must be set.
            if ((act.Tries ?? 0) > 0)
            {
                slot.Hostname = backup_Hostname;
                slot.Hosttype = backup_Hosttype;
                slot.Active = backup_Active;
                // Only an activation gives its try back. A reactivation restores only the
                // reactivation counters, matching enterLinkForReactivation, which leaves Tries
                // alone.
                if (!itWasAReactivation)
                {
                    act.Tries = (act.Tries ?? 0) - 1;
                    // A backup of -1 means no snapshot was taken, so the current value is kept.
                    if (backup_NoOfActivations >= 0)
                    {
                        slot.NoOfActivations = backup_NoOfActivations;
                    }
                    if (backup_NoOfReactivations >= 0)
                    {
                        slot.NoOfReactivations = backup_NoOfReactivations;
                    }
                    // A stored id backup of 0 or less stands for a former null.
                    if (backup_idxRequestForInstcodes > 0)
                    {
                        slot.idxRequestForInstcodes = backup_idxRequestForInstcodes;
                    }
                    else
                    {
                        slot.idxRequestForInstcodes = null;
                    }
                    if (backup_idxRequestOfLastActivation > 0)
                    {
                        slot.idxRequestOfLastActivation = backup_idxRequestOfLastActivation;
                    }
                    else
                    {
                        slot.idxRequestOfLastActivation = null;
                    }
                }
                else
                {
                    if (backup_NoOfReactivations >= 0)
                    {
                        slot.NoOfReactivations = backup_NoOfReactivations;
                    }
                    if (backup_idxRequestForInstcodes > 0)
                    {
                        slot.idxRequestForInstcodes = backup_idxRequestForInstcodes;
                    }
                    else
                    {
                        slot.idxRequestForInstcodes = null;
                    }
                    if (backup_idxRequestOfLastReactivation > 0)
                    {
                        slot.idxRequestOfLastReactivation = backup_idxRequestOfLastReactivation;
                    }
                    else
                    {
                        slot.idxRequestOfLastReactivation = null;
                    }
                }

                // An activation without an id was created by this request and never saved.
                // storeAll then skips the activation, the slot and the link completely.
                if (act.idWASActivation <= 0)
                {
                    doNotStoreActivationAndHist = true;
                }
            }
            return true;
        }

        

        /// <summary>
        /// adds an entry for unacknowledged answer keys
        /// </summary>
        /// <param name="theKey">the key to add</param>
        /// <param name="theKeyType">the key type</param>
        public void addUnacknowledgedAnswerKey(string theKey, int theKeyType)
        {
            // The answer is only kept in answs. storeAll writes it only when errCode is 0.
            ASAnswer ans = new ASAnswer();
            answs.Add(ans);
            ans.idxWASRequest = getWASRequestID();
            ans.SentKey = theKey;
            ans.Keytype = theKeyType;
            ans.IsAcknowledged = false;
        }

        /// <summary>
        /// calculates the time, when next check has to occur
        /// </summary>
        /// <param name="proj">the complete webproject configuration</param>
        /// <param name="module">the module which to check</param>
        /// <returns>string to build a key</returns>
        public string getNextValidation(WebProject proj, string module)
        {
            string key = "";
            int useDays = 0;
            // This uses the same rule as processCheckLicence, except that the project days come
            // from the module setting. NextCheckLicence is set only for a positive day count.
            if ((act.CheckLicenceDays ?? 0) != 0)
            {
                useDays = act.CheckLicenceDays ?? 0;
            }
            else
            {
                useDays = proj.getCheckModuleDays(module);
            }
            if (useDays > 0)
            {
                TimeSpan tSpan = new TimeSpan(useDays,0,0,0);
                DateTime newDate = DateTime.Now.Add(tSpan);
                req_bo.request.NextCheckLicence = newDate;
                key = SWUtil.getDateTimeToISOStr(newDate);
            }
            else
            {
                // A day count of 0 or less is returned as the plain number, for example "0".
                key = useDays.ToString();
            }
            return key;
        }

        /// <summary>
        /// calculates the time, when this product is not valid any longer
        /// </summary>
        /// <param name="proj">the complete webproject configuration</param>
        /// <param name="module">the module which to check</param>
        /// <returns>string to build a key</returns>
        public string getEndValidation(WebProject proj, string module)
        {
            return "";
        }

        /// <summary>
        /// Returns the lic data text for this activation and sets idLVS to its LicValueSet id. With
        /// mode 0, or when reading fails, it returns an empty string and leaves idLVS at 0.
        /// </summary>
        public string getLicData(int mode, bool useUnicode, string lvsname, string code, ref int idLVS)
        {
            string rec = "";
            idLVS = 0;
            if (mode == 0)
            {
                log.Debug("Downlod no data");
            }
            else
            {
                string qry = "";
                // Without a name, all value sets of the activation are selected, newest first.
                // With a name, only the set of that name is selected.
                if (lvsname.Equals(""))
                {
                    qry = string.Format( @"
select v.* 
from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet 
where a.idxWASActivation = {0}
order by v.created DESC", act.idWASActivation);
                }
                else
                {
                    qry = string.Format( @"
select v.* 
from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet
where a.idxWASActivation = {0}
and v.LVSName = '{1}'", act.idWASActivation, escapeSql(lvsname));
                }

                LVSBO lvsbo = new LVSBO(this.connectionString);
                string errmsg = string.Empty;
                // On success the text comes back through the errmsg reference.
                if (lvsbo.readLVS(qry, code, mode, useUnicode, act.idWASActivation, ref errmsg) == 0)
                {
                    idLVS = lvsbo.myLicValueSet.idLicValueSet;
                    rec = errmsg;
                }
            }
            return rec;
        }

        /// <summary>
        /// checks if the key is already used up to a maximum - uses field maxtries from activation, if it is >0, else wies maxtriesFromConfig
        /// </summary>
        /// <param name="act">The activation entry from the database</param>
        /// <param name="maxTries">The max tries from the config</param>
        /// <param name="isAbused">Boolean, if the key is abused</param>
        /// <param name="currentversion">the current cersion for the key, used to compare with the maxversion of db and the maxversion of the current request</param>
        /// <returns>-5 outdated version; -4 expired key; -2 locked key; -1 to many tries; 0 or greater as allowed</returns>
        public int checkKeyOk(ASActivation act, int maxTries, ref bool isAbused, string currentversion)
        {
            // The abuse flag is only reported back to the caller and does not change the result.
            isAbused = (act.IsAbused == 1);
            if (isAbused)
            {
                log.Warn(string.Format("Key \'{0}\' seems to be abused!", act.Entrykey));
            }
            int actength = -3;
            // The order of checks is: locked, then expired, then version, then tries. The first
            // failing check decides the result.
            if (act.IsLocked)
            {
                log.Info(string.Format("Key \'{0}\' is locked!", act.Entrykey));
                actength = -2;
            }
            else
            {
                if (!LPUtils.isDateNotSet(act.ExpiresAt))
                {
                    // Only the date is compared, so a key stays valid through its whole expiry
                    // day. Example: with ExpiresAt on the 10th at 18:00, a call at 23:00 on the
                    // 10th passes, and any call on the 11th gives -4.
                    if (act.ExpiresAt.Date < DateTime.Now.Date)
                    {
                        log.Info(string.Format("Key \'{0}\' has expired!", act.Entrykey));
                        actength = -4;
                    }
                }
                if (actength != -4)
                {
                    if (LPUtils.IsVersionOutdated(act.MaxVersion, currentversion))
                    {
                        log.Info(string.Format("Version {0} is outdated({1})!", act.MaxVersion, currentversion));
                        actength = -5;
                    }
                    else
                    {
                        // A non-zero MaxTries on the record replaces the project value. It may
                        // also be -1, which allows unlimited use.
                        if ((act.MaxTries ?? 0) != 0)
                        {
                            // register: the maxTries-value of the record takes precedence over the value in the config
                            maxTries = (act.MaxTries ?? 0);
                            log.Info(string.Format("Key \'{0}\' - MaxTries-value {1} will be used.", act.Entrykey, maxTries));
                        }
                        // Example: Tries 2 and maxTries 3 give 0, while Tries 3 and maxTries 3
                        // give -1. maxTries -1 never passes this comparison for Tries of 0 or
                        // more, so it gives 1. maxTries 0 gives -1.
                        if ((act.Tries ?? 0) < maxTries)
                        {
                            log.Info(string.Format("Key \'{0}\' - (Another) usage is allowed.", act.Entrykey));
                            actength = 0;
                        }
                        else if (maxTries == -1)
                        {
                            log.Info(string.Format("Key \'{0}\' - is found but infinite usage is allowed.", act.Entrykey));
                            actength = 1;
                        }
                        else
                        {
                            log.Info(string.Format("Key \'{0}\' has exceeded the allowed tries ({1}).", act.Entrykey, maxTries));
                            actength = -1;
                        }
                    }
                }
            }
            return actength;
        }

        /// <summary>
        /// chacks if a request -a. key was already seen before. In this case all important data are updated.
        /// </summary>
        /// <param name="idxWASActivation">id of te activation dataset - used for correcting errors</param>
        /// <param name="req_bo">the request</param>
        /// <param name="alCheckInstCodeTypes">CheckInstCodeTypes to check</param>
        /// <param name="iMinIdenticalInstcodes">MinIdenticalInstcodes to check</param>
        /// <param name="ignoreLocalInstCodes">IgnoreLocalInstCodes to check</param>
        /// <param name="useSimpleDeactivateMatching">UseSimpleDeactivateMatching to check for OldServerupdate</param>
        /// <param name="useHostnameMatching">UseHostnameMatching to check (experimental)</param>
        /// <param name="act_tries">number of tries in entry "activation", used for corrections here in this function</param>
        /// <param name="act_maxtries">number of maxtries in entry "activation"</param>
        /// <param name="infiniteSlots">allow an infinite nummmer of slots</param>
        /// <param name="allowReactivation">true =  a reactivation  is allowed</param>
        /// <returns>true, if this greq is a reactivation</returns>
        public bool isThisAReActivation( int idxWASActivation, ASRequestBO req_bo, ArrayList alCheckInstCodeTypes,
            int iMinIdenticalInstcodes, bool ignoreLocalInstCodes, bool useSimpleDeactivateMatching, bool useHostnameMatching,
            int act_tries, int act_maxtries,
            bool infiniteSlots, bool allowReactivation)
        {
            bool result = false;
            try
            {
                log.Debug(string.Format("Checking if this is a reactivation for key {0} ({1})...", req_bo.request.TheKey, idxWASActivation));
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();

                    ASRequestService reqserv = new ASRequestService(con);
                    ASInstCodeService instserv = new ASInstCodeService(con);

                    ASActivationSlotService slotserv = new ASActivationSlotService(con);
                    ASHistoryService histserv = new ASHistoryService(con);

                    // The slots are selected by act.idWASActivation. The idxWASActivation
                    // parameter is only used for logging and for the Tries correction below.
                    ASActivationSlotAggregate tmpslots = slotserv.LoadByQuery(string.Format( @"
SELECT * 
FROM tblWASActivationSlot
WHERE idxWASActivation = {0}", act.idWASActivation), null);

                    List<ASSlotBO> blist = new List<ASSlotBO>();
                    foreach (ASActivationSlot slot in tmpslots)
                    {
                        ASSlotBO b = new ASSlotBO();
                        // If any slot fails to load its request and instcodes, the whole check
                        // throws and ends as "not a reactivation".
                        b.slot = slot;
                        if (!b.LoadRequestAndInstcodes(reqserv, instserv))
                        {
                            throw new Exception(string.Format("Error loading request WASActivationSlot {0}", slot.idWASActivationSlot));
                        }
                        blist.Add(b);
                    }

                    ASSlotBO inactiveButMatchingSlot = null;
                    // The slots are checked in load order. An active matching slot ends the
                    // search, but only when reactivation is allowed; otherwise it is skipped. When
                    // reactivation is allowed, an inactive matching slot is only remembered as a
                    // fallback, and a later inactive match replaces an earlier one. When
                    // reactivation is not allowed, an inactive match is taken at once, but result
                    // stays false, so the caller treats the request as a new activation on that
                    // slot.
                    foreach (ASSlotBO slot in blist)
                    {
                        log.Debug(string.Format("### id {1} created at {0} modified at {2}", slot.slot.Created, slot.slot.idWASActivationSlot, slot.slot.Modified));

                        int theMatchType = slot.matchesRequestWithType(req_bo, alCheckInstCodeTypes, iMinIdenticalInstcodes, ignoreLocalInstCodes, useHostnameMatching);
                        if (theMatchType != (int)SLOT_MATCHING_ALGORITHM.MATCHS_NOTHING)
                        {
                            if (slot.slot.Active == true)
                            {
                                if (!allowReactivation)
                                {
                                    continue;
                                }
                                this.slot = slot.slot;
                                toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET ReactRecogType = '{1}' WHERE idWASActivationSlot = {0};", 
                                    this.slot.idWASActivationSlot, 
                                    this.slot.ReactRecogType);
                                this.slot.ReactRecogType = LPWebConstants.convertMatchType(theMatchType);
                                result = true;
                                break;
                            }
                            else
                            {
                                if (allowReactivation)
                                {
                                    inactiveButMatchingSlot = slot;
                                    inactiveButMatchingSlot.slot.ReactRecogType = LPWebConstants.convertMatchType(theMatchType);
                                }
                                else
                                {
                                    this.slot = slot.slot;
                                    toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET ReactRecogType = '{1}' WHERE idWASActivationSlot = {0};",
                                         this.slot.idWASActivationSlot,
                                        this.slot.ReactRecogType);
                                    this.slot.ReactRecogType = LPWebConstants.convertMatchType(theMatchType);
                                }
                            }
                        }
                    }

                    // After analysing current slots we might want to switch from here
                    if ((this.slot == null) && ((act_tries < act_maxtries) | infiniteSlots))
                    {
                        if (inactiveButMatchingSlot != null)
                        {
                            log.Debug(string.Format("Using former inactive but matching slot"));
                            this.slot = inactiveButMatchingSlot.slot;
                        }
                        else if (blist.Count < act_maxtries)
                        {
                            log.Debug(string.Format("Using a new Slot."));
                            // The new slot has no id yet, so its rollback uses %%slotid%%, which
                            // storeAll replaces after the save. The link row is deleted before the
                            // slot row.
                            toack.RollbackScript += string.Format("DELETE FROM tblWASRequestActivationLink WHERE idxWASActivationSlot = %%slotid%%;");
                            toack.RollbackScript += string.Format("DELETE FROM tblWASActivationSlot WHERE idWASActivationSlot = %%slotid%%;");
                            this.slot = new ASActivationSlot();
                            this.slot.ReactRecogType = "";
                        }
                        else
                        {
                            // search for a passiv slot to be reused
                            bool found = false;
                            foreach (ASSlotBO slot in blist)
                            {
                                if (slot.slot.Active != true)
                                {
                                    this.slot = slot.slot;
                                    found = true;
                                    break;
                                }
                            }
                            // if there is not a inactive one but a matching slot found, this could be over activation or overlapping
                            if (found == false)
                            {
                                if (infiniteSlots)
                                {
                                    log.Debug(string.Format("Using a new Slot for infinite number of slots."));
                                    toack.RollbackScript += string.Format("DELETE FROM tblWASRequestActivationLink WHERE idxWASActivationSlot = %%slotid%%;");
                                    toack.RollbackScript += string.Format("DELETE FROM tblWASActivationSlot WHERE idWASActivationSlot = %%slotid%%;");
                                    this.slot = new ASActivationSlot();
                                    this.slot.ReactRecogType = "";
                                }
                                else
                                {
                                    // All slots are active and none may be added. Tries is set to
                                    // the slot count and written at once on its own connection,
                                    // outside storeAll's transaction and without a rollback entry.
                                    // this.slot stays null. Example: Tries 2, maxtries 3, 3 active
                                    // slots gives Tries 3.
                                    act.Tries = blist.Count;
                                    log.Error(string.Format("Problem at WASActivation {0}: tries is {1}, maxtries is {2} but there are {3} active Slots. Tries will be chenged to {3}", idxWASActivation, act_tries, act_maxtries, blist.Count));
                                    // here we correct a data error eventually, but its unclear, where the error can be found
                                    SWUtilMySql.execQuery(connectionString, string.Format( @"
UPDATE tblWASActivation
SET Tries = {0}
WHERE idWASActivation = {1}", blist.Count, idxWASActivation));
                                }
                            }
                            else   // in the last case a free slot has been found which is to reuse
                            {
                                // A reused inactive slot gets its recognition type cleared, and
                                // the old value is kept in the rollback script.
                                toack.RollbackScript += string.Format("UPDATE tblWASActivationSlot SET ReactRecogType = '{1}' WHERE idWASActivationSlot = {0};",
                                    this.slot.idWASActivationSlot,
                                    this.slot.ReactRecogType);
                                this.slot.ReactRecogType = "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the result is false, but this.slot and the rollback script may
                // already have been changed by the loop above.
                log.Error("Check for Reactivation failed.", ex);
                result = false;
            }
            if (result)
            {
                log.Debug(string.Format("Checked as a reactivation for key {0} ({1}).", req_bo.request.TheKey, idxWASActivation));
            }
            else
            {
                log.Debug(string.Format("Checked as NO reactivation for key {0} ({1}).", req_bo.request.TheKey, idxWASActivation));
            }
            return result;
        }

    }
}
