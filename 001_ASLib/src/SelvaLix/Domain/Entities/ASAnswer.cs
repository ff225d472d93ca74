/*
 * Maps one row of tblAnswer to an object holding the sent key, its key type, an acknowledgement
 * flag, an install-code type and the idxWASRequest value. Each setter writes its field and adds
 * the property name to the inherited ChangedAttributes, but only when the value differs. Unlike
 * the activation entities it has no Created or Modified getters, so it makes no LPUtils lookups.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;

using SelvaLix.service;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblAnswer"
    /// </summary>
    public class ASAnswer : Entity
    {
        /// <summary>
        /// Class-wide logger keyed to the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idAnswer;
        private int _idxWASRequest;
        private string _SentKey;
        private int _Keytype;
        private bool _IsAcknowledged;
        private string _CreatedBy;
        private string _ModifiedBy;
        /// <summary>
        /// Plain int, so a new instance holds 0 here until it is assigned.
        /// </summary>
        private int _SetInstcodeType;

        public ASAnswer()
        {
            // Sets the inherited table name for this entity; the constructor writes no properties,
            // so no changes are recorded at construction.
            _tablename = "tblAnswer";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idAnswer
        {
            get { return _idAnswer; }
            set
            {
                // Records a change only when the id actually differs from the stored one.
                if (_idAnswer != value)
                {
                    _idAnswer = value;
                    ChangedAttributes.Add("idAnswer");
                }
            }
        }

        public int idxWASRequest
        {
            get { return _idxWASRequest; }
            set
            {
                if (_idxWASRequest != value)
                {
                    _idxWASRequest = value;
                    ChangedAttributes.Add("idxWASRequest");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string SentKey
        {
            get { return _SentKey; }
            set
            {
                // Strings are compared by content, so assigning an equal key string records
                // nothing, while changing between null and an empty string does record a change.
                if (_SentKey != value)
                {
                    _SentKey = value;
                    ChangedAttributes.Add("SentKey");
                }
            }
        }

        public int Keytype
        {
            get { return _Keytype; }
            set
            {
                if (_Keytype != value)
                {
                    _Keytype = value;
                    ChangedAttributes.Add("Keytype");
                }
            }
        }

        public bool IsAcknowledged
        {
            get { return _IsAcknowledged; }
            set
            {
                // Only a real flip of the flag is recorded; setting the same value again leaves
                // ChangedAttributes untouched.
                if (_IsAcknowledged != value)
                {
                    _IsAcknowledged = value;
                    ChangedAttributes.Add("IsAcknowledged");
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

        public int SetInstcodeType
        {
            get { return _SetInstcodeType; }
            set
            {
                // Same guard as the other setters: the name SetInstcodeType is recorded only when
                // the stored number changes.
                if (_SetInstcodeType != value)
                {
                    _SetInstcodeType = value;
                    ChangedAttributes.Add("SetInstcodeType");
                }
            }
        }

        #endregion
    }
}
