/*
 * Holds one company settings record as an Entity whose property setters add the property's name to
 * the inherited ChangedAttributes list only when the stored value actually changes. The
 * constructor sets the table name, and the attributes on each property describe its key role, data
 * type and length limit for whatever code reads them. Two nullable date fields are exposed as
 * plain DateTime values, with DateTime.MinValue standing for "no date", so callers never handle
 * null. Assigning a value equal to the current one leaves ChangedAttributes untouched, so the list
 * names only properties that really moved.
 */
namespace SelvaLix.Domain.Entities
{
    using log4net;
    using System;
    using System.ComponentModel.DataAnnotations;
    using PelteLin.NET.Dapper.Attributes;
    using PelteLin.NET.Dapper.Domain.Entities;
    using System.Reflection;

    public class CompanyInformation : Entity
    {
        /// <summary>
        /// Only the table name is set here; every backing field starts at its default (0, false or
        /// null), and ChangedAttributes receives nothing until a setter runs with a different
        /// value.
        /// </summary>
        public CompanyInformation()
        {
            this._tablename = "tblCompanyInformation";
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idCompanyInformation;
        /// <summary>
        /// The key is marked not editable, but its setter still records a change when the value
        /// differs. Assigning an id after construction therefore adds idCompanyInformation to
        /// ChangedAttributes like any other field.
        /// </summary>
        [Key, Editable(false)]
        public int idCompanyInformation
        {
            get
            {
                return this._idCompanyInformation;
            }
            set
            {
                // The setter compares before storing. Setting the same id twice calls Add once,
                // while changing it and then changing it back calls Add twice.
                if (this._idCompanyInformation != value)
                {
                    this._idCompanyInformation = value;
                    this.ChangedAttributes.Add("idCompanyInformation");
                }
            }
        }
        private string _CompanyName;
        /// <summary>
        /// The 250 limit is metadata only, and the setter stores a string of any length. A change
        /// from null to an empty string counts as a change, because string comparison is by value
        /// and null differs from "".
        /// </summary>
        [DataType(DataType.Text), StringLength(250)]
        public string CompanyName
        {
            get
            {
                return this._CompanyName;
            }
            set
            {
                if (this._CompanyName != value)
                {
                    this._CompanyName = value;
                    this.ChangedAttributes.Add("CompanyName");
                }
            }
        }
        private string _Logo;
        [DataType(DataType.Text), StringLength(250)]
        public string Logo
        {
            get
            {
                return this._Logo;
            }
            set
            {
                if (this._Logo != value)
                {
                    this._Logo = value;
                    this.ChangedAttributes.Add("Logo");
                }
            }
        }
        /// <summary>
        /// This is a plain int that defaults to 0. A fresh object reports 0 with no entry in
        /// ChangedAttributes, so 0 cannot be told apart from "never set" through this property
        /// alone.
        /// </summary>
        private int _HostingPackage;
        public int HostingPackage
        {
            get
            {
                return this._HostingPackage;
            }
            set
            {
                if (this._HostingPackage != value)
                {
                    this._HostingPackage = value;
                    this.ChangedAttributes.Add("HostingPackage");
                }
            }
        }
        private bool _GTCAccepted;
        public bool GTCAccepted
        {
            get
            {
                return this._GTCAccepted;
            }
            set
            {
                if (this._GTCAccepted != value)
                {
                    this._GTCAccepted = value;
                    this.ChangedAttributes.Add("GTCAccepted");
                }
            }
        }
        /// <summary>
        /// GTCAcceptedBy and GTCAccepted are set independently, and nothing here keeps one in step
        /// with the other.
        /// </summary>
        private string _GTCAcceptedBy;
        [DataType(DataType.Text), StringLength(40)]
        public string GTCAcceptedBy
        {
            get
            {
                return this._GTCAcceptedBy;
            }
            set
            {
                if (this._GTCAcceptedBy != value)
                {
                    this._GTCAcceptedBy = value;
                    this.ChangedAttributes.Add("GTCAcceptedBy");
                }
            }
        }
        private string _HostingID;
        [DataType(DataType.Text), StringLength(20)]
        public string HostingID
        {
            get
            {
                return this._HostingID;
            }
            set
            {
                if (this._HostingID != value)
                {
                    this._HostingID = value;
                    this.ChangedAttributes.Add("HostingID");
                }
            }
        }
        /// <summary>
        /// The field is nullable but the property is a plain DateTime: a null field reads as
        /// DateTime.MinValue, and writing DateTime.MinValue stores null again. Example: on a new
        /// object, assigning MinValue compares MinValue with MinValue and records nothing.
        /// Assigning a real date and then MinValue records the name twice and leaves the field
        /// null.
        /// </summary>
        private DateTime? _HostingValidFrom;
        [DataType(DataType.DateTime)]
        public DateTime HostingValidFrom
        {
            get
            {
                return this._HostingValidFrom ?? DateTime.MinValue;
            }
            set
            {
                // Null is folded into MinValue before the comparison, so null and MinValue count
                // as the same value. DateTime equality compares ticks only, so two values with
                // equal ticks but different Kind count as unchanged.
                if ((this._HostingValidFrom ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        this._HostingValidFrom = null;
                    else
                        this._HostingValidFrom = value;
                    this.ChangedAttributes.Add("HostingValidFrom");
                }
            }
        }
        /// <summary>
        /// This uses the same MinValue-for-null scheme as HostingValidFrom. The two dates are set
        /// independently, and no order between them is checked.
        /// </summary>
        private DateTime? _HostingValidTo;
        [DataType(DataType.DateTime)]
        public DateTime HostingValidTo
        {
            get
            {
                return this._HostingValidTo ?? DateTime.MinValue;
            }
            set
            {
                if ((this._HostingValidTo ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        this._HostingValidTo = null;
                    else
                        this._HostingValidTo = value;
                    this.ChangedAttributes.Add("HostingValidTo");
                }
            }
        }
        /// <summary>
        /// This is free text limited to 250 characters by its attribute; the setter does not parse
        /// or check it as a time zone identifier.
        /// </summary>
        private string _Timezone;
        [DataType(DataType.Text), StringLength(250)]
        public string Timezone
        {
            get
            {
                return this._Timezone;
            }
            set
            {
                if (this._Timezone != value)
                {
                    this._Timezone = value;
                    this.ChangedAttributes.Add("Timezone");
                }
            }
        }
        /// <summary>
        /// Any int is accepted, including zero and negative numbers; the unit and meaning are left
        /// to the code that reads it.
        /// </summary>
        private int _PasswordExpiryPeriod;
        public int PasswordExpiryPeriod
        {
            get
            {
                return this._PasswordExpiryPeriod;
            }
            set
            {
                if (this._PasswordExpiryPeriod != value)
                {
                    this._PasswordExpiryPeriod = value;
                    this.ChangedAttributes.Add("PasswordExpiryPeriod");
                }
            }
        }
        private bool _TwoFactorAuth;
        public bool TwoFactorAuth
        {
            get
            {
                return this._TwoFactorAuth;
            }
            set
            {
                if (this._TwoFactorAuth != value)
                {
                    this._TwoFactorAuth = value;
                    this.ChangedAttributes.Add("TwoFactorAuth");
                }
            }
        }
        /// <summary>
        /// CreatedBy and ModifiedBy are ordinary tracked strings. Nothing in this class fills them
        /// in, so they change only when a caller assigns them.
        /// </summary>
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
