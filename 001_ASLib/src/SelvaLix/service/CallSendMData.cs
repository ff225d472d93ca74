/*
 * Turns a send-mdata call into an LPMData record. Header and protocol fields come from request
 * tokens. Each MD element of the XML in the MDATA token becomes one MData entry created through
 * lpmdata.getNewMData. With anonymization on, the serial and the identifying protocol fields are
 * blanked and the key is replaced by its MD5 hash. Failures are reported through the returned code
 * and not as exceptions.
 */
using System;
using System.Linq;
using System.Xml;
using CaltaLia.NET;
using System.Web;
using System.Security.Cryptography;
using System.Reflection;

namespace SelvaLix.service
{
    #region MData

    public class CallSendMData : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns 0 on success and 3201 when MDATA is empty. It returns 3061 when MDATA isn't
        /// well-formed XML or its root isn't MDs, and 3998 for other failures while reading the
        /// XML. It returns 3202 for an exception outside that XML handling.
        /// </summary>
        public int fillMData(LPMData lpmdata, int systemtype)
        {
            int rc = 0;
            
            try
            {
                // The project name comes from PRJ, not from the PN token that CallBase.Projectname
                // reads.
                string projectname = getParamByToken("PRJ", string.Empty);
                string moduleid = getParamByToken("MID", string.Empty);
                string mdatakey = getParamByToken("MDK", string.Empty);
                string serial = getParamByToken("SN", string.Empty);
                string mdatatype = getParamByToken("MDT", string.Empty);
                string ts = getParamByToken("TS", string.Empty);
                // Anonymization stays on unless ANO parses to an integer other than 1: "0" turns
                // it off, while a missing ANO or "abc" counts as 1 and keeps it on.
                bool anonymize = (SWUtil.strToIntDef(getParamByToken("ANO", "1"), 1) == 1);

                DateTime occurred;
                // A TS that isn't an ISO date falls back to the server's current local time, which
                // is then used for the header and every entry.
                if (SWUtil.isISODate(ts))
                {
                    occurred = SWUtil.getDateTimeFromISOString(ts);
                }
                else
                {
                    occurred = DateTime.Now;
                }

                // MDT maps to 1 for "s" and 2 for "x", ignoring case and surrounding spaces. Any
                // other non-empty value gives 3 and an empty one gives 0.
                int mdtype = 0;
                if (!string.IsNullOrEmpty(mdatatype))
                {
                    if (mdatatype.Trim().ToLower() == "s")
                    {
                        mdtype = 1;
                    }
                    else if (mdatatype.Trim().ToLower() == "x")
                    {
                        mdtype = 2;
                    }
                    else
                    {
                        mdtype = 3;
                    }
                }

        
                // get mdata from params
                string mdatastring = getParamByToken("MDATA", string.Empty);
                if (!string.IsNullOrEmpty(mdatastring))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();

                        try
                        {
                            // The inner catch sets 3061 before rethrowing, so the outer handler
                            // keeps that code instead of using 3998.
                            doc.LoadXml(mdatastring);
                           }
                        catch (Exception e)
                        {
                            log.Error("No valid mdata values.", e);
                            log.Error(string.Format("mdata xml is {0}", mdatastring));
                            rc = 3061;
                            throw;
                        }


                        XmlElement mdata_root = doc.DocumentElement;
                        if (mdata_root != null)
                        {
                            // The root element must be named exactly MDs; any other name is
                            // rejected with 3061.
                            if (mdata_root.Name != "MDs")
                            {
                                rc = 3061;
                                throw new Exception("Invalid MData Parameter Structure");
                            }
                        }
                        else
                        {
                            rc = 3061;
                            throw new Exception("Strange MData Parameter Structure");
                        }


                        if (anonymize)
                        {
                            log.Debug("Serial is anonymized");

                            serial = "";
                            // The sent MDK value is not stored; only the result of the MD5Hash
                            // extension is kept.
                            mdatakey = mdatakey.MD5Hash();
                            lpmdata.protocol_Customername = "";
                            lpmdata.protocol_SystemID = "";
                            lpmdata.protocol_InstCodes = "";
                            lpmdata.protocol_Hostname = "";
                            // The host type from systemtype is kept in both the anonymized and the
                            // plain case.
                            lpmdata.protocol_Hosttype = systemtype;
                            lpmdata.protocol_Domain = "";
                            lpmdata.protocol_Username = "";

                        }
                        else
                        {
                            lpmdata.protocol_Customername = getParamByToken("CN", string.Empty);
                            lpmdata.protocol_SystemID = getParamByToken("SID", string.Empty);
                            lpmdata.protocol_InstCodes = getParamByToken("IC", string.Empty);
                            lpmdata.protocol_Hostname = getParamByToken("HN", string.Empty);
                            lpmdata.protocol_Hosttype = systemtype;
                            lpmdata.protocol_Domain = getParamByToken("DM", string.Empty);
                            lpmdata.protocol_Username = getParamByToken("UN", string.Empty);
                        }
                        lpmdata.mdataHead.Serial = serial;
                        lpmdata.mdataHead.ModuleId = moduleid;
                        lpmdata.mdataHead.MDKey = mdatakey;
                        lpmdata.mdataHead.Anonymized = anonymize;
                        lpmdata.mdataHead.Occurred = occurred;
                        lpmdata.protocol_Projectname = projectname;
                        // A missing LFV or RN becomes -1 here.
                        lpmdata.protocol_LicFileVersion = getParamByToken("LFV", -1);
                        // LPT and LPV are joined as in CallBase.fillAdvRequest, while Callertype
                        // gets the plain LPT value.
                        lpmdata.protocol_LPVersion = getParamByToken("LPT", string.Empty);
                        if (!string.IsNullOrEmpty(lpmdata.protocol_LPVersion))
                        {
                            lpmdata.protocol_LPVersion += ":";
                        }
                        lpmdata.protocol_LPVersion += getParamByToken("LPV", string.Empty);
                        lpmdata.protocol_Callertype = getParamByToken("LPT", string.Empty);
                        lpmdata.protocol_RunNo = getParamByToken("RN", -1);
                        lpmdata.protocol_OEMName = getParamByToken("ON", string.Empty);
                        lpmdata.protocol_OS = getParamByToken("OS", string.Empty);
                        lpmdata.protocol_Reseller = getParamByToken("RS", string.Empty);
                        lpmdata.protocol_AppVersion = getParamByToken("AV", string.Empty);
                        lpmdata.protocol_Additional = getParamByToken("ADD", string.Empty);


                        // mdata
                        foreach (XmlNode child in mdata_root.SelectNodes("MD"))
                        {
                            // Missing t, sec and et attributes read as empty strings, and the
                            // element's inner text is the value.
                            string t = SWUtil.readXmlAttribute(child, "t", "");
                            string sec = SWUtil.readXmlAttribute(child, "sec", "");
                            string et = SWUtil.readXmlAttribute(child, "et", "");
                            string val = child.InnerText;

                            SelvaLix.Domain.Entities.MData newmd = lpmdata.getNewMData();
                            newmd.SECT_Projectname = projectname;               // required for search by projectname
                            newmd.SECT_ModuleID = moduleid;                     // required for search by moduleid
                            newmd.SECT_MDSection = sec;
                            newmd.SECT_MDEntry = et;
                            newmd.SECT_MDType = mdtype;                         // required for search by this
                            newmd.Occurred = occurred;
                            // t picks the stored type, ignoring case. "i" gives type 1 with an
                            // integer, 0 if unparsable, and "f" gives type 2 with a double, 0.0 if
                            // unparsable. "dt" gives type 3 with a date. Anything else, including
                            // a missing t, gives type 0 with the raw text.
                            if (t.ToLower() == "i")
                            {
                                newmd.SECT_DType = 1;
                                newmd.iValue = SWUtil.strToIntDef(val, 0);
                            }
                            else if (t.ToLower() == "f")
                            {
                                newmd.SECT_DType = 2;
                                newmd.dValue = SWUtil.strToDoubleDef(val, 0.0);
                            }
                            else if (t.ToLower() == "dt")
                            {
                                newmd.SECT_DType = 3;
                                // An empty date value takes the current local time; a non-empty
                                // value that isn't an ISO date leaves dtValue as getNewMData
                                // created it.
                                if (string.IsNullOrEmpty(val))
                                {
                                    newmd.dtValue = DateTime.Now;
                                }
                                else
                                {
                                    if (SWUtil.isISODate(val))
                                        newmd.dtValue = SWUtil.getDateTimeFromISOString(val);
                                }
                            }
                            else
                            {
                                newmd.SECT_DType = 0;
                                newmd.sValue = val;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Error reading ASReq Parameters", e);
                        // A code already set here (3061) is kept; only failures without a code
                        // become 3998.
                        if (rc == 0)
                        {
                            rc = 3998;
                        }
                    }
                }
                else
                {
                    log.Error("No MData in transport data");
                    rc = 3201;
                }
            }
            catch (Exception e)
            {
                log.Error("Error processing mdata to store", e);
                rc = 3202;
            }


            return rc;
        }


        public CallSendMData(ASRPs myASRPs)
            : base(myASRPs)
        {

        }

    }

    #endregion
}
