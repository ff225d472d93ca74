/*
 * Holds one row of the tblPModule table as an object with one property per column. Every property
 * setter compares the new value with the stored one. Only when they differ does it store the value
 * and add the property's name to the inherited ChangedAttributes, so that collection names just
 * the columns assigned a new value. A new object starts with 0, false or null in every field and
 * with the table name set by the constructor. No code here reads or writes the database.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using log4net;

namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// The data annotations on the properties declare the primary key and the longest allowed
    /// texts. The setters of this class check none of them.
    /// </summary>
    public class PModule : Entity
    {
        /// <summary>
        /// Logger named after this class, shared by all PModule objects because it is static.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sets only the table name. Every column field keeps its default, and this constructor
        /// adds nothing to ChangedAttributes.
        /// </summary>
        public PModule()
        {
            _tablename = @"tblPModule";
        }

        #region Attributes

        /// <summary>
        /// Key column, marked as not editable. Setting it to 0 on a new object records no change,
        /// because 0 is already the field's default.
        /// </summary>
        private int _idPModule;
        [Key]
        [Editable(false)]
        public int idPModule { get { return _idPModule; } set { if (_idPModule != value) { _idPModule = value; base.ChangedAttributes.Add("idPModule"); } } }


        private int _idxPLicence;
        public int idxPLicence { get { return _idxPLicence; } set { if (_idxPLicence != value) { _idxPLicence = value; base.ChangedAttributes.Add("idxPLicence"); } } }


        /// <summary>
        /// ModuleID is limited to 50 characters by its annotation, while the other text columns
        /// here allow 255.
        /// </summary>
        private string _ModuleID;
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; base.ChangedAttributes.Add("ModuleID"); } } }


        private string _ModuleName;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ModuleName { get { return _ModuleName; } set { if (_ModuleName != value) { _ModuleName = value; base.ChangedAttributes.Add("ModuleName"); } } }


        private int _ModuleType;
        public int ModuleType { get { return _ModuleType; } set { if (_ModuleType != value) { _ModuleType = value; base.ChangedAttributes.Add("ModuleType"); } } }


        /// <summary>
        /// For text columns, null and an empty string are different values. Setting "" on a new
        /// object, whose field is still null, records a change.
        /// </summary>
        private string _Value;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Value { get { return _Value; } set { if (_Value != value) { _Value = value; base.ChangedAttributes.Add("Value"); } } }


        /// <summary>
        /// Numeric columns such as Days are stored as given. The setter makes no sign or range
        /// check, so negative numbers pass.
        /// </summary>
        private int _Days;
        public int Days { get { return _Days; } set { if (_Days != value) { _Days = value; base.ChangedAttributes.Add("Days"); } } }


        /// <summary>
        /// ValidUntilDay is kept as text of up to 255 characters, and this class does not parse it
        /// as a date.
        /// </summary>
        private string _ValidUntilDay;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ValidUntilDay { get { return _ValidUntilDay; } set { if (_ValidUntilDay != value) { _ValidUntilDay = value; base.ChangedAttributes.Add("ValidUntilDay"); } } }


        /// <summary>
        /// Boolean columns start false. Assigning false to a fresh object leaves ChangedAttributes
        /// as it was, while assigning true adds the name.
        /// </summary>
        private bool _LoadAsDefault;
        public bool LoadAsDefault { get { return _LoadAsDefault; } set { if (_LoadAsDefault != value) { _LoadAsDefault = value; base.ChangedAttributes.Add("LoadAsDefault"); } } }


        private int _WebActivation;
        public int WebActivation { get { return _WebActivation; } set { if (_WebActivation != value) { _WebActivation = value; base.ChangedAttributes.Add("WebActivation"); } } }


        private string _TagValueModule;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string TagValueModule { get { return _TagValueModule; } set { if (_TagValueModule != value) { _TagValueModule = value; base.ChangedAttributes.Add("TagValueModule"); } } }


        private int _IsSerial;
        public int IsSerial { get { return _IsSerial; } set { if (_IsSerial != value) { _IsSerial = value; base.ChangedAttributes.Add("IsSerial"); } } }


        private int _ActivationStateAfterCPon;
        public int ActivationStateAfterCPon { get { return _ActivationStateAfterCPon; } set { if (_ActivationStateAfterCPon != value) { _ActivationStateAfterCPon = value; base.ChangedAttributes.Add("ActivationStateAfterCPon"); } } }


        private int _EasyGoWorkflow;
        public int EasyGoWorkflow { get { return _EasyGoWorkflow; } set { if (_EasyGoWorkflow != value) { _EasyGoWorkflow = value; base.ChangedAttributes.Add("EasyGoWorkflow"); } } }


        private bool _AllowDeactivate;
        public bool AllowDeactivate { get { return _AllowDeactivate; } set { if (_AllowDeactivate != value) { _AllowDeactivate = value; base.ChangedAttributes.Add("AllowDeactivate"); } } }


        private int _AbsoluteLics;
        public int AbsoluteLics { get { return _AbsoluteLics; } set { if (_AbsoluteLics != value) { _AbsoluteLics = value; base.ChangedAttributes.Add("AbsoluteLics"); } } }


        private int _AbsoluteDays;
        public int AbsoluteDays { get { return _AbsoluteDays; } set { if (_AbsoluteDays != value) { _AbsoluteDays = value; base.ChangedAttributes.Add("AbsoluteDays"); } } }


        private bool _Demoversion;
        public bool Demoversion { get { return _Demoversion; } set { if (_Demoversion != value) { _Demoversion = value; base.ChangedAttributes.Add("Demoversion"); } } }


        private int _ForceOnlineCheck;
        public int ForceOnlineCheck { get { return _ForceOnlineCheck; } set { if (_ForceOnlineCheck != value) { _ForceOnlineCheck = value; base.ChangedAttributes.Add("ForceOnlineCheck"); } } }


        private int _ModuleVerification;
        public int ModuleVerification { get { return _ModuleVerification; } set { if (_ModuleVerification != value) { _ModuleVerification = value; base.ChangedAttributes.Add("ModuleVerification"); } } }


        /// <summary>
        /// EndModuleVerification is text, while ModuleVerification above is an int. Each is set and
        /// recorded on its own.
        /// </summary>
        private string _EndModuleVerification;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string EndModuleVerification { get { return _EndModuleVerification; } set { if (_EndModuleVerification != value) { _EndModuleVerification = value; base.ChangedAttributes.Add("EndModuleVerification"); } } }


        private int _SubGraceDays;
        public int SubGraceDays { get { return _SubGraceDays; } set { if (_SubGraceDays != value) { _SubGraceDays = value; base.ChangedAttributes.Add("SubGraceDays"); } } }


        private int _LocalReuse;
        public int LocalReuse { get { return _LocalReuse; } set { if (_LocalReuse != value) { _LocalReuse = value; base.ChangedAttributes.Add("LocalReuse"); } } }


        /// <summary>
        /// The switch-on and switch-off keys are plain strings of up to 255 characters each. Each
        /// is recorded under its own name when it changes.
        /// </summary>
        private string _CopyProtectionSwitchOnKey;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string CopyProtectionSwitchOnKey { get { return _CopyProtectionSwitchOnKey; } set { if (_CopyProtectionSwitchOnKey != value) { _CopyProtectionSwitchOnKey = value; base.ChangedAttributes.Add("CopyProtectionSwitchOnKey"); } } }


        private string _CopyProtectionSwitchOffKey;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string CopyProtectionSwitchOffKey { get { return _CopyProtectionSwitchOffKey; } set { if (_CopyProtectionSwitchOffKey != value) { _CopyProtectionSwitchOffKey = value; base.ChangedAttributes.Add("CopyProtectionSwitchOffKey"); } } }


        #endregion Attributes
    }
}
