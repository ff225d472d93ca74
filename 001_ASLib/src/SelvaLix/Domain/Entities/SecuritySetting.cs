/*
 * Holds one row of tblSecuritySettings, with one property per column. Each setter stores a new
 * value and records the property name in ChangedAttributes only when the value differs from the
 * current one, so reassigning an equal value changes nothing. The constructor only sets the
 * inherited table name, and the fields start at 0, false or null.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblSecuritySettings"
    /// </summary>
    public class SecuritySetting : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// In the shown code these fields are assigned only by their property setters, which keeps
        /// ChangedAttributes in step with them.
        /// </summary>
        private int _idSecuritySettings;
        private int _IntervalValue;
        private int _IntervalType;
        private int _MaxRequests;
        private int _SettingsType;
        private bool _HttpsOnly;
        private string _Password;
        private string _RestrictedIPAddresses;
        private string _CreatedBy;
        private string _ModifiedBy;

        public SecuritySetting()
        {
            // Sets only the table name. No column gets a value here, and nothing is added to
            // ChangedAttributes.
            _tablename = "tblSecuritySettings";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idSecuritySettings
        {
            get { return _idSecuritySettings; }
            set
            {
                // Comparing before assigning keeps an unchanged key out of ChangedAttributes.
                // Starting from 0, setting 7 twice records the name only on the first call.
                if (_idSecuritySettings != value)
                {
                    _idSecuritySettings = value;
                    ChangedAttributes.Add("idSecuritySettings");
                }
            }
        }

        public int IntervalValue
        {
            get { return _IntervalValue; }
            set
            {
                if (_IntervalValue != value)
                {
                    _IntervalValue = value;
                    ChangedAttributes.Add("IntervalValue");
                }
            }
        }

        public int IntervalType
        {
            get { return _IntervalType; }
            set
            {
                if (_IntervalType != value)
                {
                    _IntervalType = value;
                    ChangedAttributes.Add("IntervalType");
                }
            }
        }

        /// <summary>
        /// MaxRequests is an int with no range check, so zero or negative values are stored as
        /// given.
        /// </summary>
        public int MaxRequests
        {
            get { return _MaxRequests; }
            set
            {
                if (_MaxRequests != value)
                {
                    _MaxRequests = value;
                    ChangedAttributes.Add("MaxRequests");
                }
            }
        }

        public int SettingsType
        {
            get { return _SettingsType; }
            set
            {
                if (_SettingsType != value)
                {
                    _SettingsType = value;
                    ChangedAttributes.Add("SettingsType");
                }
            }
        }

        /// <summary>
        /// HttpsOnly starts false. Only a switch to true, or back again, adds its name.
        /// </summary>
        public bool HttpsOnly
        {
            get { return _HttpsOnly; }
            set
            {
                if (_HttpsOnly != value)
                {
                    _HttpsOnly = value;
                    ChangedAttributes.Add("HttpsOnly");
                }
            }
        }

        /// <summary>
        /// Password is limited to 250 characters by its annotation only. The setter stores whatever
        /// string it gets, including null.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string Password
        {
            get { return _Password; }
            set
            {
                if (_Password != value)
                {
                    _Password = value;
                    ChangedAttributes.Add("Password");
                }
            }
        }

        /// <summary>
        /// RestrictedIPAddresses allows up to 3000 characters, the largest limit in this class. The
        /// text is stored whole and is not split or checked here.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(3000)]
        public string RestrictedIPAddresses
        {
            get { return _RestrictedIPAddresses; }
            set
            {
                if (_RestrictedIPAddresses != value)
                {
                    _RestrictedIPAddresses = value;
                    ChangedAttributes.Add("RestrictedIPAddresses");
                }
            }
        }

        /// <summary>
        /// CreatedBy and ModifiedBy share a 40-character limit. Null and an empty string count as
        /// different values, so replacing null with "" is recorded.
        /// </summary>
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

        #endregion
    }
}
