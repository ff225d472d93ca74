using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using SelvaLix.Domain.Aggregates;
using MySql.Data.MySqlClient;
using System.IO;
using CaltaLia.NET;
using SelvaLix.Domain.Entities;
using SelvaLix.Impl;
using System.Text.RegularExpressions;

namespace SelvaLix.service
{
    /// <summary>
    /// Project Definition.
    /// </summary>
    public class WebProject
    {
        #region IDispose
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static String LastBaseDir = string.Empty;
        #endregion

        #region ProjectMembers
        // project
        private String sProjectname = "";
        /// <summary>
        /// An unique identifier for this project. Used within the URL arguments as pId parameter.
        /// </summary>
        /// <value>unique identifier</value>
        public String Projectname
        {
            get { return sProjectname; }
            set { sProjectname = value; }
        }


        private String sProjectDescription = "";
        /// <summary>
        /// A description of this project.
        /// </summary>
        /// <value>description</value>
        public String ProjectDescription
        {
            get { return sProjectDescription; }
            set { sProjectDescription = value; }
        }


        // general web settings
        private bool bCheckActivationKeys = true; 
        /// <summary>
        /// Defines if the activation keys of the modules in a call should be checked.
        /// </summary>
        /// <value>bool which defines if this check should be done or not</value>
        public bool CheckActivationKeys
        {
            get { return bCheckActivationKeys; }
            set { bCheckActivationKeys = value; }
        }


        private int iNoOfAllowedKeyOccur = 1;
        /// <summary>
        /// Defines how often a key is allowed to occur (in TYPE ALG, TYPE ALG_VERIFY and TYPE ALG_SOLE).
        /// In most cases 1 is the best and greatest security here.
        /// </summary>
        /// <value>number which defines the value</value>
        public int NoOfAllowedKeyOccur
        {
            get { return iNoOfAllowedKeyOccur; }
            set { iNoOfAllowedKeyOccur = value; }
        }


        private int iNoOfAllowedInitOccur = 1;
        /// <summary>
        /// Defines how often a key is allowed to occur for a specfic init-string. 
        /// </summary>
        /// <value>number which defines the value</value>
        public int NoOfAllowedInitOccur
        {
            get { return iNoOfAllowedInitOccur; }
            set { iNoOfAllowedInitOccur = value; }
        }


        private bool bCheckEntries = true;
        /// <summary>
        /// Defines if the licence entries of the modules in a call should be checked. 
        /// </summary>
        /// <value>bool which defines if this check should be done or not</value>
        public bool CheckEntries
        {
            get { return bCheckEntries; }
            set { bCheckEntries = value; }
        }


        private bool bCheckInits = false;
        /// <summary>
        /// Defines if the init data of the modules in a call should be checked. 
        /// </summary>
        /// <value>bool which defines if this check should be done or not</value>
        public bool CheckInits
        {
            get { return bCheckInits; }
            set { bCheckInits = value; }
        }

        private int iMinIdenticalInstcodes = 2;
        /// <summary>
        /// Defines how many identical instcode types there should be minimum present in a call.
        /// </summary>
        /// <value>number, which defines how much identical instcodes should be find</value>
        public int MinIdenticalInstcodes
        {
            get { return iMinIdenticalInstcodes; }
            set { iMinIdenticalInstcodes = value; }
        }


        private bool bIgnoreLocalInstCodes = true;
        /// <summary>
        /// Defines if local systems getting the local computername and localhost and any local ip address (according to IInit40.dll).
        /// </summary>
        /// <value>bool which defines how to behave</value>
        public bool IgnoreLocalInstCodes
        {
            get { return bIgnoreLocalInstCodes; }
            set { bIgnoreLocalInstCodes = value; }
        }

        private int iNoOfAllowedEntryOccur = 1;
        /// <summary>
        /// Defines how often a license entry type is allowed to occur.
        /// </summary>
        /// <value>number which defines the value</value>
        public int NoOfAllowedEntryOccur
        {
            get { return iNoOfAllowedEntryOccur; }
            set { iNoOfAllowedEntryOccur = value; }
        }
        #endregion ProjectMembers

        #region ProjectMembersXMLAddOn
        
        private bool bEntryRequired = false;
        /// <summary>
        /// Defines if it is a must that a license entry type occurs in the call.
        /// </summary>
        /// <value>bool which defines if the license entry type is required or not</value>
        public bool EntryRequired
        {
            get { return bEntryRequired; }
            set { bEntryRequired = value; }
        }


        private bool bInitSystemIDRequired = false;
        /// <summary>
        /// Define if it is a must to have a init-entry in the call.
        /// </summary>
        /// <value>bool which defines this behaviour</value>
        public bool InitSystemIDRequired
        {
            get { return bInitSystemIDRequired; }
            set { bInitSystemIDRequired = value; }
        }


        private bool bActivationKeyRequired = false;
        /// <summary>
        /// Define if it is a must to have  a activation key entry in the call.
        /// </summary>
        /// <value>bool which defines this behaviour</value>
        public bool ActivationKeyRequired
        {
            get { return bActivationKeyRequired; }
            set { bActivationKeyRequired = value; }
        }


        private bool bAllowReactivation = false;
        /// <summary>
        /// Define if it is allowed to use ALG with the case of more used products instead of instcodes to reactivate someone.
        /// </summary>
        /// <value>bool which defines this behaviour</value>
        public bool AllowReactivation
        {
            get { return bAllowReactivation; }
            set { bAllowReactivation = value; }
        }


        private ArrayList alInstCodeTypes = new ArrayList();
        /// <summary>
        /// The default ArrayList containing the local InstanceCodes.
        /// The ArrayList contains values like Constants.INSTCODE_COMPUTERNAME, Constants.INSTCODE_GENERIC_HOST or Constants.INSTCODE_MAC
        /// </summary>
        public ArrayList InstCodeTypes { get { return alInstCodeTypes; } set { alInstCodeTypes = value; } }


        private ArrayList alCheckInstCodeTypes = new ArrayList();
        /// <summary>
        /// The ArrayList containing all InstanceCodes that were transmitted with the call.
        /// Suitable codes are: Constants.INSTCODE_COMPUTERNAME, Constants.INSTCODE_MAC and Constants.INSTCODE_USER_ID
        /// </summary>
        public ArrayList CheckInstCodeTypes { get { return alCheckInstCodeTypes; } set { alCheckInstCodeTypes = value; } }

        private int iCheckLicenceDays = 10;
        /// <summary>
        /// The default value for countdown process that starts if the last refresh of a licence was << (minus) this number of days up to today.
        /// </summary>
        /// <value>number of countdown set days</value>
        public int CheckLicenceDays
        {
            get { return iCheckLicenceDays; }
            set { iCheckLicenceDays = value; }
        }

        // keystorage
        private String sManufacturers = "";
        /// <summary>
        /// A String containing all the manufacturers known in this project.
        /// </summary>
        /// <value>manufacturer string</value>
        public String Manufacturers
        {
            get { return sManufacturers; }
            set { sManufacturers = value; }
        }

        #endregion ProjectMembersXMLAddOn

        #region ProjectMembersAddOn
        private int iTicketValidMinutes = 1440;
        /// <summary>
        /// Defines for how many minutes a ticket produced by CheckKeys is valid.
        /// </summary>
        /// <value>number of minutes set</value>
        public int TicketValidMinutes
        {
            get { return iTicketValidMinutes; }
            set { iTicketValidMinutes = value; }
        }
  
        #endregion ProjectMembersAddOn

        #region ProjectMembersMySQL

        private string sGeneratorPath = "";
        /// <summary>
        /// Defines where the directory can be found in which the license managers using references (dll, xml) are processed by the ALG (autolicgen.exe).
        /// </summary>
        /// <value>the full path to the ALG</value>
        public string GeneratorPath
        {
            get { return sGeneratorPath; }
            set { sGeneratorPath = value; }
        }

        private string sGeneratorApp = "AutoLicGenerator.exe";
        /// <summary>
        /// Defines the application name of the generator (default AutoLicGenerator.exe).
        /// </summary>
        public string GeneratorApp
        {
            get { return sGeneratorApp; }
            set { sGeneratorApp = value; }
        }

        private string sGeneratorConfig = "";
        /// <summary>
        /// Defines the name of the generator workflow configuration
        /// (if available)
        /// </summary>
        public string GeneratorConfig
        {
            get { return sGeneratorConfig; }
            set { sGeneratorConfig = value; }
        }

        private string sIsSerial = "";
        /// <summary>
        /// A String that should be viewed as array. Here all module ids of license managers can be specfied that can/should use
        /// serial-numbers for their activation (without the web form). The activation produces a ticket that is stored on the web service.
        /// </summary>
        /// <value>license manager ids</value>
        public string IsSerial
        {
            get { return sIsSerial; }
            set { sIsSerial = value; }
        }


        private bool bStoreKey = false;
        /// <summary>
        /// Defines whether created keys will be stored in the database or if they only used as result and forgotten.
        /// </summary>
        /// <value>bool which defines this behaviour</value>
        public bool StoreKey
        {
            get { return bStoreKey; }
            set { bStoreKey = value; }
        }


        private int iNumberOfKeysToDisplay = 1;
        /// <summary>
        /// Defines how many keys will be delivered by ALG if the call contains a license manager that is enabled at the web based activation.
        /// </summary>
        /// <value>number which defines the value</value>
        public int NumberOfKeysToDisplay
        {
            get { return iNumberOfKeysToDisplay; }
            set { iNumberOfKeysToDisplay = value; }
        }


        private int iNewWebActivationForModule = (int)AppConstants.eModuleActivation.DONE;
        /// <summary>
        /// Defines WHEN a modul/component/license manager requires an activation process. If it is set to NONE the module will require no activation,
        /// if it is set to REQUIRED the module will require an activation process, if the module is set to ACTIVATED the module is already activated,
        /// if it is set to ERRONEOUS an error has accoured during the activation process 
        /// (this status usually happens when the last key which should be stored for the license manager as described in NoOfAllowedKeyOccur has been used)
        /// </summary>
        /// <value> one of none, required, activated or erroneous   </value>
        public int NewWebActivationForModule
        {
            get { return iNewWebActivationForModule; }
            set { iNewWebActivationForModule = value; }
        }



        private bool bMultipleLVS = true;
        /// <summary>
        /// Defines if several configurations/settings are allowed for a specific user/seat/computer to have webbased activation.
        /// If set to false, if a key has been stored for a specific user/seat/computer maybe under "demoA", then it's not allowed to
        /// store any other keys (however the keys might be enabled for a different VPC/VSCode/Aspect (LMVirtualSetupConfiguration)
        /// overriding the inherited settings of the LMVirtualClient/Owner/Manufacturer/Project.
        /// </summary>
        /// <value>bool which will be defined</value>
        public bool MultipleLVS
        {
            get { return bMultipleLVS; }
            set { bMultipleLVS = value; }
        }


        private string sLvsDefaultName = "default"; // default
        /// <summary>
        /// Defines the default name to use if MultipleLVS is false and no setting name (e.g. 'defaultA')is specified by the caller.
        /// </summary>
        /// <value>the name</value>
        public string LvsDefaultName
        {
            get { return sLvsDefaultName; }
            set { sLvsDefaultName = value; }
        }



        private bool bLvsOverwriteServerChanges = false;
        /// <summary>
        /// A call to ALG may provides details for hardware and identifying a user with each call, 
        /// that are stored in the LVS table for the System and for the User account.
        /// If this Flag is set to true, initiated entries stored on the license server will be overwritten by 
        /// the new ones, on which basis the call for ALG was triggered, otherwise not.
        /// </summary>
        /// <value>bool to be defined</value>
        public bool LvsOverwriteServerChanges
        {
            get { return bLvsOverwriteServerChanges; }
            set { bLvsOverwriteServerChanges = value; }
        }


        private bool bAcceptCallWithoutValidTicket = false;
        /// <summary>
        /// For new approach - in connection with Changeable License Data -  this flag is set to false, in past installations set to true.
        /// If set to flase the call to ALG has to provide a valid ticket (that will be renewed with each call to ALG) previous coming from CheckKeys.
        /// If set to true that is not necessary to call ALG (but may be call from CheckKeys-interface)
        /// </summary>
        /// <value>bool to be defined</value>
        public bool AcceptCallWithoutValidTicket
        {
            get { return bAcceptCallWithoutValidTicket; }
            set { bAcceptCallWithoutValidTicket = value; }
        }


        private string sALGCallAllowedFrom = "";
        /// <summary>
        /// Defines from whcih IP or IP-count the calls to ALG might come from. If not defined - or empty - all IP are allowed.
        /// </summary>
        /// <value>a list of IP or ranges like e.g. "10.0.* 10.0.0.1"</value>
        public string ALGCallAllowedFrom
        {
            get { return sALGCallAllowedFrom; }
            set { sALGCallAllowedFrom = value; }
        }
        
        
        private int iCustomerInfoMapping = (int)CustomerData.eCustomerDataMapping.KEEPLAST;
        /// <summary>
        /// Defines how to behave and handle customer info data stored in a licence entry (only to be admitted through a xml licence).
        /// There are several options: <br></br> * CustomerData.LIC_CD_ALLWAYS    -  always use the newly coming values and overwrite the values so far. <br></br>          
        ///                               * CustomerData.LIC_CD_KEEP_ONLYFIRST -  always used the first filled customer info and refuse every other customer info values. <br></br>
        ///                               * CustomerData.LIC_CD_KEEP_ONLYLAST  -  always used the last filled customer info and overwrite in this case the former filled customer info data. <br></br>
        /// </summary>
        /// <value>one of the three possible options (see text above)</value>
        public int CustomerInfoMapping
        {
            get { return iCustomerInfoMapping; }
            set { iCustomerInfoMapping = value; }
        }


        private string sProjectPassword = "";
        // if no password is set for this project (and didn't use a fallback this property will be an empty string.
        private bool bUseDefaultProjectPassword = true;     // Flag, that no explicit PP should be used.
        /// <summary>
        /// For security reasons // Defines the key that will be used with the fallback (project password), if this
        /// field is not set (see ProjectPassword = null), the Projectname will be used as a fallback to store all
        /// projecttastic private data (as well as for uploading licence xml data if no className attribute
        /// (as provided by IInit40.dll, LMUGen) will be send.
        /// </summary>
        /// <value>the project password</value>
        public string ProjectPassword
        {
            get
            {
                string ret;
                if (!string.IsNullOrEmpty(sProjectPassword))
                {
                    ret = sProjectPassword;                     // Password property was assigned an explicit value
                    log.Debug("Using explicit set PP");
                }
                else
                {
                    ret = Projectname;                         // Fallback to projectname
                    log.Debug("Using implicit PP");
                }
                // fill up to 20 chars to ensure right - length - key!
                if (ret.Length < 20)
                {
                    ret += ("PROJECT_PASSWORD_FILLER_PLACEHOLDER".Substring(0, 20 - ret.Length));
                    log.Debug("Filling up used PP");
                }
                return ret;
            }
            set
            {
                // null or an empty string is used to indicate the Fallback
                bUseDefaultProjectPassword = string.IsNullOrEmpty(value);
                this.sProjectPassword = value;
            }
        }
        /// <summary>
        /// The Property 'ProjectPassword' calcs the password in case of not being explicitly defined. This allows
        /// for simplified handling during work, but disturbs en-/decoding with "full text search capability"
        /// (which is not supported by MySQL!). 
        /// eg. for Projectname 'Sample'
        ///           * if ProjectPassword == < empty >          || ProjectPassword == null  => Sample (filled up)   / ToStore: >< 
        ///           * if ProjectPassword == "Sampledefaultpw"  => Sampledefaultpw   / ToStore: Sampledefaultpw
        /// </summary>
        public string ProjectPasswordToStore { get => sProjectPassword; }

        /// <summary>
        /// For new databaseversion only to be used for no longer activate deprecated stuff like serials!
        /// </summary>
        public bool WindowsProject { get;  set; }
        public bool MACProject { get;  set; }
        public bool MACOnly { get { return MACProject && !WindowsProject; } }
        

        public bool IsPasswordSpecified
        {
            get {
                if ( string.IsNullOrEmpty(sProjectPassword).Equals(true) )
                {
                    return false;
                }
                else if ( ProjectPassword == Projectname + ( 20 > Projectname.Length
                        ? "PROJECT_PASSWORD_FILLER_PLACEHOLDER".Substring(0, 20 - Projectname.Length)
                        : string.Empty) )
                {
                    return false;
                }
                else
                {
                    return true;                        // yes we have a String explicitly assigned
                }
            }
        }

        public string sMainModuleID = "";
        /// <summary>
        /// The ID of the root/main project component like LVAdmin. The component with this ID is expected to be
        /// the container of the XML structure with all the logo,license models and module definitions.
        /// </summary>
        /// <value>ID of the root/main project component</value>
        public string MainModuleID
        {
            get { return sMainModuleID; }
            set { sMainModuleID = value; }
        }


        // xml-file
        public string projectConfigFile = ""; // path to project-configuration

        private ProjectXMLs projectXMLs = new ProjectXMLs();
        public ProjectXML MainProjectXML
        {
            get
            {
                // Returns the first file marked as main projectXML, all other are ignored!
                return this.projectXMLs.MainProject;
            }
        }

        public int NoOfProjectXML
        {
            get { return projectXMLs.Count; }
        }

        public ProjectXMLs ProjectXMLs
        {
            get { return projectXMLs; }
        }

        private int iNoOfErrsToActivateAbuse = 10;
        /// <summary>
        /// Default value to define how many call attempts are allowed before an abuse check e-mail will be sent for further monitoring.
        /// </summary>
        /// <value>number</value>
        public int NoOfErrsToActivateAbuse
        {
            get { return iNoOfErrsToActivateAbuse; }
            set { iNoOfErrsToActivateAbuse = value; }
        }


        // serial-number
        private int iSerialType = 0;
        /// <summary>
        /// Defines if called LPs (license managers) that are activated through serial are using serials in the format of columns of digits (1) or characters (2).
        /// </summary>
        /// <value>serial type</value>
        public int SerialType
        {
            get { return iSerialType; }
            set { iSerialType = value; }
        }

        private int iSerialLength = 10;
        /// <summary>
        /// Default number of columns or rows that serial activated license managers are using. (10 is 450.000.000 possible serials!)
        /// </summary>
        /// <value>serial length</value>
        public int SerialLength
        {
            get { return iSerialLength; }
            set { iSerialLength = value; }
        }

        private string sSerialDelimChar = "-";
        /// <summary>
        /// Default delimiter between columns.
        /// </summary>
        /// <value>the char</value>
        public string SerialDelimChar
        {
            get { return sSerialDelimChar; }
            set { sSerialDelimChar = value; }
        }


        private int iSerialDelimEvery = 0;
        /// <summary>
        /// Defines how many characters or digits a block consists.
        /// </summary>
        /// <value>Length of a block</value>
        public int SerialDelimEvery
        {
            get { return iSerialDelimEvery; }
            set { iSerialDelimEvery = value; }
        }

        private string sDefaultLicenceInfo = "";
        /// <summary>
        /// An info allowing for license managers activated by serial to provide some text info up to 255 chars, 
        /// like e.g. the number or version of the limited licence.
        /// </summary>
        /// <value>up to 255 chars</value>
        public string DefaultLicenceInfo
        {
            get { return sDefaultLicenceInfo; }
            set { sDefaultLicenceInfo = value; }
        }

        private int iExpiresAfterDay = 0;
        /// <summary>
        /// Global (for all serial activated license managers of this project) limitation date - the corresponding ALG is set to provide no license after this date.
        /// </summary>
        /// <value>the limitation date</value>
        public int ExpiresAfterDay
        {
            get { return iExpiresAfterDay; }
            set { iExpiresAfterDay = value; }
        }

        private string sDefaultMaxVersion = "";
        /// <summary>
        /// Default maximal allowed version for license managers of this project that are activated by serial.
        /// </summary>
        /// <value>up to 25 chars</value>
        public string DefaultMaxVersion
        {
            get { return sDefaultMaxVersion; }
            set { sDefaultMaxVersion = value; }
        }
        #endregion ProjectMembersMySQL

        #region ProjectMembersMiniAddOns

        /// <summary>
        /// Flag stored in project element in the configuration XML-File to determine
        /// the use of long liv keys with the new segmented project keys (i.e. easier user input).
        /// The default value is 'true', so any missing tag will cause integration of segmented pkeys.
        /// </summary>
        private bool bSimpleDeactivateMatching = true;

        public bool SimpleDeactivateMatching
        {
            get
            {
                return bSimpleDeactivateMatching;
            }
            set
            {
                bSimpleDeactivateMatching = value;
            }
        }

        /// <summary>
        /// Flag stored in project element in the configuration XML-File to determine
        /// the use of UseHostnameMatching (i.e. which activation id will be used)
        /// The default value is 'false', so any missing tag will cause use of Computer Name AND Hostname.
        /// </summary>
        private bool bUseHostnameMatching = false;

        public bool UseHostnameMatching
        {
            get
            {
                return bUseHostnameMatching;
            }
            set
            {
                bUseHostnameMatching = value;
            }
        }

        /// <summary>
        /// Get/set's the PKey Generator config (required by the AutolicXML-Generator for this project).
        /// </summary>
        /// <value>the name of the generators XML config file - using UTF8 encoding and with .xml as file extension</value>
        private string sConfigAutogeneratorFile = "";
        public string ConfigAutogeneratorFile
        {
            get { return this.sConfigAutogeneratorFile; }
            set { this.sConfigAutogeneratorFile = value; }
        }

        public string MyPath
        {
            // Returns the directory of the project config file.
            get { return System.IO.Path.GetDirectoryName(this.projectConfigFile); }
        }
        #endregion ProjectMembersMiniAddOns

        #region ProjectMembersChanges

        private PKeyGenConfAggregate _productList = null;
        /// <summary>
        /// List of LPs that require specific pkey handling (e.g. other length, number types), this list is saved in 
        /// DB table tblPKeyGenConf.
        /// </summary>
        /// <value>list of product configurations</value>
        public PKeyGenConfAggregate ProductList
        {
            get
            {
                return _productList != null ? _productList : _productList = new PKeyGenConfAggregate();
            }
        }

        #endregion ProjectMembersChanges

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        private bool _active = true;

        /// <summary>
        /// The primary key in the database.
        /// </summary>
        private int _idProject;

        public int idProject
        {
            get { return _idProject; }
            set { _idProject = value; }
        }


        #region NewMethods
        /// <summary>
        /// Determines the base directory of the hosting application.
        /// </summary>
        /// <returns>the base directory</returns>
        private string getBaseDir()
        {
            string baseDir = System.Web.Hosting.HostingEnvironment.MapPath("~/");
            if (baseDir == null)
            {
                baseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                if (LastBaseDir != baseDir)
                {
                    log.Warn(string.Format("Getting basedir of HostingEnvironment failed, now using alternative {0}...", baseDir));
                }
            }
            if (LastBaseDir != baseDir)
            {
                log.Debug(string.Format("Current BaseDir is {0}", baseDir));
                LastBaseDir = baseDir;
            }
            return baseDir;
        }

        public int readFromXMLNode(XmlNode item)
        {
            int ret = 0;

            try
            {
                XmlNode subnode;
                {
                    subnode = item.SelectSingleNode("ProjectID");
                    if (subnode != null)
                    {
                        Projectname = subnode.InnerText;
                    }
                    else
                    {
                        Projectname = "";
                    }

                    subnode = item.SelectSingleNode("ProjectDescription");
                    if (subnode != null)
                    {
                        ProjectDescription = subnode.InnerText;
                    }
                    else
                    {
                        ProjectDescription = "";
                    }

                    subnode = item.SelectSingleNode("CheckActivationKeys");
                    if (subnode != null)
                    {
                        CheckActivationKeys = CaltaLia.NET.SWUtil.isStrNo(subnode.InnerText).Equals(false);
                    }
                    else
                    {
                        CheckActivationKeys = true;
                    }

                    subnode = item.SelectSingleNode("NoOfAllowedKeyOccur");
                    if (subnode != null)
                    {
                        try
                        {
                            NoOfAllowedKeyOccur = System.Convert.ToInt16(subnode.InnerText);
                        }
                        catch
                        {
                            NoOfAllowedKeyOccur = 1;
                            log.Warn("Project " + Projectname + ": NoOfAllowedKeyOccur is no number. Ignoring...");
                        }
                    }
                    else
                    {
                        NoOfAllowedKeyOccur = 1;
                    }

                    subnode = item.SelectSingleNode("CheckEntries");
                    if (subnode != null)
                    {
                        CheckEntries = CaltaLia.NET.SWUtil.isStrNo(subnode.InnerText).Equals(false);
                    }
                    else
                    {
                        CheckEntries = true;
                    }

                    subnode = item.SelectSingleNode("CheckInits");
                    if (subnode != null)
                    {
                        CheckInits = CaltaLia.NET.SWUtil.isStrNo(subnode.InnerText).Equals(false);
                    }
                    else
                    {
                        CheckInits = false;
                    }

                    subnode = item.SelectSingleNode("EntryRequired");
                    if (subnode != null)
                    {
                        EntryRequired = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        EntryRequired = false;
                    }

                    subnode = item.SelectSingleNode("InitSystemIDRequired");
                    if (subnode != null)
                    {
                        InitSystemIDRequired = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        InitSystemIDRequired = false;
                    }

                    subnode = item.SelectSingleNode("ActivationKeyRequired");
                    if (subnode != null)
                    {
                        ActivationKeyRequired = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        ActivationKeyRequired = false;
                    }

                    subnode = item.SelectSingleNode("AllowReactivation");
                    if (subnode != null)
                    {
                        AllowReactivation = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        AllowReactivation = false;
                    }

                    subnode = item.SelectSingleNode("IgnoreLocalInstCodes");
                    if (subnode != null)
                    {
                        IgnoreLocalInstCodes = CaltaLia.NET.SWUtil.isStrNo(subnode.InnerText).Equals(false);
                    }
                    else
                    {
                        IgnoreLocalInstCodes = true;
                    }

                    subnode = item.SelectSingleNode("MinIdenticalInstcodes");
                    if (subnode != null)
                    {
                        try
                        {
                            MinIdenticalInstcodes = System.Convert.ToInt16(subnode.InnerText);
                        }
                        catch
                        {
                            MinIdenticalInstcodes = 2;
                            log.Warn("Project " + Projectname + ": MinIdenticalInstcodes is no number. Ignoring and using 2 ...");
                        }
                    }
                    else
                    {
                        subnode = item.SelectSingleNode("MinIdenticalInstCodes");
                        if (subnode != null)
                        {
                            try
                            {
                                MinIdenticalInstcodes = System.Convert.ToInt16(subnode.InnerText);
                            }
                            catch
                            {
                                MinIdenticalInstcodes = 2;
                                log.Warn("Project " + Projectname + ": MinIdenticalInstcodes is no number. Ignoring and using 2 ...");
                            }
                        }
                        else
                        {
                            MinIdenticalInstcodes = 2;
                        }
                    }

                    subnode = item.SelectSingleNode("NoOfAllowedEntryOccur");
                    if (subnode != null)
                    {
                        try
                        {
                            NoOfAllowedEntryOccur = System.Convert.ToInt16(subnode.InnerText);
                        }
                        catch
                        {
                            NoOfAllowedEntryOccur = 1;
                            log.Warn("Project " + Projectname + ": NoOfAllowedEntryOccur is no number. Ignoring...");
                        }
                    }
                    else
                    {
                        NoOfAllowedEntryOccur = 1;
                    }

                    subnode = item.SelectSingleNode("NoOfAllowedInitOccur");
                    if (subnode != null)
                    {
                        try
                        {
                            NoOfAllowedInitOccur = System.Convert.ToInt16(subnode.InnerText);
                        }
                        catch
                        {
                            NoOfAllowedInitOccur = 1;
                            log.Warn("Project " + Projectname + ": NoOfAllowedInitOccur is no number. Ignoring...");
                        }
                    }
                    else
                    {
                        NoOfAllowedInitOccur = 1;
                    }

                    subnode = item.SelectSingleNode("CheckLicenceDays");
                    if (subnode != null)
                    {
                        try
                        {
                            CheckLicenceDays = System.Convert.ToInt16(subnode.InnerText);
                        }
                        catch
                        {
                            CheckLicenceDays = 10;
                            log.Warn("Project " + Projectname + ": CheckLicenceDays is no number. Ignoring and set to 10...");
                        }
                    }
                    else
                    {
                        CheckLicenceDays = 10;
                    }

                    int z = 1;
                    alInstCodeTypes.Clear();
                    subnode = item.SelectSingleNode("InstCodeType" + z);
                    while (subnode != null)
                    {
                        int myIctype = CaltaLia.NET.SWUtil.strToIntDef(subnode.InnerText, -1);
                        if (myIctype >= 0)
                        {
                            alInstCodeTypes.Add(myIctype);
                        }
                        else
                        {
                            log.Warn(string.Format("Project {0}: InstCodeType {1} is not a valid number and will be ignored!", Projectname, z));
                        }
                        z++;
                        subnode = item.SelectSingleNode("InstCodeType" + z);
                    }

                    z = 1;
                    alCheckInstCodeTypes.Clear();
                    subnode = item.SelectSingleNode("CheckInstCodeType" + z);
                    while (subnode != null)
                    {
                        int myIctype = CaltaLia.NET.SWUtil.strToIntDef(subnode.InnerText, -1);
                        if (myIctype >= 0)
                        {
                            alCheckInstCodeTypes.Add(myIctype);
                        }
                        else
                        {
                            log.Warn(string.Format("Project {0}: CheckInstCodeType {1} is not a valid number and will be ignored!", Projectname, z));
                        }
                        z++;
                        subnode = item.SelectSingleNode("CheckInstCodeType" + z);
                    }

                    XmlNodeList list = item.SelectNodes("IsSerial");
                    IsSerial = "";
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (IsSerial != "")
                        {
                            IsSerial += ";";
                        }
                        IsSerial += list.Item(i).InnerText;
                    }

                    subnode = item.SelectSingleNode("StoreKey");
                    if (subnode != null)
                    {
                        StoreKey = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        StoreKey = false;
                    }

                    subnode = item.SelectSingleNode("NumberOfKeysToDisplay");
                    if (subnode != null)
                    {
                        try
                        {
                            NumberOfKeysToDisplay = System.Convert.ToInt32(subnode.InnerText);
                        }
                        catch
                        {
                            NumberOfKeysToDisplay = 1;
                            log.Warn("Project " + Projectname + ": NumberOfKeysToDisplay is no number. Using 1...");
                        }
                    }
                    else
                    {
                        NumberOfKeysToDisplay = 1;
                    }

                    subnode = item.SelectSingleNode("TicketValidMinutes");
                    if (subnode != null)
                    {
                        try
                        {
                            TicketValidMinutes = System.Convert.ToInt32(subnode.InnerText);
                        }
                        catch
                        {
                            TicketValidMinutes = 1440;
                            log.Warn("Project " + Projectname + ": TicketValidMinutes is no number. Using 1 day...");
                        }
                    }
                    else
                    {
                        TicketValidMinutes = 1440;
                    }

                    subnode = item.SelectSingleNode("NewWebActivationForModule");
                    if (subnode != null)
                    {
                        try
                        {
                            NewWebActivationForModule = System.Convert.ToInt16(subnode.InnerText);
                        }
                        catch
                        {
                            NewWebActivationForModule = (int)AppConstants.eModuleActivation.DONE;
                            if (subnode.InnerText.ToLower().Equals("none"))
                            {
                                NewWebActivationForModule = (int)AppConstants.eModuleActivation.NA;
                            }
                            if (subnode.InnerText.ToLower().Equals("required"))
                            {
                                NewWebActivationForModule = (int)AppConstants.eModuleActivation.REQ;
                            }
                            if (subnode.InnerText.ToLower().Equals("activated"))
                            {
                                NewWebActivationForModule = (int)AppConstants.eModuleActivation.DONE;
                            }
                            if (subnode.InnerText.ToLower().Equals("erroneous"))
                            {
                                NewWebActivationForModule = (int)AppConstants.eModuleActivation.ERR;
                            }
                        }
                    }
                    else
                    {
                        NewWebActivationForModule = (int)AppConstants.eModuleActivation.DONE;
                    }

                    subnode = item.SelectSingleNode("MultipleLVS");
                    if (subnode != null)
                    {
                        MultipleLVS = CaltaLia.NET.SWUtil.isStrNo(subnode.InnerText).Equals(false);
                    }
                    else
                    {
                        MultipleLVS = true;
                    }

                    subnode = item.SelectSingleNode("LvsDefaultName");
                    if (subnode != null)
                    {
                        LvsDefaultName = subnode.InnerText;
                        if (LvsDefaultName.Equals(""))
                        {
                            LvsDefaultName = "default";
                        }
                    }
                    else
                    {
                        LvsDefaultName = "default";
                    }

                    subnode = item.SelectSingleNode("LvsOverwriteServerChanges");
                    if (subnode != null)
                    {
                        LvsOverwriteServerChanges = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        LvsOverwriteServerChanges = false;
                    }

                    subnode = item.SelectSingleNode("AcceptCallWithoutValidTicket");     // replacement of acceptCallFrom's action
                    if (subnode != null)
                    {
                        AcceptCallWithoutValidTicket = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        AcceptCallWithoutValidTicket = false;
                    }

                    subnode = item.SelectSingleNode("ALGCallAllowedFrom");
                    if (subnode != null)
                    {
                        ALGCallAllowedFrom = subnode.InnerText;
                    }
                    else
                    {
                        ALGCallAllowedFrom = "";
                    }

                    subnode = item.SelectSingleNode("ProjectPassword");
                    if (subnode != null)
                    {
                        ProjectPassword = subnode.InnerText;
                    }
                    else
                    {
                        ProjectPassword = "";
                    }

                    subnode = item.SelectSingleNode("CustomerInfoMapping");
                    if (subnode != null)
                    {
                        if (subnode.InnerText.Trim().ToLower().Equals("last") || subnode.InnerText.Trim().Equals(((int)CustomerData.eCustomerDataMapping.KEEPLAST).ToString()))
                        {
                            CustomerInfoMapping = (int)CustomerData.eCustomerDataMapping.KEEPLAST;
                            log.Debug("Project " + Projectname + ": CustomerInfoMapping is set to ONLYLAST");
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("always") || subnode.InnerText.Trim().Equals(((int)CustomerData.eCustomerDataMapping.ALWAYS).ToString()))
                        {
                            CustomerInfoMapping = (int)CustomerData.eCustomerDataMapping.ALWAYS;
                            log.Debug("Project " + Projectname + ": CustomerInfoMapping is set to ALWAYS");
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("first") || subnode.InnerText.Trim().Equals(((int)CustomerData.eCustomerDataMapping.KEEPFIRST).ToString()))
                        {
                            CustomerInfoMapping = (int)CustomerData.eCustomerDataMapping.KEEPFIRST;
                            log.Debug("Project " + Projectname + ": CustomerInfoMapping is set to KEEPFIRST");
                        }
                        else
                        {
                            CustomerInfoMapping = (int)CustomerData.eCustomerDataMapping.KEEPLAST;
                            log.Warn("Project " + Projectname + ": CustomerInfoMapping '" + subnode.InnerText + "' is unknown! Using LAST.");
                        }
                    }
                    else
                    {
                        CustomerInfoMapping = (int)CustomerData.eCustomerDataMapping.KEEPLAST;
                        log.Debug("Project " + Projectname + ": CustomerInfoMapping is not set. Keep only LAST");
                    }

                    subnode = item.SelectSingleNode("NoOfErrsToActivateAbuse");
                    if (subnode != null)
                    {
                        try
                        {
                            NoOfErrsToActivateAbuse = System.Convert.ToInt32(subnode.InnerText);
                        }
                        catch
                        {
                            NoOfErrsToActivateAbuse = 10;
                            log.Warn("Project " + Projectname + ": NoOfErrsToActivateAbuse is no number. Using " + 10 + "...");
                        }
                    }
                    else
                    {
                        NoOfErrsToActivateAbuse = 10;
                    }

                    subnode = item.SelectSingleNode("SerialType");
                    if (subnode != null)
                    {
                        if (subnode.InnerText.Trim().ToLower().Equals("lp"))
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.LP; ;
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("digits"))
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.BIGDIG;
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("lowercase"))
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.LOWCHAR;
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("lowercasedigits"))
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.LOWCHAR_WITH_DIGITS;
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("uppercase"))
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.BIGCHAR;
                        }
                        else if (subnode.InnerText.Trim().ToLower().Equals("uppercasedigits"))
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.BIGCHAR_WITH_DIGITS;
                        }
                        else
                        {
                            SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.LP;
                            log.Warn("Project " + Projectname + ": SerialType '" + subnode.InnerText + "' is unknown! Using default LP.");
                        }
                    }
                    else
                    {
                        SerialType = (int)ProjectKeyGenConfig.PKeyGenConfig.LP;
                    }

                    subnode = item.SelectSingleNode("SerialLength");
                    if (subnode != null)
                    {
                        try
                        {
                            SerialLength = System.Convert.ToInt32(subnode.InnerText);
                        }
                        catch
                        {
                            SerialLength = 10;
                            log.Warn("Project " + Projectname + ": SerialLength is no number. Using 10...");
                        }
                    }
                    else
                    {
                        SerialLength = 10;
                    }

                    subnode = item.SelectSingleNode("SerialDelimChar");
                    if (subnode != null)
                    {
                        SerialDelimChar = subnode.InnerText;
                    }
                    else
                    {
                        SerialDelimChar = "-";
                    }

                    subnode = item.SelectSingleNode("SerialDelimEvery");
                    if (subnode != null)
                    {
                        try
                        {
                            SerialDelimEvery = System.Convert.ToInt32(subnode.InnerText);
                        }
                        catch
                        {
                            SerialDelimEvery = 0;
                            log.Warn("Project " + Projectname + ": SerialDelimEvery is no number. Using 0...");
                        }
                    }
                    else
                    {
                        SerialDelimEvery = 0;
                    }

                    subnode = item.SelectSingleNode("DefaultLicenceInfo");
                    if (subnode != null)
                    {
                        DefaultLicenceInfo = subnode.InnerText;
                    }
                    else
                    {
                        DefaultLicenceInfo = "";
                    }

                    subnode = item.SelectSingleNode("ExpiresAfterDay");
                    if (subnode != null)
                    {
                        try
                        {
                            ExpiresAfterDay = System.Convert.ToInt32(subnode.InnerText);
                        }
                        catch
                        {
                            ExpiresAfterDay = 0;
                            log.Warn("Project " + Projectname + ": ExpiresAfterDay is no number. Using 0...");
                        }
                    }
                    else
                    {
                        ExpiresAfterDay = 0;
                    }

                    subnode = item.SelectSingleNode("DefaultMaxVersion");
                    if (subnode != null)
                    {
                        DefaultMaxVersion = subnode.InnerText;
                    }
                    else
                    {
                        DefaultMaxVersion = "";
                    }

                    subnode = item.SelectSingleNode("GeneratorPath");       // check if the given path from the application's config file still exists on system
                    if (subnode != null)
                    {
                        string MyPath = subnode.InnerText;
                        if (Directory.Exists(MyPath))
                        {                                                                   // this is the configured absolute directory, ok
                            GeneratorPath = MyPath;
                        }
                        else
                        {                                                                   // try relative path to application installation
                            GeneratorPath = System.IO.Path.Combine(getBaseDir(), MyPath);
                            if (!Directory.Exists(GeneratorPath))
                            {
                                GeneratorPath = System.IO.Path.Combine(getBaseDir(), "alg");       // default path to ALG
                            }
                        }
                        log.Debug("Project " + Projectname + ": Now using GeneratorPath " + GeneratorPath);
                    }
                    else
                    {
                        GeneratorPath = System.IO.Path.Combine(getBaseDir(), "alg");           // default path to ALG
                    }

                    subnode = item.SelectSingleNode("GeneratorApp");
                    if (subnode != null)
                    {
                        GeneratorApp = subnode.InnerText;
                    }
                    else
                    {
                        GeneratorApp = "AutoLicGenerator.exe";
                    }

                    subnode = item.SelectSingleNode("GeneratorConfig");
                    if (subnode != null)
                    {
                        GeneratorConfig = subnode.InnerText;
                    }
                    else
                    {
                        GeneratorConfig = "";
                    }

                    ConfigAutogeneratorFile = "";
                    if (!string.IsNullOrEmpty(GeneratorConfig))
                    {
                        if ( File.Exists(GeneratorConfig) )
                        {
                            ConfigAutogeneratorFile = GeneratorConfig;
                        }
                        else if ( File.Exists(System.IO.Path.Combine(MyPath, GeneratorConfig)) )
                        {
                            ConfigAutogeneratorFile = System.IO.Path.Combine(MyPath, GeneratorConfig);
                        }
                        else if ( File.Exists(System.IO.Path.Combine(getBaseDir(),"alg",GeneratorConfig)) )
                        {
                            ConfigAutogeneratorFile = System.IO.Path.Combine(getBaseDir(),"alg",GeneratorConfig);
                        }
                    }
                    if (string.IsNullOrEmpty(ConfigAutogeneratorFile))
                    {       // determine alg config from projectname (default new version)
                        string configFilename = "config-workflow-" + Projectname.Trim() + ".xml";
                        if (File.Exists(System.IO.Path.Combine(MyPath, configFilename)))
                        {
                            ConfigAutogeneratorFile = System.IO.Path.Combine(MyPath, configFilename);
                        }
                        else if (File.Exists(System.IO.Path.Combine(GeneratorPath, configFilename)))
                        {
                            ConfigAutogeneratorFile = System.IO.Path.Combine(GeneratorPath, configFilename);
                        }
                        else
                        {       // determine the deprecated (10 years lifetime) version via projectname
                            configFilename = "config-autogenerator-" + Projectname.Trim() + ".xml";

                            if (File.Exists(System.IO.Path.Combine(MyPath, configFilename)))
                            {
                                ConfigAutogeneratorFile = System.IO.Path.Combine(MyPath, configFilename);
                            }
                            else if (File.Exists(System.IO.Path.Combine(GeneratorPath, configFilename)))
                            {
                                ConfigAutogeneratorFile = System.IO.Path.Combine(GeneratorPath, configFilename);
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(ConfigAutogeneratorFile))
                    {
                        log.Error(string.Format("For project {0} a ConfigAutogeneratorFile can not be found!", Projectname));
                        ret = 3002;

                        ASConfiguration.addProjectInfoMessage(Projectname, 3103, 
                            string.Format($"Workflow File can not be found"),
                            (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFWORKFLOWNOTEXISTS, "", "", "");
                    }
                    else                                                                //  ok reading workflow file
                    {
                        log.Debug(string.Format("For project {0} the ConfigAutogeneratorFile {1} is used.", Projectname, ConfigAutogeneratorFile));
                        ret = readProjectXMLandConfig(ConfigAutogeneratorFile);
                    }


                    subnode = item.SelectSingleNode("WindowsProject");
                    if (subnode != null)
                    {
                        WindowsProject = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        WindowsProject = true;
                    }

                    subnode = item.SelectSingleNode("MACProject");
                    if (subnode != null)
                    {
                        MACProject = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else    // default if not explicit set: if a pw is specified then it's a MAC project
                    {
                        MACProject = IsPasswordSpecified;
                    }

                    subnode = item.SelectSingleNode("SimpleDeactivateMatching");
                    if (subnode != null)
                    {
                        SimpleDeactivateMatching = CaltaLia.NET.SWUtil.isStrNo(subnode.InnerText).Equals(false);
                    }
                    else
                    {
                        SimpleDeactivateMatching = true;
                    }

                    subnode = item.SelectSingleNode("UseHostnameMatching");
                    if (subnode != null)
                    {
                        UseHostnameMatching = CaltaLia.NET.SWUtil.isStrYes(subnode.InnerText);
                    }
                    else
                    {
                        UseHostnameMatching = false;
                    }
                }

                if ( ret == (int)InitCodeTypes.eClientErrorCode.NONE)
                {
                    ret = checkData();      // final check of necessary data
                }

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Project {0}: readFromNodeList in config failed", Projectname), ex);
                ret = 3002;

                ASConfiguration.addProjectInfoMessage(Projectname, 3002,
                    string.Format($"Unexpected Error reading the Project Definition"),
                    (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFUNEXPECTEDERROR, "", "", "");
            }

            return ret;
        }

        /// <summary>
        /// reads the project-xml and the the filled ALG config
        /// </summary>
        /// <param name="configAutogeneratorFile">path to ALG config.</param>
        private int readProjectXMLandConfig(string configAutogeneratorFile)
        {
            int ret = 0;

            if ( System.IO.File.Exists(configAutogeneratorFile))
            {
                try
                {
                    XmlDocument myXmlDoc = new XmlDocument();       //instance of the XmlDocument class
                    myXmlDoc.Load(configAutogeneratorFile);         // read the Config

                    // browse all product nodes
                    XmlNodeList list = myXmlDoc.GetElementsByTagName("Product");
                    foreach (XmlNode node in list)
                    {
                        if (string.IsNullOrEmpty(SWUtil.ReadXMLNode(node, "ProductID", "")).Equals(false))
                        {
                            PKeyGenConf pkc = new PKeyGenConf();
                            pkc.SourceFile = configAutogeneratorFile;
                            pkc.ModuleID = SWUtil.ReadXMLNode(node, "ProductID", "") ?? string.Empty;

                            // get type & defaults - or explicit values
                            XmlNode nodeModule = node.SelectSingleNode("Modules/Module[ModuleNumber=\"" + pkc.ModuleID + "\"]");
                            if (nodeModule == null)
                            {
                                nodeModule = node.SelectSingleNode("Modules/Module[ModuleID=\"" + pkc.ModuleID + "\"]");
                            }
                            if (nodeModule != null)
                            {
                                pkc.KeyForModuleID = true;

                                // value flag
                                string valStr = SWUtil.ReadXMLNode(nodeModule, "Value", string.Empty);
                                if (!string.IsNullOrEmpty(valStr))
                                {
                                    if (SWUtil.isStringAnInteger(valStr))
                                    {           // an integer
                                        pkc.KeyWithValue = SWUtil.strToIntDef(valStr, 0);
                                    }
                                    else
                                    {           // true, false
                                        pkc.KeyWithValue = SWUtil.isStrYes(valStr) ? 1 : 0;     // set yes or no
                                    }
                                }
                                else
                                {
                                    pkc.KeyWithValue = -999;        // not defined
                                }

                                // demo flag
                                valStr = SWUtil.ReadXMLNode(nodeModule, "Demoversion", string.Empty);
                                if (string.IsNullOrEmpty(valStr))
                                {
                                    pkc.KeyWithDemo = -1;           // not defined
                                }
                                else
                                {
                                    pkc.KeyWithDemo = SWUtil.isStrYes(valStr) ? 1 : 0;     // set yes or no
                                }

                                // Abs-Lic flag
                                valStr = SWUtil.ReadXMLNode(nodeModule, "AbsoluteLics", string.Empty);
                                if (string.IsNullOrEmpty(valStr))
                                {
                                    pkc.KeyWithAbsValue = -1;           // not defined
                                }
                                else
                                {
                                    pkc.KeyWithAbsValue = SWUtil.isStrYes(valStr) ? 1 : 0;     // set yes or no
                                }

                                // Days value
                                valStr = SWUtil.ReadXMLNode(nodeModule, "Days", string.Empty);
                                if (string.IsNullOrEmpty(valStr))
                                {
                                    pkc.KeyWithDays = -1;               // not defined
                                }
                                else
                                {
                                    pkc.KeyWithDays = SWUtil.strToIntDef(valStr, 0);        // set Day - value
                                }

                                // Abs-Days flag
                                valStr = SWUtil.ReadXMLNode(nodeModule, "AbsoluteDays", string.Empty);
                                if (string.IsNullOrEmpty(valStr))
                                {
                                    pkc.KeyWithAbsDays = -1;           // not defined
                                }
                                else
                                {
                                    pkc.KeyWithAbsDays = SWUtil.isStrYes(valStr) ? 1 : 0;     // set yes or no
                                }

                                // Web Activation flag 
                                valStr = SWUtil.ReadXMLNode(nodeModule, "WebActivation", string.Empty);
                                if (string.IsNullOrEmpty(valStr))
                                {
                                    pkc.KeyWithWebActivation = -1;           // not defined
                                }
                                else
                                {
                                    // here an integer (or integer as String) or simple text ('done' or 'required') is accepted
                                    if (SWUtil.isStringAnInteger(valStr))
                                    {       // simple integer
                                        pkc.KeyWithWebActivation = SWUtil.strToIntDef(valStr, -1);
                                    }
                                    else
                                    {
                                        switch (valStr.Trim().ToLower())
                                        {
                                            case "done":                    // LicenceServerclient: done - yet activated - this is default
                                                pkc.KeyWithWebActivation = (int)AppConstants.eModuleActivation.DONE;
                                                break;
                                            case "required":                // required
                                                pkc.KeyWithWebActivation = (int)AppConstants.eModuleActivation.REQ;
                                                break;
                                            default:
                                                pkc.KeyWithWebActivation = (int)AppConstants.eModuleActivation.NA;
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                pkc.KeyForModuleID = false;
                            }

                            ProductList.Add(pkc);


                            // get ProjectXML file stored in workflow file
                            string projectXMLFile = SWUtil.ReadXMLNode(node, "ProjectFilename", "");
                            if (string.IsNullOrEmpty(projectXMLFile).Equals(false))
                            {
                                if ( File.Exists(projectXMLFile).Equals(false) )
                                {
                                    projectXMLFile = Path.Combine(Path.GetDirectoryName(configAutogeneratorFile), projectXMLFile);
                                }
                                if ( File.Exists(projectXMLFile))
                                {
                                    pkc.ProjectXMLFilename = projectXMLFile;

                                    ProjectXML projXML = projectXMLs.getProjectXMLbyFilepath(projectXMLFile);
                                    if (projXML == null)
                                    {       // read xml File first
                                        projXML = new ProjectXML();
                                        if (projXML.readFromXML(projectXMLFile, this.Projectname).Equals(0))
                                        {
                                            projectXMLs.Add(projXML);
                                        }
                                        else
                                        {
                                            log.Error(string.Format("Project {0}: Project XML {1} can not be read!", Projectname, projectXMLFile));
                                            projXML = null;
                                        }
                                    }
                                }
                                else
                                {
                                    log.Error(string.Format("Project {0}: ProjectXML file {1} does not exist.", Projectname, projectXMLFile));
                                    ret = 3002;

                                    ASConfiguration.addProjectInfoMessage(Projectname, 3069, 
                                        string.Format($"ProjectXML file does not exist"),
                                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFPROJECTXMLNOTEXISTS, "", "", "");
                                }
                            }
                            else
                            {
                                log.Error(string.Format("Project {0}: ProjectXML file is not set.", Projectname));
                                ret = 3002;

                                ASConfiguration.addProjectInfoMessage(Projectname, 3069, 
                                    string.Format($"ProjectXML file does not exist"),
                                    (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFPROJECTXMLNOTEXISTS, "", "", "");
                            }

                            if (pkc.KeyForModuleID)
                            {
                                ProjectXML myProjXML = this.ProjectXMLs.getProjectXMLbyFilepath(pkc.ProjectXMLFilename);
                                if ( myProjXML != null)
                                {
                                    if (myProjXML.findModule(pkc.ModuleID) == null)
                                    {
                                        log.Error(string.Format("In ProjectXML {0} there is no definition for Module {1}. "
                                            + "Therefore it is not possible to process a product with the same name {1}", myProjXML.SourceFile, pkc.ModuleID));
                                        ret = 3002;

                                        ASConfiguration.addProjectInfoMessage(Projectname, 3072, 
                                            string.Format("No Definition for Module {0} in ProjectXML", pkc.ModuleID),
                                            (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFNODETFORMODULEINXML, pkc.ModuleID, "", "");
                                    }

                                }
                                else
                                {
                                    log.Error(string.Format("Internal Error in Project {1}: ProjectXML for product {0} can not be found!?!", pkc.ModuleID,Projectname));
                                    ret = 3002;

                                    ASConfiguration.addProjectInfoMessage(Projectname, 3069, 
                                        string.Format($"ProjectXML can not be found"),
                                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFPROJECTXMLNOTEXISTS, "", "", "");
                                }
                            }

                        }
                        else
                        {
                            log.Warn(string.Format($"No ProductID set!"));
                        }


                    }  // end - each workflow product - entry

                }
                catch (Exception ex)
                {
                    log.Error(string.Format("Project {0}: Error reading Project XML and Config", Projectname), ex);
                    ret = 3002;

                    ASConfiguration.addProjectInfoMessage(Projectname, 3002,
                        string.Format($"Unexpected Error reading the Project Definition"),
                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFUNEXPECTEDERROR, "", "", "");
                }
                
            }
            else
            {
                log.Error(string.Format("Project {0}: Config file {1} does not exist.", Projectname, configAutogeneratorFile));
                ret = 3002;

                ASConfiguration.addProjectInfoMessage(Projectname, 3103, 
                    string.Format($"Workflow File can not be found"),
                    (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFWORKFLOWNOTEXISTS, "", "", "");
            }

            return ret;
        }

        /// <summary>
        /// check basic data for minimal content
        /// </summary>
        private int checkData()
        {
            int ret = 0;

            if (string.IsNullOrEmpty(Projectname))
            {
                ret = 3003;

                ASConfiguration.addProjectInfoMessage("", 3091, 
                    string.Format($"Invalid empty Projectname (Id) in file {string.Empty}"),
                    (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFEMPTYPROJECTNAME, string.Empty, "", "");
            }
            if (ret == 0)
            {
                if (NewWebActivationForModule < (int)AppConstants.eModuleActivation.NA || NewWebActivationForModule > (int)AppConstants.eModuleActivation.ERR)
                {
                    ret = 3002;
                    log.Error("NewWebActivationForModule has wrong state " + NewWebActivationForModule + ".");

                    ASConfiguration.addProjectInfoMessage(Projectname, 3093,
                        string.Format($"Invalid Web Activationstate {NewWebActivationForModule}"),
                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFINVALIDWEBACTIVATION, NewWebActivationForModule.ToString(), "", "");
                }
            }

            if (ret == 0)
            {
                if (Projectname.Length > 50)
                {
                    log.Error(string.Format("Projectname/ID {0} is too long. The limit is 50 characters.", Projectname));
                    ret = 3002;

                    ASConfiguration.addProjectInfoMessage(Projectname, 3092,
                        string.Format("Field {0} in the Project Definition is too long, max size is {1}.", "Projectname", 50),
                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFTOOLONGSETTING, "Projectname", "50", "");
                }
                if (ProjectDescription.Length > 255)
                {
                    log.Error(string.Format("Projectdescription '{0}' is too long. The limit is 255 characters.", ProjectDescription));
                    ret = 3002;

                    ASConfiguration.addProjectInfoMessage(Projectname, 3092,
                        string.Format("Field {0} in the Project Definition is too long, max size is {1}.", "ProjectDescription", 255),
                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFTOOLONGSETTING, "ProjectDescription", "255", "");
                }

                if (LvsDefaultName.Length > 255)
                {
                    log.Error(string.Format("LvsDefaultName '{0}' is too long. The limit is 255 characters.", LvsDefaultName));
                    ret = 3002;

                    ASConfiguration.addProjectInfoMessage(Projectname, 3092,
                        string.Format("Field {0} in the Project Definition is too long, max size is {1}.", "LvsDefaultName", 255),
                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFTOOLONGSETTING, "LvsDefaultName", "255", "");
                }
                if (ALGCallAllowedFrom.Length > 255)
                {
                    log.Error(string.Format("ALGCallAllowedFrom '{0}' is too long. The limit is 255 characters.", ALGCallAllowedFrom));
                    ret = 3002;

                    ASConfiguration.addProjectInfoMessage(Projectname, 3092,
                        string.Format("Field {0} in the Project Definition is too long, max size is {1}.", "ALGCallAllowedFrom", 255),
                        (int)InitCodeTypes.eClientErrorCode.CFGSERVERPROJECTDEFTOOLONGSETTING, "ALGCallAllowedFrom", "255", "");
                }

            }


            return ret;
        }

        public ProjectXML getProjectXML(int idxPLicence)
        {
            return projectXMLs.getProjectXMLwithDBId(idxPLicence);
        }

        /// <summary>
        /// Tries to find a workflow (e.g. 'config-autogenerator-sample.xml') with one and only one product (simple (old) style).
        /// If there is such a product and CreateCopyProtection key - Setting is yes and there is no Modules tag then it is processed here.
        /// </summary>
        public int doSimpleProduct(string configPath, string configFile, string moduleID, ref string PSK)
        {
            int returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALNOSIMPLEPRODUCT;
            XmlDocument myXmlDoc = new XmlDocument();

            PSK = "";

            if (System.IO.File.Exists(System.IO.Path.Combine(configPath, configFile)))
            {
                try
                {
                    myXmlDoc.Load(System.IO.Path.Combine(configPath, configFile));

                    // check if correct project
                    XmlNode nodeProduct = myXmlDoc.SelectSingleNode("Connector/Product[ProductID=\"" + moduleID + "\"]");

                    if (nodeProduct != null)
                    {
                        // check if is simple type
                        bool iscopyprotected = false;
                        XmlNode subnode = nodeProduct.SelectSingleNode("CreateCopyProtectionKey");
                        if (subnode != null)
                        {
                            iscopyprotected = SWUtil.isStrYes(subnode.InnerText);
                        }
                        if (iscopyprotected)
                        { // copy protected
                          // check if there is no Module tag
                            subnode = nodeProduct.SelectSingleNode("Modules");
                            if (subnode == null)
                            {           // no Modules tag - read project-xml filename and get PSK
                                subnode = nodeProduct.SelectSingleNode("ProjectFilename");
                                if (subnode != null)
                                {
                                    string projectFilename = subnode.InnerText;
                                    if (System.IO.File.Exists(System.IO.Path.Combine(configPath, projectFilename)))
                                    {
                                        XmlDocument myXmlDoc2 = new XmlDocument();
                                        try
                                        {
                                            myXmlDoc2.Load(System.IO.Path.Combine(configPath, projectFilename));
                                            XmlNode pskNode = myXmlDoc2.SelectSingleNode("LicenceProtector/Default/ProjectSecureKey");
                                            if (pskNode != null)
                                            {
                                                PSK = pskNode.InnerText.Trim();
                                                if (string.IsNullOrEmpty(PSK))
                                                {
                                                    log.Error("Error empty PSK in Project-XML " + System.IO.Path.Combine(configPath, projectFilename));
                                                    returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALINVALIDPSK;
                                                }
                                                else
                                                {
                                                    returnvalue = (int)InitCodeTypes.eClientErrorCode.NONE;       // ok
                                                }
                                            }
                                            else
                                            {
                                                log.Error("Error reading PSK from Project-XML " + System.IO.Path.Combine(configPath, projectFilename));
                                                returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALINVALIDPSK;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("Error reading Project-XML " + System.IO.Path.Combine(configPath, projectFilename), ex);
                                            returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALINVALIDPROJECTXML;
                                        }
                                    }
                                    else
                                    {
                                        log.Error("No Project-XML file " + System.IO.Path.Combine(configPath, projectFilename) + " can be found.");
                                        returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALMISSESPROJECTXML;
                                    }
                                }
                                else
                                {
                                    log.Error("No ProjectFilename in config " + System.IO.Path.Combine(configPath, configFile) + ".");
                                    returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALMISSESPROJECTXML;
                                }
                            }
                            else
                            {
                                log.Debug("There is a Modules-Tag in config " + System.IO.Path.Combine(configPath, configFile) + ", therefore no simple Product, needs ALG to process.");
                                returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALNOSIMPLEPRODUCT;
                            }

                        }
                        else
                        {
                            log.Debug("There is no or a denied CreateCopyProtectionKey-Tag in config " + System.IO.Path.Combine(configPath, configFile) + ", therefore no simple Product, needs ALG to process.");
                            returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALNOSIMPLEPRODUCT;
                        }

                    }
                    else
                    {
                        log.Error("ProductID(Module) " + moduleID + " can not be found in config " + System.IO.Path.Combine(configPath, configFile));
                        returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALWRONGMODULEID;
                    }

                }
                catch (Exception ex)
                {
                    log.Error("Error reading config " + System.IO.Path.Combine(configPath, configFile) + ".", ex);
                    returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALINVALIDCONFIG;
                    return returnvalue;
                }
            }
            else
            {
                log.Error("Config file " + System.IO.Path.Combine(configPath, configFile) + " can not be found to check for simple product.");
                returnvalue = (int)InitCodeTypes.eClientErrorCode.SERIALCONFIGNOTFOUND;
                return returnvalue;
            }
            return returnvalue;
        }


        /// <summary>
        /// Lists project configuration values to the log file. 
        /// </summary>
        public void logMe(int idx)
        {
            log.Debug(string.Format($"++++++++++++{idx}.) Content of {(Active ? "active" : "inactive")} Project {Projectname}:"));
            log.Debug("  ProjectDescription           = " + ProjectDescription);
            log.Debug("  CheckActivationKeys          = " + System.Convert.ToString(CheckActivationKeys));
            log.Debug("  NoOfAllowedKeyOccur          = " + System.Convert.ToString(iNoOfAllowedKeyOccur));
            log.Debug("  CheckEntries                 = " + System.Convert.ToString(CheckEntries));
            log.Debug("  NoOfAllowedEntryOccur        = " + System.Convert.ToString(iNoOfAllowedEntryOccur));
            log.Debug("  EntryRequired                = " + System.Convert.ToString(EntryRequired));
            log.Debug("  CheckInits                   = " + System.Convert.ToString(CheckInits));
            log.Debug("  NoOfAllowedInitOccur         = " + System.Convert.ToString(NoOfAllowedInitOccur));
            log.Debug("  InitSystemIDRequired         = " + System.Convert.ToString(InitSystemIDRequired));
            log.Debug("  ActivationKeyRequired        = " + System.Convert.ToString(ActivationKeyRequired));
            log.Debug("  AllowReactivation            = " + System.Convert.ToString(AllowReactivation));

            log.Debug("  MinIdenticalInstcodes        = " + System.Convert.ToString(MinIdenticalInstcodes));
            log.Debug("  IgnoreLocalInstCodes         = " + System.Convert.ToString(IgnoreLocalInstCodes));

            for (int i = 0; i < alCheckInstCodeTypes.Count; i++)
            {
                log.Debug("  CheckInstCodeType" + System.Convert.ToString(i) + "    = " + System.Convert.ToString(alCheckInstCodeTypes[i]));
            }

            log.Debug("  NewWebActivationForModule    = " + System.Convert.ToString(iNewWebActivationForModule));
            for (int i = 0; i < alInstCodeTypes.Count; i++)
            {
                log.Debug("  InstCodeType" + System.Convert.ToString(i) + "     = " + System.Convert.ToString(alInstCodeTypes[i]));
            }

            log.Debug("  GeneratorPath                = " + GeneratorPath);

            log.Debug("  GeneratorApp\t              = " + GeneratorApp);
            log.Debug("  GeneratorConfig              = " + GeneratorConfig);

            log.Debug("  IsSerial                     = " + IsSerial);
            log.Debug("  StoreKey                     = " + System.Convert.ToString(StoreKey));
            log.Debug("  NumberOfKeysToDisplay        = " + System.Convert.ToString(NumberOfKeysToDisplay));
            log.Debug("  NewWebActivationForModule    = " + System.Convert.ToString(NewWebActivationForModule));

            log.Debug("  TicketValidMinutes           = " + System.Convert.ToString(TicketValidMinutes));
            log.Debug("  CheckLicenceDays             = " + System.Convert.ToString(CheckLicenceDays));

            log.Debug("  MultipleLVS                  = " + System.Convert.ToString(MultipleLVS));
            log.Debug("  LvsDefaultName               = " + LvsDefaultName);

            log.Debug("  LvsOverwriteServerChanges    = " + System.Convert.ToString(LvsOverwriteServerChanges));
            log.Debug("  AcceptCallWithoutValidTicket = " + System.Convert.ToString(AcceptCallWithoutValidTicket));
            log.Debug("  ALGCallAllowedFrom           = " + ALGCallAllowedFrom);
            log.Debug("  ProjectPassword              = ********");
            log.Debug("  CustomerInfoMapping          = " + System.Convert.ToString(CustomerInfoMapping));
            log.Debug("  LvsOverwriteServerChanges    = " + System.Convert.ToString(LvsOverwriteServerChanges));

            // Additional debugging!
            log.Debug("  projectConfigFile            = " + projectConfigFile);
            log.Debug("  MainModuleID                 = " + MainModuleID);
            log.Debug("  NoOfErrsToActivateAbuse      = " + System.Convert.ToString(NoOfErrsToActivateAbuse));
            log.Debug("  SerialType                   = " + System.Convert.ToString(SerialType));
            log.Debug("  SerialLength                 = " + System.Convert.ToString(SerialLength));
            log.Debug("  SerialDelimChar              = " + SerialDelimChar);
            log.Debug("  SerialDelimEvery             = " + System.Convert.ToString(SerialDelimEvery));
            log.Debug("  DefaultLicenceInfo           = " + DefaultLicenceInfo);
            log.Debug("  ExpiresAfterDay              = " + System.Convert.ToString(ExpiresAfterDay));
            log.Debug("  DefaultMaxVersion            = " + DefaultMaxVersion);
            log.Debug("  WindowsProject               = " + System.Convert.ToString(WindowsProject));
            log.Debug("  MACProject                   = " + System.Convert.ToString(MACProject));
            log.Debug("  SimpleDeactivateMatching     = " + System.Convert.ToString(SimpleDeactivateMatching));
            log.Debug("  UseHostnameMatching          = " + System.Convert.ToString(UseHostnameMatching));

            log.Debug("  -   -   -   -   -   -   -");
            foreach (PKeyGenConf pkeygenconf in ProductList)
            {
                string projectXmlName = "";
                ProjectXML myProjXML = this.ProjectXMLs.getProjectXMLwithDBId(pkeygenconf.idxPLicence);
                if (myProjXML != null)
                {
                    projectXmlName = myProjXML.ProjectName;
                }
                else
                {
                    myProjXML = this.ProjectXMLs.getProjectXMLbyFilepath(pkeygenconf.ProjectXMLFilename);
                    if ( myProjXML != null)
                    {
                        projectXmlName = myProjXML.SourceFile;
                    }
                }
                pkeygenconf.logMe(Projectname, projectXmlName);
                log.Debug("***   ***   ***   ***");
            }
            int nr = 0;
            foreach (ProjectXML myxml in this.ProjectXMLs.AllProjectXML)
            {
                nr++;
                if (this.ProjectXMLs.AllProjectXML.Count > 0)
                {
                    myxml.logMe(Projectname, nr, this.ProjectXMLs.AllProjectXML.Count);
                }
            }
        }

        /// <summary>
        /// Tests the currently loaded project settings for common problems.
        /// </summary>
        public string testConfiguration(ref bool ok, ref bool warn)
        {
            string report = "Testing project '" + Projectname + "':\n";
            ok = true;
            warn = false;

            if (CheckActivationKeys.Equals(false))
            {
                report += "  Warning: CheckActivationKeys is off.";
                warn = true;
            }

            if (CheckEntries.Equals(false))
            {
                report += "  Warning: CheckEntries is off.";
                warn = true;
            }

            if (NoOfAllowedKeyOccur.Equals(0))
            {
                report += "  Warning: NoOfAllowedKeyOccur is 0.";
                warn = true;
            }

            if (NoOfAllowedEntryOccur.Equals(0))
            {
                report += "  Warning: NoOfAllowedEntryOccur is 0.";
                warn = true;
            }

            if (NoOfAllowedInitOccur.Equals(0))
            {
                report += "  Warning: NoOfAllowedInitOccur is 0.";
                warn = true;
            }

            if (NewWebActivationForModule.Equals((int)AppConstants.eModuleActivation.DONE).Equals(false))
            {
                report += "  Warning: NewWebActivationForModule is not set to default 'activated/done'.";
                warn = true;
            }

            if (TicketValidMinutes > 1440)
            {
                report += "  Warning: TicketValidMinutes is set to a large value (" + System.Convert.ToString(TicketValidMinutes) + " minutes).";
                warn = true;
            }

            if (TicketValidMinutes < 3)
            {
                report += "  Warning: TicketValidMinutes is set to a small value (" + System.Convert.ToString(TicketValidMinutes) + " minutes). This may be problematic in environments covering several timezones.";
                warn = true;
            }

            int count = 0;
            for (int i = 0; i < alInstCodeTypes.Count; i++)
            {
                if ((int)alInstCodeTypes[i] >= 0)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                report += ">>> No InstCodeTypes set. Set at least one type!";
                ok = false;
            }

            return report;
        }

        public int getCheckModuleDays(string module)
        {
            int days = (int)ALConstants.eModuleCheckDays.USE_DEFAULTVALUE;

            LPModule myMod = projectXMLs.MainProject != null ? projectXMLs.MainProject[module] : null;
            if (myMod != null)
            {
                days = myMod.CheckModuleDays;
            }
            if ((days <= (int)ALConstants.eModuleCheckDays.USE_DEFAULTVALUE).Equals(true))
            {
                days = this.CheckLicenceDays;
            }

            return days;
        }

        /// <summary>
        /// Compares the given IP to the IP masks configured in ALGCallAllowedFrom.
        /// </summary>
        /// <param name="ip">the IP address</param>
        /// <returns>if match</returns>
        public bool checkALGCallIP(string ip)
        {
            bool ret = false;

            String allowedIP = this.sALGCallAllowedFrom.Replace(",", " ");
            allowedIP = allowedIP.Replace(";", " ");
            allowedIP = allowedIP.Replace("  ", " ");

            String[] separators = new string[1];
            separators[0] = " ";

            String[] myIPs = allowedIP.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string myIP in myIPs)
            {
                Regex wmIPregex = new Regex("^" + myIP.Replace(".", "\\.").Replace("*", ".*") + "$",
                    RegexOptions.IgnoreCase);
                if (wmIPregex.IsMatch(ip))
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }


        //
        // comparable to 'storeProjectConfigtoDB'
        //
        /// <summary>
        /// Store projectdefinition in DataBase.
        /// </summary>
        /// <returns>operation successful or not</returns>
        public bool storeProjectConfig()
        {
            bool retVal = false;

            try
            {
                retVal = (0.Equals(LPXMLImport.saveWebProject(ASConfiguration.ConnectionString,this)));
            }
            catch (Exception ex)
            {
                log.Error($"Error storing Project {Projectname}",ex);
            }
            return retVal;
        }

        //
        // comparable to 'storeProjectConfig' - store project definition in configuration XML!
        //
        /// <summary>
        /// Writes out the configuration to the XML-File specified in projectConfigFile-variable.
        /// Existing information is overwritten.
        /// Supported data is: everthing except of ProjectID and ALGCallAllowedFrom.
        /// </summary>
        public bool storeProjectConfig_obsolete()
        {
            bool retVal = true;

            try
            {
                log.Debug("Store project " + Projectname + " in file: " + projectConfigFile);

                if (!string.IsNullOrEmpty(projectConfigFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(projectConfigFile);

                    // Select the project element
                    XmlNode projectnode = doc.SelectSingleNode("/Configuration/Project[ProjectID='" + Projectname + "']");

                    // No project element found
                    if (projectnode == null)
                        throw new Exception("The project id wasn't found in the specified file!");

                    WriteElement(doc, projectnode, "ProjectDescription", ProjectDescription);

                    // Store the password instead of the return value of the ProjectPassword-Property
                    WriteElement(doc, projectnode, "ProjectPassword", ProjectPasswordToStore);


                    //The following lines assume correctly formatted variables, because these
                    //variables can be set by the form only...


                    WriteElement(doc, projectnode, "CheckActivationKeys", CheckActivationKeys.ToString()); // KeySource

                    WriteElement(doc, projectnode, "StoreKey", StoreKey.ToString());  // idxPermanentALG

                    WriteElement(doc, projectnode, "NoOfAllowedKeyOccur", NoOfAllowedKeyOccur.ToString()); // idxKeyOccurType
                    WriteElement(doc, projectnode, "CheckEntries", CheckEntries.ToString());  // CheckEntries
                    WriteElement(doc, projectnode, "EntryRequired", EntryRequired.ToString());  // idxEntryRequired
                    WriteElement(doc, projectnode, "CheckInits", CheckInits.ToString());  // CheckInits
                    WriteElement(doc, projectnode, "InitSystemIDRequired", InitSystemIDRequired.ToString());  // idxInitRequired
                    WriteElement(doc, projectnode, "NoOfAllowedInitOccur", NoOfAllowedInitOccur.ToString()); // idxInitOccurType
                    WriteElement(doc, projectnode, "NoOfAllowedEntryOccur", NoOfAllowedEntryOccur.ToString()); // idxEntryOccurType

                    // alInstCodeType handling
                    for (int i = 0; i < ASConfiguration.NumberOfInstCodes; i++)
                    {
                        XmlNode remNode = projectnode.SelectSingleNode("InstCodeType" + (i + 1));
                        if (remNode != null)
                            projectnode.RemoveChild(remNode);
                    }

                    for (int i = 0; i < InstCodeTypes.Count; i++)
                    {
                        WriteElement(doc, projectnode, "InstCodeType" + (i + 1), InstCodeTypes[i].ToString());
                    }

                    WriteElement(doc, projectnode, "AllowReactivation", AllowReactivation.ToString()); //  new_deact_action

                    WriteElement(doc, projectnode, "MinIdenticalInstcodes", MinIdenticalInstcodes.ToString()); // idxICount	

                    for (int i = 0; i < ASConfiguration.NumberOfInstCodes; i++)
                    {
                        XmlNode remNode = projectnode.SelectSingleNode("CheckInstCodeType" + (i + 1));
                        if (remNode != null)
                            projectnode.RemoveChild(remNode);
                    }

                    for (int i = 0; i < CheckInstCodeTypes.Count; i++)
                    {
                        WriteElement(doc, projectnode, "CheckInstCodeType" + (i + 1), CheckInstCodeTypes[i].ToString());
                    }

                    WriteElement(doc, projectnode, "CheckLicenceDays", CheckLicenceDays.ToString()); // LpCheckIntv
                    WriteElement(doc, projectnode, "CustomerInfoMapping", CustomerInfoMapping.ToString()); // idxCIMapping
                    WriteElement(doc, projectnode, "MultipleLVS", MultipleLVS.ToString()); // flVarSettings
                    WriteElement(doc, projectnode, "NumberOfKeysToDisplay", NumberOfKeysToDisplay.ToString()); // KeyVarNumber
                    WriteElement(doc, projectnode, "LvsDefaultName", LvsDefaultName); // LvsDefaultName
                    WriteElement(doc, projectnode, "LvsOverwriteServerChanges", LvsOverwriteServerChanges.ToString()); // AtomWarnUseNewData

                    WriteElement(doc, projectnode, "GeneratorPath", GeneratorPath);
                    WriteElement(doc, projectnode, "GeneratorApp", GeneratorApp);
                    WriteElement(doc, projectnode, "GeneratorConfig", GeneratorConfig);
                    WriteElement(doc, projectnode, "TicketValidMinutes", TicketValidMinutes.ToString()); // ect

                    // older stuff

                    WriteElement(doc, projectnode, "IgnoreLocalInstCodes", IgnoreLocalInstCodes.ToString());
                    WriteElement(doc, projectnode, "InitSystemIDRequired", InitSystemIDRequired.ToString());
                    WriteElement(doc, projectnode, "ProjectPassword", ProjectPasswordToStore);          // new pp
                    WriteElement(doc, projectnode, "NoOfErrsToActivateAbuse", NoOfErrsToActivateAbuse.ToString());

                    // serial-stuff

                    if (SerialType == (int)ProjectKeyGenConfig.PKeyGenConfig.BIGDIG)
                    {
                        WriteElement(doc, projectnode, "SerialType", "digits");
                    }
                    else if (SerialType == (int)ProjectKeyGenConfig.PKeyGenConfig.LOWCHAR)
                    {
                        WriteElement(doc, projectnode, "SerialType", "lowercase");
                    }
                    else if (SerialType == (int)ProjectKeyGenConfig.PKeyGenConfig.LOWCHAR_WITH_DIGITS)
                    {
                        WriteElement(doc, projectnode, "SerialType", "lowercasedigits");
                    }
                    else if (SerialType == (int)ProjectKeyGenConfig.PKeyGenConfig.BIGCHAR)
                    {
                        WriteElement(doc, projectnode, "SerialType", "uppercase");
                    }
                    else if (SerialType == (int)ProjectKeyGenConfig.PKeyGenConfig.BIGCHAR_WITH_DIGITS)
                    {
                        WriteElement(doc, projectnode, "SerialType", "uppercasedigits");
                    }
                    else
                    {
                        WriteElement(doc, projectnode, "SerialType", "lp");
                    }

                    WriteElement(doc, projectnode, "SerialLength", SerialLength.ToString());
                    WriteElement(doc, projectnode, "SerialDelimChar", SerialDelimChar);
                    WriteElement(doc, projectnode, "SerialDelimEvery", SerialDelimEvery.ToString());
                    WriteElement(doc, projectnode, "DefaultLicenceInfo", DefaultLicenceInfo);
                    WriteElement(doc, projectnode, "ExpiresAfterDay", ExpiresAfterDay.ToString());
                    WriteElement(doc, projectnode, "DefaultMaxVersion", DefaultMaxVersion);

                    WriteElement(doc, projectnode, "WindowsProject", WindowsProject.ToString());
                    WriteElement(doc, projectnode, "MACProject", MACProject.ToString());

                    WriteElement(doc, projectnode, "SimpleDeactivateMatching", SimpleDeactivateMatching.ToString());     // for new segmented long -liv pkeys

                    WriteElement(doc, projectnode, "UseHostnameMatching", UseHostnameMatching.ToString());     // for options of new activation id

                    doc.Save(projectConfigFile);
                }
                else
                {
                    throw new Exception("No project config file was specified!");
                }
            }
            catch (Exception e)
            {
                log.Error("WebProject.storeProjectConfig caised an exception:", e);
                retVal = false;
            }

            return retVal;
        }
        /// <summary>
        /// Writes an element to the XML structure. If there is an element with the given name present, it will get
        /// overwritten, otherwise a new one will be created and appended to the last child of the parent element.
        /// </summary>
        /// <param name="doc">XML documents instance, the element should belong to</param>
        /// <param name="parent">parent the element should belong to</param>
        /// <param name="name">name of the element</param>
        /// <param name="value">value of the element</param>
        private void WriteElement(XmlDocument doc, XmlNode parent, string name, string value)
        {
            XmlNode node = parent.SelectSingleNode(name);
            
            // Create new element
            if (node == null)
            {
                node = doc.CreateNode(XmlNodeType.Element, name, string.Empty);
                parent.AppendChild(node);                
            }

            node.InnerText = value;
        }

        //
        // Actions
        //

        /// <summary>
        /// There are three types of xml types is possible to request for different actions handling.
        /// type 1: complete xml data of all licence managers & projectinfo & legalinfos & md5 value
        /// type 2: all the originating infos (plus concrete LVS data)
        /// type 3: all the originating infos (except LVS data)
        /// The projectpassword (fallback) is used to keep privat internal informations, 
        /// e.g. on upload new licence project files!
        /// </summary>
        /// <param name="xmlstring">containing the the complete/part of the project xml as string</param>
        public int getProjectXMLasString(int controlType, string pw, ref string xmlstring)
        {
            int ret = 0;
            xmlstring = "";
            if (projectXMLs.MainProject != null)
            {
                xmlstring = projectXMLs.MainProject.buildXMLstring(controlType,pw);
                if (string.IsNullOrEmpty(xmlstring))
                {
                    log.Error("Projectfile returns empty XML!");
                    ret = (int)InitCodeTypes.eClientErrorCode.LVSINVALIDPROJECTFILE;
                }
            }
            else
            {
                log.Error("Projectfile not instantiated!");
                ret = (int)InitCodeTypes.eClientErrorCode.LVSINVALIDPROJECTFILE;
            }

            return ret;
        }

        private ProjectXML getProjectXMLforProduct(string product)
        {
            ProjectXML retXml = null;

            PKeyGenConf pkc = ProductList.Find(x => x.ModuleID == product);
            if (pkc != null)
            {
                retXml = projectXMLs.getProjectXMLwithDBId(pkc.idxPLicence);
            }
            if ( retXml == null)
            {
                retXml = projectXMLs.MainProject;     // not found or explicit assigned use main file
            }

            return retXml;
        }

        public LPModule getModuleByIdOrName(string id)
        {
            LPModule retMod = null;

            ProjectXML myXml = getProjectXMLforProduct(id);
            if (myXml != null)
            {
                foreach (LPModule myMod in myXml)
                {
                    if (myMod.ModuleID == id || myMod.ModuleName == id)
                    {
                        retMod = myMod;
                        break;
                    }
                }
            }

            return retMod;
        }

        public string getModuleIDsByPartOfIdOrName(string part)
        {
            string retStr = string.Empty;

            if (MainProjectXML != null)
            {
                foreach (LPModule myMod in MainProjectXML)
                {
                    if ((myMod.ModuleID.ToLower().IndexOf(part.ToLower()) != -1) ||
                        (myMod.ModuleName.ToLower().IndexOf(part.ToLower()) != -1))
                    {
                        retStr += string.IsNullOrEmpty(retStr) ? myMod.ModuleID : ", " + myMod.ModuleID;
                    }
                }
            }

            return retStr;
        }

        /// <summary>
        /// Retrieve project information from the DB. Fills the projectmembers.
        /// </summary>
        /// <returns>error(s) found</returns>
        public int getFromDB(ASProject asproject)
        {
            int ret = 3998;

            try
            {
                Projectname = asproject.Projectname ?? string.Empty;
                ProjectDescription = asproject.Projectdesc ?? string.Empty;
                CheckActivationKeys = asproject.CheckActivationKeys;
                NoOfAllowedKeyOccur = asproject.NoOfAllowedKeyOccur;
                CheckEntries = asproject.CheckEntries;
                CheckInits = asproject.CheckInits;
                EntryRequired = asproject.EntryRequired;
                InitSystemIDRequired = asproject.InitSystemIDRequired;
                ActivationKeyRequired = asproject.ActivationKeyRequired;
                AllowReactivation = asproject.AllowReactivation;
                IgnoreLocalInstCodes = asproject.IgnoreLocalInstCodes;
                MinIdenticalInstcodes = asproject.MinIdenticalInstcodes;
                NoOfAllowedEntryOccur = asproject.NoOfAllowedEntryOccur;
                NoOfAllowedInitOccur = asproject.NoOfAllowedInitOccur;
                CheckLicenceDays = asproject.CheckLicenceDays;
                IsSerial = asproject.ModsThatAreSerials ?? string.Empty;
                StoreKey = asproject.StoreKey;
                NumberOfKeysToDisplay = asproject.NumberOfKeysToDisplay;
                TicketValidMinutes = asproject.TicketValidMinutes;
                NewWebActivationForModule = asproject.NewWebActivationForModule;

                MultipleLVS = asproject.MultipleLVS;
                LvsDefaultName = asproject.LvsDefaultName ?? string.Empty;
                LvsOverwriteServerChanges = asproject.LvsOverwriteServerChanges;
                AcceptCallWithoutValidTicket = asproject.AcceptCallWithoutValidTicket;
                ALGCallAllowedFrom = asproject.ALGCallAllowedFrom ?? string.Empty;
                GeneratorPath = System.IO.Path.Combine(getBaseDir(), "alg");           // default path to ALG (the database holds no GeneratorPath)
                ProjectPassword = asproject.ProjectPassword ?? string.Empty;
                CustomerInfoMapping = asproject.CustomerInfoMapping;
                NoOfErrsToActivateAbuse = asproject.NoOfErrsToActivateAbuse;

                SerialType = asproject.SerialType;
                SerialLength = asproject.SerialLength;
                SerialDelimChar = asproject.SerialDelimChar ?? string.Empty;
                SerialDelimEvery = asproject.SerialDelimEvery;
                DefaultLicenceInfo = asproject.DefaultLicenceInfo ?? string.Empty;
                ExpiresAfterDay = asproject.ExpiresAfterDay;
                DefaultMaxVersion = asproject.DefaultMaxVersion ?? string.Empty;
                WindowsProject = asproject.WindowsProject;
                MACProject = asproject.MACProject;
                SimpleDeactivateMatching = asproject.SimpleDeactivateMatching;
                UseHostnameMatching = asproject.UseHostnameMatching;
                Active = asproject.Active;
                idProject = asproject.idProject;

                // retrieve InstCodeTypes
                string[] actintypes = (asproject.InstCodeTypes ?? string.Empty).Split(';');
                alInstCodeTypes.Clear();
                foreach ( string strtype in actintypes)
                {
                    int val = SWUtil.strToIntDef(strtype, -1);
                    if ( val >= 0)
                    {
                        alInstCodeTypes.Add(val);
                    }
                }
                string[] cactintypes = (asproject.CheckInstCodeTypes ?? string.Empty).Split(';');
                alCheckInstCodeTypes.Clear();
                foreach ( string checkstr in cactintypes)
                {
                    int val = SWUtil.strToIntDef(checkstr, -1);
                    if ( val >= 0)
                    {
                        alCheckInstCodeTypes.Add(val);
                    }
                }

                using (MySqlConnection myConn = new MySqlConnection(ASConfiguration.ConnectionString))
                {
                    myConn.Open();
 
                    Domain.Services.PKeyGenConfService pkgcs = new Domain.Services.PKeyGenConfService(myConn);
                    Domain.Services.PLicenceService pls = new Domain.Services.PLicenceService(myConn);
                    Domain.Services.PModuleService pms = new Domain.Services.PModuleService(myConn);
                    Domain.Services.PConfigService pcs = new Domain.Services.PConfigService(myConn);

                    _productList = pkgcs.LoadByQuery(string.Format("SELECT * FROM tblPKeyGenConf WHERE idxProject = {0};",
                            asproject.idProject),
                        null);

                    PLicenceAggregate licList = pls.LoadByQuery(string.Format("SELECT * FROM tblPLicence WHERE idxProject = {0};",
                            asproject.idProject),
                        null);
                    if (licList.Count > 0)
                    {
                        projectXMLs = new ProjectXMLs();

                        foreach (PLicence myLic in licList)
                        {
                            PModuleAggregate moddefs = pms.LoadByQuery(string.Format("SELECT * FROM tblPModule WHERE idxPLicence = {0};",myLic.idPLicence),null);
                            PConfigAggregate promConfigs = pcs.LoadByQuery(string.Format("SELECT * FROM tblPConfig WHERE " +
                                $" idxPLicence = {myLic.idPLicence};"), null);

                            ProjectXML myPrxml = new ProjectXML();
                            if ((LPXMLImport.takeOverLicence(myPrxml, myLic,moddefs,promConfigs)).Equals(0).Equals(false))
                            {
                                log.Error(string.Format("Taking over PLicence {0}/{1} failed", myLic.ProjectName, myLic.idPLicence));
                            }
                            else
                            {
                                projectXMLs.Add(myPrxml);
                            }
                        }
                        MainModuleID = MainProjectXML != null ? MainProjectXML.MainModuleID : "";
                    }
                    else
                    {
                        log.Warn(string.Format("No Licence configuration can be found for project {0}", asproject.Projectname));
                    }
                }

                ret = 0;
                if (ret.Equals(0))
                {
                    ret = checkData();      // final check of necessary data
                }

            }
            catch (Exception ex)
            {
                log.Error("Error reading project information from database", ex);
            }

            return ret;
        }

        #endregion
    }


}
