/*
 * Runs an external license helper process (the path in ASConfiguration.ALGWAS) by writing an XML
 * command file, starting the process with the command, result and log file paths as arguments, and
 * reading the XML result file it leaves behind. CheckAndReadWASLicense runs a "check" for two
 * fixed module IDs. Only for a module whose ActivationState comes back as 2 does it run a second
 * "checkmodule" call. It then publishes both ASLicenceInfo objects to
 * ASConfiguration.ASLicenceInfos. ApplyWASKey sends one applyoractivate command and then re-runs
 * the check. Every result file must pass checkALGWASVersion before its commands are read, and each
 * public method holds lockObject and deletes its own temporary files in a finally block.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;

using log4net;
using CaltaLia.NET;

namespace SelvaLix.service
{
	
	/// <summary>
	/// This class is used to activate or use the WAS
	/// </summary>
	public class ALGWASWorker_obsolete
	{
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Working directory for all temporary files. The file names below are appended directly
        /// with no separator, so the joined paths take whatever form SWUtil.fitPath returns.
        /// </summary>
        private string _algDir;

        //cmd-Datei:
        private string _checkCommandFile;
        /// <summary>
        /// Result file the helper writes for the check command; the -xlic argument tells the helper
        /// where to put it.
        /// </summary>
        private string _checkResultFile;

        /// <summary>
        /// Command and result files for the second, per-module "checkmodule" call. They are used
        /// only when a check reports ActivationState 2.
        /// </summary>
        private string _checkModuleCommandFile;
        private string _checkModuleResultFile;

        /// <summary>
        /// Command and result files for applying a key in ApplyWASKey.
        /// </summary>
        private string _actCommandFile;
        private string _actResultFile;

        /// <summary>
        /// Log file handed to the helper with -l. Unlike the command and result files, it is never
        /// deleted here.
        /// </summary>
        private string _logFile;
        /// <summary>
        /// lockALGWASObject guards only the start, read and wait of the process in CallALGWAS,
        /// while lockObject serializes whole check and apply runs. Both are instance fields, so
        /// they only order calls made on the same ALGWASWorker_obsolete object.
        /// </summary>
        private object lockALGWASObject = new object();
        private object lockObject = new object();

        public ALGWASWorker_obsolete(string algPath)
        {
            // Each path is fixed once here and reused by every call, so two runs on the same
            // instance share the same file names.
            _algDir = SWUtil.fitPath(algPath);
            _checkCommandFile = _algDir + "ALGWASCmd_Check.xml";
            _checkResultFile = _algDir + "ALGWASRes_Check.xml";
            _checkModuleCommandFile = _algDir + "ALGWASCmd_CheckModule.xml";
            _checkModuleResultFile = _algDir + "ALGWASRes_CheckModule.xml";
            _actCommandFile = _algDir + "ALGWASCmd_Activation.xml";
            _actResultFile = _algDir + "ALGWASRes_Activation.xml";

            _logFile = _algDir + "alg_lic_call.log";
        }

        /// <summary>
        /// Liest die WAS-Lizenzinformationen.
        /// </summary>
        /// <param name="forceCheckModule">true wenn beim ActiveModule eine Online-Validierung erzwungen werden soll, sonst false</param>
        public bool CheckAndReadWASLicense(bool forceCheckModule)
        {
            // C# lock is reentrant on the same thread, so ApplyWASKey can call this method while
            // it already holds lockObject.
            lock (lockObject)
            {
                try
                {
                    log.Debug("ALGWASWorker.ReadWASLicense called...");

                    // These objects start with their default values. If the helper exits non-zero,
                    // only an error is logged, these unfilled objects are still stored at the end,
                    // and the method returns true.
                    ASLicenceInfo winLicInfo = new ASLicenceInfo();
                    ASLicenceInfo macLicInfo = new ASLicenceInfo();
                    //Anlegen der Command-Datei für CHECK WITHOUT ONLINE CHECK oder mit Retry
                    string strCheckCmd = "<ALGWASCmd>"
                                       + "<Version>"
                                       + Assembly.GetExecutingAssembly().GetName().Version.ToString()
                                       + "</Version>"
                                       + "<Commands>"
                                       + "<Command id=\"" + "check_win" + "\" type=\"check\">"
                                       + "<ModuleID>MMF001</ModuleID>"
                                       + "</Command>"
                                       + "<Command id=\"" + "check_mac" + "\" type=\"check\">"
                                       + "<ModuleID>MMF002</ModuleID>"
                                       + "</Command>"
                                       + "</Commands>"
                                       + "</ALGWASCmd>";
                    //Command-Datei schreiben (wenn nicht existiert)
                    log.Info("Call Check with command: " + strCheckCmd);
                    // An existing check command file is reused as it is rather than rewritten. The
                    // finally block deletes it after each run, so it is normally written fresh
                    // here.
                    if (!File.Exists(_checkCommandFile))
                    {
                        //File erzeugen
                        StreamWriter sw = new StreamWriter(_checkCommandFile);

                        sw.Write(strCheckCmd);
                        sw.Close();
                    }

                    // A leftover result file is removed so that the existence test after the call
                    // reflects only this run's output.
                    if (File.Exists(_checkResultFile))
                    {
                        log.Debug("The result file already exists. Delete it...");
                        File.Delete(_checkResultFile);
                    }

                    //Zusammenbau der Parameter
                    string allParams = " -lic \"" + _checkCommandFile + "\"" +
                                       " -xlic \"" + _checkResultFile + "\"" +
                                       " -l \"" + _logFile + "\"";

                    // The exit code of the helper, or -1 if CallALGWAS caught an exception. Only 0
                    // leads to reading the result file.
                    int iCallState = CallALGWAS(allParams);
                    if (iCallState == 0)
                    {
                        if (File.Exists(_checkResultFile))
                        {
                            XmlDocument xDoc = new XmlDocument();
                            // With no resolver, the loader does not fetch any external DTDs or
                            // entities that the result file names.
                            xDoc.XmlResolver = null;
                            xDoc.Load(_checkResultFile);
                            // A version or ticket mismatch throws here, so the catch block returns
                            // false and no license data is published.
                            checkALGWASVersion(xDoc);
                            // Each command's answer is found by the id attribute sent in the
                            // command file. A missing node throws, which the outer catch turns
                            // into a false return.
                            XmlNode retNode = xDoc.SelectSingleNode("//Command[@id='" + "check_win" + "']");
                            if (retNode == null) { throw new Exception("The result file doesn't contain win information!"); }

                            winLicInfo.Type = "win";
                            // A missing result attribute becomes -1, and a non-numeric one makes
                            // Convert.ToInt32 throw into the outer catch. Result 0 or 1 counts as
                            // licensed. For example, result="1" gives Licensed true, while a
                            // missing attribute (-1) gives false.
                            winLicInfo.Result = Convert.ToInt32(ReadAttribute(retNode, "result", (-1).ToString()), 10);
                            // A missing ActivationState element counts as 0, so no checkmodule
                            // call is made for that module.
                            winLicInfo.ActivationState = Convert.ToInt32(ReadNode(retNode, "ActivationState", 0.ToString()), 10);
                            if (winLicInfo.Result == 0 || winLicInfo.Result == 1)
                                winLicInfo.Licensed = true;
                            else
                                winLicInfo.Licensed = false;

                            // A space between the date part and the time part is turned into "T"
                            // so that XmlConvert.ToDateTime accepts the text. A missing element
                            // falls back to the serialized DateTime.MinValue.
                            string expDateTxt = ReadNode(retNode, "Expires", XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Local)).Replace(" ", "T");
                            // An element that is present but empty yields an empty string here,
                            // and it maps straight to DateTime.MinValue instead of failing to
                            // parse.
                            winLicInfo.Expires = (expDateTxt == string.Empty) ? DateTime.MinValue : XmlConvert.ToDateTime(expDateTxt, XmlDateTimeSerializationMode.Local);
                            winLicInfo.logMe("Win-License");

                            // Reads the mac entry the same way as the win entry above.
                            retNode = xDoc.SelectSingleNode("//Command[@id='" + "check_mac" + "']");
                            if (retNode == null) { throw new Exception("The result file doesn't contain mac information!"); }

                            macLicInfo.Type = "mac";
                            macLicInfo.Result = Convert.ToInt32(ReadAttribute(retNode, "result", (-1).ToString()), 10);
                            macLicInfo.ActivationState = Convert.ToInt32(ReadNode(retNode, "ActivationState", 0.ToString()), 10);
                            if (macLicInfo.Result == 0 || macLicInfo.Result == 1)
                                macLicInfo.Licensed = true;
                            else
                                macLicInfo.Licensed = false;

                            expDateTxt = ReadNode(retNode, "Expires", XmlConvert.ToString(DateTime.MinValue, XmlDateTimeSerializationMode.Local)).Replace(" ", "T");
                            macLicInfo.Expires = (expDateTxt == string.Empty) ? DateTime.MinValue : XmlConvert.ToDateTime(expDateTxt, XmlDateTimeSerializationMode.Local);
                            macLicInfo.logMe("Mac-License");
                        }
                        else
                        {
                            // A zero exit code without a result file is treated as a failure: the
                            // catch block returns false.
                            throw new Exception("There result file wasn't created!");
                        }
                    }
                    else
                    {
                        log.Error("The ALGWAS returns: " + iCallState);
                    }

                    // The second call runs only for modules in ActivationState 2, and only their
                    // commands are placed in the XML. For example, win 2 and mac 0 produce a
                    // single checkmodule_win command. forceCheckModule is written through
                    // bool.ToString(), so the value is "True" or "False".
                    if (winLicInfo.ActivationState == 2 || macLicInfo.ActivationState == 2)
                    {
                        strCheckCmd = "<ALGWASCmd>"
                                    + "<Version>"
                                    + Assembly.GetExecutingAssembly().GetName().Version.ToString()
                                    + "</Version>"
                                    + "<Commands>"
                                    +   (winLicInfo.ActivationState == 2 ? "<Command id=\"" + "checkmodule_win" + "\" type=\"checkmodule\">"
                                       + "<ModuleID>MMF001</ModuleID>"
                                       + "<ForceCheck>" + forceCheckModule.ToString() + "</ForceCheck>"
                                       + "</Command>" : string.Empty)
                                    + (macLicInfo.ActivationState == 2 ? "<Command id=\"" + "checkmodule_mac" + "\" type=\"checkmodule\">"
                                       + "<ModuleID>MMF002</ModuleID>"
                                       + "<ForceCheck>" + forceCheckModule.ToString() + "</ForceCheck>"
                                       + "</Command>" : string.Empty)
                                    + "</Commands>"
                                    + "</ALGWASCmd>";
                        //Command-Datei schreiben
                        log.Info("Call CheckModule with command: " + strCheckCmd);
                        // Unlike the check command file, this file is always deleted and
                        // rewritten, because its content depends on the activation states and on
                        // forceCheckModule.
                        if (File.Exists(_checkModuleCommandFile))
                        {
                            log.Debug("The cmd file already exists. Delete it...");
                            File.Delete(_checkModuleCommandFile);
                        }

                        //File erzeugen
                        StreamWriter sw = new StreamWriter(_checkModuleCommandFile);

                        sw.Write(strCheckCmd);
                        sw.Close();

                        if (File.Exists(_checkModuleResultFile))
                        {
                            log.Debug("The result file already exists. Delete it...");
                            File.Delete(_checkModuleResultFile);
                        }

                        //Zusammenbau der Parameter
                        allParams = " -lic \"" + _checkModuleCommandFile + "\""
                                  + " -xlic \"" + _checkModuleResultFile + "\""
                                  + " -l \"" + _logFile + "\"";

                        iCallState = CallALGWAS(allParams);
                        if (iCallState == 0)
                        {
                            if (File.Exists(_checkModuleResultFile))
                            {
                                XmlDocument xDoc = new XmlDocument();
                                xDoc.XmlResolver = null;
                                xDoc.Load(_checkModuleResultFile);
                                checkALGWASVersion(xDoc);

                                // Only the nodes for modules that were actually requested are
                                // read. A requested node that is missing throws, which discards
                                // the results of both phases.
                                if (winLicInfo.ActivationState == 2)
                                {
                                    XmlNode retNode = xDoc.SelectSingleNode("//Command[@id='" + "checkmodule_win" + "']");
                                    if (retNode == null) { throw new Exception("The result file doesn't contain win information!"); }
                                    // A missing result attribute is stored as -1.
                                    winLicInfo.CheckModuleResult = Convert.ToInt32(ReadAttribute(retNode, "result", (-1).ToString()), 10);
                                    log.Debug("CheckModule Win returns: " + winLicInfo.CheckModuleResult);
                                }

                                if (macLicInfo.ActivationState == 2)
                                {
                                    XmlNode retNode = xDoc.SelectSingleNode("//Command[@id='" + "checkmodule_mac" + "']");
                                    if (retNode == null) { throw new Exception("The result file doesn't contain mac information!"); }
                                    macLicInfo.CheckModuleResult = Convert.ToInt32(ReadAttribute(retNode, "result", (-1).ToString()), 10);
                                    log.Debug("CheckModule Mac returns: " + macLicInfo.CheckModuleResult);
                                }
                            }
                            else
                            {
                                throw new Exception("There result file wasn't created!");
                            }
                        }
                        else
                        {
                            // A non-zero exit code here is only logged. CheckModuleResult keeps
                            // whatever value ASLicenceInfo starts with, and the method still
                            // returns true.
                            log.Error("The ALGWAS returns: " + iCallState);
                        }
                    }

                    // The published list always holds the win entry first and the mac entry
                    // second. This line is reached only when no exception occurred.
                    ASConfiguration.ASLicenceInfos = new List<ASLicenceInfo>() { winLicInfo, macLicInfo };
                    return true;
                }
                catch (Exception e)
                {
                    // Any failure returns false and leaves the previous
                    // ASConfiguration.ASLicenceInfos in place.
                    log.Error("ALGWASWorker.IsWASLicensed caused an exception:", e);
                    return false;
                }
                finally
                {
                    // All four check files are removed whether the run succeeded or failed, so the
                    // next run starts without stale command or result files.
                    if (File.Exists(_checkModuleCommandFile))
                    {
                        log.Debug("Clean up check module command file...");
                        File.Delete(_checkModuleCommandFile);
                    }

                    if (File.Exists(_checkModuleResultFile))
                    {
                        log.Debug("Clean up check module result file...");
                        File.Delete(_checkModuleResultFile);
                    }

                    if (File.Exists(_checkCommandFile))
                    {
                        log.Debug("Clean up check command file...");
                        File.Delete(_checkCommandFile);
                    }

                    if (File.Exists(_checkResultFile))
                    {
                        log.Debug("Clean up check result file...");
                        File.Delete(_checkResultFile);
                    }
                }
            }
        }

        /// <summary>
        /// Wendet den übergebenen ALGWAS Key an.
        /// </summary>
        public string ApplyWASKey(ASLicenceInfo info, string language)
        {
            // Returns an empty string on success. Otherwise it returns error text: "Error: n" for
            // a helper result code, or the localized "unexpected.error" text for any other
            // failure.
            lock (lockObject)
            {
                try
                {
                    log.Debug("ALGWASWorker.ActivateWAS called...");

                    // Both validation failures are thrown into the catch block below, so the
                    // caller receives the localized unexpected-error text rather than an
                    // exception.
                    if (info == null) { throw new Exception("ASLicenceInfo is null"); }
                    if (string.IsNullOrEmpty(info.Key)) { throw new Exception("ASLicenceInfo doesn't contain a key"); }

                    // SecurityElement.Escape replaces XML special characters in the key, customer
                    // name and e-mail, so those values cannot break the command document's
                    // structure.
                    string cmdLine = "<ALGWASCmd>"
                                   + "<Version>"
                                   + Assembly.GetExecutingAssembly().GetName().Version.ToString()
                                   + "</Version>"
                                   + "<Commands>"
                                   + "<Command id=\"" + "applyoractivate" + "\" type=\"applyoractivate\">"
                                   + "<Key>" + SecurityElement.Escape(info.Key) + "</Key>"
                                   + "<Customername>" + SecurityElement.Escape(info.CustomerName) + "</Customername>"
                                   + "<EMail>" + SecurityElement.Escape(info.Email) + "</EMail>"
                                   + "</Command>"
                                   + "</Commands>"
                                   + "</ALGWASCmd>";


                    //Command-Datei schreiben
                    if (File.Exists(_actCommandFile))
                    {
                        log.Debug("The command file already exists. Delete it...");
                        File.Delete(_actCommandFile);
                    }
                    //File erzeugen
                    log.Info("Write command file: " + _actCommandFile);
                    // The activation command file is always written fresh, because its content
                    // carries the caller's key.
                    StreamWriter sw = new StreamWriter(_actCommandFile);
                    sw.Write(cmdLine);
                    sw.Close();

                    if (File.Exists(_actResultFile))
                    {
                        log.Debug("The result file already exists. Delete it...");
                        File.Delete(_actResultFile);
                    }

                    //Zusammenbau der Parameter
                    string allParams = " -lic \"" + _actCommandFile + "\"" +
                                       " -xlic \"" + _actResultFile + "\"" +
                                       " -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "<ACTIVATION_TICKET_KEY>", 5) +
                                       " -l \"" + _logFile + "\"";

                    // Besides the file arguments, this call passes a -tck argument produced by
                    // SWUtil.scrambleTimestamp from the current time.
                    int iCallState = CallALGWAS(allParams);
                    if (iCallState == 0)
                    {
                        if (File.Exists(_actResultFile))
                        {
                            XmlDocument xDoc = new XmlDocument();
                            xDoc.XmlResolver = null;
                            xDoc.Load(_actResultFile);
                            checkALGWASVersion(xDoc);
                            XmlNode retNode = xDoc.SelectSingleNode("//Command[@id='" + "applyoractivate" + "']");
                            if (retNode == null) { throw new Exception("The result file doesn't contain applyoractivate information!"); }

                            // The result is read before CheckAndReadWASLicense(false) runs. That
                            // re-check refreshes ASConfiguration.ASLicenceInfos whatever the
                            // result is, and its finally block deletes only the check files, not
                            // the activation files.
                            int result = Convert.ToInt32(ReadAttribute(retNode, "result", (-1).ToString()), 10);

                            //Nochmal lesen
                            CheckAndReadWASLicense(false);

                            // Maps the helper's result code to a return value: 0 gives an empty
                            // string, 258 gives text id 627 in the requested language, and any
                            // other code, for example 5, gives "Error: 5".
                            if (result == 0)
                            {
                                return string.Empty;
                            }
                            else if (result == 258)
                            {
                                return "Error: 258 (" + SelvaLix.Impl.LanguageCollection.getTextForID(language, 627) + ")";
                            }
                            else
                            {
                                return "Error: " + result.ToString();
                            }
                        }
                        else
                        {
                            throw new Exception("There result file wasn't created!");
                        }
                    }
                    else
                    {
                        log.Error("The ALGWAS returns: " + iCallState);
                        // A non-zero exit code, including -1 from a failed launch, is reported
                        // with the same generic text as an exception.
                        return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
                    }
                }
                catch (Exception e)
                {
                    log.Error("ALGWASWorker.ActivateWAS caused an exception:", e);
                    return LPWASLanguageCollection.getErrorText(language, "unexpected.error");
                }
                finally
                {
                    // Both activation files are deleted on every path, including the early
                    // validation failures.
                    if (File.Exists(_actCommandFile))
                    {
                        log.Debug("Clean up command file...");
                        File.Delete(_actCommandFile);
                    }

                    if (File.Exists(_actResultFile))
                    {
                        log.Debug("Clean up result file...");
                        File.Delete(_actResultFile);
                    }
                }
            }
        }

        /// <summary>
        /// Throws if the result file has no ResultVersion element. It also throws if the prefix
        /// that SWUtil.getStrUpTo extracts from that version differs from the prefix of this
        /// assembly's version, or if this assembly's prefix is empty. A ResultTicket is optional,
        /// but if one is present, its unscrambled time must lie within 240 minutes (four hours) of
        /// now in either direction. For example, a ticket three hours old passes and one five hours
        /// old throws.
        /// </summary>
        private static void checkALGWASVersion(XmlDocument doc)
        {
            XmlNode xResultVersionNode = doc.SelectSingleNode("//ResultVersion");
            if (xResultVersionNode != null)
            {
                string baseVersionResultsFile = xResultVersionNode.InnerText;
                string baseVersionResultsFile1 = SWUtil.getStrUpTo(baseVersionResultsFile, ".", "").Trim();
                string baseVersionExe = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string baseVersionExe1 = SWUtil.getStrUpTo(baseVersionExe, ".", "").Trim();

                if (baseVersionResultsFile1 == baseVersionExe1 && !string.IsNullOrEmpty(baseVersionExe1))
                {
                    log.Debug("Base-Version of AS (" + baseVersionExe + ") and ALGWAS (" + baseVersionResultsFile + ") is identical.");
                }
                else
                {
                    throw new Exception("AS " + baseVersionExe + " and ALGWAS " + baseVersionResultsFile + " can not be used together.");
                }
            }
            else
            {
                throw new Exception("AS " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " can not use this version of ALGWAS.");
            }

            XmlNode xResultTicketNode = doc.SelectSingleNode("//ResultTicket");
            if (xResultTicketNode != null)
            {
                DateTime resultTicket = SWUtil.unscrambleTimestamp(xResultTicketNode.InnerText, "<RESULT_TICKET_KEY>", 5);
                if (Math.Abs((resultTicket - DateTime.Now).TotalMinutes) > 240d)
                {
                    throw new Exception("The result file's ticket is not valid. Probably a wrong version of ALGWAS is used!");
                }
            }
        }

        /// <summary>
        /// The name is used as an XPath relative to parent. The default is used only when the
        /// element is absent. An element that is present but empty returns an empty string, which
        /// is why callers test for string.Empty.
        /// </summary>
        private string ReadNode(XmlNode parent, string name, string defaultValue)
        {
            XmlNode xInfoNode = parent.SelectSingleNode(name);
            if (xInfoNode == null)
                return defaultValue;
            else
                return xInfoNode.InnerText;
        }

        /// <summary>
        /// Returns the default only when the attribute is absent. An attribute that is present but
        /// empty returns an empty string, and Convert.ToInt32 then throws on it.
        /// </summary>
        private string ReadAttribute(XmlNode parent, string name, string defaultValue)
        {
            XmlAttribute xInfoNode = parent.Attributes[name];
            if (xInfoNode == null)
                return defaultValue;
            else
                return xInfoNode.Value;
        }

        /// <summary>
        /// Returns the helper's exit code. Any exception while starting or waiting, such as a
        /// missing executable, is logged and returned as -1, which callers handle like any other
        /// non-zero code.
        /// </summary>
        private int CallALGWAS(string paramList)
        {
            try
            {
                log.Debug("ALGWASWorker.CallALGWAS was called with: " + ASConfiguration.ALGWAS + " " + paramList);
                ProcessStartInfo pInfo = new ProcessStartInfo(ASConfiguration.ALGWAS, paramList);
                pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // UseShellExecute must be false for RedirectStandardOutput to be allowed.
                pInfo.UseShellExecute = false;
                pInfo.RedirectStandardOutput = true;

                using (Process pWAS = new Process())
                {
                    lock (lockALGWASObject)
                    {
                        pWAS.StartInfo = pInfo;

                        pWAS.Start();
                        // Standard output is read to the end before WaitForExit. If the parent
                        // waited first, the child could block once the pipe buffer filled, and
                        // neither process would finish.
                        string s = pWAS.StandardOutput.ReadToEnd();
                        pWAS.WaitForExit();

                        int ret = pWAS.ExitCode;
                        log.Info("The ALGWAS returns " + ret + ": " + s);
                        return ret;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ALGWASWorker.CallALGWAS caused an exception:", e);
                return -1;
            }
        }
    }
}
