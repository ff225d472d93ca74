/*
 * Represents a value set record with a name, source, type, state, code and upload and download
 * times. It is an Entity whose constructor sets the table name and whose setters add each
 * property's name to ChangedAttributes only when the value changes. The two time properties hide a
 * nullable field behind a plain DateTime, reading null as DateTime.MinValue and storing MinValue
 * as null, so callers test for an unset time by comparing with MinValue. The class has no
 * behaviour beyond this tracking, and Sourcetype and LVState are bare ints with no checks.
 */
namespace SelvaLix.Domain.Entities
{
    using log4net;
    using System;
    using System.ComponentModel.DataAnnotations;
    using PelteLin.NET.Dapper.Attributes;
    using PelteLin.NET.Dapper.Domain.Entities;
    using System.Reflection;

    public class LicValueSet : Entity
    {
        /// <summary>
        /// No defaults beyond the types' own are set. Sourcetype and LVState start at 0, and both
        /// times read as DateTime.MinValue until assigned.
        /// </summary>
        public LicValueSet()
        {
            this._tablename = "tblLicValueSet";
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idLicValueSet;
        [Key, Editable(false)]
        public int idLicValueSet
        {
            get
            {
                return this._idLicValueSet;
            }
            set
            {
                if (this._idLicValueSet != value)
                {
                    this._idLicValueSet = value;
                    this.ChangedAttributes.Add("idLicValueSet");
                }
            }
        }
        /// <summary>
        /// LVSName and LVSSource carry their 255-character limits as metadata only; the setters
        /// store longer text unchanged.
        /// </summary>
        private string _LVSName;
        [DataType(DataType.Text), StringLength(255)]
        public string LVSName
        {
            get
            {
                return this._LVSName;
            }
            set
            {
                if (this._LVSName != value)
                {
                    this._LVSName = value;
                    this.ChangedAttributes.Add("LVSName");
                }
            }
        }
        private string _LVSSource;
        [DataType(DataType.Text), StringLength(255)]
        public string LVSSource
        {
            get
            {
                return this._LVSSource;
            }
            set
            {
                if (this._LVSSource != value)
                {
                    this._LVSSource = value;
                    this.ChangedAttributes.Add("LVSSource");
                }
            }
        }
        private int _Sourcetype;
        public int Sourcetype
        {
            get
            {
                return this._Sourcetype;
            }
            set
            {
                if (this._Sourcetype != value)
                {
                    this._Sourcetype = value;
                    this.ChangedAttributes.Add("Sourcetype");
                }
            }
        }
        /// <summary>
        /// Entries in ChangedAttributes are literal strings. If this property is renamed, the list
        /// keeps reporting "code" until this literal changes too.
        /// </summary>
        private string _code;
        [DataType(DataType.Text), StringLength(250)]
        public string code
        {
            get
            {
                return this._code;
            }
            set
            {
                if (this._code != value)
                {
                    this._code = value;
                    this.ChangedAttributes.Add("code");
                }
            }
        }
        /// <summary>
        /// Any int is stored; which numbers are meaningful is not defined in this class.
        /// </summary>
        private int _LVState;
        public int LVState
        {
            get
            {
                return this._LVState;
            }
            set
            {
                if (this._LVState != value)
                {
                    this._LVState = value;
                    this.ChangedAttributes.Add("LVState");
                }
            }
        }
        /// <summary>
        /// Example: on a new set, LastUploaded reads DateTime.MinValue. Assigning a real time
        /// stores it and records LastUploaded, and assigning MinValue afterwards stores null and
        /// records the name again.
        /// </summary>
        private DateTime? _LastUploaded;
        [DataType(DataType.DateTime)]
        public DateTime LastUploaded
        {
            get
            {
                return this._LastUploaded ?? DateTime.MinValue;
            }
            set
            {
                if ((this._LastUploaded ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        this._LastUploaded = null;
                    else
                        this._LastUploaded = value;
                    this.ChangedAttributes.Add("LastUploaded");
                }
            }
        }
        /// <summary>
        /// This uses the same scheme as LastUploaded. The two times are independent, and no order
        /// between them is checked.
        /// </summary>
        private DateTime? _LastDownloaded;
        [DataType(DataType.DateTime)]
        public DateTime LastDownloaded
        {
            get
            {
                return this._LastDownloaded ?? DateTime.MinValue;
            }
            set
            {
                if ((this._LastDownloaded ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        this._LastDownloaded = null;
                    else
                        this._LastDownloaded = value;
                    this.ChangedAttributes.Add("LastDownloaded");
                }
            }
        }
        private string _CreatedBy;
        [DataType(DataType.Text), StringLength(40)]
        public string CreatedBy
        {
            get
            {
                return this._CreatedBy;
            }
            set
            {
                if (this._CreatedBy != value)
                {
                    this._CreatedBy = value;
                    this.ChangedAttributes.Add("CreatedBy");
                }
            }
        }
        private string _ModifiedBy;
        [DataType(DataType.Text), StringLength(40)]
        public string ModifiedBy
        {
            get
            {
                return this._ModifiedBy;
            }
            set
            {
                if (this._ModifiedBy != value)
                {
                    this._ModifiedBy = value;
                    this.ChangedAttributes.Add("ModifiedBy");
                }
            }
        }
    }
}
