/*
 * Base for the service call wrappers: it holds the incoming request parameters (asrps) and the
 * response parameters (asrrs), and exposes typed views of both through short tokens. Request
 * properties read asrps through getParamByToken overloads, which fall back to a default when a
 * token is missing, unparsable or the lookup throws. Result properties and setters go through
 * asrrs. Subclasses add call-specific fields and their own fillAdvRequest, which calls the one
 * here to copy the request into an LPAdvRequest. getResultString packs asrrs into the response
 * text.
 */
using System;
using CaltaLia.NET;
using System.Web;
using System.Security.Cryptography;
using System.Reflection;

namespace SelvaLix.service
{
    #region Request and result/response-classes for calling the service
    #region Asrps
    public class CallBase
    {
        /// <summary>
        /// asrps is set once by the constructor, and every getParamByToken overload reads from it.
        /// </summary>
        public ASRPs asrps;
        /// <summary>
        /// asrrs is created by the constructor with the request's control type and RPW, and is
        /// written through Returncode, ReturnMessage, Ack and setResultByToken.
        /// </summary>
        public ASRRs asrrs;
        #region Params

        #region Ident in req
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Projectname 
        {
            get { return getParamByToken("PN", string.Empty); }
        }
        public string LicFileID
        {
            get { return getParamByToken("LID", string.Empty); }
        }
        public int LicFileVersion
        {
            // A missing or non-numeric LFV gives 0 here, while fillAdvRequest uses -1 for the same
            // token.
            get { return getParamByToken("LFV", 0); }
        }
        public string LPType
        {
            get { return getParamByToken("LPT", string.Empty); }
        }
        public string LPVersion
        {
            get { return getParamByToken("LPV", string.Empty); }
        }
        public DateTime LicFileDate
        {
            // DateTime.MinValue stands for a missing or unparsable LFD.
            get { return getParamByToken("LFD", DateTime.MinValue); }
        }

        /// <summary>
        /// Unlike the other properties, SID is decoded before it is returned, and an empty string
        /// means it is missing or could not be decoded for this control type.
        /// </summary>
        public string SystemID
        {
            get
            {
                ASRP par = asrps["SID"];
                string theSID = "";
                if (par != null)
                {
                    // Decoding depends on asrps.ControlType. 101 first tries a key from getMacPw3
                    // and, if that gives empty, one from getMacPw8 with the ticket timestamp. 715
                    // uses getWinPw8. 49 and any other type return empty. A missing SID is only
                    // warned about.
                    switch (asrps.ControlType)
                    {
                        case 49:
                            break;
                        case 101:
                            theSID = LPUtils.decodeStringForMac(par.ValueString, LPUtils.getMacPw3(asrps.ProjectPassword));
                            if (string.IsNullOrEmpty(theSID))
                            {
                                theSID = LPUtils.decodeStringForMac(par.ValueString, LPUtils.getMacPw8(asrps.ProjectPassword, asrps.TicketTSinUTC));
                            }
                            break;
                        case 715:
                            theSID = LPUtils.decodeStringForWin(par.ValueString, LPUtils.getWinPw8(asrps.ProjectPassword, asrps.TicketTSinUTC));
                            break;
                        default:
                            break;
                    }
                } 
                else
                {
                    log.Warn("SystemID does not exist in Params! (Old version?)");
                    theSID = "";
                }

                return theSID;
            }
        }
        public string EMailAdr
        {
            get { return getParamByToken("EM", string.Empty); }
        }
        #endregion

        #region Ident in result

        public string Customername
        {
            get { return getParamByToken("CN", string.Empty); }
        }

        public string EntryKey
        {
            get { return getParamByToken("EK", string.Empty); }
        }

        public string OEMName
        {
            get { return getParamByToken("ON", string.Empty); }
        }
        public string InstCodes
        {
            get { return getParamByToken("IC", string.Empty); }
        }
        
        public int RunNo
        {
            get { return getParamByToken("RN", 0); }
        }

        public string ModuleID
        {
            get { return getParamByToken("MID", string.Empty); }
        }

        public string Domain
        {
            get { return getParamByToken("DM", string.Empty); }
        }

        public string Hostname
        {
            get { return getParamByToken("HN", string.Empty); }
        }
        
        public string Username
        {
            get { return getParamByToken("UN", string.Empty); }
        }
        public string OS
        {
            get { return getParamByToken("OS", string.Empty); }
        }
        public string Reseller
        {
            get { return getParamByToken("RS", string.Empty); }
        }
        public string AppVersion
        {
            get { return getParamByToken("AV", string.Empty); }
        }

        public string LicData
        {
            get { return getParamByToken("LD", string.Empty); }
        }
        public string LVSName
        {
            get { return getParamByToken("LVS", string.Empty); }
        }
        public string LVSCode
        {
            get { return getParamByToken("LVC", string.Empty); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returncode, ReturnMessage and Ack read and write the matching fields of asrrs directly.
        /// </summary>
        public int Returncode
        {
            get { return asrrs.Returncode; }
            set { asrrs.Returncode = value; }
        }

        public string ReturnMessage
        {
            get { return asrrs.Message; }
            set { asrrs.Message = value; }
        }

        public int Ack
        {
            get { return asrrs.Ack; }
            set { asrrs.Ack = value; }
        }

        /// <summary>
        /// Serializes the response through asrrs.packResult, so call it after all result values are
        /// set.
        /// </summary>
        public string getResultString()
        {
            return asrrs.packResult();
        }

        /// <summary>
        /// Returns the raw value text of tok, or def when the token is missing or the lookup
        /// throws; exceptions are logged and never rethrown.
        /// </summary>
        public string getParamByToken(string tok, string def)
        {
            string theVal = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    theVal = par.ValueString;
                }
                else
                {
                    theVal = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                theVal = def;
            }
            return theVal;
        }

        /// <summary>
        /// Parses with SWUtil.strToIntDef, so a present but non-numeric value also gives def: "12"
        /// gives 12, "x" gives def.
        /// </summary>
        public int getParamByToken(string tok, int def)
        {
            int theVal = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    theVal = SWUtil.strToIntDef(par.ValueString, def);
                }
                else
                {
                    theVal = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                theVal = def;
            }
            return theVal;
        }


        /// <summary>
        /// A value that SWUtil.getDateTimeFromISOString turns into DateTime.MinValue counts as
        /// unparsable and is replaced by def.
        /// </summary>
        public DateTime getParamByToken(string tok, DateTime def)
        {
            DateTime theVal = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    theVal = SWUtil.getDateTimeFromISOString(par.ValueString);
                    if (theVal == DateTime.MinValue)
                    {
                        theVal = def;
                    }
                }
                else
                {
                    theVal = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                theVal = def;
            }
            return theVal;
        }

        /// <summary>
        /// A present token always becomes true or false through SWUtil.isStrYes; def is used only
        /// when the token is missing or the lookup throws.
        /// </summary>
        public bool getParamByToken(string tok, bool def)
        {
            bool theVal = def;
            try
            {
                ASRP par = asrps[tok];
                if (par != null)
                {
                    theVal = SWUtil.isStrYes(par.ValueString);
                }
                else
                {
                    theVal = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting param by token " + tok, e);
                theVal = def;
            }
            return theVal;
        }



        /// <summary>
        /// Same lookup pattern as getParamByToken, but against the response parameters in asrrs.
        /// </summary>
        public string getResultByToken(string tok, string def)
        {
            string theVal = def;
            try
            {
                ASRR par = asrrs[tok];
                if (par != null)
                {
                    theVal = par.ValueString;
                }
                else
                {
                    theVal = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting result by token " + tok, e);
                theVal = def;
            }
            return theVal;
        }

        /// <summary>
        /// A failing setParam is logged and swallowed, so the caller gets no signal that the value
        /// was not stored.
        /// </summary>
        public void setResultByToken(string tok, string val)
        {
            try
            {
                asrrs.setParam(tok, val);
            }
            catch (Exception e)
            {
                log.Error("Error setting result by token " + tok, e);
            }
        }

        public int getResultByToken(string tok, int def)
        {
            int theVal = def;
            try
            {
                ASRR par = asrrs[tok];
                if (par != null)
                {
                    theVal = SWUtil.strToIntDef(par.ValueString, def);
                }
                else
                {
                    theVal = def;
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting result by token " + tok, e);
                theVal = def;
            }
            return theVal;
        }


        /// <summary>
        /// Stores the integer as its Convert.ToString text.
        /// </summary>
        public void setResultByToken(string tok, int val)
        {
            try
            {
                asrrs.setParam(tok, Convert.ToString(val));
            }
            catch (Exception e)
            {
                log.Error("Error setting result by token " + tok, e);
            }
        }

        /// <summary>
        /// Füllt ein AdvRequest mit den Parametern des Aufrufs aus
        /// </summary>
        /// <param name="advreq">Der AdvRequest</param>
        public int fillAdvRequest(LPAdvRequest advreq)
        {
            // Always returns 0. Missing numeric tokens default to -1 here (LFV, RN, RT, AKT and
            // ACM), except DMD, which defaults to 0.
            advreq.Projectname = Projectname;
            advreq.EntryKey = getParamByToken("EK", string.Empty);
            advreq.LicFileID = getParamByToken("LID", string.Empty);
            advreq.EMailAdr = getParamByToken("EM", string.Empty);
            advreq.LicFileVersion = getParamByToken("LFV", -1);
            // LPVersion becomes "LPT:LPV" when LPT is present, so LPT "A" and LPV "2" give "A:2";
            // with no LPT it is just the LPV value.
            advreq.LPVersion = getParamByToken("LPT", string.Empty);
            if (!string.IsNullOrEmpty(advreq.LPVersion))
            {
                advreq.LPVersion += ":";
            }
            advreq.LPVersion += getParamByToken("LPV", string.Empty);
            advreq.Customername = getParamByToken("CN", string.Empty);
            advreq.RunNo = getParamByToken("RN", -1);
            advreq.Modulename = getParamByToken("MID", string.Empty);
            advreq.OEMName = getParamByToken("ON", string.Empty);
            advreq.Hostname = getParamByToken("HN", string.Empty);
            advreq.InstCodes = getParamByToken("IC", string.Empty);
            advreq.Domain = getParamByToken("DM", string.Empty);
            advreq.Username = getParamByToken("UN", string.Empty);
            advreq.OS = getParamByToken("OS", string.Empty);
            advreq.LVSName = getParamByToken("LVS", string.Empty);
            advreq.Code = getParamByToken("CD", string.Empty);
            advreq.DownloadMode = getParamByToken("DMD", 0);
            advreq.Reseller = getParamByToken("RS", string.Empty);
            advreq.AppVersion = getParamByToken("AV", string.Empty);
            advreq.Additional = getParamByToken("ADD", string.Empty);

            // This copies the raw, still encoded SID; CallCheckModule, CallDeactivateModule and
            // CallInitLicence replace it with the decoded SystemID.
            advreq.SystemID = getParamByToken("SID", string.Empty);
            advreq.Requesttype = getParamByToken("RT", -1);
            advreq.LicData = getParamByToken("LD", string.Empty);

            advreq.Special = getParamByToken("SP", string.Empty);
            advreq.ActivationKeytype = getParamByToken("AKT", -1);
            advreq.Actionmode = getParamByToken("ACM", -1);

            return 0;
        }

        /// <summary>
        /// myASRPs must not be null, because its ControlType and RPW are read at once to create the
        /// matching response parameters.
        /// </summary>
        public CallBase(ASRPs myASRPs)
        {
            asrps = myASRPs;
            asrrs = new ASRRs(myASRPs.ControlType, myASRPs.RPW);
        }

    }
    #endregion
    #endregion
}
