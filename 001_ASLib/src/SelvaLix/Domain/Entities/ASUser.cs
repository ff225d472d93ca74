/*
 * Maps one row of tblUser into an object that holds login and identity text, a long run of bool
 * flags, display and search preferences stored as text or numbers, and four optional dates. Every
 * setter stores a value and adds its column name to the inherited ChangedAttributes only when the
 * value differs from the current one. The four dates use nullable backing fields but are exposed
 * as non-nullable DateTime, and DateTime.MinValue stands for a missing value in both directions.
 * The StringLength and DataType attributes describe limits and kinds for code that reads them; no
 * setter enforces them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblUser"
    /// </summary>
    public class ASUser : Entity
    {
        /// <summary>
        /// log4net logger for ASUser, taken from the declaring type of the method that runs this
        /// static initializer.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idUser;
        private string _Username;
        private string _Password;
        private string _CreatedBy;
        private string _ModifiedBy;
        private string _FirstName;
        private string _LastName;
        private string _Alias;
        private string _eMail;
        private bool _IsAdministrator;
        private bool _ViewAndModify;
        private bool _Tools;
        private bool _IsActive;
        private string _Language;
        /// <summary>
        /// The four DateTime? fields (LastLogin, PasswordUpdatedDate, AgreementDate and
        /// MSADisplayDate) are the only nullable value-type fields here. Their properties read null
        /// as DateTime.MinValue.
        /// </summary>
        private DateTime? _LastLogin;
        private bool _ChangePassword;
        private bool _CreateKeys;
        private bool _Reports;
        /// <summary>
        /// GridRowCount is decimal, while the other numeric settings in this class, such as
        /// SessionTimeout and ReportGenTimeOut, are int.
        /// </summary>
        private decimal _GridRowCount;
        private string _GridFontSize;
        private string _DateFormat;
        private string _DisplayFieldsWASRequest;
        private string _DisplayFieldsWASActivation;
        private int _ReportGenTimeOut;
        private string _DefaultProject;
        private bool _AllProjects;
        private bool _ShowModulename;
        private int _SessionTimeout;
        private string _Timezone;
        private int _TransactionPeriodInMonths;
        private string _Start_WhereToSearch;
        private string _Start_SearchProject;
        private string _Start_TransDistDur;
        private string _Start_TransHistDur;
        private string _Analytics_Project;
        private string _Analytics_Module;
        private string _Analytics_Duration;
        private string _Analytics_Entry;
        private string _Analytics_Version;
        private string _DefaultView;
        private bool _AllowManualProductActivation;
        private bool _DeactivateLicenseUsage;
        private bool _ModifyNotes;
        private bool _CreateAddressOrReseller;
        private bool _Metrics;
        private bool _ModifyKey;
        private bool _DeleteKeyAddressReseller;
        private bool _ModifyLicenseFiles;
        private string _Start_TypeOfSearch;
        private bool _AutomatedNotice;
        private bool _AllAddresses;
        private bool _AddressesWithKey;
        private bool _AddressesWithoutKey;
        private string _UserTheme;
        private DateTime? _PasswordUpdatedDate;
        private string _SecretAccessKey;
        private string _RecoveryCodes;
        private DateTime? _AgreementDate;
        private DateTime? _MSADisplayDate;
        private bool _Dashboard;

        /// <summary>
        /// Only the inherited table name is set here. Strings therefore start null, bools false,
        /// numbers 0 and dates null, which the date properties read as DateTime.MinValue.
        /// </summary>
        public ASUser()
        {
            _tablename = "tblUser";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idUser
        {
            // The setter records idUser like any other column. The attributes above only mark it
            // as the key and as not editable for code that reads them.
            get { return _idUser; }
            set
            {
                if (_idUser != value)
                {
                    _idUser = value;
                    ChangedAttributes.Add("idUser");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Username
        {
            get { return _Username; }
            set
            {
                // Username, like every string column here, is compared by content. Assigning the
                // same text from a different instance records nothing, while null and empty count
                // as different.
                if (_Username != value)
                {
                    _Username = value;
                    ChangedAttributes.Add("Username");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Password
        {
            get { return _Password; }
            set
            {
                // The setter stores exactly the string it receives, with no transformation, and
                // records the change like any other column.
                if (_Password != value)
                {
                    _Password = value;
                    ChangedAttributes.Add("Password");
                }
            }
        }

        /// <summary>
        /// CreatedBy and ModifiedBy declare 40 characters, ten fewer than the name fields around
        /// them.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string CreatedBy
        {
            get { return _CreatedBy; }
            set
            {
                if (_CreatedBy != value)
                {
                    _CreatedBy = value;
                    ChangedAttributes.Add("CreatedBy");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(40)]
        public string ModifiedBy
        {
            get { return _ModifiedBy; }
            set
            {
                if (_ModifiedBy != value)
                {
                    _ModifiedBy = value;
                    ChangedAttributes.Add("ModifiedBy");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string FirstName
        {
            get { return _FirstName; }
            set
            {
                if (_FirstName != value)
                {
                    _FirstName = value;
                    ChangedAttributes.Add("FirstName");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string LastName
        {
            get { return _LastName; }
            set
            {
                if (_LastName != value)
                {
                    _LastName = value;
                    ChangedAttributes.Add("LastName");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Alias
        {
            get { return _Alias; }
            set
            {
                if (_Alias != value)
                {
                    _Alias = value;
                    ChangedAttributes.Add("Alias");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string eMail
        {
            get { return _eMail; }
            set
            {
                if (_eMail != value)
                {
                    _eMail = value;
                    // Each recorded name is a literal copy of the property name. Renaming a
                    // property without updating this string makes the two disagree.
                    ChangedAttributes.Add("eMail");
                }
            }
        }

        public bool IsAdministrator
        {
            get { return _IsAdministrator; }
            set
            {
                // IsAdministrator is one of many independent bool flags. No setter derives one
                // flag from another, so this object can hold combinations such as IsAdministrator
                // true with IsActive false.
                if (_IsAdministrator != value)
                {
                    _IsAdministrator = value;
                    ChangedAttributes.Add("IsAdministrator");
                }
            }
        }

        public bool ViewAndModify
        {
            get { return _ViewAndModify; }
            set
            {
                if (_ViewAndModify != value)
                {
                    _ViewAndModify = value;
                    ChangedAttributes.Add("ViewAndModify");
                }
            }
        }

        public bool Tools
        {
            get { return _Tools; }
            set
            {
                if (_Tools != value)
                {
                    _Tools = value;
                    ChangedAttributes.Add("Tools");
                }
            }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive != value)
                {
                    _IsActive = value;
                    ChangedAttributes.Add("IsActive");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Language
        {
            get { return _Language; }
            set
            {
                if (_Language != value)
                {
                    _Language = value;
                    ChangedAttributes.Add("Language");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime LastLogin
        {
            // Reads a null field as DateTime.MinValue, so callers never get null and must treat
            // MinValue as the absence of a value.
            get { return _LastLogin ?? DateTime.MinValue; }
            set
            {
                // Compares using the same MinValue substitute. With the field null, assigning
                // MinValue gives (null ?? MinValue) == MinValue, so nothing is stored or recorded.
                if ((_LastLogin ?? DateTime.MinValue) != value)
                {
                    // Converting MinValue back to null keeps a single form for "no value".
                    // Assigning MinValue over a stored date therefore clears the field and records
                    // LastLogin.
                    if (value == DateTime.MinValue)
                        _LastLogin = null;
                    else
                        _LastLogin = value;
                    ChangedAttributes.Add("LastLogin");
                }
            }
        }

        public bool ChangePassword
        {
            get { return _ChangePassword; }
            set
            {
                if (_ChangePassword != value)
                {
                    _ChangePassword = value;
                    ChangedAttributes.Add("ChangePassword");
                }
            }
        }

        public bool CreateKeys
        {
            get { return _CreateKeys; }
            set
            {
                if (_CreateKeys != value)
                {
                    _CreateKeys = value;
                    ChangedAttributes.Add("CreateKeys");
                }
            }
        }

        public bool Reports
        {
            get { return _Reports; }
            set
            {
                if (_Reports != value)
                {
                    _Reports = value;
                    ChangedAttributes.Add("Reports");
                }
            }
        }

        /// <summary>
        /// Decimal equality ignores scale. With 10.0 stored, assigning 10.00 counts as equal, so
        /// the stored value keeps its scale of 10.0 and nothing is recorded.
        /// </summary>
        public decimal GridRowCount
        {
            get { return _GridRowCount; }
            set
            {
                if (_GridRowCount != value)
                {
                    _GridRowCount = value;
                    ChangedAttributes.Add("GridRowCount");
                }
            }
        }

        /// <summary>
        /// GridFontSize is held as text of up to 40 characters rather than as a number, and its
        /// format is not checked here.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string GridFontSize
        {
            get { return _GridFontSize; }
            set
            {
                if (_GridFontSize != value)
                {
                    _GridFontSize = value;
                    ChangedAttributes.Add("GridFontSize");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(40)]
        public string DateFormat
        {
            get { return _DateFormat; }
            set
            {
                if (_DateFormat != value)
                {
                    _DateFormat = value;
                    ChangedAttributes.Add("DateFormat");
                }
            }
        }

        /// <summary>
        /// DisplayFieldsWASRequest and DisplayFieldsWASActivation are each a single string of up to
        /// 255 characters. The entity stores them whole and does not split or parse them.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string DisplayFieldsWASRequest
        {
            get { return _DisplayFieldsWASRequest; }
            set
            {
                if (_DisplayFieldsWASRequest != value)
                {
                    _DisplayFieldsWASRequest = value;
                    ChangedAttributes.Add("DisplayFieldsWASRequest");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string DisplayFieldsWASActivation
        {
            get { return _DisplayFieldsWASActivation; }
            set
            {
                if (_DisplayFieldsWASActivation != value)
                {
                    _DisplayFieldsWASActivation = value;
                    ChangedAttributes.Add("DisplayFieldsWASActivation");
                }
            }
        }

        public int ReportGenTimeOut
        {
            get { return _ReportGenTimeOut; }
            set
            {
                // ReportGenTimeOut and SessionTimeout are plain ints with no range check. A value
                // of 0 or below is stored and recorded like any other.
                if (_ReportGenTimeOut != value)
                {
                    _ReportGenTimeOut = value;
                    ChangedAttributes.Add("ReportGenTimeOut");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string DefaultProject
        {
            get { return _DefaultProject; }
            set
            {
                // DefaultProject and AllProjects are stored independently, and setting one never
                // changes the other.
                if (_DefaultProject != value)
                {
                    _DefaultProject = value;
                    ChangedAttributes.Add("DefaultProject");
                }
            }
        }

        public bool AllProjects
        {
            get { return _AllProjects; }
            set
            {
                if (_AllProjects != value)
                {
                    _AllProjects = value;
                    ChangedAttributes.Add("AllProjects");
                }
            }
        }

        public bool ShowModulename
        {
            get { return _ShowModulename; }
            set
            {
                if (_ShowModulename != value)
                {
                    _ShowModulename = value;
                    ChangedAttributes.Add("ShowModulename");
                }
            }
        }

        public int SessionTimeout
        {
            get { return _SessionTimeout; }
            set
            {
                if (_SessionTimeout != value)
                {
                    _SessionTimeout = value;
                    ChangedAttributes.Add("SessionTimeout");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(250)]
        public string Timezone
        {
            get { return _Timezone; }
            set
            {
                // Timezone is free text of up to 250 characters. Nothing here checks it against
                // known time zone identifiers.
                if (_Timezone != value)
                {
                    _Timezone = value;
                    ChangedAttributes.Add("Timezone");
                }
            }
        }

        public int TransactionPeriodInMonths
        {
            get { return _TransactionPeriodInMonths; }
            set
            {
                // TransactionPeriodInMonths accepts any int, including 0 and negative values, and
                // records a change only when the number differs.
                if (_TransactionPeriodInMonths != value)
                {
                    _TransactionPeriodInMonths = value;
                    ChangedAttributes.Add("TransactionPeriodInMonths");
                }
            }
        }

        /// <summary>
        /// The Start_ properties each hold text of up to 255 characters. Start_TypeOfSearch,
        /// further down, uses the same prefix and the same limit.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Start_WhereToSearch
        {
            get { return _Start_WhereToSearch; }
            set
            {
                if (_Start_WhereToSearch != value)
                {
                    _Start_WhereToSearch = value;
                    ChangedAttributes.Add("Start_WhereToSearch");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Start_SearchProject
        {
            get { return _Start_SearchProject; }
            set
            {
                if (_Start_SearchProject != value)
                {
                    _Start_SearchProject = value;
                    ChangedAttributes.Add("Start_SearchProject");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Start_TransDistDur
        {
            get { return _Start_TransDistDur; }
            set
            {
                if (_Start_TransDistDur != value)
                {
                    _Start_TransDistDur = value;
                    ChangedAttributes.Add("Start_TransDistDur");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Start_TransHistDur
        {
            get { return _Start_TransHistDur; }
            set
            {
                if (_Start_TransHistDur != value)
                {
                    _Start_TransHistDur = value;
                    ChangedAttributes.Add("Start_TransHistDur");
                }
            }
        }

        /// <summary>
        /// The five Analytics_ values are separate strings, and changing one records only its own
        /// name.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Analytics_Project
        {
            get { return _Analytics_Project; }
            set
            {
                if (_Analytics_Project != value)
                {
                    _Analytics_Project = value;
                    ChangedAttributes.Add("Analytics_Project");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Analytics_Module
        {
            get { return _Analytics_Module; }
            set
            {
                if (_Analytics_Module != value)
                {
                    _Analytics_Module = value;
                    ChangedAttributes.Add("Analytics_Module");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Analytics_Duration
        {
            get { return _Analytics_Duration; }
            set
            {
                if (_Analytics_Duration != value)
                {
                    _Analytics_Duration = value;
                    ChangedAttributes.Add("Analytics_Duration");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Analytics_Entry
        {
            get { return _Analytics_Entry; }
            set
            {
                if (_Analytics_Entry != value)
                {
                    _Analytics_Entry = value;
                    ChangedAttributes.Add("Analytics_Entry");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Analytics_Version
        {
            get { return _Analytics_Version; }
            set
            {
                if (_Analytics_Version != value)
                {
                    _Analytics_Version = value;
                    ChangedAttributes.Add("Analytics_Version");
                }
            }
        }

        /// <summary>
        /// DefaultView declares 40 characters, which is shorter than the 255 allowed for the Start_
        /// and Analytics_ text.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string DefaultView
        {
            get { return _DefaultView; }
            set
            {
                if (_DefaultView != value)
                {
                    _DefaultView = value;
                    ChangedAttributes.Add("DefaultView");
                }
            }
        }

        /// <summary>
        /// The eight bools from AllowManualProductActivation through ModifyLicenseFiles all start
        /// false on a new instance. Setting one to false before it was ever true therefore records
        /// nothing.
        /// </summary>
        public bool AllowManualProductActivation
        {
            get { return _AllowManualProductActivation; }
            set
            {
                if (_AllowManualProductActivation != value)
                {
                    _AllowManualProductActivation = value;
                    ChangedAttributes.Add("AllowManualProductActivation");
                }
            }
        }

        public bool DeactivateLicenseUsage
        {
            get { return _DeactivateLicenseUsage; }
            set
            {
                if (_DeactivateLicenseUsage != value)
                {
                    _DeactivateLicenseUsage = value;
                    ChangedAttributes.Add("DeactivateLicenseUsage");
                }
            }
        }

        public bool ModifyNotes
        {
            get { return _ModifyNotes; }
            set
            {
                if (_ModifyNotes != value)
                {
                    _ModifyNotes = value;
                    ChangedAttributes.Add("ModifyNotes");
                }
            }
        }

        public bool CreateAddressOrReseller
        {
            get { return _CreateAddressOrReseller; }
            set
            {
                if (_CreateAddressOrReseller != value)
                {
                    _CreateAddressOrReseller = value;
                    ChangedAttributes.Add("CreateAddressOrReseller");
                }
            }
        }

        public bool Metrics
        {
            get { return _Metrics; }
            set
            {
                if (_Metrics != value)
                {
                    _Metrics = value;
                    ChangedAttributes.Add("Metrics");
                }
            }
        }

        public bool ModifyKey
        {
            get { return _ModifyKey; }
            set
            {
                if (_ModifyKey != value)
                {
                    _ModifyKey = value;
                    ChangedAttributes.Add("ModifyKey");
                }
            }
        }

        public bool DeleteKeyAddressReseller
        {
            get { return _DeleteKeyAddressReseller; }
            set
            {
                if (_DeleteKeyAddressReseller != value)
                {
                    _DeleteKeyAddressReseller = value;
                    ChangedAttributes.Add("DeleteKeyAddressReseller");
                }
            }
        }

        public bool ModifyLicenseFiles
        {
            get { return _ModifyLicenseFiles; }
            set
            {
                if (_ModifyLicenseFiles != value)
                {
                    _ModifyLicenseFiles = value;
                    ChangedAttributes.Add("ModifyLicenseFiles");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Start_TypeOfSearch
        {
            get { return _Start_TypeOfSearch; }
            set
            {
                if (_Start_TypeOfSearch != value)
                {
                    _Start_TypeOfSearch = value;
                    ChangedAttributes.Add("Start_TypeOfSearch");
                }
            }
        }

        public bool AutomatedNotice
        {
            get { return _AutomatedNotice; }
            set
            {
                if (_AutomatedNotice != value)
                {
                    _AutomatedNotice = value;
                    ChangedAttributes.Add("AutomatedNotice");
                }
            }
        }

        /// <summary>
        /// The three address flags are independent. Nothing here keeps them mutually exclusive, so
        /// all three can be true at once.
        /// </summary>
        public bool AllAddresses
        {
            get { return _AllAddresses; }
            set
            {
                if (_AllAddresses != value)
                {
                    _AllAddresses = value;
                    ChangedAttributes.Add("AllAddresses");
                }
            }
        }

        public bool AddressesWithKey
        {
            get { return _AddressesWithKey; }
            set
            {
                if (_AddressesWithKey != value)
                {
                    _AddressesWithKey = value;
                    ChangedAttributes.Add("AddressesWithKey");
                }
            }
        }

        public bool AddressesWithoutKey
        {
            get { return _AddressesWithoutKey; }
            set
            {
                if (_AddressesWithoutKey != value)
                {
                    _AddressesWithoutKey = value;
                    ChangedAttributes.Add("AddressesWithoutKey");
                }
            }
        }

        /// <summary>
        /// UserTheme is stored as given, up to the declared 255 characters, and is not checked
        /// against any list of values.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string UserTheme
        {
            get { return _UserTheme; }
            set
            {
                if (_UserTheme != value)
                {
                    _UserTheme = value;
                    ChangedAttributes.Add("UserTheme");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime PasswordUpdatedDate
        {
            // Like LastLogin, this reads a null field as DateTime.MinValue.
            get { return _PasswordUpdatedDate ?? DateTime.MinValue; }
            set
            {
                // DateTime equality compares ticks only, not Kind. Assigning the same instant with
                // a different Kind counts as equal, so the old Kind is kept and nothing is
                // recorded.
                if ((_PasswordUpdatedDate ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        _PasswordUpdatedDate = null;
                    else
                        _PasswordUpdatedDate = value;
                    ChangedAttributes.Add("PasswordUpdatedDate");
                }
            }
        }

        /// <summary>
        /// SecretAccessKey and RecoveryCodes allow up to 1000 characters each, the largest limits
        /// in this class. Their setters store the text exactly as given.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(1000)]
        public string SecretAccessKey
        {
            get { return _SecretAccessKey; }
            set
            {
                if (_SecretAccessKey != value)
                {
                    _SecretAccessKey = value;
                    ChangedAttributes.Add("SecretAccessKey");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(1000)]
        public string RecoveryCodes
        {
            get { return _RecoveryCodes; }
            set
            {
                // RecoveryCodes is one string column, so replacing any part of it replaces and
                // records the whole value.
                if (_RecoveryCodes != value)
                {
                    _RecoveryCodes = value;
                    ChangedAttributes.Add("RecoveryCodes");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime AgreementDate
        {
            // Same MinValue-for-null pattern as the other dates: an unset AgreementDate reads as
            // DateTime.MinValue.
            get { return _AgreementDate ?? DateTime.MinValue; }
            set
            {
                if ((_AgreementDate ?? DateTime.MinValue) != value)
                {
                    // If a date is stored, assigning MinValue sets the field to null and records
                    // AgreementDate. Assigning MinValue again then records nothing, because null
                    // already reads as MinValue.
                    if (value == DateTime.MinValue)
                        _AgreementDate = null;
                    else
                        _AgreementDate = value;
                    ChangedAttributes.Add("AgreementDate");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime MSADisplayDate
        {
            // MSADisplayDate follows the same nullable pattern and is kept separate from
            // AgreementDate; setting one never touches the other.
            get { return _MSADisplayDate ?? DateTime.MinValue; }
            set
            {
                if ((_MSADisplayDate ?? DateTime.MinValue) != value)
                {
                    // Any real date other than MinValue is stored as is, so after this branch a
                    // later read returns exactly that value.
                    if (value == DateTime.MinValue)
                        _MSADisplayDate = null;
                    else
                        _MSADisplayDate = value;
                    ChangedAttributes.Add("MSADisplayDate");
                }
            }
        }

        public bool Dashboard
        {
            get { return _Dashboard; }
            set
            {
                // Dashboard starts false like the other flags, so only assigning true to a new
                // instance records it.
                if (_Dashboard != value)
                {
                    _Dashboard = value;
                    ChangedAttributes.Add("Dashboard");
                }
            }
        }

        #endregion
    }
}
