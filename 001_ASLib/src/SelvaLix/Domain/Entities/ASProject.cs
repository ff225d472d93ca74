/*
 * Models a project record as a change-tracking entity whose inherited _tablename is set to
 * "tblProject". Every property writes through a private backing field and, only when the new value
 * differs from the current one, adds the property's name to the inherited ChangedAttributes
 * collection. Data annotations mark idProject as the key and non-editable, and give length and
 * text-type metadata for most string properties. Fields left at their defaults (0, false, null)
 * after construction never appear in ChangedAttributes, so the collection lists only properties
 * whose values were actually changed through their setters.
 */
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Relies on Entity for ChangedAttributes and _tablename; nothing in this class clears
    /// ChangedAttributes, so recorded names build up for the life of the instance.
    /// </summary>
    public class ASProject : Entity
    {
        /// <summary>
        /// base() runs before this body, so whatever table name the base constructor may set is
        /// replaced by "tblProject" on every new ASProject.
        /// </summary>
        public ASProject() : base()
        {
            this._tablename = "tblProject";
        }

        #region Model Members

        /// <summary>
        /// Starts at 0 and is changed only through the setter below, so a freshly built instance
        /// has nothing recorded for idProject until a non-zero id is assigned.
        /// </summary>
        private int _idProject;
        /// <summary>
        /// Key names idProject as the identity property and Editable(false) flags it as not
        /// editable; neither attribute stops the setter from running or from recording a change.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idProject
        {
            get { return _idProject; }
            set
            {
                // Only a real change is recorded: assigning 7 to a new instance goes from 0 to 7
                // and adds "idProject", while assigning 7 again fails this test and adds nothing.
                if (_idProject != value)
                {
                    _idProject = value;
                    // The recorded string is the literal property name, so it has to be edited
                    // together with the property if the property is renamed, or the two will no
                    // longer match.
                    this.ChangedAttributes.Add("idProject");
                }
            }
        }
        private string _Projectname;
        /// <summary>
        /// StringLength(255) and DataType(Text) are metadata for validators and UI; the setter
        /// itself accepts a string of any length, and null.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Projectname
        {
            get { return _Projectname; }
            set
            {
                // String != compares contents, not references, so an equal string from another
                // source records nothing, while going from null to "" counts as a change.
                if (_Projectname != value)
                {
                    _Projectname = value;
                    this.ChangedAttributes.Add("Projectname");
                }
            }
        }
        private string _Projectdesc;
        /// <summary>
        /// Projectdesc allows 50 characters, tighter than the 255 used on most other text
        /// properties; SerialDelimChar is the only other one limited to 50.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Projectdesc
        {
            get { return _Projectdesc; }
            set
            {
                if (_Projectdesc != value)
                {
                    _Projectdesc = value;
                    this.ChangedAttributes.Add("Projectdesc");
                }
            }
        }
        /// <summary>
        /// Bool fields start false, so assigning false on a fresh instance is not a change;
        /// CheckActivationKeys enters ChangedAttributes only once true has been assigned.
        /// </summary>
        private bool _CheckActivationKeys;
        public bool CheckActivationKeys
        {
            get { return _CheckActivationKeys; }
            set
            {
                // Setting true and then false passes this test twice, so Add is called twice with
                // the same name.
                if (_CheckActivationKeys != value)
                {
                    _CheckActivationKeys = value;
                    this.ChangedAttributes.Add("CheckActivationKeys");
                }
            }
        }
        /// <summary>
        /// Int fields start at 0, so for ChangedAttributes an explicit 0 looks the same as never
        /// having been set.
        /// </summary>
        private int _NoOfAllowedKeyOccur;
        public int NoOfAllowedKeyOccur
        {
            get { return _NoOfAllowedKeyOccur; }
            set
            {
                if (_NoOfAllowedKeyOccur != value)
                {
                    // No range check: negative values are stored and tracked like any other int.
                    _NoOfAllowedKeyOccur = value;
                    this.ChangedAttributes.Add("NoOfAllowedKeyOccur");
                }
            }
        }
        private bool _CheckEntries;
        public bool CheckEntries
        {
            get { return _CheckEntries; }
            set
            {
                if (_CheckEntries != value)
                {
                    _CheckEntries = value;
                    this.ChangedAttributes.Add("CheckEntries");
                }
            }
        }
        /// <summary>
        /// EntryRequired is stored independently of CheckEntries; neither setter reads or changes
        /// the other flag.
        /// </summary>
        private bool _EntryRequired;
        public bool EntryRequired
        {
            get { return _EntryRequired; }
            set
            {
                if (_EntryRequired != value)
                {
                    _EntryRequired = value;
                    this.ChangedAttributes.Add("EntryRequired");
                }
            }
        }
        /// <summary>
        /// Like NoOfAllowedKeyOccur, a plain int with no bounds; going from 3 to 0 is a change and
        /// is recorded.
        /// </summary>
        private int _NoOfAllowedEntryOccur;
        public int NoOfAllowedEntryOccur
        {
            get { return _NoOfAllowedEntryOccur; }
            set
            {
                if (_NoOfAllowedEntryOccur != value)
                {
                    _NoOfAllowedEntryOccur = value;
                    this.ChangedAttributes.Add("NoOfAllowedEntryOccur");
                }
            }
        }
        /// <summary>
        /// Tracked by the same compare-then-add rule as the other flags; nothing else in the class
        /// reads it.
        /// </summary>
        private bool _AllowReactivation;
        public bool AllowReactivation
        {
            get { return _AllowReactivation; }
            set
            {
                if (_AllowReactivation != value)
                {
                    _AllowReactivation = value;
                    this.ChangedAttributes.Add("AllowReactivation");
                }
            }
        }
        private bool _StoreKey;
        public bool StoreKey
        {
            get { return _StoreKey; }
            set
            {
                if (_StoreKey != value)
                {
                    _StoreKey = value;
                    this.ChangedAttributes.Add("StoreKey");
                }
            }
        }
        /// <summary>
        /// A separate flag with its own tracked name; setting it has no effect on the other
        /// inst-code properties.
        /// </summary>
        private bool _IgnoreLocalInstCodes;
        public bool IgnoreLocalInstCodes
        {
            get { return _IgnoreLocalInstCodes; }
            set
            {
                if (_IgnoreLocalInstCodes != value)
                {
                    _IgnoreLocalInstCodes = value;
                    this.ChangedAttributes.Add("IgnoreLocalInstCodes");
                }
            }
        }
        /// <summary>
        /// No unit conversion or bounds here; the int is stored as given and tracked on change.
        /// </summary>
        private int _CheckLicenceDays;
        public int CheckLicenceDays
        {
            get { return _CheckLicenceDays; }
            set
            {
                if (_CheckLicenceDays != value)
                {
                    _CheckLicenceDays = value;
                    this.ChangedAttributes.Add("CheckLicenceDays");
                }
            }
        }
        /// <summary>
        /// A plain int that defaults to 0; only a non-zero assignment on a fresh instance is
        /// recorded.
        /// </summary>
        private int _MinIdenticalInstcodes;
        public int MinIdenticalInstcodes
        {
            get { return _MinIdenticalInstcodes; }
            set
            {
                if (_MinIdenticalInstcodes != value)
                {
                    _MinIdenticalInstcodes = value;
                    this.ChangedAttributes.Add("MinIdenticalInstcodes");
                }
            }
        }
        /// <summary>
        /// ProjectPassword is held exactly as assigned, with the same 255 length metadata and the
        /// same change tracking as the other text properties.
        /// </summary>
        private string _ProjectPassword;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ProjectPassword
        {
            get { return _ProjectPassword; }
            set
            {
                if (_ProjectPassword != value)
                {
                    _ProjectPassword = value;
                    this.ChangedAttributes.Add("ProjectPassword");
                }
            }
        }
        private bool _CheckInits;
        public bool CheckInits
        {
            get { return _CheckInits; }
            set
            {
                if (_CheckInits != value)
                {
                    _CheckInits = value;
                    this.ChangedAttributes.Add("CheckInits");
                }
            }
        }
        /// <summary>
        /// InitSystemIDRequired and ActivationKeyRequired are independent flags; the setters never
        /// read CheckInits or each other.
        /// </summary>
        private bool _InitSystemIDRequired;
        public bool InitSystemIDRequired
        {
            get { return _InitSystemIDRequired; }
            set
            {
                if (_InitSystemIDRequired != value)
                {
                    _InitSystemIDRequired = value;
                    this.ChangedAttributes.Add("InitSystemIDRequired");
                }
            }
        }
        private bool _ActivationKeyRequired;
        public bool ActivationKeyRequired
        {
            get { return _ActivationKeyRequired; }
            set
            {
                if (_ActivationKeyRequired != value)
                {
                    _ActivationKeyRequired = value;
                    this.ChangedAttributes.Add("ActivationKeyRequired");
                }
            }
        }
        /// <summary>
        /// Same compare-then-add rule as the other occurrence counts; for example 0 to 2 is
        /// recorded and 2 to 2 is not.
        /// </summary>
        private int _NoOfAllowedInitOccur;
        public int NoOfAllowedInitOccur
        {
            get { return _NoOfAllowedInitOccur; }
            set
            {
                if (_NoOfAllowedInitOccur != value)
                {
                    _NoOfAllowedInitOccur = value;
                    this.ChangedAttributes.Add("NoOfAllowedInitOccur");
                }
            }
        }
        /// <summary>
        /// An int with no attributes; any differing value, including a return to 0, is recorded.
        /// </summary>
        private int _CustomerInfoMapping;
        public int CustomerInfoMapping
        {
            get { return _CustomerInfoMapping; }
            set
            {
                if (_CustomerInfoMapping != value)
                {
                    _CustomerInfoMapping = value;
                    this.ChangedAttributes.Add("CustomerInfoMapping");
                }
            }
        }
        /// <summary>
        /// Defaults to false and is tracked only after a differing value is assigned.
        /// </summary>
        private bool _MultipleLVS;
        public bool MultipleLVS
        {
            get { return _MultipleLVS; }
            set
            {
                if (_MultipleLVS != value)
                {
                    _MultipleLVS = value;
                    this.ChangedAttributes.Add("MultipleLVS");
                }
            }
        }
        /// <summary>
        /// No minimum or maximum is applied; the value is stored as given.
        /// </summary>
        private int _NumberOfKeysToDisplay;
        public int NumberOfKeysToDisplay
        {
            get { return _NumberOfKeysToDisplay; }
            set
            {
                if (_NumberOfKeysToDisplay != value)
                {
                    _NumberOfKeysToDisplay = value;
                    this.ChangedAttributes.Add("NumberOfKeysToDisplay");
                }
            }
        }
        /// <summary>
        /// Carries the same 255 length metadata as Projectname; null and "" are different values
        /// here.
        /// </summary>
        private string _LvsDefaultName;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string LvsDefaultName
        {
            get { return _LvsDefaultName; }
            set
            {
                if (_LvsDefaultName != value)
                {
                    _LvsDefaultName = value;
                    this.ChangedAttributes.Add("LvsDefaultName");
                }
            }
        }
        /// <summary>
        /// An independent flag; setting it does not touch LvsDefaultName or MultipleLVS.
        /// </summary>
        private bool _LvsOverwriteServerChanges;
        public bool LvsOverwriteServerChanges
        {
            get { return _LvsOverwriteServerChanges; }
            set
            {
                if (_LvsOverwriteServerChanges != value)
                {
                    _LvsOverwriteServerChanges = value;
                    this.ChangedAttributes.Add("LvsOverwriteServerChanges");
                }
            }
        }
        /// <summary>
        /// Plain int with no bounds; 0, the default, is never recorded unless it replaces a
        /// non-zero value.
        /// </summary>
        private int _TicketValidMinutes;
        public int TicketValidMinutes
        {
            get { return _TicketValidMinutes; }
            set
            {
                if (_TicketValidMinutes != value)
                {
                    _TicketValidMinutes = value;
                    this.ChangedAttributes.Add("TicketValidMinutes");
                }
            }
        }
        /// <summary>
        /// Tracked by the same rule as the other counters; negative values are accepted.
        /// </summary>
        private int _NoOfErrsToActivateAbuse;
        public int NoOfErrsToActivateAbuse
        {
            get { return _NoOfErrsToActivateAbuse; }
            set
            {
                if (_NoOfErrsToActivateAbuse != value)
                {
                    _NoOfErrsToActivateAbuse = value;
                    this.ChangedAttributes.Add("NoOfErrsToActivateAbuse");
                }
            }
        }
        /// <summary>
        /// An int with no attributes; the setter does not check it against SerialLength or the
        /// delimiter fields.
        /// </summary>
        private int _SerialType;
        public int SerialType
        {
            get { return _SerialType; }
            set
            {
                if (_SerialType != value)
                {
                    _SerialType = value;
                    this.ChangedAttributes.Add("SerialType");
                }
            }
        }
        /// <summary>
        /// Stored independently of SerialDelimEvery; the class never checks the two against each
        /// other.
        /// </summary>
        private int _SerialLength;
        public int SerialLength
        {
            get { return _SerialLength; }
            set
            {
                if (_SerialLength != value)
                {
                    _SerialLength = value;
                    this.ChangedAttributes.Add("SerialLength");
                }
            }
        }
        /// <summary>
        /// SerialDelimChar is a string, not a char, and its annotation allows up to 50 characters;
        /// nothing here limits it to one character.
        /// </summary>
        private string _SerialDelimChar;
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string SerialDelimChar
        {
            get { return _SerialDelimChar; }
            set
            {
                if (_SerialDelimChar != value)
                {
                    _SerialDelimChar = value;
                    this.ChangedAttributes.Add("SerialDelimChar");
                }
            }
        }
        /// <summary>
        /// A plain int; 0, the default, is stored and tracked like any other value, with no special
        /// case here.
        /// </summary>
        private int _SerialDelimEvery;
        public int SerialDelimEvery
        {
            get { return _SerialDelimEvery; }
            set
            {
                if (_SerialDelimEvery != value)
                {
                    _SerialDelimEvery = value;
                    this.ChangedAttributes.Add("SerialDelimEvery");
                }
            }
        }
        /// <summary>
        /// Same 255 metadata and tracking as the other described text properties.
        /// </summary>
        private string _DefaultLicenceInfo;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string DefaultLicenceInfo
        {
            get { return _DefaultLicenceInfo; }
            set
            {
                if (_DefaultLicenceInfo != value)
                {
                    _DefaultLicenceInfo = value;
                    this.ChangedAttributes.Add("DefaultLicenceInfo");
                }
            }
        }
        /// <summary>
        /// No bounds: negative days or 0 are stored as given, and only a differing value is
        /// recorded.
        /// </summary>
        private int _ExpiresAfterDay;
        public int ExpiresAfterDay
        {
            get { return _ExpiresAfterDay; }
            set
            {
                if (_ExpiresAfterDay != value)
                {
                    _ExpiresAfterDay = value;
                    this.ChangedAttributes.Add("ExpiresAfterDay");
                }
            }
        }
        /// <summary>
        /// Kept as text with 255 metadata; the setter does no version parsing or formatting.
        /// </summary>
        private string _DefaultMaxVersion;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string DefaultMaxVersion
        {
            get { return _DefaultMaxVersion; }
            set
            {
                if (_DefaultMaxVersion != value)
                {
                    _DefaultMaxVersion = value;
                    this.ChangedAttributes.Add("DefaultMaxVersion");
                }
            }
        }
        /// <summary>
        /// WindowsProject and MACProject are separate flags with no link between them; both can be
        /// true, or both false, at once.
        /// </summary>
        private bool _WindowsProject;
        public bool WindowsProject
        {
            get { return _WindowsProject; }
            set
            {
                if (_WindowsProject != value)
                {
                    _WindowsProject = value;
                    this.ChangedAttributes.Add("WindowsProject");
                }
            }
        }
        private bool _MACProject;
        public bool MACProject
        {
            get { return _MACProject; }
            set
            {
                if (_MACProject != value)
                {
                    _MACProject = value;
                    this.ChangedAttributes.Add("MACProject");
                }
            }
        }
        /// <summary>
        /// InstCodeTypes and CheckInstCodeTypes carry no DataType or StringLength attributes,
        /// unlike the other text properties, so validators have no length metadata for them.
        /// </summary>
        private string _InstCodeTypes;
        public string InstCodeTypes
        {
            get { return _InstCodeTypes; }
            set
            {
                if (_InstCodeTypes != value)
                {
                    _InstCodeTypes = value;
                    this.ChangedAttributes.Add("InstCodeTypes");
                }
            }
        }
        private string _CheckInstCodeTypes;
        public string CheckInstCodeTypes
        {
            get { return _CheckInstCodeTypes; }
            set
            {
                if (_CheckInstCodeTypes != value)
                {
                    _CheckInstCodeTypes = value;
                    this.ChangedAttributes.Add("CheckInstCodeTypes");
                }
            }
        }
        /// <summary>
        /// An int with no attributes, tracked on change like the other counters.
        /// </summary>
        private int _NewWebActivationForModule;
        public int NewWebActivationForModule
        {
            get { return _NewWebActivationForModule; }
            set
            {
                if (_NewWebActivationForModule != value)
                {
                    _NewWebActivationForModule = value;
                    this.ChangedAttributes.Add("NewWebActivationForModule");
                }
            }
        }
        /// <summary>
        /// A flag that defaults to false and is tracked only after a differing value is assigned.
        /// </summary>
        private bool _AcceptCallWithoutValidTicket;
        public bool AcceptCallWithoutValidTicket
        {
            get { return _AcceptCallWithoutValidTicket; }
            set
            {
                if (_AcceptCallWithoutValidTicket != value)
                {
                    _AcceptCallWithoutValidTicket = value;
                    this.ChangedAttributes.Add("AcceptCallWithoutValidTicket");
                }
            }
        }
        /// <summary>
        /// Stored as free text with 255 metadata; no parsing or format check is done on assignment.
        /// </summary>
        private string _ALGCallAllowedFrom;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ALGCallAllowedFrom
        {
            get { return _ALGCallAllowedFrom; }
            set
            {
                if (_ALGCallAllowedFrom != value)
                {
                    _ALGCallAllowedFrom = value;
                    this.ChangedAttributes.Add("ALGCallAllowedFrom");
                }
            }
        }
        private bool _SimpleDeactivateMatching;
        public bool SimpleDeactivateMatching
        {
            get { return _SimpleDeactivateMatching; }
            set
            {
                if (_SimpleDeactivateMatching != value)
                {
                    _SimpleDeactivateMatching = value;
                    this.ChangedAttributes.Add("SimpleDeactivateMatching");
                }
            }
        }
        /// <summary>
        /// Independent of SimpleDeactivateMatching; the setters do not read or change each other.
        /// </summary>
        private bool _UseHostnameMatching;
        public bool UseHostnameMatching
        {
            get { return _UseHostnameMatching; }
            set
            {
                if (_UseHostnameMatching != value)
                {
                    _UseHostnameMatching = value;
                    this.ChangedAttributes.Add("UseHostnameMatching");
                }
            }
        }
        /// <summary>
        /// A single string of up to 255 characters by annotation; any internal structure is left to
        /// the code that reads it.
        /// </summary>
        private string _ModsThatAreSerials;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ModsThatAreSerials
        {
            get { return _ModsThatAreSerials; }
            set
            {
                if (_ModsThatAreSerials != value)
                {
                    _ModsThatAreSerials = value;
                    this.ChangedAttributes.Add("ModsThatAreSerials");
                }
            }
        }
        /// <summary>
        /// Starts false like every bool here, so a new project records "Active" only after true is
        /// assigned.
        /// </summary>
        private bool _Active;
        public bool Active
        {
            get { return _Active; }
            set
            {
                if (_Active != value)
                {
                    _Active = value;
                    this.ChangedAttributes.Add("Active");
                }
            }
        }

        #endregion

        /// <summary>
        /// One logger shared by all instances; GetCurrentMethod in a static initializer runs in the
        /// type's static constructor, so DeclaringType is ASProject and the logger is named after
        /// it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    } // public class
} // namespace
