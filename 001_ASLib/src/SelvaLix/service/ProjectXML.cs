/*
 * Loads, holds, rebuilds and logs licensing project definitions stored as XML under a
 * LicenceProtector root. ProjectXML is an ArrayList of LPModule entries, together with the
 * project-wide settings taken from the Default element. readFromXML fills both, then passes the
 * root to LPConfigs so it can load the Configs element; buildXMLstring writes the same three parts
 * back into an XML string. Load problems are reported three ways: a numeric result code, a log4net
 * entry and a message sent to ASConfiguration.addProjectInfoMessage. ProjectXMLs collects several
 * loaded projects and resolves a main one, and ProjectInfoMessage is a plain holder of project
 * name, code and text that can log itself.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using log4net;


namespace SelvaLix.service
{
    /// <summary>
    /// information about projectXML. Handles the creation and writing of the projectXML file
    /// </summary>
    public class ProjectXML : ArrayList
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Modulelist
        /// </summary>
        public new LPModule this[int index]
        {
            get
            {
                // ArrayList stores entries as object, and the as-cast returns null for an element
                // that is not an LPModule instead of throwing.
                return base[index] as LPModule;
            }
            set
            {
                base[index] = value;
            }
        }

        // Modulelist
        public LPModule this[string moduleid]
        {
            // Linear search that returns the first module whose ModuleID or ModuleName equals the
            // key exactly (case-sensitive), or null when none does. readFromXML uses it to detect
            // a module number that is already loaded.
            get
            {
                LPModule mo;

                for (int i = 0; i < this.Count; i++)
                {
                    mo = this[i];
                    if ((mo.ModuleID == moduleid) || (mo.ModuleName == moduleid)) return mo;
                }
                return null;
            }
            set
            {
                // Replaces every entry whose ID or name matches, not only the first; when nothing
                // matches, the list is left unchanged and the value is not added.
                for (int i = 0; i < this.Count; i++)
                    if ((this[i].ModuleID == moduleid) || (this[i].ModuleName == moduleid)) this[i] = value;
            }
        }



        // Project general license settings

        /// <summary>
        /// secure key for the project
        /// </summary>
        public string ProjectSecureKey = "";
        /// <summary>
        /// buildXMLstring writes none of the four key fields; logMe masks ReadKey and WriteKey and
        /// leaves out the protected forms.
        /// </summary>
        public string ReadKey = "";
        public string WriteKey = "";
        public string WriteKeyProtected = "";
        public string ReadKeyProtected = "";
        public string ProjectName = "";
        public string NameLicenceFile = "";
        public string CustomerName = "";
        public string TagValue = "";
        public string WebServiceURL = "";
        /// <summary>
        /// readFromXML also passes true as the fallback for each of these flags.
        /// </summary>
        public bool ShowWAStartPage = true;
        public bool ShowWAProgressPage = true;
        public bool ShowWAResultPage = true;
        public string EndVerification = "";
        public string Manufacturers = "";
        public bool AllowChangeWASURL = true;
        public bool AllowSetVal = true;
        public int CopyProtection;
        public int DefaultDiffPct;
        public int SecurityLevel;


        /// <summary>
        /// tampering detection mode, 0=none, 1='auto', 2='manual', 3='online'
        /// </summary>
        public int TamperDetectionMode;
        /// <summary>
        /// days allowed betrween tampering checks
        /// </summary>
        public int TamperDetectionDays;
        /// <summary>
        /// Read with fallback 0, while TamperDetectionDays falls back to -1.
        /// </summary>
        public int TamperDetectionGraceTimes;

        public int LicenceVerification;
        /// <summary>
        /// The field starts at 0, but readFromXML uses 1 as its fallback.
        /// </summary>
        public int NextLicFileKey;
        /// <summary>
        /// readFromXML passes true as the fallback here, unlike this initialiser's false.
        /// </summary>
        public bool TamperDetection;
        public int ConcurrentUserLevel;
        /// <summary>
        /// readFromXML falls back to -1.
        /// </summary>
        public int CheckInterval;
        public int DiffPct;

        /// <summary>
        /// reseller id that has initially created this project
        /// </summary>
        public string Reseller = "";

        /// <summary>
        /// App Version e.g. 1.0
        /// </summary>
        public string AppVersion = "";

        public bool AllowApplySerialKey = true;
        public bool UseAlwaysAllModulesForCPSwOn=false;
        /// <summary>
        /// Read from the file, but neither written by buildXMLstring nor printed by logMe.
        /// </summary>
        public bool NoKeys = false;

        /// <summary>
        /// the main modle for the project (if one of the modules defined here is in use)
        /// </summary>
        public string MainModuleID = "";
        public int WebRequestTimeoutInSec = 0;
        public bool AnonymizedMetrics = true;

        /// <summary>
        /// readFromXML maps an unrecognised word to 3 as well, matching this initialiser.
        /// </summary>
        public int SignalState = 3; // 0='off', 1='offline', 2='no auto resend', 3='on', 4='immediate'

        public string SystemSignals = "";
        /// <summary>
        /// interval in min between backups
        /// </summary>
        public int BackupInterval = 0;

        /// <summary>
        /// readFromXML fills this only when module loading ended with result 0.
        /// readConfigsFromProjectXML clears it first, so earlier configs remain after a load that
        /// fails before that step.
        /// </summary>
        public LPConfigs Configs = new LPConfigs();

        /// <summary>
        /// Set to the path passed to readFromXML once the Default element is found.
        /// ProjectXMLs.getProjectXMLbyFilepath matches on it exactly.
        /// </summary>
        public string SourceFile = "";

        /// <summary>
        /// Not set by readFromXML; ProjectXMLs.setMainProject prefers the first project with this
        /// flag.
        /// </summary>
        public bool isMain = false;

        /// <summary>
        /// ProjectXMLs.getProjectXMLwithDBId looks projects up by this value, so the default 0
        /// matches any project whose id was never assigned.
        /// </summary>
        public int idPLicence = 0;

        /// <summary>
        /// Creates an empty module list with every setting at its initialiser value.
        /// </summary>
        public ProjectXML()
            : base()
        {
        }

        /// <summary>
        /// reads a project XML from an XML file defined by the full file path
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="projectname"></param>
        /// <returns></returns>
        public int readFromXML(String filename, string projectname)
        {
            // res collects the outcome: 0 on success, otherwise the last error code set on the way
            // through.
            int res = 0;
            int proval = 0;
            try
            {
                FileInfo fi = new FileInfo(filename);
                // A missing file returns 3079 and does not touch the current modules or settings.
                if (fi.Exists)
                {

                    XmlDocument xmldoc = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities named in the
                    // file.
                    xmldoc.XmlResolver = null;
                    // A malformed file throws here and ends in the catch block with 3070.
                    xmldoc.Load(filename);

                    log.Debug($"Project {projectname}: ProjectXML {filename} successfully opened.");

                    // Modules are cleared only after the file has parsed. Settings are overwritten
                    // field by field below, so a file without LicenceProtector or Default leaves
                    // the list empty while the settings keep their earlier values.
                    this.Clear();

                    XmlNode licroot = xmldoc.SelectSingleNode("LicenceProtector");
                    if (licroot != null)
                    {
                        XmlNode node = licroot.SelectSingleNode("Default");
                        if (node != null)
                        {
                            this.SourceFile = filename;

                            // Each setting reads its child element of Default with the fallback
                            // given. Keys, names and the URL are trimmed, while TagValue,
                            // EndVerification and the later strings keep their whitespace.
                            this.CopyProtection = LPUtils.getIntFromNode(node, "CopyProtection", 0);
                            this.DefaultDiffPct = LPUtils.getIntFromNode(node, "DefaultDiffPct", 0);
                            this.Manufacturers = LPUtils.getStringFromNode(node, "Manufacturers", string.Empty);
                            this.ProjectSecureKey = LPUtils.getStringFromNode(node, "ProjectSecureKey", string.Empty).Trim();
                            this.ReadKeyProtected = LPUtils.getStringFromNode(node, "ReadKeyProtected", string.Empty).Trim();
                            this.WriteKeyProtected = LPUtils.getStringFromNode(node, "WriteKeyProtected", string.Empty).Trim();
                            this.WriteKey = LPUtils.getStringFromNode(node, "WriteKey", string.Empty).Trim();
                            this.ReadKey = LPUtils.getStringFromNode(node, "ReadKey", string.Empty).Trim();
                            this.ProjectName = LPUtils.getStringFromNode(node, "ProjectName", string.Empty).Trim();
                            this.NameLicenceFile = LPUtils.getStringFromNode(node, "NameLicenceFile", string.Empty).Trim();
                            this.CustomerName = LPUtils.getStringFromNode(node, "CustomerName", string.Empty).Trim();
                            this.TagValue = LPUtils.getStringFromNode(node, "TagValue", string.Empty);
                            this.WebServiceURL = LPUtils.getStringFromNode(node, "WebServiceURL", string.Empty).Trim();
                            this.ShowWAStartPage = LPUtils.getBoolFromNode(node, "ShowWAStartPage", true);
                            this.ShowWAProgressPage = LPUtils.getBoolFromNode(node, "ShowWAProgressPage", true);
                            this.ShowWAResultPage = LPUtils.getBoolFromNode(node, "ShowWAResultPage", true);
                            this.AllowChangeWASURL = LPUtils.getBoolFromNode(node, "AllowChangeWASURL", true);
                            this.AllowSetVal = LPUtils.getBoolFromNode(node, "AllowSetVal", true);
                            this.TamperDetection = LPUtils.getBoolFromNode(node, "TamperDetection", true);

                            // The number is read first, with -1 as a marker. If that yields -1,
                            // the same element is re-read as a word. Example: " Advanced " is
                            // trimmed and lower-cased to "advanced", giving 1; empty or any other
                            // text gives 0.
                            SecurityLevel = LPUtils.getIntFromNode(node, "SecurityLevel", -1);
                            if (SecurityLevel == -1)
                            {
                                if (LPUtils.getStringFromNode(node, "SecurityLevel", string.Empty).Trim().ToLower() == "advanced")
                                    SecurityLevel = 1;
                                else
                                    SecurityLevel = 0;
                            }

                            // Same number-then-word scheme: "auto" gives 1, "manual" 2, "online"
                            // 3, and any other text 0.
                            TamperDetectionMode = LPUtils.getIntFromNode(node, "TamperDetectionMode", -1);
                            if (TamperDetectionMode == -1)
                            {
                                switch (LPUtils.getStringFromNode(node, "TamperDetectionMode", string.Empty).Trim().ToLower())
                                {
                                    case "auto": TamperDetectionMode = 1; break;
                                    case "manual": TamperDetectionMode = 2; break;
                                    case "online": TamperDetectionMode = 3; break;
                                    default: TamperDetectionMode = 0; break;
                                }
                            }

                            TamperDetectionDays = LPUtils.getIntFromNode(node, "TamperDetectionDays", -1);
                            TamperDetectionGraceTimes = LPUtils.getIntFromNode(node, "TamperDetectionGraceTimes", 0);
                            // Word form: "light" gives 1, any other text 0.
                            ConcurrentUserLevel = LPUtils.getIntFromNode(node, "ConcurrentUserLevel", -1);
                            if (ConcurrentUserLevel == -1)
                            {
                                if (LPUtils.getStringFromNode(node, "ConcurrentUserLevel", string.Empty).Trim().ToLower() == "light")
                                    ConcurrentUserLevel = 1;
                                else
                                    ConcurrentUserLevel = 0;
                            }
                            CheckInterval = LPUtils.getIntFromNode(node, "CheckInterval", -1);
                            DiffPct = LPUtils.getIntFromNode(node, "DiffPct", 0);
                            NextLicFileKey = LPUtils.getIntFromNode(node, "NextLicFileKey", 1);
                            // Word form: "on" gives 1, "frozen" 2, "deactivated" 3, and any other
                            // text 0.
                            LicenceVerification = LPUtils.getIntFromNode(node, "LicenceVerification", -1);
                            if (LicenceVerification == -1)
                            {
                                switch (LPUtils.getStringFromNode(node, "LicenceVerification", string.Empty).Trim().ToLower())
                                {
                                    case "on": LicenceVerification = 1; break;
                                    case "frozen": LicenceVerification = 2; break;
                                    case "deactivated": LicenceVerification = 3; break;
                                    default: LicenceVerification = 0; break;
                                }
                            }

                            EndVerification = LPUtils.getStringFromNode(node, "EndVerification", string.Empty);

                            Reseller = LPUtils.getStringFromNode(node, "Reseller", string.Empty);
                            AppVersion = LPUtils.getStringFromNode(node, "AppVersion", string.Empty);

                            AllowApplySerialKey = LPUtils.getBoolFromNode(node, "AllowApplySerialKey", true);
                            MainModuleID = LPUtils.getStringFromNode(node, "MainModuleID", string.Empty);
                            UseAlwaysAllModulesForCPSwOn = LPUtils.getBoolFromNode(node, "UseAlwaysAllModulesForCPSwOn", false);
                            NoKeys = LPUtils.getBoolFromNode(node, "NoKeys", false);

                            AppVersion = LPUtils.getStringFromNode(node, "AppVersion", string.Empty);
                            WebRequestTimeoutInSec = LPUtils.getIntFromNode(node, "WebRequestTimeoutInSec", 0);

                            AnonymizedMetrics = LPUtils.getBoolFromNode(node, "AnonymizedMetrics", true);
                            // Numeric values pass through without a range check. Words map as on
                            // 3, offline 1, off 0, noautoresend 2, immediate 4, and an unknown
                            // word also gives 3. Example: "NoAutoResend" lower-cases to
                            // "noautoresend" and gives 2.
                            SignalState = LPUtils.getIntFromNode(node, "SignalState", -1);
                            if (SignalState == -1)
                            {
                                switch (LPUtils.getStringFromNode(node, "SignalState", string.Empty).Trim().ToLower())
                                {
                                    case "on": SignalState = 3; break;
                                    case "offline": SignalState = 1; break;
                                    case "off": SignalState = 0; break;
                                    case "noautoresend": SignalState = 2; break;
                                    case "immediate": SignalState = 4; break;
                                    default: SignalState = 3; break;
                                }
                            }


                            SystemSignals = LPUtils.getStringFromNode(node, "SystemSignals", string.Empty);
                            BackupInterval = LPUtils.getIntFromNode(node, "BackupInterval", 0);

                            // GetElementsByTagName searches the whole document, so Module elements
                            // are found under any parent, including the LicenceModules container
                            // that buildXMLstring writes.
                            XmlNodeList nds = xmldoc.GetElementsByTagName("Module");

                            if (nds != null)
                            {
                                foreach (XmlNode nd in nds)
                                {
                                    // get module name and id from node
                                    XmlNode nmodnum = nd.SelectSingleNode("ModuleNumber"); // first try ModuleNumber
                                    // Older files name the element ModuleID; when both elements
                                    // exist, ModuleNumber wins.
                                    if (nmodnum == null)
                                        nmodnum = nd.SelectSingleNode("ModuleID"); // old format, just to be compatible >=3.0.4.0
                                    // A module with neither element is skipped and sets 3072; the
                                    // loop continues with the next module.
                                    if (nmodnum == null)
                                    {
                                        res = 3072;
                                        log.Error($"Project {projectname}: Error {res}:node ModuleID in Module not found.");
                                        ASConfiguration.addProjectInfoMessage(projectname, 3072, string.Format("No ModuleID in ProjectXML"), 4511);
                                    }
                                    else
                                    {
                                        // Only texts of up to 6 characters are accepted. "ABC123"
                                        // passes, while "ABCDEFG" (7 characters) is rejected with
                                        // 3074.
                                        if (nmodnum.InnerText.Length < 7)
                                        {

                                            // Duplicate check through the string indexer. The
                                            // upper-cased text is compared exactly against the IDs
                                            // and names already added; a hit sets 3073 and keeps
                                            // the first definition.
                                            if (this[nmodnum.InnerText.ToUpper()] == null)
                                            {
                                                LPModule lpmod = new LPModule();
                                                // LPModule parses its own node. A non-zero result
                                                // leaves the module out and keeps that code in res
                                                // for now.
                                                res = lpmod.readFromNodeList(nd, projectname);
                                                if (res == 0)
                                                    this.Add(lpmod);
                                            }
                                            else
                                            {
                                                res = 3073;
                                                log.Error($"Project {projectname}: Error {res}: Module {nmodnum.InnerText} redefined");
                                                ASConfiguration.addProjectInfoMessage(projectname, 3073, string.Format("Module {0} is redefined in ProjectXML", nmodnum.InnerText), 4512, nmodnum.InnerText);
                                            }
                                        }
                                        else
                                        {
                                            res = 3074;
                                            log.Error($"Project {projectname}: Error {res}: Module {nmodnum.InnerText} ignored because name longer than 6 characters!");
                                            ASConfiguration.addProjectInfoMessage(projectname, 3074, string.Format("Modulename {0} is longer than 6 chartacters", nmodnum.InnerText), 4513, nmodnum.InnerText);
                                        }
                                    }

                                }
                                // After the loop, only an empty list counts as failure (3075).
                                // Once any module has loaded, res is reset to 0, so per-module
                                // errors survive only in the log and the info messages.
                                if (this.Count == 0)
                                {
                                    res = 3075;
                                    log.Error($"Project {projectname}: Error {res}: No modules in projectfile");
                                    ASConfiguration.addProjectInfoMessage(projectname, 3075, string.Format("No Modules in ProjectXML"), 4514);
                                }
                                else res = 0;
                            }
                            else
                            {
                                res = 3076;
                                log.Error($"Project {projectname}: Error {res}: Node Module not found in projectfile");
                                ASConfiguration.addProjectInfoMessage(projectname, 3075, string.Format("No Modules in ProjectXML"), 4514);
                            }
                            if (res == 0)
                            {
                                // Configs are read from the LicenceProtector root only when
                                // modules loaded, and their non-zero result becomes the method's
                                // result.
                                res = Configs.readConfigsFromProjectXML(licroot);
                                if (res != 0) ASConfiguration.addProjectInfoMessage(projectname, 3080, string.Format("Reading Configs from ProjectXML failed"), 4520);
                            }

                        }
                        else
                        {
                            // Root present but no Default: nothing is read, modules included.
                            res = 3077;
                            log.Error($"Project {projectname}: Error {res}: Projectfile {filename} is not a valid ProjectXML (missing Default)");
                            ASConfiguration.addProjectInfoMessage(projectname, 3078, string.Format("ProjectXML {0} is invalid", Path.GetFileName(filename)), 4515, Path.GetFileName(filename));
                        }
                    }
                    else
                    {
                        // No LicenceProtector root at all.
                        res = 3078;
                        log.Error($"Project {projectname}: Error {res}: Projectfile {filename} is not a valid ProjectXML");
                        ASConfiguration.addProjectInfoMessage(projectname, 3078, string.Format("ProjectXML {0} is invalid", Path.GetFileName(filename)), 4515, Path.GetFileName(filename));
                    }
                }
                else
                {
                    res = 3079;
                    log.Error($"Project {projectname}: Error {res}: Projectfile {filename} does not exist");
                    ASConfiguration.addProjectInfoMessage(projectname, 3079, string.Format("ProjectXML {0} can not be found", Path.GetFileName(filename)), 4516, Path.GetFileName(filename));
                }

            }
            catch (Exception ex)
            {
                log.Error("Project " + projectname + ": Error reading ProjectXML", ex);
                // An exception keeps any code already set and only uses 3070 when res was still 0.
                // The info message always carries 3070.
                if (res == 0) res = 3070;
                ASConfiguration.addProjectInfoMessage(projectname, 3070, string.Format("Unexpected Error reading ProjectXML"), 4517);
            }

            return res;
        }

        public string buildXMLstring(int controlType, string pw)
        {
            // Returns the whole document as one string, or an empty string if anything throws.
            // controlType only appears in that error log.
            string s = "";
            try
            {
                XmlDocument xmldoc = new XmlDocument();

                // OuterXml includes this declaration. The declaration states UTF-8, but the result
                // is a .NET string, not encoded bytes.
                XmlDeclaration dec = xmldoc.CreateXmlDeclaration("1.0", null, null);
                dec.Encoding = "UTF-8";
                dec.Standalone = "yes";
                xmldoc.AppendChild(dec);

                XmlElement licroot = xmldoc.CreateElement("LicenceProtector");
                xmldoc.AppendChild(licroot);

                XmlElement defaultnode = xmldoc.CreateElement("Default");

                licroot.AppendChild(defaultnode);

                // Integers are written as decimal text, and booleans through Convert.ToString as
                // "True" or "False". The word forms that readFromXML accepts are never produced,
                // so a rebuilt file always holds the numeric codes.
                LPUtils.addSimpleXMLElement("CopyProtection", Convert.ToString(CopyProtection), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("DefaultDiffPct", Convert.ToString(DefaultDiffPct), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("Manufacturers", Manufacturers, defaultnode, xmldoc);
                // ProjectSecureKey is the only setting encoded, with a value that
                // LPUtils.getMacPw3 derives from pw; every other setting goes out as stored. The
                // read and write keys, their protected forms and NoKeys are not written.
                LPUtils.addSimpleXMLElement("ProjectSecureKey", LPUtils.codeStringForMac(ProjectSecureKey, LPUtils.getMacPw3(pw)), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("ProjectName", ProjectName, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("NameLicenceFile", NameLicenceFile, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("CustomerName", CustomerName, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("TagValue", TagValue, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("WebServiceURL", WebServiceURL, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("ShowWAStartPage", Convert.ToString(ShowWAStartPage), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("ShowWAProgressPage", Convert.ToString(ShowWAProgressPage), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("ShowWAResultPage", Convert.ToString(ShowWAResultPage), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("AllowChangeWASURL", Convert.ToString(AllowChangeWASURL), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("AllowSetVal", Convert.ToString(AllowSetVal), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("TamperDetection", Convert.ToString(TamperDetection), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("SecurityLevel", Convert.ToString(SecurityLevel), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("TamperDetectionMode", Convert.ToString(TamperDetectionMode), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("TamperDetectionDays", Convert.ToString(TamperDetectionDays), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("TamperDetectionGraceTimes", Convert.ToString(TamperDetectionGraceTimes), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("ConcurrentUserLevel", Convert.ToString(ConcurrentUserLevel), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("CheckInterval", Convert.ToString(CheckInterval), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("DiffPct", Convert.ToString(DiffPct), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("NextLicFileKey", Convert.ToString(NextLicFileKey), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("LicenceVerification", Convert.ToString(LicenceVerification), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("EndVerification", EndVerification, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("Reseller", Reseller, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("AppVersion", AppVersion, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("MainModuleID", MainModuleID, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("AllowApplySerialKey", Convert.ToString(AllowApplySerialKey), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("UseAlwaysAllModulesForCPSwOn", Convert.ToString(UseAlwaysAllModulesForCPSwOn), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("WebRequestTimeoutInSec", Convert.ToString(WebRequestTimeoutInSec), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("AnonymizedMetrics", Convert.ToString(AnonymizedMetrics), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("SignalState", Convert.ToString(SignalState), defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("SystemSignals", SystemSignals, defaultnode, xmldoc);
                LPUtils.addSimpleXMLElement("BackupInterval", Convert.ToString(BackupInterval), defaultnode, xmldoc);

                // Modules go under LicenceModules; readFromXML finds them by tag name whatever
                // their parent is.
                XmlElement linodem = xmldoc.CreateElement("LicenceModules");

                licroot.AppendChild(linodem);

                foreach (LPModule mod in this)
                {
                    mod.addModuleToXML(linodem, xmldoc);
                }

                // Configs sits directly under the root, where readConfigsFromProjectXML looks for
                // it. The element is written even when there are no configs.
                XmlElement confignodem = xmldoc.CreateElement("Configs");
                licroot.AppendChild(confignodem);
                foreach (LPConfig config in this.Configs)
                {
                    config.addConfigToXML(confignodem, xmldoc);
                }

                s = xmldoc.OuterXml;

            }
            catch (Exception ex)
            {
                log.Error("Building projectfile XML for controlType " + controlType + " failed", ex);
                s = "";
            }
            return s;
        }

        private static string maskSecret(string secret)
        {
            // null and empty pass through unchanged, so the log shows that a key is unset. Any
            // other value prints as eight asterisks, whatever its length.
            return string.IsNullOrEmpty(secret) ? secret : "********";
        }

        public void logMe(string projectname, int cnt, int maxno)
        {
            // Debug dump of the settings, then each module, then each config; cnt and maxno only
            // label the header. ProjectSecureKey, ReadKey and WriteKey go through maskSecret,
            // while the protected key forms and NoKeys are not printed.
            log.Debug($"------ Project-XML {ProjectName} ({cnt} of {maxno} in project {projectname}):");
            log.Debug($"CopyProtection              = {CopyProtection}");
            log.Debug($"SecurityLevel               = {SecurityLevel}");
            log.Debug($"NameLicenceFile             = {NameLicenceFile}");
            log.Debug($"NextLicFileKey              = {NextLicFileKey}");
            log.Debug($"CustomerName                = {CustomerName}");
            log.Debug($"TagValue                    = {TagValue}");
            log.Debug($"WebServiceURL               = {WebServiceURL}");
            log.Debug($"AppVersion                  = {AppVersion}");
            log.Debug($"MainModuleID                = {MainModuleID}");
            log.Debug($"ShowWAStartPage             = {ShowWAStartPage}");
            log.Debug($"ShowWAProgressPage          = {ShowWAProgressPage}");
            log.Debug($"ShowWAResultPage            = {ShowWAResultPage}");
            log.Debug($"AllowChangeWASURL           = {AllowChangeWASURL}");
            log.Debug($"AllowSetVal                 = {AllowSetVal}");
            log.Debug($"DefaultDiffPct              = {DefaultDiffPct}");
            log.Debug($"Manufacturers               = {Manufacturers}");
            log.Debug($"ProjectSecureKey            = {maskSecret(ProjectSecureKey)}");
            log.Debug($"ReadKey                     = {maskSecret(ReadKey)}");
            log.Debug($"WriteKey                    = {maskSecret(WriteKey)}");
            log.Debug($"TamperDetection             = {TamperDetection}");
            log.Debug($"TamperDetectionMode         = {TamperDetectionMode}");
            log.Debug($"TamperDetectionDays         = {TamperDetectionDays}");
            log.Debug($"TamperDetectionGraceTimes   = {TamperDetectionGraceTimes}");
            log.Debug($"LicenceVerification         = {LicenceVerification}");
            log.Debug($"EndVerification             = {EndVerification}");
            log.Debug($"ConcurrentUserLevel         = {ConcurrentUserLevel}");
            log.Debug($"CheckInterval               = {CheckInterval}");
            log.Debug($"DiffPct                     = {DiffPct}");
            log.Debug($"Reseller                    = {Reseller}");
            log.Debug($"AllowApplySerialKey         = {AllowApplySerialKey}");
            log.Debug($"UseAlwaysAllModulesForCPSwOn= {UseAlwaysAllModulesForCPSwOn}");
            log.Debug($"WebRequestTimeoutInSec      = {WebRequestTimeoutInSec}");
            log.Debug($"AnonymizedMetrics           = {AnonymizedMetrics}");
            log.Debug($"SignalState                 = {SignalState}");
            log.Debug($"SystemSignals               = {SystemSignals}");
            log.Debug($"BackupInterval              = {BackupInterval}");
            log.Debug(".  .   .   .   .   .   .");

            foreach (LPModule mod in this)
            {
                mod.logMe(ProjectName, projectname);
            }

            log.Debug($"* * * * * Configs of {ProjectName} in Project {projectname}:");
            foreach (LPConfig config in Configs)
            {
                config.logMe();
            }


            log.Debug("--------------------");

        }


        public LPModule findModule(string moduleId)
        {
            // Case-insensitive match on ModuleID only, since ModuleName is not compared here as it
            // is in the string indexer. Returns the first hit or null. moduleId must not be null,
            // because ToUpper is called on it.
            LPModule mod = null;
            foreach (LPModule auxmod in this)
            {
                if (auxmod.ModuleID.ToUpper() == moduleId.ToUpper())
                {
                    mod = auxmod;
                    break;
                }
            }

            return mod;
        }


        public string getModuleNameByID(string moduleID)
        {
            // Empty string when no module matches.
            string s = string.Empty;
            LPModule mod = findModule(moduleID);
            if (mod != null) s = mod.ModuleName;
            return s;
        }

        public int getModuletypeForID(string moduleID)
        {
            // Defaults to type 1 when no module matches, so a caller cannot tell an unknown ID
            // from a type-1 module.
            int t = 1;
            LPModule mod = findModule(moduleID);
            if (mod != null) t = mod.ModuleType;
            return t;
        }


    }

    public class ProjectXMLs
    {
        /// <summary>
        /// Holds loaded projects in insertion order and resolves a main project among them.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private List<ProjectXML> allProjectXML = new List<ProjectXML>();

        /// <summary>
        /// get poitner to main project, i.e. the one marked as main, otherwise the one first loaded.
        /// </summary>
        public ProjectXML MainProject
        {
            get
            {
                // The main project is resolved once and cached, so projects added later do not
                // change it. While the list is empty nothing is cached: each read returns null and
                // tries again next time.
                if (myMainProjectXML == null)
                {
                    setMainProject();
                }
                return myMainProjectXML;
            }
        }

        /// <summary>
        /// get number of ProjectXMLs
        /// </summary>
        public int Count
        {
            get
            {
                return allProjectXML.Count;
            }
        }

        /// <summary>
        /// List of all Project maintained
        /// </summary>
        public List<ProjectXML> AllProjectXML { get => allProjectXML; }

        public ProjectXMLs()
        { }

        /// <summary>
        /// Add a project to the list
        /// </summary>
        /// <param name="pxml"></param>
        public void Add(ProjectXML pxml)
        {
            // No duplicate check is made, so the same project can be added twice.
            allProjectXML.Add(pxml);
        }

        /// <summary>
        /// get a projectXML by its idpLicence
        /// </summary>
        /// <param name="idPLicence"></param>
        /// <returns></returns>
        public ProjectXML getProjectXMLwithDBId(int idPLicence)
        {
            // First match in insertion order, or null.
            ProjectXML pxml = null;
            foreach (ProjectXML pxmlaux in allProjectXML)
            {
                if (pxmlaux.idPLicence == idPLicence)
                {
                    pxml = pxmlaux;
                    break;
                }
            }
            return pxml;
        }


        /// <summary>
        /// get a projectxml by the sourcefile
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public ProjectXML getProjectXMLbyFilepath(string filename)
        {
            // Exact, case-sensitive comparison with SourceFile as it was passed to readFromXML, so
            // a differently written path to the same file does not match.
            ProjectXML pxml = null;
            foreach (ProjectXML pxmlaux in allProjectXML)
            {
                if (pxmlaux.SourceFile == filename)
                {
                    pxml = pxmlaux;
                    break;
                }
            }
            return pxml;
        }

        private void setMainProject()
        {
            // Called only while nothing is cached. The first project is taken as a fallback, then
            // replaced by the first one with isMain set. Example: with [A, B(isMain), C(isMain)]
            // the result is B; with [A, B] and no flags it is A.
            foreach (ProjectXML pxml in allProjectXML)
            {
                if (myMainProjectXML == null) myMainProjectXML = pxml;
                if (pxml.isMain)
                {
                    myMainProjectXML = pxml;
                    break;
                }
            }
        }

        /// <summary>
        /// Cache behind MainProject; null until it is resolved.
        /// </summary>
        private ProjectXML myMainProjectXML = null;
    }


    /// <summary>
    /// information about configs. Handles the creation and writing to Projectfile
    /// </summary>
    public class LPConfig
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A new config starts visible, non-system, with tag 0. readConfigsFromProjectXML sets
        /// visibility explicitly, so loaded configs can differ from these defaults.
        /// </summary>
        private string sConfigname = "";
        private string sConfigvalue = "";
        private bool bIsVisible = true;
        private bool bIsSystem = false;
        private int iTag = 0;
        private int iidPConfig = 0;
        private LPConfigs collection;

        /// <summary>
        /// confiug name
        /// </summary>
        public string Configname { get => sConfigname; set => sConfigname = value; }
        /// <summary>
        /// config value
        /// </summary>
        public string Configvalue { get => sConfigvalue; set => sConfigvalue = value; }
        /// <summary>
        /// true if config is a system config (was set by application)
        /// </summary>
        public bool IsSystem { get => bIsSystem; set => bIsSystem = value; }
        /// <summary>
        /// if true config is also seen by user
        /// </summary>
        public bool isVisible { get => bIsVisible; set => bIsVisible = value; }
        /// <summary>
        /// user setable tag for internal user
        /// </summary>
        public int Tag { get => iTag; set => iTag = value; }
        /// <summary>
        /// not used
        /// </summary>
        public int idPConfig { get => iidPConfig; set => iidPConfig = value; }

        public LPConfig() : base()
        { }
        /// <summary>
        /// creates a config belonging to a config collection
        /// </summary>
        /// <param name="coll"></param>
        public LPConfig(LPConfigs coll) : base()
        {
            // readConfigsFromProjectXML passes the list it is filling.
            collection = coll;
        }

        public void addConfigToXML(XmlNode configsnode, XmlDocument xmldoc)
        {
            // Writes a Config element with the value as text and name, visible, system and tag
            // attributes; booleans come out as "True" or "False". The element is appended last, so
            // a failure adds nothing to the parent and is only logged.
            try
            {
                XmlElement lnode = xmldoc.CreateElement("Config");
                lnode.InnerText = Configvalue;
                XmlAttribute lname = xmldoc.CreateAttribute("name");
                lname.Value = Configname;
                lnode.Attributes.Append(lname);
                XmlAttribute lisvis = xmldoc.CreateAttribute("visible");
                lisvis.Value = Convert.ToString(isVisible);
                lnode.Attributes.Append(lisvis);
                XmlAttribute lissys = xmldoc.CreateAttribute("system");
                lissys.Value = Convert.ToString(IsSystem);
                lnode.Attributes.Append(lissys);
                XmlAttribute ltag = xmldoc.CreateAttribute("tag");
                ltag.Value = Convert.ToString(Tag);
                lnode.Attributes.Append(ltag);
                configsnode.AppendChild(lnode);
            }
            catch (Exception ex)
            {
                log.Error("Error building config as XML!", ex);
            }
        }

        public void logMe()
        {
            log.Debug($"Config {Configname}: {Configvalue} (System={bIsSystem}, visible={isVisible}, tag={Tag})");

        }
    }

    /// <summary>
    /// list of configuartions in a all application configs
    /// </summary>
    public class LPConfigs : ArrayList
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LPConfigs() : base()
        { }

        /// <summary>
        /// get an LPConfig by its index (internal usage)
        /// </summary>
        public new LPConfig this[int index]
        {
            get
            {
                // The as-cast gives null for an element that is not an LPConfig.
                return base[index] as LPConfig;
            }
            set
            {
                base[index] = value;
            }
        }

        /// <summary>
        /// get an LPConfig by its name
        /// </summary>
        public LPConfig this[string confname]
        {
            get
            {
                LPConfig cf;
                // First config with exactly this name (case-sensitive), or null.
                // readConfigsFromProjectXML accepts duplicate names, and later duplicates cannot
                // be reached by name.
                for (int i = 0; i < this.Count; i++)
                {
                    cf = this[i];
                    if (cf.Configname == confname) return cf;
                }
                return null;
            }
            set
            {
                // Replaces every config with this name; nothing is added when none matches.
                for (int i = 0; i < this.Count; i++)
                    if (this[i].Configname == confname) this[i] = value;
            }
        }

        public int readConfigsFromProjectXML(XmlNode basenode)
        {
            // Returns 0 when the Configs element is absent or empty; only an exception gives 3080.
            // The list is cleared first, so after any call it holds only what this node contained.
            int res = 0;
            try
            {
                this.Clear();
                XmlNode confignode = basenode.SelectSingleNode("Configs");
                if (confignode != null)
                {
                    if (confignode.ChildNodes != null)
                    {
                        int no = 0;
                        foreach (XmlNode node in confignode.ChildNodes)
                        {
                            // Only Config children are read. Any other child, including a comment
                            // node named #comment, is logged as a warning and skipped.
                            if (node.Name == "Config")
                            {
                                // no counts only Config elements and supplies the fallback name.
                                no++;
                                string name, value;
                                name = "";
                                // These are the values used when an attribute is missing, so a
                                // Config without a visible attribute loads as not visible, unlike
                                // LPConfig's own default of true.
                                bool bvis = false;
                                bool bsys = false;
                                int itag = 0;

                                value = node.InnerText;
                                if (node.Attributes != null)
                                {
                                    foreach (XmlAttribute a in node.Attributes)
                                    {
                                        if (a.Name == "name") name = a.InnerText;
                                        // visible is true unless SWUtil.isStrNo accepts the text,
                                        // while system is true only when isStrYes accepts it. An
                                        // unrecognised word therefore makes a config visible but
                                        // not system.
                                        if (a.Name == "visible") bvis = !SWUtil.isStrNo(a.InnerText);
                                        if (a.Name == "system") bsys = SWUtil.isStrYes(a.InnerText);
                                        // 0 is passed as the fallback for tag text that does not
                                        // convert.
                                        if (a.Name == "tag") itag = SWUtil.strToIntDef(a.InnerText, 0);
                                    }
                                }

                                // Unnamed configs get a positional name: the third Config element
                                // with no name becomes "Config3".
                                if (name == "") name = "Config" + no;

                                LPConfig lkvp = new LPConfig(this);
                                lkvp.Configname = name;
                                lkvp.Configvalue = value;
                                lkvp.isVisible = bvis;
                                lkvp.IsSystem = bsys;
                                lkvp.Tag = itag;
                                this.Add(lkvp);
                            }
                            else log.Warn("unexpected node " + node.Name + " in Configs will be ignored.");
                        }
                    }
                    else log.Debug("No config nodes in Configs");
                }
                else log.Debug("No Configs to read");
            }
            catch (Exception ex)
            {
                log.Error("Error reading Configs", ex);
                res = 3080;
            }

            return res;
        }




    }

    /// <summary>
    /// message and code from loading project
    /// </summary>
    public class ProjectInfoMessage
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Code stays 3999 until it is set.
        /// </summary>
        private int _code = 3999;
        private string _msg;
        private string _projectname;

        public int Code { get => _code; set => _code = value; }
        public string Projectname { get => _projectname; set => _projectname = value; }
        public string Msg { get => _msg; set => _msg = value; }


        public void LogMe(int idx)
        {
            // idx only labels the line.
            log.Debug($"{idx} - Project {Projectname} returns {Code}: {Msg}");
        }
    }

}
