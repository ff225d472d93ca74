/*
 * Handles the server side of a licence activation web service. Each public entry point checks the
 * incoming request against the configured projects and records it through a DataWorker created for
 * that call. It then dispatches on the request type to a do* handler, which checks, creates or
 * reactivates the key's record in tblWASActivation. Finally it stores all collected objects and
 * returns a return code, optional keys or licence data, and a result ticket. The string-based
 * ASReq and ChkLic entry points unpack compact parameter formats and route back into the same
 * AdvActivateModule and processActivationTypes path. Outstanding confirmations live in
 * tblToAcknowledge: Acknowledge deletes them or runs their rollback, and a sweep started from many
 * entry points at most every 120 seconds rolls back any older than two minutes.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.IO;

using log4net;

using MySql.Data.MySqlClient;

using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Enumerations;
using SelvaLix.Domain.BObjects;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Services;

using CaltaLia.NET;

namespace SelvaLix.service
{
	/// <summary>
	/// The sweep timestamp is the only mutable state this class holds. Configuration comes from the
	/// static ASConfiguration, and per-request state lives in the DataWorker each call creates, so
	/// the handlers communicate through that DataWorker rather than through fields. The timestamp
	/// is per instance, so every newly built worker runs one rollback sweep as soon as the
	/// constructor calls refresh.
	/// </summary>
	public class WSWorker
	{
        private string dbconnection;
		public string DBConnection
		{
			get { return dbconnection; }
			set { dbconnection = value; }
		}

        /// <summary>
        /// Starts at DateTime.MinValue so that the first checkToAcknowledgeEntries call on a new
        /// instance always exceeds the 120 second gap and sweeps at once. After that it is
        /// overwritten with the time of each sweep.
        /// </summary>
        private DateTime LastCheckToAcknowledgeEntries = DateTime.MinValue;

        // secrets shared with the client and used for additional message protection
        public const string sTicketKey1 = "<TICKET_KEY_1>";
        public const string sTicketKey3 = "<TICKET_KEY_3>";
        public const string sCallTicketKey2 = "<CALL_TICKET_KEY_2>";
        /// <summary>
        /// The result key is used on its own to build the ticket attached to every LPAdvResult
        /// returned here. TestConfiguration builds a call ticket from the concatenation key 1 +
        /// call key 2 + key 3, which is the form checkRequest verifies when checkTicket is true.
        /// </summary>
        private const string sResultTicketKey = "<RESULT_TICKET_KEY>";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


		/**
		 * Konstruktor, schaetzt die Konfiguration des Servers ein
		**/
		public WSWorker()
		{
            // Calling refresh here means configuration loading and the first acknowledge sweep
            // happen during construction. refresh swallows and logs its own exceptions, so a
            // broken configuration never makes the constructor throw.
            refresh();
		}


        /**
         * refresh() is called with the Ping in order to refresh all config variables
         * 
        */
        public void refresh()
        {
            log.Info("calling refresh()...");
            try
            {
                // The resolved config path is only written to the debug log here; project
                // configuration itself is reloaded by ASConfiguration.RefreshProjects on the next
                // line.
                string sConfigFile = SWUtil.getAppConfig("licprotectorwsconfig", "licprotectorws.config", true);
                log.Debug("Used LicProtectorWS config is '" + sConfigFile + "'");

                // Reloads the project list that findProject and checkRequest consult in every
                // entry point. Calls arriving after this see the new settings.
                ASConfiguration.RefreshProjects();

                // Runs the throttled rollback of expired acknowledges as part of a refresh. It
                // only does work when more than 120 seconds have passed since the last sweep on
                // this instance.
                checkToAcknowledgeEntries();

            }
            catch (Exception e)
            {
                log.Error("refresh failed", e);
            }
        }

        /// <summary>
        /// Serves the simple LPRequest form of an activation. The ticket is always checked, the
        /// licence value set name is derived from customer and OEM names, and the call is forwarded
        /// to processActivationTypes with no code, licence data, download mode 0, action mode 0 and
        /// expectAck true. Any exception becomes Ereserved. The result ticket is replaced by a
        /// fixed marker when the call was flagged as abused, unless the return code is one that
        /// ignoreAbusiveForReturncode exempts.
        /// </summary>
        public LPAdvResult ActivateModule(LPRequest req, string ip, string reqID, int systemtype)
        {
            LPAdvResult result = new LPAdvResult();
            // isAbused starts from the global setting and is passed by ref down to checkKeyOk,
            // which can raise it. With AbuseProtectionAlwaysOn set, every call from this entry
            // point gets the marker ticket unless its return code is exempted.
            bool isAbused = ASConfiguration.AbuseProtectionAlwaysOn;
            try
            {
                log.Info(LPUtils.outputID(reqID) + "Called ActivateModule for project " + req.Projectname + "/" + req.Modulename + " entry " + req.EntryKey + " from ip " + ip);
                checkToAcknowledgeEntries();

                string errormsg = "";
                // A non-zero code from checkRequest, for example a bad ticket or unknown project,
                // is returned with its message. Nothing is protocolled in that case, because no
                // DataWorker has been created yet.
                int ret = req.checkRequest(ref errormsg, ASConfiguration.Projects, true, reqID);
                if (ret != 0)
                {
                    result.Returncode = ret;
                    result.Errormessage = errormsg;
                }
                else
                {
                    WebProject proj = ASConfiguration.Projects.findProject(req.Projectname);

                    if (proj == null)
                        throw new Exception(LPUtils.outputID(reqID) + "Can not find project " + req.Projectname);

                    // Each call gets its own DataWorker bound to the request id. It collects the
                    // request, activation and acknowledge objects until storeAll writes them in
                    // processActivationTypes.
                    DataWorker dataworker = new DataWorker(ASConfiguration.ConnectionString, reqID);
                    // The request has to be protocolled first: the later checks in DataWorker
                    // refer to the stored request, and if protocolling fails the call stops with
                    // Erregular without touching activations.
                    if (dataworker.protocolRequest(ip, req, systemtype))
                    {
                        int usedCopyProtection = -1;
                        // Picks the installation code from the request's list that matches one of
                        // the project's allowed InstCode types. The matching copy protection type
                        // comes back through usedCopyProtection, which stays -1 if the callee
                        // leaves it unset.
                        string instcode = req.getValidInstcode(proj.InstCodeTypes, ref usedCopyProtection);

                        // The licence value set name becomes "Customer / piece", where the piece
                        // is taken from OEMName with the given delimiter at index 2. With an empty
                        // Customername only the OEM piece remains, without the separator.
                        string lvsname = req.Customername;
                        if (!lvsname.Equals(""))
                            lvsname = lvsname + " / ";
                        lvsname = lvsname + SWUtil.getNthSubstrDelimitedBy(req.OEMName, "-+##.#", 2);
                        // The fixed arguments mean: no code, no licence data, download mode 0, no
                        // unicode, action mode 0, control type 0, empty password and GUI user. The
                        // project's ExpiresAfterDay, DefaultLicenceInfo and DefaultMaxVersion are
                        // used as defaults for any newly created activation.
                        result = processActivationTypes(req.Projectname, req.Modulename, req.EntryKey, req.Requesttype, instcode, usedCopyProtection, req.Customername, lvsname, string.Empty, string.Empty, 0,
                        false, 0, proj, dataworker, 0, string.Empty, ref isAbused, proj.ExpiresAfterDay, proj.DefaultLicenceInfo, proj.DefaultMaxVersion, req.LPVersion, string.Empty, true);
                        // The project's web activation flag for modules is copied onto every
                        // successful or failed dispatch result here; only a failure before
                        // dispatch leaves it unset.
                        result.NewWebActivationState = proj.NewWebActivationForModule;
                    }
                    else
                    {
                        log.Error(LPUtils.outputID(reqID) + "Request could not be stored");
                        result.Returncode = (int)ASReturnCodes.Erregular;
                    }
                }
            }
            catch (Exception x)
            {
                log.Error(LPUtils.outputID(reqID) + "Worker:ActivateModule failed.", x);
                // Any exception, including the missing-project one thrown above, ends up here, and
                // the client only sees Ereserved; details go to the log.
                result.Returncode = (int)ASReturnCodes.Ereserved;
            }

            // aboused calls return ALWAYS the same ticket to not even give out the information whether this call have been abused
            if (!isAbused || LPWebConstants.ignoreAbusiveForReturncode(result.Returncode))
                result.Ticket = SWUtil.getTicket(sResultTicketKey);
            else
                result.Ticket = "###ABUSED###";

            // By now Ticket holds either the normal result ticket or the abuse marker. Only the
            // return code decides whether an abused call is still answered with a real ticket.
            return result;
        }

        /// <summary>
        /// Dispatches on requesttype to one handler and persists its effects. createObjects must
        /// succeed first, or nothing is dispatched and Erregular is returned. After the handler
        /// runs, storeAll writes everything with the handler's return code, and the acknowledge id
        /// it creates goes into result.Ack. The third storeAll argument is the negation of
        /// expectAck, so ASReq_InitLic, which passes expectAck false, hands true here. A storing
        /// error only replaces a successful return code: a handler result of Enokeyoccur with a
        /// failing storeAll still returns Enokeyoccur.
        /// </summary>
        private LPAdvResult processActivationTypes(string projectname, string module, string entryKey, int requesttype, string instcode, int usedCopyProtection, string customername,
            string lvsname, string code, string licData, int downloadmode, bool useUnicode, int actionmode, WebProject proj,
            DataWorker dataworker, int controltype, string rpw, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion, string GUIuser, bool expectAck)
        {
            LPAdvResult result = new LPAdvResult();
            if (dataworker.createObjects())
            {
                // The request types map to keytypes as follows: 1 checks a project key, 2
                // activates a module, 41 and 21 check or activate a module with download options,
                // 22 and 5 deactivate, 4 checks a licence, 31 initialises a licence, and 51
                // returns licence info. Any other value is rejected with
                // Ewastrequesttypenichtbekannt but still reaches storeAll so the request is
                // recorded.
                if (requesttype == 1) // Keys for Project
                {
                    result = doCheckKey(projectname, entryKey, proj, dataworker, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else if (requesttype == 2) // Keys for Module
                {
                    result = doActivateModule(projectname, module, entryKey, proj, customername, instcode, usedCopyProtection, dataworker, lvsname, code, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else if (requesttype == 41 || requesttype == 21) // check if request allows
                {
                    // Both 41 (check) and 21 (activate) go to doCheckModule. Their behaviour
                    // differs only through actionmode, downloadmode and useUnicode taken from the
                    // request, not through the request type.
                    result = doCheckModule(projectname, module, entryKey, proj, customername, instcode, usedCopyProtection,
                        downloadmode, useUnicode, actionmode,
                        dataworker, lvsname, code, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else if (requesttype == 22) // unlock key for project+module
                {
                    // Module deactivation receives the uploaded licData and code so the final
                    // licence state can be saved with the deactivation.
                    result = doDeactivateModule(projectname, module, entryKey, licData, lvsname, code, dataworker, proj, GUIuser);
                }
                else if (requesttype == 5) // unlock key for project
                {
                    // Project-level deactivation only needs project, key and GUI user; no module
                    // or licence data take part.
                    result = doDeactivateLicence(projectname, entryKey, dataworker, proj, GUIuser);
                }
                else if (requesttype == 4) // check if key is ok to change license type
                {
                    result = doCheckLicence(projectname, entryKey, module, customername, usedCopyProtection, instcode, proj, dataworker, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else if (requesttype == 31) // Init Licence for controltype (0=.NET,2=Java,101=Macintosh,11=Python)
                {
                    result = doInitLicence(projectname, entryKey, controltype, rpw, proj, dataworker, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else if (requesttype == 51) // check key and return licence info
                {
                    result = doCheckAndGetLicenceInfo(projectname, entryKey, proj, customername, instcode, usedCopyProtection, dataworker, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else
                {
                    // Unknown types still fall through to storeAll below, so the request row is
                    // stored with this error code.
                    log.Error("No valid Requesttype '" + requesttype + "'");
                    result.Returncode = (int)ASReturnCodes.Ewastrequesttypenichtbekannt;
                }

                // finally update result object and store all request objects
                // - checkKeyOk() already stored those objects
                // - if onlyStoreRequest is set the result should be ignored
                int ackID = -1;
                // ackID starts at -1 and is only changed if storeAll creates a tblToAcknowledge
                // entry. Clients echo this value back to Acknowledge, which ignores ids of 0 or
                // less.
                int intRet = dataworker.storeAll(result.Returncode, ref ackID, !expectAck);
                if (intRet != 0)
                {
                    log.Error("Storing failed!");
                }

                result.Ack = ackID;
                // Only a successful handler result is replaced by storeAll's code. This keeps a
                // specific handler error visible even if storing also failed.
                if (result.Returncode == 0)
                {
                    result.Returncode = intRet;
                }
            }
            else
            {
                log.Error("Objects in DataWorker could not be created");
                result.Returncode = (int)ASReturnCodes.Erregular;
            }

            // Logs the final result with a summary of the call, whichever branch produced it.
            LPUtils.logCallAdvResult(result, string.Format("processActivationTypes for project {0} module {1} key {2} requesttype {3}",
                projectname, module, entryKey, requesttype));

            return result;
        }

        /// <summary>
        /// Short overload for callers without an ASReq context: control type 0, empty password and
        /// GUI user, expectAck true.
        /// </summary>
        public LPAdvResult AdvActivateModule(LPAdvRequest req, string ip, bool checkTicket, string reqID, int systemtype)
        {
            return AdvActivateModule(req, ip, checkTicket, reqID, 0, string.Empty, string.Empty, systemtype, true);
        }
        /// <summary>
        /// Central entry for advanced requests, used directly and by the ASReq helpers and
        /// TestConfiguration. checkTicket false skips ticket validation; the ASReq helpers pass
        /// false for their unpacked requests. controlType and rpw only matter for request type 31.
        /// The LVS name falls back to the project default when empty, and DownloadMode is split
        /// into its low two bits (mode) and bit 4 (unicode). For example, DownloadMode 6 gives mode
        /// 2 with unicode true.
        /// </summary>
        public LPAdvResult AdvActivateModule(LPAdvRequest req, string ip, bool checkTicket, string reqID, int controlType, string rpw, string GUIuser, int systemtype, bool expectAck = true)
        {
            LPAdvResult result = new LPAdvResult();
            // Same abuse handling as ActivateModule: it starts from the global flag, can be raised
            // during the key check, and decides the result ticket at the end.
            bool isAbused = ASConfiguration.AbuseProtectionAlwaysOn;
            try
            {
                log.Info(LPUtils.outputID(reqID) + "Called AdvActivateModule for project " + req.Projectname + "/" + req.Modulename + " entry " + req.EntryKey + " from ip " + ip);
                checkToAcknowledgeEntries();

                string errormsg = "";
                // Validates fields, project and, if requested, the ticket. A failure is returned
                // before any DataWorker exists, so such requests are not protocolled.
                int ret = req.checkRequest(ref errormsg, ASConfiguration.Projects, checkTicket, reqID);
                if (ret != 0)
                {
                    result.Returncode = ret;
                    result.Errormessage = errormsg;
                }
                else
                {
                    WebProject proj = ASConfiguration.Projects.findProject(req.Projectname);

                    if (proj == null)
                        throw new Exception("Can not find project " + req.Projectname);

                    DataWorker dataworker = new DataWorker(ASConfiguration.ConnectionString, reqID);
                    if (dataworker.protocolAdvRequest(ip, req, systemtype))
                    {
                        int usedCopyProtection = -1;
                        string instcode = req.getValidInstcode(proj.InstCodeTypes, ref usedCopyProtection);
                        // Unlike ActivateModule, the advanced request carries its own LVS name;
                        // only an empty or null one is replaced by the project's LvsDefaultName.
                        string lvsname = req.LVSName;
                        if (string.IsNullOrEmpty(lvsname))
                            lvsname = proj.LvsDefaultName;
                        // req.DownloadMode & 3 keeps the mode in the range 0 to 3, and
                        // (req.DownloadMode & 4) == 4 is the unicode switch. A DownloadMode of 5
                        // therefore means mode 1 with unicode.
                        result = processActivationTypes(req.Projectname, req.Modulename, req.EntryKey, req.Requesttype, instcode, usedCopyProtection,
                            req.Customername, lvsname, req.Code, req.LicData, req.DownloadMode & 3,
                            (req.DownloadMode & 4) == 4, req.Actionmode, proj, dataworker,
                            controlType, rpw, ref isAbused, proj.ExpiresAfterDay, proj.DefaultLicenceInfo, proj.DefaultMaxVersion, req.LPVersion, GUIuser, expectAck);
                        // The web activation state is only reported for action mode 0. Other
                        // action modes leave the result's default value.
                        if (req.Actionmode == 0)
                            result.NewWebActivationState = proj.NewWebActivationForModule;
                    }
                    else
                    {
                        log.Error("Request could not be stored");
                        result.Returncode = (int)ASReturnCodes.Erregular;
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("Worker:AdvActivateModule failed.", x);
                result.Returncode = (int)ASReturnCodes.Ereserved;
            }

            // aboused calls return ALWAYS the same ticket to not even give out the information whether this call have been abused
            if (!isAbused || LPWebConstants.ignoreAbusiveForReturncode(result.Returncode))
                result.Ticket = SWUtil.getTicket(sResultTicketKey);
            else
                result.Ticket = "###ABUSED###";

            return result;
        }

        /// <summary>
        /// Entry point for compact string requests. It finds the project, checks the server licence
        /// for the caller type ctype, unpacks parms into an ASRPs object, and switches on the
        /// unpacked request name to an ASReq_* helper that returns the serialised answer string.
        /// Missing project, insufficient licence, unpack failure and exceptions all return an empty
        /// string, so callers cannot tell these cases apart from the answer.
        /// </summary>
        public string ASReq(string projectname, int ctype, string parms, string ip, string reqID)
        {
            string result = "";
            log.Info(LPUtils.outputID(reqID) + "Called ASReq for project " + projectname + " and ctype " + ctype + " from ip " + ip);
            checkToAcknowledgeEntries();

            try
            {
                WebProject proj = ASConfiguration.Projects.findProject(projectname);

                if (proj == null)
                    throw new Exception("Can not find project " + projectname);

                // checkLicenceForCType returns false for CTYPE_PLAIN and for MAC or Windows types
                // the server licence does not allow. The thrown exception is caught below and
                // produces an empty answer.
                if (!checkLicenceForCType(ctype))
                {
                    throw new Exception("Unsuffcient licence for type " + ctype + "!");
                }

                // ASRPs is bound to the caller type and project before unpacking; unpackParams
                // returns 0 on success.
                ASRPs asrps = new ASRPs(ctype, proj);
                int ret = asrps.unpackParams(parms);
                if (ret == 0)
                {
                    log.Debug("ASReq call '" + asrps.Requesttype + "'...");
                    // Case-sensitive match on the unpacked request name. CheckModule and
                    // CheckModule_Mac both map to request type 41 and ActivateModule to 21, so the
                    // module check and activation share ASReq_CheckModule.
                    switch(asrps.Requesttype)
                    {
                        case "InitLic_Java":
                            break;
                        case "InitLic_Mac":
                            result = ASReq_InitLic(asrps, ctype, ip, reqID);
                            break;
                        case "Ack":
                            result = ASReq_Ack(asrps, ctype, ip, reqID);
                            break;
                        case "CheckModule_Mac":
                            result = ASReq_CheckModule(asrps, ctype, ip, reqID, 41);
                            break;
                        case "CheckModule":
                            // decide based upon requesttype which requesttype has to be used in advActivateModule
                            result = ASReq_CheckModule(asrps, ctype, ip, reqID, 41);
                            break;
                        case "ActivateModule":
                            result = ASReq_CheckModule(asrps, ctype, ip, reqID, 21);
                            break;
                        case "DeactivateModule":
                            result = ASReq_DeactivateModule(asrps, ctype, ip, reqID);
                            break;
                        case "SendCustomerinfo":
                            result = ASReq_SendCustomerinfo(asrps, ctype, ip, reqID);
                            break;
                        case "SendMData":
                            result = ASReq_SendMData(asrps, ctype, ip, reqID, proj.Projectname, proj.MainModuleID);
                            break;
                        default:
                            // Unknown request names are logged and answered with an empty string;
                            // nothing is protocolled for them.
                            log.Error(LPUtils.outputID(reqID) + "Unsupported Request " + asrps.Requesttype);
                            break;
                    }
                }
                else
                {
                    log.Error(LPUtils.outputID(reqID) + "Unpacking Parameter failed with error " + ret);
                    result = "";
                }
            }
            catch (Exception x)
            {
                log.Error(LPUtils.outputID(reqID) + "Worker:ASReq failed.", x);
                result = "";
            }

            // result is empty in every failure branch and holds the helper's serialised answer
            // otherwise.
            return result;
        }

        /// <summary>
        /// Maps an unpacked init-licence call onto AdvActivateModule and copies back ack id, return
        /// code, message and licence file. Ticket checking is off, the ASRPs password is forwarded
        /// for the project XML, and expectAck is false, unlike the other ASReq helpers.
        /// </summary>
        private string ASReq_InitLic(ASRPs asrps, int ctype, string ip, string reqID)
        {
            CallInitLicence callinitlicence = new CallInitLicence(asrps);
            LPAdvRequest advreq = new LPAdvRequest();
            callinitlicence.fillAdvRequest(advreq);
            // ctype is passed both as controlType, which selects the project XML format in
            // doInitLicence, and, converted, as the systemtype used when protocolling.
            LPAdvResult advresult = AdvActivateModule(advreq, ip, false, reqID, ctype, asrps.RPW, string.Empty, LPWebConstants.convertCTypeToSystemtype(ctype), false);
            callinitlicence.Ack = advresult.Ack;
            callinitlicence.Returncode = advresult.Returncode;
            callinitlicence.ReturnMessage = advresult.Errormessage;
            callinitlicence.Licfile = advresult.licData;
            return callinitlicence.getResultString();
        }

        /// <summary>
        /// Shared by CheckModule, CheckModule_Mac and ActivateModule. reqType, 41 or 21, is written
        /// into the request by fillAdvRequest, and every result field a module check can produce is
        /// copied into the answer: keys, validation dates, licence data, additional info and web
        /// activation state.
        /// </summary>
        private string ASReq_CheckModule(ASRPs asrps, int ctype, string ip, string reqID, int reqType)
        {
            CallCheckModule callcheckmodule = new CallCheckModule(asrps);
            LPAdvRequest advreq = new LPAdvRequest();
            callcheckmodule.fillAdvRequest(advreq, reqType);
            LPAdvResult advresult = AdvActivateModule(advreq, ip, false, reqID, ctype, asrps.RPW, string.Empty, LPWebConstants.convertCTypeToSystemtype(ctype), true);
            callcheckmodule.Ack = advresult.Ack;
            callcheckmodule.Returncode = advresult.Returncode;
            callcheckmodule.ReturnMessage = advresult.Errormessage;
            callcheckmodule.NewWebActivationState = advresult.NewWebActivationState;
            callcheckmodule.NextValidation = advresult.NextValidation;
            callcheckmodule.EndValidation = advresult.EndValidation;
            callcheckmodule.Keys = advresult.Keys;
            callcheckmodule.LicData = advresult.licData;
            callcheckmodule.Additional = advresult.Additional;
            return callcheckmodule.getResultString();
        }

        /// <summary>
        /// Answers an acknowledge call by handing the unpacked ack id and success flag straight to
        /// Acknowledge with an empty ticket; the ReturnMessage is always empty.
        /// </summary>
        private string ASReq_Ack(ASRPs asrps, int ctype, string ip, string reqID)
        {
            CallAcknowledge callack = new CallAcknowledge(asrps);
            int ret = Acknowledge(ip, string.Empty, callack.AckID, callack.Success, reqID);
            callack.Returncode = ret;
            callack.ReturnMessage = "";
            return callack.getResultString();
        }

        /// <summary>
        /// Forwards an unpacked deactivation to AdvActivateModule with ticket check off and
        /// expectAck true, returning only ack, return code and message.
        /// </summary>
        private string ASReq_DeactivateModule(ASRPs asrps, int ctype, string ip, string reqID)
        {
            CallDeactivateModule calldeactivatemodule = new CallDeactivateModule(asrps);
            LPAdvRequest advreq = new LPAdvRequest();
            calldeactivatemodule.fillAdvRequest(advreq);
            LPAdvResult advresult = AdvActivateModule(advreq, ip, false, reqID, ctype, asrps.RPW, string.Empty, LPWebConstants.convertCTypeToSystemtype(ctype), true);
            calldeactivatemodule.Ack = advresult.Ack;
            calldeactivatemodule.Returncode = advresult.Returncode;
            calldeactivatemodule.ReturnMessage = advresult.Errormessage;
            return calldeactivatemodule.getResultString();
        }

        /// <summary>
        /// Customer info arriving through ASReq is saved without ticket checking, as the false
        /// argument shows. The answer carries only the return code.
        /// </summary>
        private string ASReq_SendCustomerinfo(ASRPs asrps, int ctype, string ip, string reqID)
        {
            CallSendCustomerinfo callsendcustomerinfo = new CallSendCustomerinfo(asrps);
            LPCustomerinfo customer = new LPCustomerinfo();
            callsendcustomerinfo.fillCustomerinfo(customer);
            callsendcustomerinfo.Returncode = SendCustomerinfo(customer, reqID, false);
            return callsendcustomerinfo.getResultString();
        }
        /// <summary>
        /// Stores machine data sent by a client. When the data head carries a serial, the matching
        /// activation id is looked up first so the data can be attached to it. Saving runs even if
        /// no activation was found, with id 0, and the call is protocolled only after a successful
        /// save.
        /// </summary>
        private string ASReq_SendMData(ASRPs asrps, int ctype, string ip, string reqID, string projectname, string moduleID)
        {
            CallSendMData callsendmdata = new CallSendMData(asrps);
            LPMData mdata = new LPMData();
            // fillMData's return code is the first result. A non-zero value skips lookup and
            // saving, and is returned as it is.
            callsendmdata.Returncode = callsendmdata.fillMData(mdata, LPWebConstants.convertCTypeToSystemtype(ctype));
            if (callsendmdata.Returncode == 0)
            {
                int idWASActivation = 0;
                // Without a serial no lookup is possible and idWASActivation stays 0.
                if (!string.IsNullOrEmpty(mdata.mdataHead.Serial))
                {
                    try
                    {
                        // A module id in the data head overrides the project's main module. If
                        // both are empty the query does not filter on ModuleID at all.
                        string modID = moduleID;
                        if (!string.IsNullOrEmpty(mdata.mdataHead.ModuleId))
                            modID = mdata.mdataHead.ModuleId;
                        // Text values are inserted through asSQLString. The query becomes, for
                        // example, "... WHERE Projectname = <p> AND ModuleID = <m> AND EntryKey =
                        // <serial>", and the first idWASActivation found, or 0, is used.
                        string sqlforact = "SELECT idWASActivation FROM tblWASActivation WHERE Projectname = " + SWUtilMySql.asSQLString(projectname);
                        if (!string.IsNullOrEmpty(modID))
                        {
                            sqlforact = sqlforact + " AND ModuleID = " + SWUtilMySql.asSQLString(modID);
                        }
                        sqlforact = sqlforact + " AND EntryKey = " + SWUtilMySql.asSQLString(mdata.mdataHead.Serial);
                        idWASActivation = SWUtilMySql.getIntegerByQuery(ASConfiguration.ConnectionString, sqlforact, "idWASActivation", 0);
                    }
                    catch (Exception x)
                    {
                        log.Error("Can not determine WASActivation for serial " + mdata.mdataHead.Serial, x);
                    }
                }
                // saveAll's code replaces the fill result, so the answer reports the storing
                // outcome.
                callsendmdata.Returncode = mdata.saveAll(ASConfiguration.ConnectionString, idWASActivation);
                if (callsendmdata.Returncode == 0)
                {
                    mdata.protocolCall(ASConfiguration.ConnectionString, ip);
                }
            }
            else
            {
                log.Error("Filling MData failed with error " + callsendmdata.Returncode);
            }
            return callsendmdata.getResultString();
        }

        
        /// <summary>
        /// Handles request type 1. When the project checks activation keys, the key is counted and
        /// secured as keytype 1 against NoOfAllowedKeyOccur and ActivationKeyRequired. When key
        /// checking is off, only the request is stored and the call succeeds with 0. Exceptions
        /// become Ederror.
        /// </summary>
        public LPAdvResult doCheckKey(string project, string entrykey, WebProject proj, DataWorker dw, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug(string.Format("called doCheckKey({0}, {1}, Request={2})...", project, entrykey, dw.getWASRequestID()));
            try
            {
                if (proj.CheckActivationKeys)
                {
                    dw.onlyStoreRequest = false;
                    // All key state decisions, including whether the request alone is stored, are
                    // made inside checkIncreaseAndSecureEntry through the DataWorker.
                    result.Returncode = checkIncreaseAndSecureEntry(project, string.Empty, entrykey, 1, proj.NoOfAllowedKeyOccur, proj.ActivationKeyRequired, dw, ref isAbused, days, licenceinfo, maxversion, currentversion);
                }
                else
                {
                    // With checking off the handler returns success without looking at the key;
                    // onlyStoreRequest limits storeAll to the request record.
                    dw.onlyStoreRequest = true;
                    log.Warn("Key checking is off...");
                }
            }
            catch (Exception x)
            {
                log.Error("doCheckKey failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            return result;
        }

        /// <summary>
        /// Handles request type 2. The key is first checked as keytype 2 against the project's
        /// entry limits. On success, activation keys are generated for the chosen installation code
        /// and protocolled, and next and end validation dates plus licence data (download mode 1,
        /// no unicode) are filled in. A failed key generation marks the try as invalid. If the
        /// project does not check entries, only the request is stored and 0 is returned.
        /// </summary>
        public LPAdvResult doActivateModule(string project, string module, string entrykey, WebProject proj, string regname, string instcode, int usedCopyProtection, 
            DataWorker dw, string lvsname, string code, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug("called doActivateModule(project=" + project + ", module=" + module + ", entrykey=" + entrykey + ", request=" + dw.getWASRequestID() + ", regname=" + regname + ", instcode=" + instcode + ", usedCopyProtection= " + Convert.ToString(usedCopyProtection) + ")...");
            try
            {
                if (proj.CheckEntries)
                {
                    dw.onlyStoreRequest = false;
                    // A non-zero result here, for example locked, expired or exhausted, skips key
                    // generation and is returned unchanged.
                    result.Returncode = checkIncreaseAndSecureEntry(project, module, entrykey, 2, proj.NoOfAllowedEntryOccur, proj.EntryRequired, dw, ref isAbused, days, licenceinfo, maxversion, currentversion);
                    if (result.Returncode == 0)
                    {
                        ALGkeys keys = new ALGkeys();
                        // Fills keys for the module based on the installation code and its copy
                        // protection type; 0 means success.
                        int ret = SelvaLix.Impl.KeyGeneration.createActivationKeys(proj, module, instcode, usedCopyProtection, keys);

                        if (ret == 0)
                        {
                            string errormsg = "";
                            // The generated key string is returned through the ref parameter
                            // errormsg and becomes result.Keys; the method's return value is the
                            // return code.
                            result.Returncode = keys.returnAndProtocollAnswerKeys(dw, usedCopyProtection, ref errormsg);
                            result.Keys = errormsg;
                            log.Debug("returnAndProtocollAnswerKeys returns " + Convert.ToString(result.Returncode));
                            result.NextValidation = dw.getNextValidation(proj, module);
                            result.EndValidation = dw.getEndValidation(proj, module);
                            int downloadedLVS = 0;
                            // getLicData reports the id of the downloaded licence value set
                            // through its ref parameter. It is kept on the DataWorker so storeAll
                            // can record the download.
                            result.licData = dw.getLicData(1, false, lvsname, code, ref downloadedLVS);
                            dw.downloadedLVS = downloadedLVS;
                        }
                        else
                        {
                            // Invalidates the try already counted for keytype 2, passing whether
                            // it was a reactivation, so a failed key generation does not consume
                            // an activation.
                            dw.invalidateTry(2, dw.itIsAReactivation);
                            log.Error(string.Format("Creating keys failed witherror {0}", ret));
                            result.Returncode = ret;
                            result.Errormessage = string.Format("Creating keys failed witherror {0}", ret);
                        }
                    }
                    else
                        log.Debug("ActivateModule failed.");
                }
                else
                {
                    dw.onlyStoreRequest = true;
                    log.Warn("WASActivation check not activated.");
                }
            }
            catch (Exception x)
            {
                log.Error("doActivateModule failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            return result;
        }

        /// <summary>
        /// Handles request types 41 and 21. The key check is the same as in doActivateModule, but
        /// actionmode decides the rest. Action mode 0 generates and protocols keys. Any other mode
        /// skips key generation and only returns validation dates and licence data. In both
        /// branches the licence data uses the request's download mode and unicode flag instead of
        /// doActivateModule's fixed mode 1.
        /// </summary>
        public LPAdvResult doCheckModule(string project, string module, string entrykey, WebProject proj, string regname, string instcode, int usedCopyProtection,
            int downloadMode, bool useUnicode, int actionmode,
            DataWorker dw, string lvsname, string code, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug(string.Format(@"called doCheckModule(project={0}, module={1}, entrykey={2}, request={3}, regname={4}, instcode={5}, usedCopyProtection={6}, downloadMode={7}, actionmode={8})...",
                project, module, entrykey, dw.getWASRequestID(), regname, instcode, usedCopyProtection, downloadMode, actionmode));
            try
            {
                if (proj.CheckEntries)
                {
                    dw.onlyStoreRequest = false;
                    result.Returncode = checkIncreaseAndSecureEntry(project, module, entrykey, 2, proj.NoOfAllowedEntryOccur, proj.EntryRequired, dw, ref isAbused, days, licenceinfo, maxversion, currentversion);
                    if (result.Returncode == 0)
                    {
                        // Action mode 0 means full activation with keys. For example, a periodic
                        // validation with action mode 1 gets empty Keys, fresh NextValidation and
                        // EndValidation, and licence data.
                        if (actionmode == 0)
                        {
                            ALGkeys keys = new ALGkeys();
                            int ret = SelvaLix.Impl.KeyGeneration.createActivationKeys(proj, module, instcode, usedCopyProtection, keys);

                            if (ret == 0)
                            {
                                string errormsg = "";
                                result.Returncode = keys.returnAndProtocollAnswerKeys(dw, usedCopyProtection, ref errormsg);
                                result.Keys = errormsg;
                                log.Debug("returnAndProtocollAnswerKeys returns " + Convert.ToString(result.Returncode));
                                result.NextValidation = dw.getNextValidation(proj, module);
                                result.EndValidation = dw.getEndValidation(proj, module);
                                int downloadedLVS = 0;
                                // downloadMode here is already limited to 0 to 3 by the caller's &
                                // 3 mask.
                                result.licData = dw.getLicData(downloadMode, useUnicode, lvsname, code, ref downloadedLVS);
                                dw.downloadedLVS = downloadedLVS;
                            }
                            else
                            {
                                dw.invalidateTry(2, dw.itIsAReactivation);
                                log.Error(string.Format("Creating keys failed with error {0}", ret));
                                result.Returncode = ret;
                                result.Errormessage = string.Format("Creating keys failed witherror {0}", ret);
                            }
                        }
                        else // no ActivationType -> only return NextValidation
                        {
                            // Empty keys tell the client that no new activation keys were produced
                            // in this mode.
                            result.Keys = "";
                            result.NextValidation = dw.getNextValidation(proj, module);
                            result.EndValidation = dw.getEndValidation(proj, module);
                            int downloadedLVS = 0;
                            result.licData = dw.getLicData(downloadMode, useUnicode, lvsname, code, ref downloadedLVS);
                            dw.downloadedLVS = downloadedLVS;
                        }
                    }
                    else
                        log.Debug("doCheckModule failed.");
                }
                else
                {
                    dw.onlyStoreRequest = true;
                    log.Warn("WASActivation check not activated.");
                }
            }
            catch (Exception x)
            {
                log.Error("doCheckModule failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            return result;
        }

        /// <summary>
        /// Handles request type 5, deactivation of the whole project licence. processDeactivate is
        /// called with an empty module and keytype 3, and the GUI user is forwarded so
        /// user-initiated deactivations can be recorded as such.
        /// </summary>
        public LPAdvResult doDeactivateLicence(string project, string entrykey, DataWorker dw, WebProject proj, string GUIuser)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug(string.Format("called doDeactivateLicence({0}, {1}, Act={2},{3})...", project, entrykey, dw.getWASRequestID(),
                string.IsNullOrEmpty(GUIuser) ? "called from WebService" : string.Format("called by user {0}", GUIuser)));
            try
            {
                // processDeactivate returns the final code; this handler adds nothing on success.
                result.Returncode = dw.processDeactivate(project, string.Empty, entrykey, 3, proj, GUIuser);
            }
            catch (Exception x)
            {
                log.Error("doDeactivateLicence failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            // If deactivate fails, no acknowledge is expected
            if (result.Returncode != 0)
            {
                // Ack type 0 means storeAll should not leave an entry waiting for acknowledgement,
                // since there is nothing to confirm.
                dw.setAckType(0);
            }
            return result;
        }
        
        /// <summary>
        /// Handles request type 22: deactivates one module's activation and, if the client sent
        /// final licence data, parses it into the DataWorker's uploader so storeAll saves it with
        /// the deactivation. Any failure, including in the upload parse, clears the ack type.
        /// </summary>
        public LPAdvResult doDeactivateModule(string project, string module, string entrykey, string licData, string lvsname, string code, DataWorker dw, WebProject proj, string GUIuser)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug(string.Format("called doDeactivateModule({0}, {1}, {2}, Act={3},{4})...", project, module, entrykey, dw.getWASRequestID(),
                string.IsNullOrEmpty(GUIuser) ? "called from WebService" : string.Format("called by user {0}", GUIuser)));
            try
            {
                // Keytype 2 is the module activation type, matching doActivateModule and
                // doCheckModule.
                result.Returncode = dw.processDeactivate(project, module, entrykey, 2, proj, GUIuser);
                if (result.Returncode == 0)
                {
                    // also process upload of final license information
                    if (!licData.Equals(""))
                    {
                        // useLicUploader has to be set before storeAll runs; it makes storeAll
                        // persist the objects built by licuploader. The build is tied to the
                        // activation the deactivation just loaded (dw.act), with source type 2.
                        dw.useLicUploader = true;
                        result.Returncode = dw.licuploader.buildObjectsFromTransportstring(ASConfiguration.ConnectionString, lvsname, licData,
                            dw.act.idWASActivation, 2, code, proj.MultipleLVS, proj.LvsDefaultName, proj.LvsOverwriteServerChanges);
                    }
                    else
                    {
                        log.Debug("No licence data to save in DeactivateModule");
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("doDeactivateModule failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            // If deactivate fails, no acknowledge is expected
            if (result.Returncode != 0)
            {
                dw.setAckType(0);
            }
            return result;
        }

        /// <summary>
        /// Deactivates a single slot of an activation on behalf of a named user and returns
        /// Enoerror or Ewasdeactivatefailed. Slot id 0 stands for a pseudo-slot, meaning a try
        /// counted in Tries without its own slot row. It can only be removed when Tries exceeds the
        /// number of active slots. For a real slot, the slot is set inactive, Tries drops by one,
        /// and a protocol request is written, all in one transaction. Errors inside the transaction
        /// roll it back and are rethrown to the outer catch, which logs them and leaves the failure
        /// code.
        /// </summary>
        public int deactivateSlotByGUI(string ip, int idWASActivation, int idWASActivationSlot, string username)
        {
            // Every branch other than a commit leaves this value, so callers only see success
            // after a committed change.
            int ret = (int)ASReturnCodes.Ewasdeactivatefailed;
            log.Debug(string.Format(@"called doDeactivateSlotByGUI from ip {0} for Activation {1} and slot {2} by user {3}...",
                ip, idWASActivation, idWASActivationSlot, username));
            try
            {
                using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    con.Open();

                    ASActivationService actsvc = new ASActivationService(con);
                    // The activation must exist; an id without a record ends in the warning branch
                    // below with the failure code.
                    ASActivationAggregate actagg = actsvc.LoadByQuery(string.Format(@"SELECT * FROM tblWASActivation WHERE idWASActivation = {0}",
                        idWASActivation), null);
                    if (actagg.Count > 0)
                    {
                        ASActivation act = actagg[0];
                        // Slot id 0 takes the pseudo-slot path; any other id must name a slot row
                        // belonging to this activation.
                        if (idWASActivationSlot == 0)
                        {
                            // if pseudo-slot is to be deactivated, then count active slots to see if it does make sense to deactivate that pseudo-slot
                            int totcnt = (int)SWUtilMySql.getLongByQuery(ASConfiguration.ConnectionString, string.Format(@"
SELECT Count(*) as cnt FROM tblWASActivationSlot WHERE idxWASActivation = {0} AND Ifnull(Active, 0) <> 0", idWASActivation), "cnt", -1);
                            // getLongByQuery defaults to -1, so a negative count means the query
                            // failed rather than zero active slots.
                            if (totcnt >= 0)
                            {
                                // Worked example: Tries 3 and 2 active slots leaves one
                                // pseudo-slot, so Tries becomes 2. Tries 2 and 2 active slots
                                // means no pseudo-slot exists, and the call fails with a warning.
                                // A null Tries also fails here.
                                if (act.Tries != null && act.Tries > totcnt)
                                {
                                    // decrease tries by 1
                                    MySqlTransaction trans = con.BeginTransaction();
                                    try
                                    {
                                        // The null check repeats the outer condition; in this
                                        // branch Tries is never null, so it always decrements.
                                        act.Tries = act.Tries == null ? (int?)null : (int)act.Tries - 1;
                                        if (actsvc.Save(act, trans)) // update Tries in activation
                                        {
                                            log.Debug(string.Format(@"Successfully removed pseudo-slot of Activation {0} by decreasing number of tries to {1}",
                                                act.idWASActivation, act.Tries));
                                            // store GUI deactivate request also in protocol
                                            if (protocolDeactivateByGUI(con, trans, act, null, ip, username))
                                            {
                                                // Commit only after both the activation update and
                                                // the protocol entry succeeded.
                                                trans.Commit();
                                                ret = (int)ASReturnCodes.Enoerror;
                                            }
                                            else
                                            {
                                                throw new Exception("Request and Link can not be saved");
                                            }
                                        }
                                        else
                                        {
                                            log.Error(string.Format(@"Error removing pseudo-slot of Activation {0} by decreasing number of tries", act.idWASActivation));
                                            ret = (int)ASReturnCodes.Ewasdeactivatefailed;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        trans.Rollback();
                                        throw;
                                    }
                                }
                                else
                                {
                                    log.Warn(string.Format(@"No pseudo-slot in Activation {0} to be removed.", act.idWASActivation));
                                    ret = (int)ASReturnCodes.Ewasdeactivatefailed;
                                }
                            }
                            else
                            {
                                log.Error(string.Format(@"Error getting number of active slots for activation {0}", act.idWASActivation));
                                ret = (int)ASReturnCodes.Ewasdeactivatefailed;
                            }
                        }
                        else
                        {
                            ASActivationSlotService actslotsvc = new ASActivationSlotService(con);
                            // Filtering on both ids ensures a slot id belonging to another
                            // activation is treated as not existing.
                            ASActivationSlotAggregate actslotagg = actslotsvc.LoadByQuery(string.Format(
                                @"SELECT * FROM tblWASActivationSlot WHERE idWASActivationSlot = {0} AND idxWASActivation = {1}",
                                idWASActivationSlot, idWASActivation), null);
                            if (actslotagg.Count > 0)
                            {
                                ASActivationSlot actslot = actslotagg[0];

                                // Already inactive slots are refused, so repeated GUI clicks
                                // cannot decrement Tries twice.
                                if (actslot.Active)
                                {
                                    // deactivate the slot
                                    MySqlTransaction trans = con.BeginTransaction();
                                    try
                                    {
                                        actslot.Active = false; // deactivate Slot
                                        // Tries only drops while above 0, so a slot deactivation
                                        // never makes it negative or touches a null value.
                                        if (act.Tries != null && act.Tries > 0)
                                            act.Tries = act.Tries == null ? (int?)null : (int)act.Tries - 1; // decrease tries by 1
                                        // The activation is saved before the slot because
                                        // protocolDeactivateByGUI sets the slot's
                                        // idxRequestOfLastDeactivation, which only reaches the
                                        // database with the slot save that follows.
                                        if (actsvc.Save(act, trans)) // update Tries in activation
                                        {
                                            // store deactivate request also in protocol
                                            if (protocolDeactivateByGUI(con, trans, act, actslot, ip, username))
                                            {
                                                if (actslotsvc.Save(actslot, trans))
                                                {
                                                    trans.Commit();
                                                    ret = (int)ASReturnCodes.Enoerror;
                                                }
                                                else
                                                {
                                                    throw new Exception("Slot can not be saved");
                                                }
                                            }
                                            else
                                            {
                                                throw new Exception("Request and Link can not be saved");
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception("Activation can not be saved");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        trans.Rollback();
                                        throw;
                                    }
                                }
                                else
                                {
                                    log.Warn(string.Format(@"Slot with id {0} in Activation {1} is not active and therefore can not be deactivated.", 
                                        idWASActivationSlot, idWASActivation));
                                    ret = (int)ASReturnCodes.Ewasdeactivatefailed;
                                }
                            }
                            else
                            {
                                log.Warn(string.Format(@"Slot with id {0} in Activation {1} does not exist and therefore no slot can be deactivated.",
                                        idWASActivationSlot, idWASActivation));
                                ret = (int)ASReturnCodes.Ewasdeactivatefailed;
                            }
                        }
                    }
                    else
                    {
                        log.Warn(string.Format(@"Activation with id {0} does not exist and therefore no slot can be deactivated.", idWASActivation));
                        ret = (int)ASReturnCodes.Ewasdeactivatefailed;
                    }
                }
            }
            catch (Exception x)
            {
                // Exceptions, including those rethrown after rollback, are logged here, and the
                // method returns the failure code set at the start or in the branch.
                log.Error(string.Format(@"Error deactivation slot by GUI"), x);
            }
            return ret;
        }

        /// <summary>
        /// Writes a synthetic request row with caller type "User" and request type
        /// asacReqtypeUSER_DEACTIVATE, then links it to the activation and, if given, the slot.
        /// Most text fields are filled with empty strings and the slot id goes into RunNo (0 for
        /// the pseudo-slot). A false return makes the caller throw and roll back; an exception here
        /// returns true.
        /// </summary>
        private bool protocolDeactivateByGUI(MySqlConnection con, MySqlTransaction trans, ASActivation act, ASActivationSlot slot, string ip, string username)
        {
            bool ret = true;
            // store dummy request in tblWASRequest ...
            try 
            {
	            ASRequestService reqsvc = new ASRequestService(con);
	            ASRequest req = new ASRequest();
                req.Projectname = act.Projectname;
                req.LicenceID = "";
                req.eMail = "";
                req.TheKey = act.Entrykey;
                req.FileVersion = 0;
                req.FileDate = DateTime.Now;
                req.LPVersion = "";
                req.CallerType = "User";
                req.Customername = "";
                // RunNo carries the slot id so the protocol shows which slot was removed; 0 marks
                // the pseudo-slot case.
                req.RunNo = (slot == null ? 0 : slot.idWASActivationSlot);
                req.ModuleID = act.ModuleID;
                req.IPAddress = ip;
                req.RequestTime = DateTime.Now;
                req.Requesttype = (int)SelvaLixRequesttype.asacReqtypeUSER_DEACTIVATE;
                req.Result = (int)ASReturnCodes.Enoerror;
                req.OEMname = "";
                req.Hostname = "";
                req.Hosttype = 0;
                req.Domain = "";
                req.Username = username;
                req.OS = "";
                req.LVSName = "";
                req.Code = "";
                req.Downloadmode = 0;
                req.Reseller = "";
                req.AppVersion = "";
                req.Additional = "";
                req.SystemID = "";
                req.Downloaded = false;
                req.Uploaded = false;
                // The request must be saved first, since its new idWASRequest is needed for the
                // link and for the slot's last-deactivation reference.
                if (reqsvc.Save(req, null))
	            {
                    // ... and insert links to it
                    ASRequestActivationLinkService reqactsvc = new ASRequestActivationLinkService(con);
                    ASRequestActivationLink reqactlink = new ASRequestActivationLink();
                    reqactlink.idxWASRequest = req.idWASRequest;
                    reqactlink.idxWASActivation = act.idWASActivation;
                    if (slot != null)
                    {
                        reqactlink.idxWASActivationSlot = slot.idWASActivationSlot;
                        // This changes only the in-memory slot; the caller saves it afterwards
                        // within its transaction.
                        slot.idxRequestOfLastDeactivation = req.idWASRequest;
                    }
                    if (reqactsvc.Save(reqactlink, null))
	                {
	                    ret = true;
	                }
	                else
	                {
                        log.Error(string.Format(@"Can not store RequestLink for Deactivate by GUI"));
	                    ret = false;
	                }
	            }
	            else
	            {
                    log.Error(string.Format(@"Can not store Request for Deactivate by GUI"));
	                ret = false;
	            }
            }
            catch (Exception x)
            {
                log.Error(string.Format(@"Error protocolling a Deactivate by GUI"), x);
                ret = true; // do not stop just because protocolling failed!
            }
            return ret;
        }

        /// <summary>
        /// Handles request type 4 by delegating the whole check to processCheckLicence, which
        /// returns keys and an error message through ref parameters. The project's ExpiresAfterDay,
        /// DefaultLicenceInfo and DefaultMaxVersion are passed instead of the days, licenceinfo and
        /// maxversion parameters. There is no local exception handling, so exceptions propagate to
        /// the calling entry point, which maps them to Ereserved.
        /// </summary>
        public LPAdvResult doCheckLicence(string project, string entrykey, string product, string regname, int usedCopyProtection, string instcode, WebProject proj,
            DataWorker dw, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug("called doCheckLicence(" + project + ", " + entrykey + ", Request=" + dw.getWASRequestID() + ")...");
            string keys = "";
            string errormsg = "";
            result.Returncode = dw.processCheckLicence(project, entrykey, product, regname, usedCopyProtection, instcode, proj, ref keys, ref errormsg,
                ref isAbused, proj.ExpiresAfterDay, proj.DefaultLicenceInfo, proj.DefaultMaxVersion, currentversion);
            result.Keys = keys;
            result.Errormessage = errormsg;
            return result;

        }
        
        /// <summary>
        /// Handles request type 31. With CheckInits on, the key is counted as keytype 4 against
        /// NoOfAllowedInitOccur and InitSystemIDRequired. On success the project's configuration
        /// XML is returned as licence data, built for the given control type and protected by pw.
        /// With CheckInits off, the call is refused with Ecallnotallowed, unlike the other
        /// handlers, which succeed when checking is off.
        /// </summary>
        public LPAdvResult doInitLicence(string project, string entrykey, int controltype, string pw, WebProject proj, 
            DataWorker dw, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = 0;
            log.Debug("called doInitLicence(" + project + ", " + entrykey + ", ct=" + controltype + ", Request=" + dw.getWASRequestID() + ")...");
            try
            {
                if (proj.CheckInits)
                {
                    dw.onlyStoreRequest = false;
                    result.Returncode = checkIncreaseAndSecureEntry(project, string.Empty, entrykey, 4, proj.NoOfAllowedInitOccur, proj.InitSystemIDRequired, dw, ref isAbused, days, licenceinfo, maxversion, currentversion);
                    if (result.Returncode == 0)
                    {
                        string outt = "";
                        // controltype selects the target platform's format. getProjectXMLasString
                        // returns 0 on success and puts the XML into outt.
                        int ret = proj.getProjectXMLasString(controltype, pw, ref outt);
                        if (ret == 0)
                        {
                            result.licData = outt;
                        }
                        else
                        {
                            // The try was already counted under request type 31, so a failed XML
                            // build invalidates it.
                            dw.invalidateTry(31, dw.itIsAReactivation);
                            log.Error("getProjectXMLasString failed with error " + ret);
                            result.Returncode = ret;
                        }
                    }
                    else
                        log.Error("doInitLicence failed.");
                }
                else
                {
                    dw.onlyStoreRequest = true;
                    log.Error("CheckInit is not turned on...");
                    result.Returncode = (int)ASReturnCodes.Ecallnotallowed;
                }
            }
            catch (Exception x)
            {
                log.Error("doInitLicence failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            return result;
        }

        /// <summary>
        /// Handles request type 51. The key is checked as keytype 3 and the activation's stored
        /// LicenceInfo is returned as licData. The result starts at Ederror, so a project with
        /// CheckEntries off returns Ederror even though only the request is stored.
        /// </summary>
        public LPAdvResult doCheckAndGetLicenceInfo(string project, string entrykey, WebProject proj, string regname, string instcode, int usedCopyProtection,
            DataWorker dw, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = (int)ASReturnCodes.Ederror;
            log.Debug("called doCheckAndGetLicenceInfo(project=" + project + ", entrykey=" + entrykey + ", request=" + dw.getWASRequestID() +
                ", regname=" + regname + ", instcode=" + instcode + ", usedCopyProtection= " + Convert.ToString(usedCopyProtection) + ")...");
            try
            {
                if (proj.CheckEntries)
                {
                    dw.onlyStoreRequest = false;
                    // The activation is loaded into dw.act by this check, which is why
                    // dw.act.LicenceInfo can be read right after a 0 return.
                    result.Returncode = checkIncreaseAndSecureEntry(project, string.Empty, entrykey, 3, proj.NoOfAllowedEntryOccur, proj.EntryRequired, dw, ref isAbused, days, licenceinfo, maxversion, currentversion);
                    if (result.Returncode == 0)
                    {
                        result.licData = dw.act.LicenceInfo;
                    }
                    else
                    {
                        log.Warn("doCheckAndGetLicenceInfo failed with " + result.Returncode + ".");
                    }
                    // This query has nothing to confirm, so it never leaves an acknowledge entry,
                    // whether it succeeded or not.
                    dw.setAckType(0); // no acknowledge after success
                }
                else
                {
                    dw.onlyStoreRequest = true;
                    log.Warn("WASActivation check not activated.");
                }
            }
            catch (Exception x)
            {
                log.Error("doCheckModule failed.", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            return result;
        }

        /// <summary>
        /// Counts existing activations for project, module, key and keytype, and decides whether
        /// the call may proceed. With no record, the key may be refused (sent out by the service,
        /// or pre-registration required) or a new activation is created. With a record, checkKeyOk
        /// judges tries, lock, expiry and version, and the resulting status decides between
        /// reactivation, a normal extra activation or an error code. The flags on dw it sets, such
        /// as onlyStoreRequest, itIsAReactivation and the links, steer what storeAll later writes.
        /// </summary>
        private int checkIncreaseAndSecureEntry(string project, string module, string entrykey, int keytype, int maxTries, bool entryRequired, DataWorker dw, ref bool isAbused, int days, string licenceinfo, string maxversion, string currentversion)
        {
            log.Debug(string.Format(@"checkIncreaseAndSecureEntry(prj={0}, mod={1}, key={2}, type={3}, maxTries={4}, request={5})...",
                project, module, entrykey, keytype, maxTries, dw.getWASRequestID()));
            int ret = (int)ASReturnCodes.Enoerror;
            try
            {
                // A negative count signals a read error and maps to Enodbrecord; 0 means no
                // activation exists yet.
                int count = dw.getNumberOfActivations(project, module, entrykey, keytype);
                if (count >= 0)
                {
                    if (count == 0)	// not found in tblWASActivation
                    {
                        // if this is a new key and is not found in tblAnswer (keys the web service uses) then allow to activate it and store in tblWASActivation
                        // Note: key can be inserted into tblAnswer manually to pre-register those keys
                        dw.onlyStoreRequest = false;
                        // Only project keys (keytype 1) are checked against tblAnswer. A value
                        // that this service itself handed out as SentKey for the same project must
                        // not be used as a new entry key, so it is refused with Enokeyoccur and
                        // only the request is stored.
                        if (keytype == 1 && SWUtilMySql.existsRecord(ASConfiguration.ConnectionString, string.Format(@"
select * from tblAnswer w, tblWASRequest a 
where a.Projectname = {1}
and w.idxWASRequest = a.idWASRequest 
and w.SentKey = {0}", SWUtilMySql.asSQLString(entrykey), SWUtilMySql.asSQLString(project))))
                        {
                            log.Warn(string.Format(@"This key {0} was sent by the web service and is not allowed to be inserted directly", entrykey));
                            dw.onlyStoreRequest = true;
                            ret = (int)ASReturnCodes.Enokeyoccur;
                        }
                        // ret is still Enoerror only when the tblAnswer check did not reject the
                        // key.
                        if (ret == (int)ASReturnCodes.Enoerror) // not found
                        {
                            // With entryRequired the key has to be pre-registered; an unknown key
                            // becomes Enokeyfound and only the request is stored.
                            if (entryRequired)
                            {
                                // Key not found in database
                                log.Warn(string.Format("Key {0} could not be found in database! Configuration says it has to be inserted before it can be used!", entrykey));
                                dw.onlyStoreRequest = true;
                                ret = (int)ASReturnCodes.Enokeyfound;
                            }
                            else // create entry
                            {
                                log.Debug(string.Format("Key {0} is a new one.", entrykey));
                                dw.onlyStoreRequest = false;
                                // The new activation gets the days, licence info and max version
                                // defaults passed down from the entry point.
                                dw.createWASActivation(project, module, entrykey, keytype, days, licenceinfo, maxversion);
                            }
                        }
                    }
                    else // found in tblWASActivation
                    {
                        // since record was found we only need to store request and do Acknowledge
                        dw.onlyStoreRequest = false;
                        // Loads the found activation into the DataWorker; checkKeyOk and
                        // isThisAReActivation below read it through dw.act.
                        dw.processFoundActivation();

                        // The project is looked up again by name because this method only receives
                        // the name and needs the reactivation settings.
                        WebProject proj = ASConfiguration.Projects.findProject(project);
                        if (proj != null)
                        {
                            // checkKeyOk may raise isAbused. The switch maps its status to return
                            // codes: locked → Enolockedkey, overdue → Enooverduekey, version →
                            // Enoversionkey, check failure → Enokeyoccur, and any unknown status →
                            // Ederror.
                            int intRetCheckKeyOK = dw.checkKeyOk(dw.act, maxTries, ref isAbused, currentversion);
                            switch (intRetCheckKeyOK)
                            {
                                case ConstValues.KEYSTATUS_OK_NOT_USED: // function was called but neither try, nor lock, nor expiry nor yet fooled was found
                                    // The try limit is the activation's own MaxTries when
                                    // non-zero, otherwise the project limit passed in. For
                                    // example, MaxTries null with maxTries 3 uses 3, while
                                    // MaxTries 5 uses 5. false says the key was not fooled.
                                    bool isReactivation = dw.isThisAReActivation(dw.getWASActivationID(), dw.req_bo,
                                                                proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes,
                                                                proj.IgnoreLocalInstCodes, proj.SimpleDeactivateMatching,
                                                                proj.UseHostnameMatching,
                                                                dw.act.Tries ?? 0, (dw.act.MaxTries ?? 0) != 0 ? dw.act.MaxTries ?? 0 : maxTries, false, proj.AllowReactivation);
                                    // For a key that checkKeyOk reports as not used, only a
                                    // matching reactivation is accepted, and only when the project
                                    // allows reactivation. Every other case is Enokeyoccur.
                                    if (proj.AllowReactivation)
                                    {
                                        if (isReactivation)
                                        {
                                            dw.itIsAReactivation = true;
                                            log.Info(string.Format("Usage of key {0} is a Reactivation", entrykey));
                                            dw.enterLinkForReactivation();
                                        }
                                        else
                                        {
                                            log.Info(string.Format("Key {0} is already used and the call does not match an AllowReactivation condition", entrykey));
                                            ret = (int)ASReturnCodes.Enokeyoccur;
                                        }
                                    }
                                    else
                                    {
                                        log.Info(string.Format("Key {0} is already used and AllowReactivation is turned off", entrykey));
                                        ret = (int)ASReturnCodes.Enokeyoccur;
                                    }
                                    break;
                                case ConstValues.KEYSTATUS_KEY_LOCKED:
                                    log.Info(string.Format("Key {0} is locked", entrykey));
                                    ret = (int)ASReturnCodes.Enolockedkey;
                                    break;
                                case ConstValues.KEYSTATUS_CHECK_FAILURE:
                                    log.Warn("Unknown error in CheckKeyOk");
                                    ret = (int)ASReturnCodes.Enokeyoccur;
                                    break;
                                case ConstValues.KEYSTATUS_KEY_OVERDUE: // Expiry passed
                                    log.Info(string.Format("Key {0} has expired", entrykey));
                                    ret = (int)ASReturnCodes.Enooverduekey;
                                    break;
                                case ConstValues.KEYSTATUS_KEY_VERSION: // LicenceVersion wrong
                                    log.Info(string.Format("Key {0} version is outdated", entrykey));
                                    ret = (int)ASReturnCodes.Enoversionkey;
                                    break;
                                case ConstValues.KEYSTATUS_KEY_USED: // key already in use
                                case ConstValues.KEYSTATUS_KEY_FOOLED: // key already in use
                                    // For used or fooled keys, isThisAReActivation decides the
                                    // link type: a match reuses the activation as a reactivation,
                                    // otherwise a new activation link is added. Neither branch
                                    // sets an error, and the fooled status is passed in so the
                                    // reactivation check can take it into account.
                                    if (dw.isThisAReActivation(dw.getWASActivationID(), dw.req_bo,
                                                                proj.CheckInstCodeTypes, proj.MinIdenticalInstcodes,
                                                                proj.IgnoreLocalInstCodes, proj.SimpleDeactivateMatching,
                                                                proj.UseHostnameMatching,
                                                                dw.act.Tries ?? 0, (dw.act.MaxTries ?? 0) != 0 ? dw.act.MaxTries ?? 0 : maxTries, intRetCheckKeyOK == ConstValues.KEYSTATUS_KEY_FOOLED,
                                                                proj.AllowReactivation))
                                    {
                                        dw.itIsAReactivation = true;
                                        log.Debug(string.Format("Key {0} exists and is now reactivated", entrykey));
                                        dw.enterLinkForReactivation();
                                    }
                                    else
                                    {
                                        log.Debug(string.Format("Key {0} exists but can be used another time", entrykey));
                                        dw.enterLinkForActivation();
                                    }
                                    break;
                                // Any status not handled above becomes Ederror.
                                default:
                                    log.Debug(string.Format("Unknown returncode of checkKeyok: {0}", intRetCheckKeyOK));
                                    ret = (int)ASReturnCodes.Ederror;
                                    break;
                            }
                        }
                        else
                        {
                            log.Error("Error in checkIncreaseAndSecureEntry: Project '" + project + "' is not configured!");
                            ret = (int)ASReturnCodes.Ederror;
                        }
                    }
                }
                else
                {
                    log.Error("Error at reading from tblWASActivation");
                    ret = (int)ASReturnCodes.Enodbrecord;
                }
            }
            catch (Exception x)
            {
                log.Error("checkIncreaseAndSecureEntry failed", x);
                ret = (int)ASReturnCodes.Ederror;
            }
            log.Debug(string.Format("checkIncreaseAndSecureEntry returns {0}", ret));
            // isAbused may have been set by checkKeyOk in this call or by global configuration; it
            // is only logged here, and the entry point decides the ticket.
            if (isAbused)
                log.Warn("  Activation is marked as 'abused'!");
            return ret;
        }

        /// <summary>
        /// Parses an uploaded licence transport string into licence value set objects and stores
        /// them for the activation. storeNewActivation with a wasact lets the store step create
        /// that activation first. idLVS returns the stored set's id and stays 0 on any failure,
        /// since it is reset at the start. Build and store failures are logged with their own
        /// codes; exceptions become Ederror.
        /// </summary>
        public int doUploadLic(string lvsname, string lic, int idWASActivation, int sourcetype, string code, ASActivation wasact, bool storeNewActivation, bool bMultipleLVS, string lvsDefaultName, bool bLvsOverwriteServerChanges, ref int idLVS)
        {
            int retcode = (int)ASReturnCodes.Enoerror;
            idLVS = 0;
            log.Debug("called doUploadLic(LVSName=" + lvsname + ")...");
            try
            {
                LicUploader lup = new LicUploader(ASConfiguration.ConnectionString);
                // The LVS options come from the project: whether multiple sets are allowed, the
                // default set name, and whether uploads may overwrite changes made on the server.
                retcode = lup.buildObjectsFromTransportstring(ASConfiguration.ConnectionString, lvsname, lic, idWASActivation, sourcetype, code, bMultipleLVS, lvsDefaultName, bLvsOverwriteServerChanges);
                if (retcode == (int)ASReturnCodes.Enoerror)
                {
                    // Storing runs only after a successful build, with null passed for the two
                    // arguments after the connection string.
                    retcode = lup.storeUploadedLic(ASConfiguration.ConnectionString, null, null, idWASActivation, wasact, storeNewActivation);
                    if (retcode == (int)ASReturnCodes.Enoerror)
                    {
                        idLVS = lup.getIDofLicValueSet();
                        log.Debug("Successfully stored uploaded licence data");
                    }
                    else
                        log.Error("Storing objects from transport string failed with error " + retcode);
                }
                else
                {
                    log.Error("Building objects from transport string failed with error " + retcode);
                }
            }
            catch (Exception x)
            {
                log.Error("doUploadLic failed", x);
                retcode = (int)ASReturnCodes.Ederror;
            }
            log.Debug("doUploadLic returns " + retcode);

            return retcode;
        }

        /// <summary>
        /// Reads the licence value set for an activation and returns it as licData. full requests
        /// the complete download and useUnicode the encoding, both derived from DownloadMode by
        /// DownloadLic. On failure licData is emptied and the code returned; exceptions become
        /// Ederror. idLVS receives the id of the set that was read.
        /// </summary>
        public LPAdvResult doDownloadLic(string lvsname, int idWASActivation, int sourcetype, bool full, bool useUnicode, string code, bool bMultipleLVS, ref int idLVS)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = (int)ASReturnCodes.Enoerror;
            log.Debug("called doDownloadLic(LVSName=" + lvsname + ", sourcetype=" + sourcetype + ", full=" + full.ToString() + ")...");
            try
            {
                LicUploader lup = new LicUploader(ASConfiguration.ConnectionString);
                string erg = "";
                // downloadLic writes the serialised licence data into erg and returns a code; erg
                // is only used when that code is Enoerror.
                result.Returncode = lup.downloadLic(lvsname, idWASActivation, sourcetype, full, useUnicode, code, ref erg, bMultipleLVS, ref idLVS);
                if (result.Returncode == (int)ASReturnCodes.Enoerror)
                {
                    result.licData = erg;
                }
                else
                {
                    result.licData = "";
                    log.Error("downloading Licence failed with error " + result.Returncode);
                }
            }
            catch (Exception x)
            {
                log.Error("doDownloadLic failed", x);
                result.Returncode = (int)ASReturnCodes.Ederror;
            }
            log.Debug("doDownloadLic returns " + result.Returncode);
            return result;
        }

        /// <summary>
        /// Confirms or rejects the outcome of an earlier request by its ack id. Ids of 0 or less
        /// are ignored with success, and an id without a tblToAcknowledge row returns 3014. A
        /// negative acknowledge runs the stored rollback first. The entry is deleted only when the
        /// rollback, if any, succeeded, so a failed rollback leaves it for the periodic sweep. The
        /// ticket parameter is not checked here.
        /// </summary>
        public int Acknowledge(string ip, string ticket, int ackID, bool ok, string reqID)
        {
            int ret = (int)ASReturnCodes.Enoerror;
            try
            {
                log.Info(string.Format("Called Acknowledge from ip {0} with ackID {1}...", ip, ackID));
                // ASReq_Ack and clients without a pending acknowledge pass ids like -1 from
                // processActivationTypes, which are accepted as no-ops.
                if (ackID > 0)
                {
                    if (SWUtilMySql.existsRecord(ASConfiguration.ConnectionString, string.Format(@"
select * 
from tblToAcknowledge t
where t.idToAcknowledge = {0}", ackID)))
                    {
                        // ok true just removes the pending entry; ok false first undoes what the
                        // acknowledged request did.
                        if (!ok)
                        {
                            // due to failed ack, the request that triggered this Ack must be rolled back...
                            log.Debug(string.Format("negative Acknowledge for ackID {0}, do rollback...", ackID));
                            ret = negativeAcknowledgeRollback(ackID, ASConfiguration.ConnectionString);
                        }
                        // The delete counts as success for any result of 0 or more, so a row
                        // already removed by a concurrent sweep does not fail the call.
                        if (ret == (int)ASReturnCodes.Enoerror)
                        {
                            // remove entry from tblToAcknowledge
                            if (SWUtilMySql.execQuery(ASConfiguration.ConnectionString, string.Format(@"
delete from tblToAcknowledge
where idToAcknowledge = {0}", ackID)) >= 0)
                            {
                                log.Debug("ToAcknowledge entry removed.");
                            }
                            else
                            {
                                log.Error("Failed to remove ToAcknowledge entry.");
                                ret = (int)ASReturnCodes.Erregular;
                            }
                        }
                    }
                    else
                    {
                        log.Error("Acknowledge for non-existent record.");
                        ret = 3014;
                    }
                }
                else
                {
                    log.Debug(string.Format("This Ack-Call will be ignored", ""));
                    ret = (int)ASReturnCodes.Enoerror;
                }
            }
            catch (Exception x)
            {
                log.Error("Acknowledge failed", x);
                ret = (int)ASReturnCodes.Ereserved;
            }
            return ret;
        }

        /* rollbackAllAcknowledges
         * checks which acknowledges expired since calling WebService and have to be rolled back!
        */
        public int rollbackAllAcknowledges(string connectionString)
        {
            // Rolls back and deletes every pending acknowledge created more than two minutes ago,
            // on one connection. The return value is the first non-success code from the
            // individual rollbacks. Each entry is deleted even if its rollback failed, and a
            // delete that does not affect exactly one row is only logged.
            int ret = (int)ASReturnCodes.Enoerror;
            try
            {
                log.Debug("Checking for not acknowledged entries...");
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ToAcknowledgeRepository toackrep = new ToAcknowledgeRepository(con);
                    // TIMESTAMPDIFF in minutes greater than 2 means an entry created at 10:00:00
                    // is first picked up at 10:03:00 or later, depending on when the next sweep
                    // runs.
                    ToAcknowledgeAggregate agg = toackrep.LoadByQuery(@"select * from tblToAcknowledge where TIMESTAMPDIFF(MINUTE, Created, NOW()) > 2", null);
                    if (agg.Count > 0)
                        log.Debug(agg.Count + " acknowledges have to be removed.");
                    foreach (ToAcknowledge toack in agg)
                    {
                        int intret = doAcknowledgeRollback(con, toack);
                        // Keeps the first error so later successes do not hide it.
                        if (ret == (int)ASReturnCodes.Enoerror)
                            ret = intret;
                        // remove rolled back entry from tblToAcknowledge
                        if (SWUtilMySql.execQuery(connectionString, @"delete from tblToAcknowledge where idToAcknowledge = " + toack.idToAcknowledge) == 1)
                            log.Debug("Successfully removed ToAcknowledge " + toack.idToAcknowledge);
                        else
                            log.Warn("Error removing ToAcknowledge " + toack.idToAcknowledge);
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("Rolling back all Acknowledges failed", x);
                ret = (int)ASReturnCodes.Ereserved;
            }
            return ret;
        }

        /// <summary>
        /// Public form of refresh for the web service's ping; it always returns 0 because refresh
        /// handles its own errors.
        /// </summary>
        public int Refresh(string reqID)
        {
            refresh();
            return 0;
        }

        /// <summary>
        /// Returns the executing assembly's full name, including culture and public key token, when
        /// fullInfo is set, otherwise just its version string. It also starts the throttled
        /// acknowledge sweep.
        /// </summary>
        public string Version(bool fullInfo, string reqID)
		{
			string sRet;
			if (fullInfo)
				sRet = Assembly.GetExecutingAssembly().GetName().FullName;
			else
				sRet = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            log.Info("Called Version returns " + sRet);
            checkToAcknowledgeEntries();
            return sRet;
		}
        /// <summary>
        /// Runs a configuration self-test and returns a human-readable report with "\n&lt;br&gt;"
        /// line breaks. The checks cover the log config file, the service config or pconfig
        /// directory, database read and write, and the schema version. They also run each project's
        /// own test or that of the named one. When everything passed and project and module are
        /// given, a real test activation is made. ok collects every failure, and the last line of
        /// the report says whether problems were found.
        /// </summary>
        public string TestConfiguration(string project, string moduleID, string reqID)
        {
            string ret = "";
            bool ok = true;
            try
            {
                log.Info("Called TestConfiguration for project " + project + "/" + moduleID);
                // refresh reloads projects first, so the test sees the current configuration
                // rather than what was loaded at startup.
                refresh();

                ret += "Checking log.config: \n<br>";
                string logconf = SWUtil.getAppConfig("logconfig", "log.config", true);

                if (File.Exists(logconf))
                {
                    ret = ret + "configured file '" + logconf + "' found.\n<br>";
                }
                else
                {
                    ret = ret + ">>> configured file '" + logconf + "' NOT found.\n<br>";
                    ok = false;
                }

                // if project is empty the own config file and the WSCorePath + "pconfig" will be used
                bool lpwsconfigok = false;
                ret += "Checking licprotectorws.config: \n<br>";
                // The service config counts as present either as the file itself or as a non-empty
                // pconfig directory next to it; either one sets lpwsconfigok.
                string lpwsconfig = SWUtil.getAppConfig("licprotectorwsconfig", "licprotectorws.config", true);
                if (File.Exists(lpwsconfig))
                {
                    ret = ret + "configured file '" + lpwsconfig + "' found.\n<br>";
                    lpwsconfigok = true;
                }
                // The pconfig directory is derived from the config file's folder, even when the
                // file itself does not exist.
                FileInfo fi = new FileInfo(lpwsconfig);
                string pconfigdir = SWUtil.fitPath(fi.Directory.FullName) + "pconfig";
                DirectoryInfo di = new DirectoryInfo(pconfigdir);
                if (di.Exists && (di.GetFiles().Length > 0))
                {
                    ret = ret + "configfiles in '" + pconfigdir + "' found.\n<br>";
                    lpwsconfigok = true;
                }
                if (!lpwsconfigok)
                {
                    ret += ">>> no configs found. Provide pconfig directory with project configuration files.\n<br>";
                    ok = false;
                }

                ret += "Checking database: \n<br>";
                try
                {
                    // Database checks run in their own try, so a connection failure is reported in
                    // the text and the project checks still run.
                    using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                    {
                        con.Open();

                        ASRequestService reqsrv = new ASRequestService(con);
                        reqsrv.LoadByQuery("select * from tblWASRequest where idWASRequest = 0", null);
                        ret += "  Reading...ok\n<br>";

                        // The write test inserts a marker row and deletes it within one
                        // transaction, committing only after both succeed. A failed delete throws
                        // into the catch, which rolls back and marks the test as failed.
                        MySqlTransaction trans = con.BeginTransaction();
                        try
                        {
                            // A negative execQuery result marks the write as failed in the report,
                            // but the transaction is then neither committed nor rolled back, and
                            // ok is not cleared by this branch.
                            if (SWUtilMySql.execQuery(con, trans, "insert into tblWASRequest(Projectname) values ('##only a test##')") < 0)
                                ret += "  >>> Writing...FAILED\n";
                            else
                            {
                                ret += "  Writing...ok\n";
                                if (SWUtilMySql.execQuery(con, trans, "delete from tblWASRequest where Projectname = N'##only a test##'") >= 0)
                                    trans.Commit();
                                else
                                    throw new Exception("Delete at testing configuration failed");
                            }
                        }
                        catch (Exception)
                        {
                            ok = false;
                            trans.Rollback();
                        }

                        if (ok)
                        {
                            // The highest VersionNo in tblVersion must be at least 60000; -1 from
                            // a failed read also fails this check.
                            int version = SWUtilMySql.getIntegerByQuery(new MySqlCommand("select max(VersionNo) as maxvers from tblVersion", con), "maxvers", -1);
                            if (version >= 60000)
                                ret += "  Version(" + version + ")...ok\n<br>";
                            else
                            {
                                ret += "  Invalid Version(" + version + ") ...failure\n<br>";
                                ok = false;
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    log.Error(string.Format(@"Database Error at testing configuration"), x);
                    ret = ret + "  >>> database connection failed with '" + x.Message + "'\n<br>";
                    ok = false;
                }

                if (ASConfiguration.Projects.Count == 0)
                {
                    ret += "  >>> no projects configured in licprotectorws.config.\n";
                    ok = false;
                }
                else
                {
                    // An empty project name tests every configured project; otherwise only the
                    // named one, which must exist. projectOk from each test is combined into ok.
                    if (project.Equals(""))
                    {
                        ret += "Checking all projects:\n<br>";
                        for (int i = 0; i < ASConfiguration.Projects.Count; i++)
                        {
                            bool projectOk = true;
                            bool dummy = false;
                            ret += ((WebProject)ASConfiguration.Projects[i]).testConfiguration(ref projectOk, ref dummy);
                            ok &= projectOk;
                        }
                    }
                    else
                    {
                        WebProject theProject = ASConfiguration.Projects.findProject(project);
                        if (theProject == null)
                        {
                            ret = ret + "  >>> project '" + project + "' could not be found in config.\n<br>";
                            ok = false;
                        }
                        else
                        {
                            bool projectOk = true;
                            bool dummy = false;
                            ret += theProject.testConfiguration(ref projectOk, ref dummy);
                            ok &= projectOk;
                        }
                    }

                    // check if request could be stored
                    if (ok && !project.Equals("") && !moduleID.Equals(""))
                    {
                        // The test activation identifies itself as a local loopback caller with
                        // fixed customer, reseller and version fields, so these requests stand out
                        // in the protocol tables.
                        string ipadr = "127.0.0.1";
                        LPAdvRequest req3 = new LPAdvRequest();
                        req3.Customername = "TestConfiguration";
                        req3.EMailAdr = "support@vendor.example";
                        // Appending the current time keeps the entry key different on each run, so
                        // repeated tests do not hit the key-occurrence limit of an earlier test
                        // key.
                        req3.EntryKey = "TestConfiguration-" + DateTime.Now.ToString();
                        req3.InstCodes = "11111111;22222222;33333333;44444444;55555555;66666666;77777777;88888888;99999999;10101010;11011011;12121212;13131313";
                        req3.LicFileDate = DateTime.Now;
                        req3.LicFileID = "1";
                        req3.LicFileVersion = 2300;
                        req3.LPVersion = "Test:3.1";
                        req3.Modulename = moduleID;
                        req3.OEMName = "TestConfiguration";
                        req3.Projectname = project;
                        req3.Requesttype = (int)ASReqtype.reqtypeModuleActivate;
                        req3.RunNo = 1;
                        // The request ticket is built from the concatenated call keys. Since
                        // checkTicket is true below, this exercises the same ticket validation a
                        // real client call goes through.
                        req3.Ticket = SWUtil.getTicket(sTicketKey1 + sCallTicketKey2 + sTicketKey3);
                        req3.LicData = "";
                        req3.LVSName = "";
                        req3.Code= "";
                        req3.Reseller = "Vendor-Test";
                        req3.AppVersion = "0.0.0.0";
                        ret = ret + "Test WebRegister for project " + project + " and module " + moduleID + ":\n<br>";
                        // Uses the five-argument overload, so the test goes through the full
                        // activation path with systemtype 0 and is protocolled and stored like a
                        // client request.
                        LPAdvResult result = AdvActivateModule(req3, ipadr, true, reqID, 0);

                        if (result.Returncode == 0)
                        {
                            // Keys come as alternating pairs separated by ';', and only the first
                            // element of each pair is printed. For example "K1;a;K2;b" gives 4
                            // parts, reported as 2 keys: K1 and K2.
                            string[] keys = result.Keys.Split(new char[] { ';' });
                            ret = ret + "  successful: Set WebActivation to " + Convert.ToString(result.NewWebActivationState) + ". Created " + Convert.ToString(keys.Length / 2) + " keys:\n";
                            for (int i = 0; i < keys.Length; i = i + 2)
                            {
                                ret = ret + "    Key " + Convert.ToString((i / 2) + 1) + ": " + keys[i] + "\n<br>";
                            }
                        }
                        else
                        {
                            ret = ret + "  >>> failed with error " + Convert.ToString(result.Returncode) + "\n<br>";
                            ret = ret + "    " + result.Errormessage + "\n<br>";
                            ok = false;
                        }
                    }
                }
            } // try
            catch (Exception x)
            {
                ret += "\n<br>";
                ret = ret + "Error at testing configuration: " + x.Message;
                ok = false;
            }
            ret += "\n<br>";
            ret += "\n<br>";
            if (ok)
            {
                ret += "No problem recognized at testing configuration. Continue with further setup tests.";
            }
            else
            {
                ret += ">>> Problem at testing configuration. Please correct and try again!";
            }
            return ret;
        }

        /// <summary>
        /// Saves customer address data for a project and entry key. checkCustomerinfo validates it
        /// and sets typeControl by ref: ALWAYS_INSERT_NEW, OVERWRITE_IF_NOT_NULL (the default) or
        /// keep first. With activations for the key, each one is given its own invoice address
        /// according to that mode. Without activations, the address is bound directly to project
        /// and entry key. The return code reflects the last activation processed; link insert
        /// failures are only logged.
        /// </summary>
        public int SendCustomerinfo(LPCustomerinfo cust, string reqID, bool checkTicket)
        {
            int ret = (int)ASReturnCodes.Ederror;
            try
            {
                log.Info("Called SendCustomerinfo...");
                checkToAcknowledgeEntries();

                int typeControl = ConstValuesCustomerInfo.OVERWRITE_IF_NOT_NULL;
                // Any validation error becomes Estringerror, whatever code checkCustomerinfo
                // returned.
                if (cust.checkCustomerinfo(ASConfiguration.Projects, ref typeControl, checkTicket) != (int)ASReturnCodes.Enoerror)
                {
                    ret = (int)ASReturnCodes.Estringerror;
                }
                else
                {
                    try
                    {
                        using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                        {
                            con.Open();
                            ASActivationService actsvc = new ASActivationService(con);
                            ASCustomerInfoService custsvc = new ASCustomerInfoService(con);
                            ASCustomerInfoWASActivationService custactsvc = new ASCustomerInfoWASActivationService(con);

                            // Project and key are passed through asSQLString. All activations for
                            // the key are loaded, so a key with several module activations gets
                            // customer info for each one.
                            ASActivationAggregate actagg = actsvc.LoadByQuery(string.Format(@"
select * 
from tblWASActivation 
where Projectname = {0} and EntryKey = {1}", SWUtilMySql.asSQLString(cust.Projectname), SWUtilMySql.asSQLString(cust.EntryKey)), null);
                            if (actagg.Count > 0)
                            {
                                // customerinfo for activations of entrykeys
                                for (int ai = 0; ai < actagg.Count; ai++)
                                {
                                    // In insert-always mode every call adds a new address row plus
                                    // a link, even when one already exists.
                                    if (typeControl == ConstValuesCustomerInfo.ALWAYS_INSERT_NEW)
                                    {
                                        ASCustomerInfoAggregate custagg = new ASCustomerInfoAggregate();
                                        // Insert customer as new address
                                        ret = cust.saveCustomerInfo(custsvc, custagg);
                                        if (ret == (int)ASReturnCodes.Enoerror)
                                        {
                                            // store also the link to the activation
                                            if (custagg.Count > 0)
                                            {
                                                if (SWUtilMySql.execQuery(con, string.Format(@"
INSERT INTO tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) 
VALUES ({0}, {1})", custagg[0].idCustomerInfo, (actagg)[ai].idWASActivation)) < 1)
                                                    log.Warn("CustomerInfoWASActivation entry could not be stored.");
                                            }
                                            else
                                                log.Warn("Internal Error: CustomerInfo struct is empty.");
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // An invoice address is an address with AddressType 1
                                            // or null, found through the link table for this
                                            // activation.
                                            ASCustomerInfoAggregate custagg = custsvc.LoadByQuery(string.Format(@"
select * from tblCustomerInfo ci inner join tblCustomerInfoWASActivation cia on ci.idCustomerInfo = cia.idxCustomerInfo 
where cia.idxWASActivation = {0}
and ifnull(ci.AddressType, 1) = 1", actagg[ai].idWASActivation), null); // search for invoice address
                                            // No linked invoice address yet: the new one is
                                            // inserted and linked regardless of typeControl.
                                            if (custagg.Count == 0)
                                            {
                                                // Insert customer as new address
                                                ret = cust.saveCustomerInfo(custsvc, custagg);
                                                if (ret == (int)ASReturnCodes.Enoerror)
                                                {
                                                    // store also the link to the activation
                                                    if (custagg.Count > 0)
                                                    {
                                                        if (SWUtilMySql.execQuery(con, string.Format(@"
INSERT INTO tblCustomerInfoWASActivation (idxCustomerInfo, idxWASActivation) 
VALUES ({0}, {1})", custagg[0].idCustomerInfo, (actagg)[ai].idWASActivation)) < 1)
                                                            log.Warn("CustomerInfoWASActivation entry could not be stored.");
                                                    }
                                                    else
                                                        log.Warn("Internal Error: CustomerInfo struct is empty.");
                                                }
                                            }
                                            else
                                            {
                                                // An existing address is overwritten only in
                                                // OVERWRITE_IF_NOT_NULL mode; any other mode keeps
                                                // the first address and counts as success.
                                                if (typeControl == ConstValuesCustomerInfo.OVERWRITE_IF_NOT_NULL)
                                                {
                                                    log.Debug("Update of found CustomerInfo entry.");
                                                    // Overwrite existing record with new information
                                                    ret = cust.saveCustomerInfo(custsvc, custagg);
                                                }
                                                else
                                                { // ConstValuesCustomerInfo.KEEP_FIRST
                                                    log.Debug("Keeping FIRST CustomerInfo entry without updating.");
                                                    // if one already exists, nothing else is to be done
                                                    ret = (int)ASReturnCodes.Enoerror;
                                                }
                                            }
                                        }
                                        catch (Exception x)
                                        {
                                            ret = (int)ASReturnCodes.Enodbrecord;
                                            log.Error(string.Format(@"Can not read CustomerInfo for '{0}', '{1}'", cust.Projectname, cust.EntryKey), x);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // only Project+EntryKey is used for binding
                                try
                                {
                                    // Without activations the lookup is by the Projectname and
                                    // EntryKey columns of tblCustomerInfo, and saveCustomerInfo
                                    // receives whatever matched, possibly nothing.
                                    ASCustomerInfoAggregate custagg = custsvc.LoadByQuery(string.Format(@"
select * 
from tblCustomerInfo 
where Projectname = {0} 
  and EntryKey = {1}
  and ifnull(AddressType, 1) = 1", SWUtilMySql.asSQLString(cust.Projectname), SWUtilMySql.asSQLString(cust.EntryKey)), null);
                                    ret = cust.saveCustomerInfo(custsvc, custagg);
                                }
                                catch (Exception x)
                                {
                                    ret = (int)ASReturnCodes.Enodbrecord;
                                    log.Error(string.Format(@"Can not read CustomerInfo for '{0}', '{1}'", cust.Projectname, cust.EntryKey), x);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Connection or activation-read failures end here as Enodbrecord; the
                        // exception itself is not logged.
                        ret = (int)ASReturnCodes.Enodbrecord;
                        log.Error(string.Format(@"Can not read WASActivation for '{0}', '{1}'", cust.Projectname, cust.EntryKey));
                    }

                }
            }
            catch (Exception x)
            {
                log.Error("Worker:SendCustomerinfo failed.", x);
                ret = (int)ASReturnCodes.Ereserved;
            }
            return ret;
        }

        /// <summary>
        /// Stores licence value set data uploaded by a client for an existing activation. If the
        /// activation is missing and the request's DownloadMode is ADMupload, it creates the
        /// activation on the fly. The request is always checked with its ticket. The project's LVS
        /// options are applied, and every path past protocolling reaches storeAll, so the request
        /// row records the final code.
        /// </summary>
        public int UploadLic(LPAdvRequest req, string ip, string reqID, int systemtype)
        {
            int ret = (int)ASReturnCodes.Enoerror;
            // These defaults only matter if checkRequest fails, and then nothing is uploaded; on
            // success they are replaced by the project's settings.
            bool bMultipleLVS = false;
            string lvsDefaultName = "default";
            bool bLvsOverwriteServerChanges = false;
            try
            {
                log.Info("Called UploadLic for project " + req.Projectname + ", module " + req.Modulename + ", id " + req.EntryKey + " / " + req.LVSName + " for type " + req.ActivationKeytype + " from ip " + ip);
                checkToAcknowledgeEntries();

                string errormsg = "";
                // checkRequest's code becomes the return value directly; a failure skips
                // protocolling and upload.
                ret = req.checkRequest(ref errormsg, ASConfiguration.Projects, true, reqID);
                if (ret == (int)ASReturnCodes.Enoerror)
                {
                    WebProject proj = ASConfiguration.Projects.findProject(req.Projectname);

                    if (proj == null)
                        throw new Exception("Can not find project " + req.Projectname);

                    bMultipleLVS = proj.MultipleLVS;
                    lvsDefaultName = proj.LvsDefaultName;
                    bLvsOverwriteServerChanges = proj.LvsOverwriteServerChanges;
                }
                if (ret == (int)ASReturnCodes.Enoerror)
                {
                    DataWorker dataworker = new DataWorker(ASConfiguration.ConnectionString, reqID);
                    // Unlike DownloadLic, the full storeAll runs here from the start, since the
                    // upload changes data linked to the request.
                    dataworker.onlyStoreRequest = false; // later done by storeAll
                    if (dataworker.protocolAdvRequest(ip, req, systemtype))
                    {
                        try // to find activation
                        {
                            using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                            {
                                con.Open();
                                ASActivationService actsvc = new ASActivationService(con);
                                // getSQLforActivation builds the lookup by project, module, key
                                // and keytype; only the first matching activation is used.
                                ASActivationAggregate actagg = actsvc.LoadByQuery(DataWorker.getSQLforActivation(req.Projectname, req.Modulename, req.EntryKey, req.ActivationKeytype), null);
                                if (actagg.Count > 0)
                                {
                                    // build objects for upload and store them...
                                    int idLVS = 0;
                                    // An existing activation gets the upload with
                                    // storeNewActivation false, and the resulting set id is
                                    // recorded as uploaded on the DataWorker.
                                    ret = doUploadLic(req.LVSName, req.LicData, actagg[0].idWASActivation, (int)ASLicsourcetype.lsUpload, req.Code, null, false, bMultipleLVS, lvsDefaultName, bLvsOverwriteServerChanges, ref idLVS);
                                    dataworker.uploadedLVS = idLVS;
                                }
                                else
                                { // if no key pair is found
                                    // Compares the full DownloadMode, not masked bits, with
                                    // ADMupload. Only that exact value allows creating a missing
                                    // activation.
                                    if (req.DownloadMode == (int)LPWebConstants.ASDownloadModes.ADMupload)
                                    { // and if a new DownloadMode has been defined do create a new pair in protocoll storage
                                        // The new activation exists only in memory; its
                                        // idWASActivation is still the object's initial value when
                                        // passed. doUploadLic stores it because storeNewActivation
                                        // is true.
                                        ASActivation newact = new ASActivation();
                                        newact.Projectname = req.Projectname;
                                        newact.ModuleID = req.Modulename;
                                        newact.Keytype = req.ActivationKeytype;
                                        newact.Entrykey = req.EntryKey;
                                        int idLVS = 0;
                                        ret = doUploadLic(req.LVSName, req.LicData, newact.idWASActivation, (int)ASLicsourcetype.lsUpload, req.Code, newact, true, bMultipleLVS, lvsDefaultName, bLvsOverwriteServerChanges, ref idLVS);
                                        if (ret == (int)ASReturnCodes.Enoerror)
                                        {
                                            dataworker.uploadedLVS = idLVS;
                                        }
                                    }
                                    else // no new DownloadMode, so simply stop
                                    {
                                        log.Warn("Activation could not be located.");
                                        ret = (int)ASReturnCodes.Enokeyfound;
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            log.Error("Error at reading from tblWASActivation", x);
                            ret = (int)ASReturnCodes.Enodbrecord;
                        }
                        int actid = -1;
                        // storeAll is passed the upload result; its own code replaces ret only
                        // when the upload succeeded.
                        int intRet = dataworker.storeAll(ret, ref actid, false);
                        if (intRet != 0)
                        {
                            log.Error("Storing failed!");
                        }
                        if (ret == (int)ASReturnCodes.Enoerror)
                        {
                            ret = intRet;
                        }
                    }
                    else
                    {
                        log.Error("Request could not be stored");
                        ret = (int)ASReturnCodes.Erregular;
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("Worker:UploadLic failed.", x);
                ret = (int)ASReturnCodes.Ereserved;
            }
            return ret;
        }

        /// <summary>
        /// Returns the stored licence value set of an activation to the client. Ticket checking and
        /// project lookup come first; then the request is protocolled, the activation is found, and
        /// the set is downloaded. The result ticket is always the normal one; unlike the activation
        /// calls, there is no abuse handling here.
        /// </summary>
        public LPAdvResult DownloadLic(LPAdvRequest req, string ip, string reqID, int systemtype)
        {
            LPAdvResult result = new LPAdvResult();
            result.Returncode = (int)ASReturnCodes.Enoerror;
            bool bMultipleLVS = false;
            
            try
            {
                log.Info(string.Format("Called DownloadLic for project {0}, module {1}, id {2} / {3} for type {4} from ip {5}",
                    req.Projectname, req.Modulename, req.EntryKey, req.LVSName, req.ActivationKeytype, ip));
                checkToAcknowledgeEntries();

                string errormsg = "";
                int ret = req.checkRequest(ref errormsg, ASConfiguration.Projects, true, reqID);
                if (ret != 0)
                {
                    result.Returncode = ret;
                    result.Errormessage = errormsg;
                }
                else
                {
                    WebProject proj = ASConfiguration.Projects.findProject(req.Projectname);

                    if (proj == null)
                        throw new Exception("Can not find project " + req.Projectname);

                    bMultipleLVS = proj.MultipleLVS;
                }

                // The download only runs if checkRequest succeeded, because its error code was
                // stored in result.Returncode.
                if (result.Returncode == (int)ASReturnCodes.Enoerror)
                {
                    DataWorker dataworker = new DataWorker(ASConfiguration.ConnectionString, reqID);
                    // The request alone is stored unless a download actually happens, so failed
                    // lookups do not record a download.
                    dataworker.onlyStoreRequest = true;
                    if (dataworker.protocolAdvRequest(ip, req, systemtype))
                    {
                        try // to find activation
                        {
                            using (MySqlConnection con = new MySqlConnection(ASConfiguration.ConnectionString))
                            {
                                con.Open();
                                ASActivationService actsvc = new ASActivationService(con);
                                ASActivationAggregate actagg = actsvc.LoadByQuery(DataWorker.getSQLforActivation(req.Projectname, req.Modulename, req.EntryKey, req.ActivationKeytype), null);
                                if (actagg.Count > 0)
                                {
                                    // read the licence data of the activation...
                                    int idLVS = 0;
                                    // full is true only when the low two bits of DownloadMode
                                    // equal ADMdownload, and bit 4 selects unicode.
                                    // doDownloadLic's result replaces the whole result object, so
                                    // the ticket is set only after this.
                                    result = doDownloadLic(req.LVSName, actagg[0].idWASActivation, (int)ASLicsourcetype.lsUpload,
                                        (req.DownloadMode & 3) == (int)LPWebConstants.ASDownloadModes.ADMdownload,
                                        (req.DownloadMode & 4) == 4, req.Code, bMultipleLVS, ref idLVS);
                                    // After a download, full storing is switched on so storeAll
                                    // records the downloaded set id.
                                    dataworker.onlyStoreRequest = false;
                                    dataworker.downloadedLVS = idLVS;
                                }
                                else
                                { // if no key pair is found stop the call
                                    log.Warn("Activation could not be located.");
                                    result.Returncode = (int)ASReturnCodes.Enokeyfound;
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            log.Error("Error at reading from tblWASActivation", x);
                            result.Returncode = (int)ASReturnCodes.Enodbrecord;
                        }
                        int actid = -1;
                        // As in UploadLic, a storing error only replaces a successful return code.
                        int intRet = dataworker.storeAll(result.Returncode, ref actid, false);
                        if (intRet != 0)
                        {
                            log.Error("Storing failed!");
                        }
                        if (result.Returncode == (int)ASReturnCodes.Enoerror)
                        {
                            result.Returncode = intRet;
                        }
                    }
                    else
                    {
                        log.Error("Request could not be stored");
                        result.Returncode = (int)ASReturnCodes.Erregular;
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("Worker:DownloadLic failed.", x);
                result.Returncode = (int)ASReturnCodes.Ereserved;
            }
            result.Ticket = SWUtil.getTicket(sResultTicketKey);
            return result;
        }

		/// <summary>
		/// Checks whether the server's own licence permits calls of the given client type. MAC mode
		/// needs isMacAllowed, DEMO and every unlisted type need isWinAllowed, and CTYPE_PLAIN
		/// leaves the result false, so ASReq rejects that type. Refusals are logged.
		/// </summary>
		public bool checkLicenceForCType(int ctype)
		{
			bool ret = false;
			switch (ctype) {
                case (int)LPLicDataTypes.CTYPE_MACMODE:
					{
                        ret = ASConfiguration.isMacAllowed();
                        if (!ret)
                            log.Error("Activation Server Licence does not allow calls for MAC mode.");
                        break;
					}
                case (int)LPLicDataTypes.CTYPE_DEMO:
                    {
                        ret = ASConfiguration.isWinAllowed();
                        if (!ret)
                            log.Error("Activation Server Licence does not allow calls for Windows mode.");
                        break;
                    }
                // No permission check is made for this type, and ret keeps its initial false.
                case (int)LPLicDataTypes.CTYPE_PLAIN:
                    {
                        break;
                    }
                default:
					{
                        ret = ASConfiguration.isWinAllowed();
                        if (!ret)
                            log.Error("Activation Server Licence does not allow calls for Win mode.");
                        break;
					}
			}
			return ret;
		}

        /// <summary>
        /// Simple key check returning a plain string: the numeric Enoerror value followed by ":"
        /// and the licence data on success, otherwise just a return code. It builds an LPAdvRequest
        /// of type reqtypeKeyCheckAndSendInfo from trimmed, null-safe arguments. It derives one
        /// installation code from the system id and runs processActivationTypes with no module and
        /// expectAck true. Abused calls get an empty answer replaced by code 3014 unless the code
        /// is exempted.
        /// </summary>
        public string ChkLic(string projectname, int ctype, string entrykey, string sysid, string customer, string email, string version, string ip, string hostname, string reqID)
        {
            string ret = "";
            // rCode supplies the answer whenever ret stays empty: Enoprojectname for an unknown
            // project, Erregular when protocolling fails, and Ereserved for other exceptions.
            int rCode = (int)ASReturnCodes.Ereserved;
			// The abuse check at the end tests rCode, which only changes on the error paths, not
			// the activation's return code.
			bool isAbused = ASConfiguration.AbuseProtectionAlwaysOn;
            try
            {
                log.Info(LPUtils.outputID(reqID) + "Called ChkLic for project " + projectname + "/" + ctype + " entry " + entrykey + " from ip " + ip);
                checkToAcknowledgeEntries();

                WebProject proj = ASConfiguration.Projects.findProject(projectname);

                if (proj == null)
                {
                    // rCode is set before the throw so the caught exception still yields the
                    // specific code instead of Ereserved.
                    rCode = (int)ASReturnCodes.Enoprojectname;
                    throw new Exception("Can not find project " + projectname);
                }

                DataWorker dataworker = new DataWorker(ASConfiguration.ConnectionString, reqID);
                LPAdvRequest req = new LPAdvRequest();
                // Each argument is null-coalesced and trimmed, so null and whitespace-only inputs
                // become empty strings in the stored request.
                req.Projectname = (projectname ?? "").Trim();
                req.AppVersion = (version ?? "").Trim();
                req.EntryKey = (entrykey ?? "").Trim();
                req.Customername = (customer ?? "").Trim();
                req.EMailAdr = (email ?? "").Trim();
                req.SystemID = (sysid ?? "").Trim();
                req.Requesttype = (int)ASReqtype.reqtypeKeyCheckAndSendInfo;
                req.Hostname = (hostname ?? "").Trim();
                // calculate old InstCode
                int dummy = (sysid ?? "").Trim().GetHashCode();
                // The installation code is the trimmed system id's string hash formatted as eight
                // uppercase hex digits; a hash of -1, for example, gives "FFFFFFFF".
                string instcode = dummy.ToString("X8"); // convert int to HexString
                req.InstCodes = instcode;
                // Copy protection type 1 is paired with the single hash-based installation code
                // built above.
                int usedcopyprotection = 1;
                // only one InstCode is created

                if (dataworker.protocolAdvRequest(ip, req, LPWebConstants.convertCTypeToSystemtype(ctype)))
                {
                    // The trimmed AppVersion goes in as currentversion, so checkKeyOk's version
                    // test compares the caller's version. ctype is passed as control type and is
                    // otherwise unused in this path.
                    LPAdvResult advresult = processActivationTypes(projectname, string.Empty, req.EntryKey, req.Requesttype, instcode, usedcopyprotection, req.Customername, string.Empty, req.Code, req.LicData, (req.DownloadMode & 3), (req.DownloadMode & 4) == 4, req.Actionmode, proj, dataworker, ctype, string.Empty, ref isAbused, proj.ExpiresAfterDay, proj.DefaultLicenceInfo, proj.DefaultMaxVersion, req.AppVersion, string.Empty, true);
                    if (advresult.Returncode == (int)ASReturnCodes.Enoerror)
                    {
                        // On success the answer is Enoerror, a colon, then licData; licData is the
                        // activation's LicenceInfo when the request type leads to
                        // doCheckAndGetLicenceInfo.
                        ret = (int)ASReturnCodes.Enoerror + ":" + advresult.licData;
                    }
                    else
                    {
                        ret = Convert.ToString(advresult.Returncode);
                    }
                }
                else
                {
                    log.Error("Request could not be stored");
                    rCode = (int)ASReturnCodes.Erregular;
                }
            }
            catch (Exception x)
            {
                log.Error("Worker:ChkLic failed.", x);
            }

            // If isAbused flag is set do not return useful results
            if (isAbused && !LPWebConstants.ignoreAbusiveForReturncode(rCode))
            {
                ret = ""; // do not return any license data
                rCode = 3014; // any errorcode that does not give out information whether key can be used or is fooled
            }

            // Empty ret means an error path or a blanked abusive answer; the numeric code is
            // returned instead so the caller always gets something to parse.
            if (string.IsNullOrEmpty(ret))
            {
                ret = rCode.ToString();
            }

            return ret;
        }

        /// <summary>
        /// Rolls back one pending acknowledge by id, used when a client reports a failed outcome.
        /// Each matching entry, normally one, goes through doAcknowledgeRollback, and the first
        /// error code is kept. An exception while loading is logged and leaves ret as it was.
        /// </summary>
        private int negativeAcknowledgeRollback(int ackid, string connectionString)
        {
            int ret = (int)ASReturnCodes.Enoerror;
            log.Debug(string.Format("Due to negative Achnowledge the AckId {0} has to be rolled back...", ackid));
            try
            {
                using (MySqlConnection con = new MySqlConnection(connectionString))
                {
                    con.Open();
                    ToAcknowledgeRepository toackrep = new ToAcknowledgeRepository(con);
                    // ackid is an int from the caller, so concatenating it yields a numeric
                    // literal in the query.
                    ToAcknowledgeAggregate agg = toackrep.LoadByQuery(@"select * from tblToAcknowledge where idToAcknowledge = " + ackid, null);
                    foreach (ToAcknowledge toack in agg)
                    {
                        int intret = doAcknowledgeRollback(con, toack);
                        if (ret == (int)ASReturnCodes.Enoerror)
                            ret = intret;
                    }
                }
            }
            catch (Exception x)
            {
                log.Error("Error rolling back due to negative Acknowledge", x);
            }
            return ret;
        }

        /// <summary>
        /// Undoes one pending acknowledge on the given connection. Only ack type asackKeyOccur has
        /// an effect: the originating request's Result is set to Ekeystatuserror, and the entry's
        /// stored RollbackScript is run. Entries of any other type are treated as rolled back
        /// without changes. Failures return Enodbrecord and do not throw.
        /// </summary>
        private int doAcknowledgeRollback(MySqlConnection con, ToAcknowledge toack)
        {
            int ret = (int)ASReturnCodes.Enoerror;
            try
            {
                int acktype = toack.AckType;
                if (acktype == (int)ASAcknowledgetype.asackKeyOccur)
                {
                    // The original request is relabelled before the script runs, so the protocol
                    // shows the request as failed even when there is no script.
                    SWUtilMySql.execQuery(con, string.Format("update tblWASRequest set Result = {0} where idWASRequest = {1};",
                        (int)ASReturnCodes.Ekeystatuserror, toack.idxWASRequest));
                    log.Debug(string.Format("Now running rollback script: {0}", toack.RollbackScript));
                    if (!string.IsNullOrEmpty(toack.RollbackScript))
                    {
                        // MySqlScript runs the stored text as a sequence of statements, which lets
                        // a rollback consist of several updates or deletes.
                        MySqlScript scr = new MySqlScript(con, toack.RollbackScript);
                        scr.Execute();
                    }
                    else
                        log.Debug(string.Format("Empty RollbackScript in toAcknowledge {0}", toack.idToAcknowledge));
                }
                log.Debug(string.Format("Successfully rolled back toAcknowledge {0}", toack.idToAcknowledge));
            }
            catch (Exception x)
            {
                log.Error(string.Format("Rolling back toAcknowledge {0} failed", toack.idToAcknowledge), x);
                ret = (int)ASReturnCodes.Enodbrecord;
            }
            return ret;
        }

        /// <summary>
        /// Starts the expired-acknowledge rollback at most once every 120 seconds per instance,
        /// piggybacking on incoming calls instead of a timer. The sweep runs on the calling
        /// request's thread, so that call waits for it.
        /// </summary>
        private void checkToAcknowledgeEntries()
        {
            // TotalSeconds must exceed 120: a call 120 seconds after the last sweep does nothing,
            // one at 121 seconds sweeps.
            if ((DateTime.Now - LastCheckToAcknowledgeEntries).TotalSeconds > 120) // check only every 2nd minute
            {
                log.Debug("next Check for unansweres Acknowledges...");
                // The timestamp is updated before the sweep, so a sweep that fails or takes long
                // is not repeated by the next calls on this instance within 120 seconds.
                LastCheckToAcknowledgeEntries = DateTime.Now;
                rollbackAllAcknowledges(ASConfiguration.ConnectionString);
            }
        }
	}
}
