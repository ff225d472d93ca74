/*
 * Maps a row of tblPKeyGenConf, holding the key generation settings for one module ID within a
 * project and licence: one bool and six integer options. All persisted setters, the key included,
 * record their name through base.ChangedAttributes only on a real change. SourceFile and
 * ProjectXMLFilename are plain auto-properties excluded from the database and not tracked. logMe
 * writes the module's settings to the class logger at Debug level, one header line and then one
 * line per option.
 */
using System;
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using log4net;
using System.Reflection;

namespace SelvaLix.Domain.Entities
{
    public class PKeyGenConf : Entity
    {
        /// <summary>
        /// GetCurrentMethod in the static initializer yields PKeyGenConf as the declaring type, so
        /// log output is grouped under this class name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public PKeyGenConf()
        {
            _tablename = @"tblPKeyGenConf";
        }

        #region Attributes

        private int _idKeyGenConf;
        [Key]
        [Editable(false)]
        public int idKeyGenConf { get { return _idKeyGenConf; } set { if (_idKeyGenConf != value) { _idKeyGenConf = value; base.ChangedAttributes.Add("idKeyGenConf"); } } }


        private int _idxProject;
        public int idxProject { get { return _idxProject; } set { if (_idxProject != value) { _idxProject = value; base.ChangedAttributes.Add("idxProject"); } } }


        private int _idxPLicence;
        public int idxPLicence { get { return _idxPLicence; } set { if (_idxPLicence != value) { _idxPLicence = value; base.ChangedAttributes.Add("idxPLicence"); } } }


        private string _ModuleID;
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; base.ChangedAttributes.Add("ModuleID"); } } }


        private bool _KeyForModuleID;
        /// <summary>
        /// This bool is tracked only when it flips.
        /// </summary>
        public bool KeyForModuleID { get { return _KeyForModuleID; } set { if (_KeyForModuleID != value) { _KeyForModuleID = value; base.ChangedAttributes.Add("KeyForModuleID"); } } }


        private int _KeyWithValue;
        /// <summary>
        /// These integer options share one pattern: assigning a different value stores it and
        /// records the name, while assigning the same value does nothing.
        /// </summary>
        public int KeyWithValue { get { return _KeyWithValue; } set { if (_KeyWithValue != value) { _KeyWithValue = value; base.ChangedAttributes.Add("KeyWithValue"); } } }


        private int _KeyWithDemo;
        public int KeyWithDemo { get { return _KeyWithDemo; } set { if (_KeyWithDemo != value) { _KeyWithDemo = value; base.ChangedAttributes.Add("KeyWithDemo"); } } }


        private int _KeyWithWebActivation;
        public int KeyWithWebActivation { get { return _KeyWithWebActivation; } set { if (_KeyWithWebActivation != value) { _KeyWithWebActivation = value; base.ChangedAttributes.Add("KeyWithWebActivation"); } } }


        private int _KeyWithDays;
        /// <summary>
        /// Values are stored as given, with no range check.
        /// </summary>
        public int KeyWithDays { get { return _KeyWithDays; } set { if (_KeyWithDays != value) { _KeyWithDays = value; base.ChangedAttributes.Add("KeyWithDays"); } } }


        private int _KeyWithAbsValue;
        public int KeyWithAbsValue { get { return _KeyWithAbsValue; } set { if (_KeyWithAbsValue != value) { _KeyWithAbsValue = value; base.ChangedAttributes.Add("KeyWithAbsValue"); } } }


        private int _KeyWithAbsDays;
        public int KeyWithAbsDays { get { return _KeyWithAbsDays; } set { if (_KeyWithAbsDays != value) { _KeyWithAbsDays = value; base.ChangedAttributes.Add("KeyWithAbsDays"); } } }

        /// <summary>
        /// Auto-properties like this one bypass change tracking entirely.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public string SourceFile { get; set; }

        [Database(IgnoreProperty = true)]
        public string ProjectXMLFilename { get; set; }
        #endregion Attributes

        /// <summary>
        /// The projectname and projectXML arguments appear only in the header line, and the eight
        /// option lines come from this instance's own properties. The messages are built before
        /// Debug is called, whatever the logger level.
        /// </summary>
        public void logMe(string projectname, string projectXML)
        {
            // string.Format renders a null ModuleID or null argument as empty text in the header.
            log.Debug(string.Format("***KeyGenConf(Product)  {0} of project {1} using ProjectXML {2}:", ModuleID, projectname, projectXML));
            // Convert.ToString on a bool yields True or False.
            log.Debug("  KeyForModuleID       = " + Convert.ToString(KeyForModuleID));
            log.Debug("  KeyWithValue         = " + Convert.ToString(KeyWithValue));
            log.Debug("  KeyWithDemo          = " + Convert.ToString(KeyWithDemo));
            log.Debug("  KeyWithWebActivation = " + Convert.ToString(KeyWithWebActivation));
            // The labels are padded so the equals signs line up. For example, KeyWithDays of 30
            // logs as "  KeyWithDays          = 30".
            log.Debug("  KeyWithDays          = " + Convert.ToString(KeyWithDays));
            log.Debug("  KeyWithAbsValue      = " + Convert.ToString(KeyWithAbsValue));
            log.Debug("  KeyWithAbsDays       = " + Convert.ToString(KeyWithAbsDays));
        }
    }
}
