/*
 * Maps a tblWASRequest row, the widest entity here: project and licence text, contact and key
 * fields, file version and date, client host details, request type and result, reactivation,
 * download and upload flags, deactivation data, host type and the next licence check. Every setter
 * follows one rule: compare with the backing field, then assign and add the column name to the
 * inherited ChangedAttributes only on a difference. Deactivated and NextCheckLicence map an empty
 * column to DateTime.MinValue and back, while FileDate and RequestTime are plain DateTime values
 * that start at MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblWASRequest"
    /// </summary>
    public class ASRequest : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Strings start null, ints 0, bools false, the plain DateTime fields DateTime.MinValue and
        /// the nullable ones null; assigning these starting values to a new instance records
        /// nothing.
        /// </summary>
        private int _idWASRequest;
        private string _Projectname;
        private string _LicenceID;
        private string _eMail;
        private string _TheKey;
        private int _FileVersion;
        private DateTime _FileDate;
        private string _LPVersion;
        private string _Customername;
        private string _OEMname;
        private int _RunNo;
        private string _ModuleID;
        private string _IPAddress;
        private DateTime _RequestTime;
        private string _Ticket;
        private string _CreatedBy;
        private string _ModifiedBy;
        private int _Requesttype;
        private int _Result;
        private string _Hostname;
        private string _Domain;
        private string _Username;
        private string _OS;
        private string _LVSName;
        private string _Code;
        private int _Downloadmode;
        private string _Reseller;
        private string _AppVersion;
        private string _Additional;
        private string _CallerType;
        private bool _IsReactivation;
        private string _SystemID;
        private int _UsedInstcodeType;
        private bool _Downloaded;
        private bool _Uploaded;
        /// <summary>
        /// The only nullable fields in this class; the Deactivated and NextCheckLicence properties
        /// translate between null and DateTime.MinValue.
        /// </summary>
        private DateTime? _Deactivated;
        private string _DeactivatedBy;
        private int _Hosttype;
        private DateTime? _NextCheckLicence;

        public ASRequest()
        {
            _tablename = "tblWASRequest";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idWASRequest
        {
            get { return _idWASRequest; }
            set
            {
                // Reassigning the key is not blocked by [Editable(false)]; a different value is
                // stored and recorded.
                if (_idWASRequest != value)
                {
                    _idWASRequest = value;
                    ChangedAttributes.Add("idWASRequest");
                }
            }
        }

        /// <summary>
        /// Projectname here is annotated at 255 characters, while ASCustomerInfo's Projectname is
        /// annotated at 50; neither setter enforces its limit.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Projectname
        {
            get { return _Projectname; }
            set
            {
                if (_Projectname != value)
                {
                    _Projectname = value;
                    ChangedAttributes.Add("Projectname");
                }
            }
        }

        /// <summary>
        /// LicenceID is stored exactly as given, with no trimming, so a trailing space makes a
        /// different value and records a change.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string LicenceID
        {
            get { return _LicenceID; }
            set
            {
                if (_LicenceID != value)
                {
                    _LicenceID = value;
                    ChangedAttributes.Add("LicenceID");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string eMail
        {
            get { return _eMail; }
            set
            {
                if (_eMail != value)
                {
                    _eMail = value;
                    ChangedAttributes.Add("eMail");
                }
            }
        }

        /// <summary>
        /// TheKey is compared as given, without case folding: "abc" and "ABC" count as different
        /// values, so a case-only edit records the column.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string TheKey
        {
            get { return _TheKey; }
            set
            {
                if (_TheKey != value)
                {
                    _TheKey = value;
                    ChangedAttributes.Add("TheKey");
                }
            }
        }

        /// <summary>
        /// FileVersion is a single int, whereas LPVersion and AppVersion are text; no parsing
        /// happens between them.
        /// </summary>
        public int FileVersion
        {
            get { return _FileVersion; }
            set
            {
                if (_FileVersion != value)
                {
                    _FileVersion = value;
                    ChangedAttributes.Add("FileVersion");
                }
            }
        }

        /// <summary>
        /// DateTime != compares ticks only, not Kind, so the same clock time tagged local and
        /// tagged UTC counts as equal and records nothing.
        /// </summary>
        [DataType(DataType.DateTime)]
        public DateTime FileDate
        {
            get { return _FileDate; }
            set
            {
                // Unlike Deactivated, assigning DateTime.MinValue here is stored as a value and
                // not turned into null.
                if (_FileDate != value)
                {
                    _FileDate = value;
                    ChangedAttributes.Add("FileDate");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string LPVersion
        {
            get { return _LPVersion; }
            set
            {
                if (_LPVersion != value)
                {
                    _LPVersion = value;
                    ChangedAttributes.Add("LPVersion");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Customername
        {
            get { return _Customername; }
            set
            {
                if (_Customername != value)
                {
                    _Customername = value;
                    ChangedAttributes.Add("Customername");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string OEMname
        {
            get { return _OEMname; }
            set
            {
                if (_OEMname != value)
                {
                    _OEMname = value;
                    ChangedAttributes.Add("OEMname");
                }
            }
        }

        /// <summary>
        /// RunNo is an unbounded int; no counting logic lives in this class.
        /// </summary>
        public int RunNo
        {
            get { return _RunNo; }
            set
            {
                if (_RunNo != value)
                {
                    _RunNo = value;
                    ChangedAttributes.Add("RunNo");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ModuleID
        {
            get { return _ModuleID; }
            set
            {
                if (_ModuleID != value)
                {
                    _ModuleID = value;
                    ChangedAttributes.Add("ModuleID");
                }
            }
        }

        /// <summary>
        /// IPAddress is free text annotated up to 50 characters; the setter does no format check,
        /// so any string is stored.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string IPAddress
        {
            get { return _IPAddress; }
            set
            {
                if (_IPAddress != value)
                {
                    _IPAddress = value;
                    ChangedAttributes.Add("IPAddress");
                }
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue on a new instance, so assigning MinValue records nothing;
        /// any other time is stored and records RequestTime.
        /// </summary>
        [DataType(DataType.DateTime)]
        public DateTime RequestTime
        {
            get { return _RequestTime; }
            set
            {
                if (_RequestTime != value)
                {
                    _RequestTime = value;
                    ChangedAttributes.Add("RequestTime");
                }
            }
        }

        /// <summary>
        /// Ticket is plain text up to 255 characters by annotation, stored and compared exactly as
        /// given.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Ticket
        {
            get { return _Ticket; }
            set
            {
                if (_Ticket != value)
                {
                    _Ticket = value;
                    ChangedAttributes.Add("Ticket");
                }
            }
        }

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

        /// <summary>
        /// Requesttype and Result are raw ints; this class defines no named values for them and
        /// accepts any number.
        /// </summary>
        public int Requesttype
        {
            get { return _Requesttype; }
            set
            {
                if (_Requesttype != value)
                {
                    _Requesttype = value;
                    ChangedAttributes.Add("Requesttype");
                }
            }
        }

        public int Result
        {
            get { return _Result; }
            set
            {
                if (_Result != value)
                {
                    _Result = value;
                    ChangedAttributes.Add("Result");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Hostname
        {
            get { return _Hostname; }
            set
            {
                if (_Hostname != value)
                {
                    _Hostname = value;
                    ChangedAttributes.Add("Hostname");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Domain
        {
            get { return _Domain; }
            set
            {
                if (_Domain != value)
                {
                    _Domain = value;
                    ChangedAttributes.Add("Domain");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Username
        {
            get { return _Username; }
            set
            {
                if (_Username != value)
                {
                    _Username = value;
                    ChangedAttributes.Add("Username");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string OS
        {
            get { return _OS; }
            set
            {
                if (_OS != value)
                {
                    _OS = value;
                    ChangedAttributes.Add("OS");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string LVSName
        {
            get { return _LVSName; }
            set
            {
                if (_LVSName != value)
                {
                    _LVSName = value;
                    ChangedAttributes.Add("LVSName");
                }
            }
        }

        /// <summary>
        /// Code here is text annotated up to 255 characters, whereas ASInstCode.Code is an int in
        /// another table; nothing links the two.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Code
        {
            get { return _Code; }
            set
            {
                if (_Code != value)
                {
                    _Code = value;
                    ChangedAttributes.Add("Code");
                }
            }
        }

        /// <summary>
        /// Downloadmode is an int separate from the Downloaded flag; setting one leaves the other
        /// unchanged.
        /// </summary>
        public int Downloadmode
        {
            get { return _Downloadmode; }
            set
            {
                if (_Downloadmode != value)
                {
                    _Downloadmode = value;
                    ChangedAttributes.Add("Downloadmode");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Reseller
        {
            get { return _Reseller; }
            set
            {
                if (_Reseller != value)
                {
                    _Reseller = value;
                    ChangedAttributes.Add("Reseller");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string AppVersion
        {
            get { return _AppVersion; }
            set
            {
                if (_AppVersion != value)
                {
                    _AppVersion = value;
                    ChangedAttributes.Add("AppVersion");
                }
            }
        }

        /// <summary>
        /// Additional carries the largest limit in this class, 4000 characters, and like every text
        /// column is compared by full contents on each assignment.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(4000)]
        public string Additional
        {
            get { return _Additional; }
            set
            {
                if (_Additional != value)
                {
                    _Additional = value;
                    ChangedAttributes.Add("Additional");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string CallerType
        {
            get { return _CallerType; }
            set
            {
                if (_CallerType != value)
                {
                    _CallerType = value;
                    ChangedAttributes.Add("CallerType");
                }
            }
        }

        /// <summary>
        /// Stored and tracked here, whereas ASHistoryTmp.IsReactivation is an untracked property of
        /// the same name marked to be ignored by the database layer.
        /// </summary>
        public bool IsReactivation
        {
            get { return _IsReactivation; }
            set
            {
                if (_IsReactivation != value)
                {
                    _IsReactivation = value;
                    ChangedAttributes.Add("IsReactivation");
                }
            }
        }

        /// <summary>
        /// SystemID is annotated at 100 characters and kept as given; nothing checks it against
        /// Hostname or the other host fields.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(100)]
        public string SystemID
        {
            get { return _SystemID; }
            set
            {
                if (_SystemID != value)
                {
                    _SystemID = value;
                    ChangedAttributes.Add("SystemID");
                }
            }
        }

        /// <summary>
        /// UsedInstcodeType is a raw int with no named values defined here.
        /// </summary>
        public int UsedInstcodeType
        {
            get { return _UsedInstcodeType; }
            set
            {
                if (_UsedInstcodeType != value)
                {
                    _UsedInstcodeType = value;
                    ChangedAttributes.Add("UsedInstcodeType");
                }
            }
        }

        /// <summary>
        /// Downloaded and Uploaded are independent flags; nothing here stops both being true or
        /// ties them to Downloadmode.
        /// </summary>
        public bool Downloaded
        {
            get { return _Downloaded; }
            set
            {
                if (_Downloaded != value)
                {
                    _Downloaded = value;
                    ChangedAttributes.Add("Downloaded");
                }
            }
        }

        public bool Uploaded
        {
            get { return _Uploaded; }
            set
            {
                if (_Uploaded != value)
                {
                    _Uploaded = value;
                    ChangedAttributes.Add("Uploaded");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime Deactivated
        {
            // An empty Deactivated reads as DateTime.MinValue, since the getter never returns
            // null, so callers test for MinValue to detect it.
            get { return _Deactivated ?? DateTime.MinValue; }
            set
            {
                // With the field null, setting MinValue compares MinValue with MinValue and
                // records nothing; with a date held, setting MinValue clears it to null and
                // records Deactivated, and setting another date stores that date.
                if ((_Deactivated ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        _Deactivated = null;
                    else
                        _Deactivated = value;
                    ChangedAttributes.Add("Deactivated");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(40)]
        public string DeactivatedBy
        {
            // DeactivatedBy is not cleared when Deactivated is cleared; the two setters are
            // independent, so each must be assigned on its own.
            get { return _DeactivatedBy; }
            set
            {
                if (_DeactivatedBy != value)
                {
                    _DeactivatedBy = value;
                    ChangedAttributes.Add("DeactivatedBy");
                }
            }
        }

        /// <summary>
        /// Hosttype is a raw int with no range check; any value is stored.
        /// </summary>
        public int Hosttype
        {
            get { return _Hosttype; }
            set
            {
                if (_Hosttype != value)
                {
                    _Hosttype = value;
                    ChangedAttributes.Add("Hosttype");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime NextCheckLicence
        {
            // Same null-to-MinValue mapping as Deactivated and as ASHistory.NextCheckLicence: an
            // empty column reads as MinValue.
            get { return _NextCheckLicence ?? DateTime.MinValue; }
            set
            {
                if ((_NextCheckLicence ?? DateTime.MinValue) != value)
                {
                    // Assigning MinValue stores null, so a stored date can be cleared only through
                    // MinValue; the change is still recorded under NextCheckLicence.
                    if (value == DateTime.MinValue)
                        _NextCheckLicence = null;
                    else
                        _NextCheckLicence = value;
                    ChangedAttributes.Add("NextCheckLicence");
                }
            }
        }

        #endregion
    }
}
