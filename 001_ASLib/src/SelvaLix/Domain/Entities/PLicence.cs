/*
 * Models one row of the licence table as a change-tracked entity with a wide set of int, bool and
 * string columns. Every column property follows one pattern: a private backing field declared just
 * above it, and a setter that writes the field only when the new value differs. On a difference,
 * the setter also adds the column name to base.ChangedAttributes. The constructor sets the
 * inherited table name. SourceFile is the one property outside this pattern. Length limits appear
 * only as attributes, never as checks inside setters.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using log4net;

namespace SelvaLix.Domain.Entities
{
    public class PLicence : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The verbatim prefix changes nothing for this name, which has no backslashes or quotes.
        /// The constructor's only work is setting the table name before properties are assigned.
        /// </summary>
        public PLicence()
        {
            _tablename = @"tblPLicence";
        }

        #region Attributes

        private int _idPLicence;
        /// <summary>
        /// Key with Editable(false) marks the identifier column. The one-line setter still stores
        /// and records any differing value, so nothing in this class stops the key from changing.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idPLicence { get { return _idPLicence; } set { if (_idPLicence != value) { _idPLicence = value; base.ChangedAttributes.Add("idPLicence"); } } }


        private int _idxProject;
        /// <summary>
        /// The condensed one-line form is the same compare, assign, record sequence, adding
        /// "idxProject" only on a difference.
        /// </summary>
        public int idxProject { get { return _idxProject; } set { if (_idxProject != value) { _idxProject = value; base.ChangedAttributes.Add("idxProject"); } } }


        private int _CopyProtection;
        public int CopyProtection { get { return _CopyProtection; } set { if (_CopyProtection != value) { _CopyProtection = value; base.ChangedAttributes.Add("CopyProtection"); } } }


        /// <summary>
        /// ProjectName allows up to 255 characters as metadata; assigning the same text as the
        /// current value does not mark the column changed.
        /// </summary>
        private string _ProjectName;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ProjectName { get { return _ProjectName; } set { if (_ProjectName != value) { _ProjectName = value; base.ChangedAttributes.Add("ProjectName"); } } }


        private int _SecurityLevel;
        /// <summary>
        /// SecurityLevel, like CopyProtection above, accepts any int, negatives included, and
        /// records it whenever it differs.
        /// </summary>
        public int SecurityLevel { get { return _SecurityLevel; } set { if (_SecurityLevel != value) { _SecurityLevel = value; base.ChangedAttributes.Add("SecurityLevel"); } } }


        private string _NameLicenceFile;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string NameLicenceFile { get { return _NameLicenceFile; } set { if (_NameLicenceFile != value) { _NameLicenceFile = value; base.ChangedAttributes.Add("NameLicenceFile"); } } }


        private int _NextLicFileKey;
        /// <summary>
        /// NextLicFileKey starts at 0 on a new instance, so setting it to 0 before loading any row
        /// adds nothing to ChangedAttributes.
        /// </summary>
        public int NextLicFileKey { get { return _NextLicFileKey; } set { if (_NextLicFileKey != value) { _NextLicFileKey = value; base.ChangedAttributes.Add("NextLicFileKey"); } } }


        private string _CustomerName;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string CustomerName { get { return _CustomerName; } set { if (_CustomerName != value) { _CustomerName = value; base.ChangedAttributes.Add("CustomerName"); } } }


        private string _TagValue;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string TagValue { get { return _TagValue; } set { if (_TagValue != value) { _TagValue = value; base.ChangedAttributes.Add("TagValue"); } } }


        private string _WebServiceURL;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string WebServiceURL { get { return _WebServiceURL; } set { if (_WebServiceURL != value) { _WebServiceURL = value; base.ChangedAttributes.Add("WebServiceURL"); } } }


        private string _AppVersion;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string AppVersion { get { return _AppVersion; } set { if (_AppVersion != value) { _AppVersion = value; base.ChangedAttributes.Add("AppVersion"); } } }


        private string _MainModuleID;
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string MainModuleID { get { return _MainModuleID; } set { if (_MainModuleID != value) { _MainModuleID = value; base.ChangedAttributes.Add("MainModuleID"); } } }


        private bool _ShowWAStartPage;
        /// <summary>
        /// The three ShowWA flags each start false. On a fresh instance, assigning true records the
        /// column, and a later assignment of false records it again.
        /// </summary>
        public bool ShowWAStartPage { get { return _ShowWAStartPage; } set { if (_ShowWAStartPage != value) { _ShowWAStartPage = value; base.ChangedAttributes.Add("ShowWAStartPage"); } } }


        private bool _ShowWAProgressPage;
        public bool ShowWAProgressPage { get { return _ShowWAProgressPage; } set { if (_ShowWAProgressPage != value) { _ShowWAProgressPage = value; base.ChangedAttributes.Add("ShowWAProgressPage"); } } }


        private bool _ShowWAResultPage;
        public bool ShowWAResultPage { get { return _ShowWAResultPage; } set { if (_ShowWAResultPage != value) { _ShowWAResultPage = value; base.ChangedAttributes.Add("ShowWAResultPage"); } } }


        private bool _AllowChangeWASURL;
        public bool AllowChangeWASURL { get { return _AllowChangeWASURL; } set { if (_AllowChangeWASURL != value) { _AllowChangeWASURL = value; base.ChangedAttributes.Add("AllowChangeWASURL"); } } }


        private bool _AllowSetVal;
        public bool AllowSetVal { get { return _AllowSetVal; } set { if (_AllowSetVal != value) { _AllowSetVal = value; base.ChangedAttributes.Add("AllowSetVal"); } } }


        private int _DefaultDiffPct;
        /// <summary>
        /// DefaultDiffPct and DiffPct are separate int columns with separate tracking; setting one
        /// never marks the other.
        /// </summary>
        public int DefaultDiffPct { get { return _DefaultDiffPct; } set { if (_DefaultDiffPct != value) { _DefaultDiffPct = value; base.ChangedAttributes.Add("DefaultDiffPct"); } } }


        private string _Manufacturers;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Manufacturers { get { return _Manufacturers; } set { if (_Manufacturers != value) { _Manufacturers = value; base.ChangedAttributes.Add("Manufacturers"); } } }


        private string _ProjectSecureKey;
        /// <summary>
        /// ProjectSecureKey carries a 255-character limit. ReadKey and WriteKey below have
        /// DataType(Text) but no StringLength, so no length metadata exists for them.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ProjectSecureKey { get { return _ProjectSecureKey; } set { if (_ProjectSecureKey != value) { _ProjectSecureKey = value; base.ChangedAttributes.Add("ProjectSecureKey"); } } }


        private string _ReadKey;
        [DataType(DataType.Text)]
        public string ReadKey { get { return _ReadKey; } set { if (_ReadKey != value) { _ReadKey = value; base.ChangedAttributes.Add("ReadKey"); } } }


        private string _WriteKey;
        [DataType(DataType.Text)]
        public string WriteKey { get { return _WriteKey; } set { if (_WriteKey != value) { _WriteKey = value; base.ChangedAttributes.Add("WriteKey"); } } }


        private bool _TamperDetection;
        /// <summary>
        /// TamperDetection and its Mode, Days and GraceTimes columns are tracked independently;
        /// turning TamperDetection on neither sets nor records the other three.
        /// </summary>
        public bool TamperDetection { get { return _TamperDetection; } set { if (_TamperDetection != value) { _TamperDetection = value; base.ChangedAttributes.Add("TamperDetection"); } } }


        private int _TamperDetectionMode;
        public int TamperDetectionMode { get { return _TamperDetectionMode; } set { if (_TamperDetectionMode != value) { _TamperDetectionMode = value; base.ChangedAttributes.Add("TamperDetectionMode"); } } }


        private int _TamperDetectionDays;
        public int TamperDetectionDays { get { return _TamperDetectionDays; } set { if (_TamperDetectionDays != value) { _TamperDetectionDays = value; base.ChangedAttributes.Add("TamperDetectionDays"); } } }


        private int _TamperDetectionGraceTimes;
        public int TamperDetectionGraceTimes { get { return _TamperDetectionGraceTimes; } set { if (_TamperDetectionGraceTimes != value) { _TamperDetectionGraceTimes = value; base.ChangedAttributes.Add("TamperDetectionGraceTimes"); } } }


        private int _LicenceVerification;
        public int LicenceVerification { get { return _LicenceVerification; } set { if (_LicenceVerification != value) { _LicenceVerification = value; base.ChangedAttributes.Add("LicenceVerification"); } } }


        private string _EndVerification;
        /// <summary>
        /// EndVerification is stored as text of up to 50 characters, so it is compared and recorded
        /// by string contents.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string EndVerification { get { return _EndVerification; } set { if (_EndVerification != value) { _EndVerification = value; base.ChangedAttributes.Add("EndVerification"); } } }


        private int _ConcurrentUserLevel;
        public int ConcurrentUserLevel { get { return _ConcurrentUserLevel; } set { if (_ConcurrentUserLevel != value) { _ConcurrentUserLevel = value; base.ChangedAttributes.Add("ConcurrentUserLevel"); } } }


        private int _CheckInterval;
        /// <summary>
        /// CheckInterval has no range check in its setter; zero or negative values are stored and
        /// recorded whenever they differ.
        /// </summary>
        public int CheckInterval { get { return _CheckInterval; } set { if (_CheckInterval != value) { _CheckInterval = value; base.ChangedAttributes.Add("CheckInterval"); } } }


        private int _DiffPct;
        public int DiffPct { get { return _DiffPct; } set { if (_DiffPct != value) { _DiffPct = value; base.ChangedAttributes.Add("DiffPct"); } } }


        private string _Reseller;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Reseller { get { return _Reseller; } set { if (_Reseller != value) { _Reseller = value; base.ChangedAttributes.Add("Reseller"); } } }


        private bool _AllowApplySerialKey;
        public bool AllowApplySerialKey { get { return _AllowApplySerialKey; } set { if (_AllowApplySerialKey != value) { _AllowApplySerialKey = value; base.ChangedAttributes.Add("AllowApplySerialKey"); } } }


        private bool _UseAlwaysAllModulesForCPSwOn;
        public bool UseAlwaysAllModulesForCPSwOn { get { return _UseAlwaysAllModulesForCPSwOn; } set { if (_UseAlwaysAllModulesForCPSwOn != value) { _UseAlwaysAllModulesForCPSwOn = value; base.ChangedAttributes.Add("UseAlwaysAllModulesForCPSwOn"); } } }


        private int _WebRequestTimeoutInSec;
        /// <summary>
        /// WebRequestTimeoutInSec defaults to 0 on a new instance, and the setter enforces no
        /// range, so any differing int is stored and recorded.
        /// </summary>
        public int WebRequestTimeoutInSec { get { return _WebRequestTimeoutInSec; } set { if (_WebRequestTimeoutInSec != value) { _WebRequestTimeoutInSec = value; base.ChangedAttributes.Add("WebRequestTimeoutInSec"); } } }


        private bool _AnonymizedMetrics;
        public bool AnonymizedMetrics { get { return _AnonymizedMetrics; } set { if (_AnonymizedMetrics != value) { _AnonymizedMetrics = value; base.ChangedAttributes.Add("AnonymizedMetrics"); } } }


        private int _SignalState;
        /// <summary>
        /// SignalState (int) and SystemSignals (string, 255) are distinct columns; changing one
        /// does not mark the other.
        /// </summary>
        public int SignalState { get { return _SignalState; } set { if (_SignalState != value) { _SignalState = value; base.ChangedAttributes.Add("SignalState"); } } }


        private string _SystemSignals;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string SystemSignals { get { return _SystemSignals; } set { if (_SystemSignals != value) { _SystemSignals = value; base.ChangedAttributes.Add("SystemSignals"); } } }


        private int _BackupInterval;
        public int BackupInterval { get { return _BackupInterval; } set { if (_BackupInterval != value) { _BackupInterval = value; base.ChangedAttributes.Add("BackupInterval"); } } }


        private bool _IsMain;
        /// <summary>
        /// IsMain is the last column that goes through change tracking; the property after it is
        /// handled differently.
        /// </summary>
        public bool IsMain { get { return _IsMain; } set { if (_IsMain != value) { _IsMain = value; base.ChangedAttributes.Add("IsMain"); } } }


        /// <summary>
        /// SourceFile has no backing field and no comparison logic, so assigning it never adds to
        /// ChangedAttributes. It is the only property here tagged with the Database attribute, with
        /// IgnoreProperty set to true.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public string SourceFile { get; set; }

        #endregion Attributes
    }
}
