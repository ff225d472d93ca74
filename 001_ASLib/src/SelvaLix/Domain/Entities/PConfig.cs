/*
 * Maps a row of tblPConfig: a named configuration value tied to a licence index, with system and
 * visibility flags and an integer tag. Every setter, the key included, records its property name
 * through base.ChangedAttributes when the value differs. This entity therefore tracks a key
 * assignment, unlike the other entities whose key setters skip tracking.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using log4net;

namespace SelvaLix.Domain.Entities
{
    public class PConfig : Entity
    {
        /// <summary>
        /// The logger is named after the declaring type, because GetCurrentMethod inside the static
        /// initializer belongs to PConfig.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public PConfig()
        {
            _tablename = @"tblPConfig";
        }

        #region Attributes

        private int _idPConfig;
        [Key]
        [Editable(false)]
        public int idPConfig { get { return _idPConfig; } set { if (_idPConfig != value) { _idPConfig = value; base.ChangedAttributes.Add("idPConfig"); } } }


        private int _idxPLicence;
        public int idxPLicence { get { return _idxPLicence; } set { if (_idxPLicence != value) { _idxPLicence = value; base.ChangedAttributes.Add("idxPLicence"); } } }


        private string _Configname;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Configname { get { return _Configname; } set { if (_Configname != value) { _Configname = value; base.ChangedAttributes.Add("Configname"); } } }


        private string _Configvalue;
        /// <summary>
        /// Configvalue has no StringLength attribute, unlike Configname.
        /// </summary>
        [DataType(DataType.Text)]
        public string Configvalue { get { return _Configvalue; } set { if (_Configvalue != value) { _Configvalue = value; base.ChangedAttributes.Add("Configvalue"); } } }


        private bool _IsSystem;
        /// <summary>
        /// A bool setter records a change only on a flip, so setting false on a new instance is not
        /// tracked.
        /// </summary>
        public bool IsSystem { get { return _IsSystem; } set { if (_IsSystem != value) { _IsSystem = value; base.ChangedAttributes.Add("IsSystem"); } } }


        private bool _IsVisible;
        public bool IsVisible { get { return _IsVisible; } set { if (_IsVisible != value) { _IsVisible = value; base.ChangedAttributes.Add("IsVisible"); } } }


        private int _ConfigTag;
        /// <summary>
        /// The integer tag follows the same compare-then-record pattern.
        /// </summary>
        public int ConfigTag { get { return _ConfigTag; } set { if (_ConfigTag != value) { _ConfigTag = value; base.ChangedAttributes.Add("ConfigTag"); } } }


        #endregion Attributes
    }
}
