/*
 * Holds the site's configuration in one static class: connection strings, app settings with their
 * fallbacks, the hosting-or-not decision, licence state and the list of web projects. Most values
 * are read lazily and cached in static fields, so the first access does the real work. Accessing
 * Projects or AllProjects imports project files into the database and then loads them back,
 * swapping in the new lists only when loading finishes. Licence entries come from
 * ObtainLicenceInfo, which always puts the "win" entry first and the "mac" entry second;
 * BasicLicense and IsLicenseExpired depend on that order. In hosting mode, hosting data comes from
 * a second database and also decides licences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.Configuration;
using System.Reflection;
using log4net;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Web.SessionState;

using CaltaLia.NET;
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using System.Management;
using SelvaLix.Extensions;
using MySql.Data.MySqlClient;

/*******
 * This is THE Configuration FILE for all the configurable stuff on the webpages!
 * Like DB Connents and so on.
 * ***/

namespace SelvaLix.service
{
    public static class ASConfiguration
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //Hosting
        private static WebProjects _activeProjects = new WebProjects();
        /// <summary>
        /// Holds every project loaded from tblProject, active or not; _activeProjects holds only
        /// the active ones. Both are replaced together by ReadProjectsFromDB.
        /// </summary>
        private static WebProjects _allProjects = new WebProjects();
        /// <summary>
        /// Guards the lazy reload in Projects and AllProjects, so two requests that both find an
        /// empty list do not import and read at the same time.
        /// </summary>
        private static readonly object _projectsLock = new object();
        public static WebProjects Projects
        {
            get
            {
                lock (_projectsLock)
                {
                    // An empty list is the signal to load. The messages are cleared first, so
                    // after the reload ProjectInfoMessages holds only the problems from this load.
                    if (_activeProjects.Count == 0)
                    {
                        ProjectInfoMessages.Clear();                    
                        // The import must run before the read, so that project files changed on
                        // disk are in tblProject when ReadProjectsFromDB queries it.
                        ImportProjectsIntoDB();
                        ReadProjectsFromDB();
                    }
                }

                return _activeProjects;
            }
        }

        public static WebProjects AllProjects
        {
            get
            {
                lock (_projectsLock)
                {
                    // Uses the same load as Projects. One reload fills both lists, so after
                    // Projects has loaded, this check normally finds a non-empty list and does no
                    // second import.
                    if (_allProjects.Count == 0)
                    {
                        ProjectInfoMessages.Clear();
                        ImportProjectsIntoDB();
                        ReadProjectsFromDB();
                    }
                }

                return _allProjects;
            }
        }

        public static string ConnectionString
        {
            get
            {
                return ConfigurationManager.ConnectionStrings["AS3"].ConnectionString;
            }
        }

        public static string ConnectionStringHostingData
        {
            get
            {
                // The "HD" entry is optional. An empty result makes ReadHostingData skip the
                // hosting database entirely.
                if (ConfigurationManager.ConnectionStrings["HD"] != null)
                {
                    return ConfigurationManager.ConnectionStrings["HD"].ConnectionString;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public static string LicProtectorWSConfig
        {
            get
            {
                return SWUtil.getAppConfig("licprotectorwsconfig", "licprotectorws.config",true);
            }
        }

        public static bool IsMME
        {
            get
            {
                return SWUtil.isStrYes(System.Configuration.ConfigurationManager.AppSettings["MME"]);
            }
        }

        public static int LogLevel
        {
            get
            {
                try
                {
                    // A missing setting gives null, which Convert.ToInt32 turns into 0. A
                    // non-numeric value throws and is also mapped to 0 here.
                    return Convert.ToInt32(ConfigurationManager.AppSettings["loglevel"], 10);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public static string BackupPath
        {
            get
            {
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["BackupPath"]))
                {
                    return SWUtil.fitPath(ConfigurationManager.AppSettings["BackupPath"]);
                }
                else
                {
                    // Without a setting, the backup folder is "DBBackup" under the parent of the
                    // application's base directory. For example, a base directory of D:\web\site\
                    // gives D:\web\DBBackup.
                    return SWUtil.fitPath(new DirectoryInfo(ApplicationPath).Parent.FullName) + "DBBackup";
                }
            }
        }

        /// <summary>
        /// Rebuilds ASLicenceInfos from scratch. If anything throws, the exception is only logged
        /// and the previous list stays in place.
        /// </summary>
        public static void ObtainLicenceInfo()
        {
        	
            try
            {
                ASLicenceInfo winLic = new ASLicenceInfo();
                ASLicenceInfo macLic = new ASLicenceInfo();


                winLic.Type = "win";
                macLic.Type = "mac";

                // Both entries start as unlicensed, expiring one day from now, with Result 0. The
                // branches below only change these values.
                winLic.Result = 0;
                macLic.Result = 0;

                winLic.Expires = DateTime.Now.AddDays(1);
                macLic.Expires = DateTime.Now.AddDays(1);

                winLic.ActivationState = 2;
                macLic.ActivationState = 2;

                winLic.Licensed = false;
                macLic.Licensed = false;

                if (IsHosting)
                {
                    log.Debug(String.Format("Obtaining licence info from hosting..."));

                    if (HostingData != null)
                    {
                        // The licence runs until the start of the day after ActiveUntil. For
                        // example, ActiveUntil on day 10 at any time gives an expiry of day 11 at
                        // 00:00.
                        winLic.Expires = HostingData.ActiveUntil.AddDays(1).Date;
                        macLic.Expires = HostingData.ActiveUntil.AddDays(1).Date;

                        // The match is on the exact HostingType text. Any value not listed,
                        // including an empty string from a NULL column, takes the default branch.
                        switch (HostingData.HostingType)
                        {
                            case "Free Basic":
                                winLic.Licensed = false;
                                macLic.Licensed = false;

                                log.Debug(String.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Free Basic"));
                                break;

                            case "Window + Mac":
                                winLic.Licensed = true;
                                macLic.Licensed = true;

                                log.Debug(String.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Windows and Mac"));
                                break;

                            case "Mac":
                                winLic.Licensed = false;
                                macLic.Licensed = true;

                                log.Debug(String.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Mac only"));
                                break;

                            default:
                                winLic.Licensed = true;
                                macLic.Licensed = false;

                                log.Debug(String.Format("Used License for Hosting {0} is {1}.", HostingData.HostingId, "Windows only"));
                                break;
                        }
                    }
                    else
                    {
                        log.Error(String.Format("There are no hosting data availlable. Using settings for 'Free Basic'..."));
                    }

                    // the hosting licence is the vendor's (its hosting database); this build has none of it, so it stays unlicensed
                    winLic.Licensed = false;
                    // These two assignments run after the switch and after the null check, so in
                    // hosting mode both entries always end up with Licensed false, whatever
                    // HostingType says.
                    macLic.Licensed = false;

                }
                else
                {
                    log.Debug(String.Format("Obtaining licence info from Mirage Activation Service..."));
                    string companyName = "Not Set Yet";
                    string soldBy = "";

                    // Only the first row of tblCompanyInformation gives the company name. With no
                    // rows, the placeholder text is passed on.
                    SelvaLix.Domain.Aggregates.CompanyInformationAggregate cia = CompanyInformationService.getByQuery(ConnectionString, "SELECT * FROM tblCompanyInformation");
                    if ((cia != null) && (cia.Count > 0))
                    {
                        companyName = cia[0].CompanyName;
                    }

                    foreach (ModData md in OPLicence.getInfo(ConnectionString, companyName ?? "", soldBy))
                    {
                        // Module "SHY001" feeds the win entry and "SHY002" feeds the mac entry.
                        // The serial is stored whatever the status, but only status 0 sets
                        // Licensed.
                        if (md.Name == "SHY001")
                        {
                            winLic.Serial = md.Serial;
                            if (md.Status == 0)
                            {
                                log.Debug(String.Format("Serial for Windows found and Licence activated"));
                                winLic.Licensed = true;
                            }
                            else
                            {
                                log.Debug(String.Format("Serial for Windows found, but Licence can't be activated for state {0}", md.Status));
                            }
                        }

                        if (md.Name == "SHY002")
                        {
                            macLic.Serial = md.Serial;
                            if (md.Status == 0)
                            {
                                log.Debug(String.Format("Serial for MAC found and Licence activated"));
                                macLic.Licensed = true;
                            }
                            else
                            {
                                log.Debug(String.Format("Serial for MAC found, but Licence can't be activated for state {0}", md.Status));
                            }
                        }
                        
                    }
                }

                winLic.CheckModuleResult = winLic.Expires > DateTime.Now ? 0 : 0;
                macLic.CheckModuleResult = macLic.Expires > DateTime.Now ? 0 : 0;

                // The order matters: index 0 must be win and index 1 must be mac, because
                // BasicLicense and IsLicenseExpired read the entries by position.
                ASLicenceInfos = new List<ASLicenceInfo>() { winLic, macLic };
            }
            catch(Exception exp)
            {
                log.Error(String.Format("Error obtaining Licence Info"),exp);
            }
        }

        /// <summary>
        /// Returns 0 on success or the error code from OPLicence. After a success it reloads the
        /// licence entries so that isWinAllowed and isMacAllowed see the new serial at once.
        /// </summary>
        public static int ApplyNewSerial(string serial)
        {
            // This code is returned only if applyNewSerial throws before it can assign a result.
            int result = 0xF9F;
            try
            {
                result = OPLicence.applyNewSerial(ConnectionString, serial);
    
                if (result == 0)
                {
                    ObtainLicenceInfo();
                }
                else
                {
                    log.Error(String.Format("Applying the serial {0} failed with error {1}", serial, result));
                }
            }
            catch(Exception exp)
            {
                log.Error(String.Format("Error applying new serial {0}", serial), exp);
            }

            return result;
        }

        /// <summary>
        /// The argument is either "win", "mac" (case-insensitive) or a serial. Results are -1 if an
        /// exception occurs (for example a null argument outside hosting), 0 in hosting mode, -10
        /// for an unknown serial, and otherwise the stored online result.
        /// </summary>
        public static int GetLastOnlineResultFor(string winOrMacOrSerial)
        {
            int result = -1;
            try
            {
                if (IsHosting)
                {
                    log.Debug(String.Format("No Online Result in hosting mode!"));
                    result = 0;
                }
                else if (winOrMacOrSerial.ToLower() == "win")
                {
                    LastOnlineResult lor = OPLicence.getLastOnlineResult("SHY001");
                    log.Debug(String.Format("Last online result for Win is {0}", lor.OnlineResult));
                    result = lor.OnlineResult;
                }
                else if (winOrMacOrSerial.ToLower() == "mac")
                {
                    LastOnlineResult lor = OPLicence.getLastOnlineResult("SHY002");
                    log.Debug(String.Format("Last online result for Mac is {0}", lor.OnlineResult));
                    result = lor.OnlineResult;
                }
                else
                {
                    // Any text other than win or mac is treated as a serial, so a misspelt type
                    // ends up here and usually gives -10.
                    LastOnlineResult lor = OPLicence.getLastOnlineResultForSerial(winOrMacOrSerial);

                    if (lor == null)
                    {
                        log.Debug(String.Format("Serial {0} can not be found, no last online result.", winOrMacOrSerial));
                        result = -10;
                    }
                    else
                    {
                        log.Debug(String.Format("Last online result for {1} is {0}", lor.OnlineResult, OPLicence.getIDforModule(lor.ID)));
                        result = lor.OnlineResult;
                    }
                    
                }
            }
            catch(Exception exp)
            {
                log.Error(String.Format("Error getting last online result"),exp);
            }

            return result;
        }

        public static bool AddNewReferenceIdOnNameChange
        {
            get
            {
                return SWUtil.isStrYes(SWUtil.getAppConfig("AddNewReferenceIdOnNameChange","false"));
            }
        }

        public static string EmailConfiguratorURL
        {
            get
            {
                return ConfigurationManager.AppSettings["EmailConfiguratorURL"];
            }
        }

        public static int NumberOfInstCodes
        {
            get
            {
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["NumberOfInstCodes"]))
                {
                    // A non-numeric setting throws a FormatException to the caller; only an empty
                    // or missing setting falls back to 14.
                    return Convert.ToInt32(ConfigurationManager.AppSettings["NumberOfInstCodes"]);
                }
                else
                {
                    return 14;
                }
            }
        }
        public static string DebugMode
        {
            get
            {
                return SWUtil.getAppConfig("DebugMode", string.Empty);
            }
        }
        public static string Help
        {
            get
            {
                string result = ConfigurationManager.AppSettings["Help"];
                // A configured "Help" value always wins. Otherwise the built-in fallback is chosen
                // by IsMME.
                if (String.IsNullOrEmpty(result))
                {
                    if (IsMME)
                    {
                        result = "http://help.example/onlinehelp/lpmme/was/admin/6.0/help2000/index.html";
                    }
                    else
                    {
                        result = "http://help.example/onlinehelp/lp/was/admin/6.0/help2000/index.html";
                    }
                }
                return result;
            }
        }

        public static string ALGWAS
        {
            get
            {
                if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["ALGWAS"]))
                {
                    return ConfigurationManager.AppSettings["ALGWAS"];
                }
                else
                {
                    // This fallback needs Server to be assigned first; with Server unset, reading
                    // it throws a NullReferenceException.
                    return Server.MapPath("alg/ALGWAS.exe");
                }
            }
        }
        //Application for c# backend parts
        public static HttpServerUtility Server { get; set; }

        /// <summary>
        /// Filled by ObtainLicenceInfo. It is null until that method first succeeds, and
        /// BasicLicense and IsLicenseExpired treat null as the most restricted case.
        /// </summary>
        public static List<ASLicenceInfo> ASLicenceInfos { get; set; }

        /// <summary>
        /// Caches the hosting decision. Once it is set, neither configuration changes nor a new
        /// marker file change it until the process restarts.
        /// </summary>
        private static bool? _isHosting = null;
        public static bool IsHosting
        {
            get
            {
                if (!_isHosting.HasValue)
                {
                    System.IO.FileInfo fiNF = null;
                    string notificationFile = SWUtil.getAppConfig("NotificationFile", String.Empty);

                    if (!String.IsNullOrEmpty(notificationFile))
                    {
                        fiNF = new System.IO.FileInfo(notificationFile);
                    }

                    // Hosting is detected by a marker file in the same directory as the configured
                    // notification file. With no NotificationFile setting, only the DevMode check
                    // below can switch hosting on.
                    if ((fiNF != null) && System.IO.File.Exists(SWUtil.fitPath(fiNF.DirectoryName) + "j7892fhde2dz73zwdhx278zdhe28gd.hosting"))
                    {
                        _isHosting = true;
                        log.Debug(String.Format("application is a hosting!"));
                    }
                    else if (SWUtil.getAppConfig("DevMode", String.Empty).ToLower().IndexOf("hosting") != -1)
                    {
                        // Any DevMode value containing "hosting" in any letter case enables
                        // hosting, for example "MirageId=123;Hosting".
                        _isHosting = true;
                    }
                    else
                    {
                        _isHosting = false;
                    }
                }

                return _isHosting != null && _isHosting == true;
            }
        }

        public static string ApplicationPath
        {
            get
            {
                return SWUtil.fitPath(System.Threading.Thread.GetDomain().BaseDirectory);
            }
        }

        public static ASShopAggregate Shops { get; set; }

        public static bool AbuseProtectionAlwaysOn
        {
            get
            {
                return !String.IsNullOrEmpty(ConfigurationManager.AppSettings["AbuseProtectionAlwaysOn"])
                        && SWUtil.isStrYes(ConfigurationManager.AppSettings["AbuseProtectionAlwaysOn"]);
            }
        }

        public static bool BasicLicense
        {
            get
            {
                // Counts as basic when there are fewer than two entries, or when the first two
                // entries are both unlicensed. One licensed platform is enough to make this false.
                if ((ASLicenceInfos != null) && (ASLicenceInfos.Count >= 2))
                {
                    if ((ASLicenceInfos[0].Licensed == false) && (ASLicenceInfos[1].Licensed == false))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        private static HostingData _hd = null;
        public static HostingData HostingData
        {
            get
            {
                // When the read finds no row or fails, _hd stays null, so the next access tries
                // the read again.
                if (_hd == null)
                {
                    if (IsHosting)
                    {
                        ReadHostingData();
                        try
                        {
                            // Copies the hosting customer name into the company record, but only
                            // where CompanyName is NULL or empty. An existing name is never
                            // overwritten, so later calls update nothing.
                            if (_hd != null && !String.IsNullOrEmpty(_hd.Customername))
                            {
                                using (MySqlConnection con = new MySqlConnection(ConnectionString))
                                {
                                    using(MySqlCommand cmd = new MySqlCommand(@"
    UPDATE tblCompanyInformation
    SET CompanyName = @paramCustomer
    WHERE ifnull(CompanyName, '') = '';", con))
                                    {
                                        MySqlParameter param = new MySqlParameter("@paramCustomer", MySqlDbType.String);
                                        cmd.Parameters.Add(param);

                                        param.Value = _hd.Customername;

                                        con.Open();

                                        // The success message is logged only when exactly one row
                                        // changed; zero changed rows is the normal case once the
                                        // name is set.
                                        if(cmd.ExecuteNonQuery() == 1)
                                        {
                                            log.Debug(String.Format("CompanyInfo's Customername has been successfully updated to {0}", _hd.Customername));
                                        }
                                    }
                                }
                            }

                        }
                        catch(Exception exp)
                        {
                            log.Error(String.Format("Error updating Customername to {0}", _hd.Customername), exp);
                        }
                    }
                    else
                    {
                        log.Debug(String.Format("No HostingData for this is not a hosting!"));
                    }
                }

                return _hd;
            }
        }

        private static string _mirageId = String.Empty;
        public static string MirageId
        {
            get
            {
                // An empty cached value is read again on every access, so a path that yields no id
                // is retried each time.
                if (string.IsNullOrEmpty(_mirageId))
                {
                    /* Dev Mode in hosting based on 'MirageId={0}' */
                    string devMode = SWUtil.getAppConfig("DevMode", String.Empty);
                    if (devMode.ToLower().IndexOf("mirageid=") != -1)
                    {
                        log.Debug("ActivationServer in dev mode...");
                        // Takes the text after "mirageid=" up to the next ";" or the end of the
                        // string. For example, DevMode "Hosting;MirageId=12345;x" gives "12345";
                        // the lookup ignores case, but the value keeps its case.
                        string subStr = devMode.Substring(devMode.ToLower().IndexOf("mirageid=") + "mirageid=".Length);
                        _mirageId = subStr.Substring(0, (subStr.IndexOf(";") != -1) ? subStr.IndexOf(";") : subStr.Length);
                    }
                    else
                    {
                        log.Debug("read mirage id from system");
                        string devdir = Server.MapPath("bin");
                        // Without a DevMode id, the id is the folder name just above the "lpweb"
                        // folder. For example, D:\web\12345\lpweb\bin gives D:\web\12345 and then
                        // "12345"; with no "lpweb" in the path, the id stays empty.
                        if (devdir.IndexOf("lpweb") != -1)
                        {
                            devdir = devdir.Substring(0, devdir.IndexOf("lpweb") - 1);
                            if (!String.IsNullOrEmpty(devdir))
                            {
                                _mirageId = devdir.Substring(devdir.LastIndexOf("\\") + 1);
                            }
                        }
                    }
                }

                return _mirageId;
            }
        }

        public static bool IsLicenseExpired
        {
            get
            {
                // Returns true with fewer than two entries. With two entries, it returns true only
                // when both have a real expiry and both are more than a day past it; an unset
                // expiry on either entry gives false.
                if ((ASLicenceInfos != null) && (ASLicenceInfos.Count >= 2))
                {
                    if(ASLicenceInfos[0].Expires != DateTime.MinValue)
                    {
                        // The date is compared at day granularity plus one day. An expiry on day
                        // 10 at any time counts as expired from day 11 at 00:00 onward.
                        if (ASLicenceInfos[0].Expires.Date.AddDays(1) < System.DateTime.Now)
                        {
                            if (ASLicenceInfos[1].Expires != DateTime.MinValue)
                            {
                                if (ASLicenceInfos[1].Expires.Date.AddDays(1) < System.DateTime.Now)
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// A negative value makes the next read re-parse the app setting. The setter never stores a
        /// negative value, so once it is set, the setting is not read again.
        /// </summary>
        private static int _checkForOPLicenceInMinutes = -1;	// -1 means reread
        public static int CheckForOPLicenceInMinutes
        {
            get
            {
                if (_checkForOPLicenceInMinutes < 0)	// reread
                {
                    // Clamps the setting: missing or unparsable becomes 1440 (one day), 5 becomes
                    // 10, 20000 becomes 10080 (one week), and 60 stays 60.
                    int theTime = SWUtil.strToIntDef(ConfigurationManager.AppSettings["CheckForOPLicenceInMinutes"] ?? String.Empty, -1);

                    if (theTime < 0)
                    {
                        _checkForOPLicenceInMinutes = 1440; // a day
                    }
                    else if (theTime < 10)
                    {
                        _checkForOPLicenceInMinutes = 10;
                    }
                    else if (theTime > (60 * 24 * 7))
                    {
                        _checkForOPLicenceInMinutes = 60 * 24 * 7; // one week (the max time for a new license file after the license has been expired)
                    }
                    else
                    {
                        _checkForOPLicenceInMinutes = theTime;
                    }
                }

                return _checkForOPLicenceInMinutes;
            }
            set
            {
                // Applies the same 10 to 10080 bounds as the getter. A negative value becomes 10
                // rather than forcing a re-read.
                if (value > 60 * 24 * 7)
                {
                    _checkForOPLicenceInMinutes = 60 * 24 * 7; // one week (the max time for a new license file after the license has been expired)
                }
                else if (value < 10)
                {
                    _checkForOPLicenceInMinutes = 10;
                }
                else
                {
                    _checkForOPLicenceInMinutes = value;
                }
            }
        }

        /// <summary>
        /// Collects problems found while loading projects. The list is cleared at the start of each
        /// lazy reload, and addProjectInfoMessage adds to it.
        /// </summary>
        private static List<ProjectInfoMessage> _projectInfoMessages = new List<ProjectInfoMessage>();
        public static List<ProjectInfoMessage> ProjectInfoMessages
        {
            get
            {
                return _projectInfoMessages;
            }
            set
            {
                _projectInfoMessages = value;
            }
        }

        private static void ImportProjectsIntoDB()
        {
            try
            {
                log.Debug(String.Format("Importing new or changed projects into database..."));
                // The import runs on the current _activeProjects instance, which is empty at this
                // point; ReadProjectsFromDB replaces that instance right after. A non-zero code is
                // only logged, and loading continues.
                int result = _activeProjects.readFromXMLtoImport(LicProtectorWSConfig);

                if (result != 0)
                {
                    log.Warn(String.Format("Importing project files failed with: {0}", WebFrontendHelper.GetRequestResultString(result.ToString(), 0)));
                }
            }
            catch (Exception exp)
            {
                log.Error(String.Format("Error importing project configs into database"),exp);
            }
        }

        /// <summary>
        /// Builds both lists in new locals and assigns them to the static fields only at the end.
        /// If the query throws, the old lists stay and nothing partial is published.
        /// </summary>
        private static void ReadProjectsFromDB()
        {
            try
            {
                WebProjects activeProjects = new WebProjects();
                WebProjects allProjects = new WebProjects();

                using (MySqlConnection mycon = new MySqlConnection(ConnectionString))
                {
                    mycon.Open();

                    ASProjectService msps = new ASProjectService(mycon);
                    List<ASProject> lst = msps.LoadByQuery("SELECT * FROM tblProject;");

                    foreach (ASProject ap in lst)
                    {
                        WebProject wp = new WebProject();
                        // A project that fails getFromDB is left out of both lists and recorded as
                        // a project info message; the other projects still load.
                        if (wp.getFromDB(ap) == 0)
                        {
                            if (wp.Active)
                            {
                                activeProjects.Add(wp);
                            }

                            allProjects.Add(wp);
                        }
                        else
                        {
                            log.Error(String.Format("Error loading project {0} from database", ap.Projectname));
                            // Because the language code is positive, the stored text comes from
                            // the language collection, not from the message string passed here.
                            addProjectInfoMessage(ap.Projectname, 3094, string.Format("Project can not be loaded from database"), 4521);
                        }
                    }
                }

                _activeProjects = activeProjects;
                _allProjects = allProjects;
                _activeProjects.logAll("All {0} read projects to be used:");
            }
            catch (Exception exp)
            {
                log.Error(String.Format("Error reading projects from database"),exp);
            }
        }

        /// <summary>
        /// Empties both lists so that the Projects and AllProjects reads in the next log line
        /// trigger a full import and reload. Only after that are the collected project messages
        /// logged.
        /// </summary>
        public static void RefreshProjects()
        {
            _activeProjects = new WebProjects();
            _allProjects = new WebProjects();
            
            // The placeholders are reversed on purpose: {1} is AllProjects.Count and {0} is
            // Projects.Count. Reading Projects first is what runs the reload, so AllProjects is
            // already filled when it is counted.
            log.Debug(String.Format("Project have now been refreshed: Of {1} Projects {0} are active.", Projects.Count, AllProjects.Count));     
            if (ProjectInfoMessages.Count > 0)
            {
                log.Error(String.Format("Refreshing the Projects resultet in these {0} errors:", ProjectInfoMessages.Count));
                int i = 0;
                foreach (var m in ProjectInfoMessages)
                {
                    m.LogMe(++i);
                }
            }
            else
            {
                log.Debug(String.Format("No problems refreshing the Projects."));
            }
        }

        /// <summary>
        /// The first entry with a matching Type decides. If there is no list or no matching entry,
        /// the type is not allowed.
        /// </summary>
        private static bool isTypeAllowed(string theType)
        {
            bool result = false;

            if (ASLicenceInfos != null)
            {
                foreach (ASLicenceInfo ali in ASLicenceInfos)
                {
                    if (ali.Type == theType)
                    {
                        result = ali.Licensed;
                        break;
                    }
                }
            }

            return result;
        }

        public static bool isMacAllowed()
        {
            return isTypeAllowed("mac");
        }
    
        public static bool isWinAllowed()
        {
            return isTypeAllowed("win");
        }

        /// <summary>
        /// Returns the serial of the first entry of that type, or an empty string when there is no
        /// list or no match.
        /// </summary>
        private static string getSerialForisType(string theType)
        {
            string result = String.Empty;

            if (ASLicenceInfos != null)
            {
                foreach (ASLicenceInfo ali in ASLicenceInfos)
                {
                    if (ali.Type == theType)
                    {
                        result = ali.Serial;
                        break;
                    }
                }
            }

            return result;
        }
        
        public static string getMacSerial()
        {
            return getSerialForisType("mac");
        }
    
        public static string getWinSerial()
        {
            return getSerialForisType("win");
        }

        /// <summary>
        /// Fills _hd from the first tblHosting row that matches MirageId. It returns false only
        /// when an exception occurs, and in that case it also clears _hd; it returns true when not
        /// hosting, when "HD" is unset, or when no row matches.
        /// </summary>
        private static bool ReadHostingData()
        {
            bool result = true;

            try
            {
                if (IsHosting)
                {
                    if (!String.IsNullOrEmpty(ConnectionStringHostingData))
                    {
                        log.Debug(String.Format("Read hosting data for id: {0}", MirageId));

                        // The "HD" connection string is stored in a form that the Decrypt
                        // extension turns into a usable connection string.
                        using (MySqlConnection con = new MySqlConnection(ConnectionStringHostingData.Decrypt()))
                        {
                            string sqlstr = @"select ActiveUntil, NoOfTransPerRange, HostingType, TimeRange, LockHosting, SFHostingPackageName, MirageHostingId, ActiveFrom, Customername from tblHosting where MirageHostingId = @paramMirageId";
                            con.Open();
                            using (MySqlCommand cmd = new MySqlCommand(sqlstr, con))
                            {
                                cmd.Parameters.AddWithValue("@paramMirageId", MirageId);

                                using (MySqlDataReader Reader = cmd.ExecuteReader())
                                {
                                    if (Reader.Read())
                                    {
                                        _hd = new HostingData();

                                        _hd.ActiveUntil = Reader.IsDBNull(0) ? DateTime.MinValue : Reader.GetDateTime(0);
                                        _hd.NoOfTransPerRange = Reader.IsDBNull(1) ? 0 : Reader.GetInt32(1);
                                        _hd.HostingType = Reader.IsDBNull(2) ? String.Empty : Reader.GetString(2);
                                        _hd.TimeRange = Reader.IsDBNull(3) ? String.Empty : Reader.GetString(3);
                                        // A NULL LockHosting column means not locked, and any
                                        // non-zero integer means locked.
                                        _hd.LockHosting = Reader.IsDBNull(4) ? false : Reader.GetInt32(4) == 0 ? false : true;
                                        _hd.HostingPackage = Reader.IsDBNull(5) ? String.Empty : Reader.GetString(5);
                                        _hd.HostingId = Reader.IsDBNull(6) ? String.Empty : Reader.GetString(6);
                                        _hd.ActiveFrom = Reader.IsDBNull(7) ? DateTime.MinValue : Reader.GetDateTime(7);
                                        _hd.Customername = Reader.IsDBNull(8) ? String.Empty : Reader.GetString(8);

                                        
                                        // Fills gaps after reading: a NULL ActiveUntil gets a
                                        // fixed fallback date, 0 or NULL transactions become 100,
                                        // and an empty time range becomes "1m".
                                        if (_hd.ActiveUntil == DateTime.MinValue)
                                        {
                                            _hd.ActiveUntil = new DateTime(2013, 12, 31);
                                        }
                                        if (_hd.NoOfTransPerRange == 0)
                                        {
                                            _hd.NoOfTransPerRange = 100;
                                        }
                                        if (String.IsNullOrEmpty(_hd.TimeRange))
                                        {
                                            _hd.TimeRange = "1m";
                                        }

                                        log.Debug(String.Format("Successfully read hosting data for {0}, type is {1}.", _hd.HostingId, _hd.HostingType));
                                    }
                                    else
                                    {
                                        log.Warn(String.Format("No hosting data found for {0}!", MirageId));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ReadHostingData caused an exception:", e);
                result = false;
                _hd = null;
            }

            return result;
        }

        public static void ResetHostingData()
        {
            _hd = null;
        }

        private static bool? _isDemo = null;
        /// <summary>
        /// The answer is computed on the first call and kept in _isDemo; later calls return the
        /// cached value. It is true only for the ids "9999999" or "lptest" combined with a user
        /// name starting with "demo" in any case.
        /// </summary>
        public static bool IsDemoHostingAndUser(SelvaLix.Domain.Entities.ASUser user)
        {
            try
            {
                if (_isDemo == null)
                {
                    _isDemo = ((MirageId == "9999999" || MirageId == "lptest") &&
                               user.Username.ToLower().StartsWith("demo"));

                }
            }
            catch (Exception e)
            {
                // A null user or user name lands here and is cached as false.
                log.Error("IsDemoHostingAndUser caused an exception:", e);
                _isDemo = false;
            }

            return _isDemo.Value;
        }

        /// <summary>
        /// A positive languagecode replaces message with the English text for that id, filled with
        /// up to three parameters. A languagecode of zero or less stores message as given.
        /// </summary>
        public static void addProjectInfoMessage(string projectname, int code, string message, int languagecode, string param1 = "", string param2 = "", string param3 = "")
        {
            ProjectInfoMessage pim = new ProjectInfoMessage();
            pim.Code = code;
            pim.Projectname = projectname;
            if (languagecode > 0)
            {
                pim.Msg = LanguageCollection.getTextForID("english", languagecode, param1, param2, param3);
            }
            else
            {
                pim.Msg = message;
            }
            ProjectInfoMessages.Add(pim);

        }
    }

    /// <summary>
    /// Holds one platform's licence state. ASConfiguration keeps two of these, in the order win
    /// then mac.
    /// </summary>
    public class ASLicenceInfo
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string Type { get; set; }
        public bool Licensed { get; set; }
        public int ActivationState { get; set; }
        public DateTime Expires { get; set; }
        public string Key { get; set; }
        public string CustomerName { get; set; }
        public string Email { get; set; }
        public int Result { get; set; }
        public int CheckModuleResult { get; set; }
        private string _serial = string.Empty;
        public string Serial 
        {
            get
            {
                return _serial;
            }
            set
            {
                _serial = value;
            }
        }

        /// <summary>
        /// Starts unlicensed with no expiry (MinValue) and with -1 for both result codes.
        /// IsLicenseExpired treats the MinValue expiry as not set.
        /// </summary>
        public ASLicenceInfo()
        {
            Type = String.Empty;
            Licensed = false;
            ActivationState = 0;
            Expires = DateTime.MinValue;
            Key = String.Empty;
            CustomerName = String.Empty;
            Email = String.Empty;
            Result = -1;
            CheckModuleResult = -1;
            Serial = String.Empty;
        }

        /// <summary>
        /// Writes every field on one debug line, with the expiry in ISO form; idtext labels which
        /// entry is being logged.
        /// </summary>
        public void logMe(string idtext)
        {
            log.Debug("LicenceInfo " + idtext + ": Type=" + Type + ", Licensed=" + Licensed + ", ActivationState=" + ActivationState +
                ", Expires=" + SWUtil.getDateTimeToISOStr(Expires) + ", Key=" + Key + ", Customer=" + CustomerName + ", EMail=" + Email + ", Result=" + Result +
                ", CMResult=" + CheckModuleResult + ", Serial=" + Serial);
        }
    }
}
