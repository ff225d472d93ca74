/*
 * Carries one tblInstcode row: the key, an int idxWASRequest, an int Code, the Instcode text
 * annotated up to 50 characters, and audit names. Each setter stores a different value and adds
 * the column name to the inherited ChangedAttributes; equal values are ignored.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblInstcode"
    /// </summary>
    public class ASInstCode : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idInstcode;
        private int _idxWASRequest;
        private int _Code;
        private string _Instcode;
        private string _CreatedBy;
        private string _ModifiedBy;

        public ASInstCode()
        {
            // This string, not the class name, names the table; it is written tblInstcode, with a
            // lower-case c.
            _tablename = "tblInstcode";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idInstcode
        {
            get { return _idInstcode; }
            set
            {
                if (_idInstcode != value)
                {
                    _idInstcode = value;
                    ChangedAttributes.Add("idInstcode");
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

        /// <summary>
        /// Code is an int while Instcode is text; the two are stored independently and nothing here
        /// keeps them consistent.
        /// </summary>
        public int Code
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
        /// StringLength(50) is metadata only: a 60-character value is stored and recorded by this
        /// setter, and any length check happens where the attributes are validated.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Instcode
        {
            get { return _Instcode; }
            set
            {
                if (_Instcode != value)
                {
                    _Instcode = value;
                    ChangedAttributes.Add("Instcode");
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

        /// <summary>
        /// ModifiedBy is not updated by the other setters; a change to Instcode leaves it as it was
        /// unless the caller assigns it too.
        /// </summary>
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

        #endregion
    }
}
