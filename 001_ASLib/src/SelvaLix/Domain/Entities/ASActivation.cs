/*
 * Maps one row of tblWASActivation to an object whose setters write a backing field and add the
 * property name to the inherited ChangedAttributes, but only when the new value differs from the
 * stored one. Created and Modified have no setters; they are fetched lazily through LPUtils once
 * the row has a positive id, then cached. checkKeyOk tests the lock flag, the expiry date, the
 * maximum version and the try counter in that fixed order, and returns the code of the first test
 * that decides the result. The caller passes a default try limit, which the row's own MaxTries
 * replaces when it is neither null nor zero, and gets the abuse flag back through a ref parameter.
 */
using System;
using System.Reflection;

using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Attributes;
using log4net;
using System.ComponentModel.DataAnnotations;

using SelvaLix.service;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblWASActivation"
    /// </summary>
    public class ASActivation : Entity
    {
        /// <summary>
        /// One logger for the whole class, named after the declaring type and shared by all
        /// instances; checkKeyOk writes its warnings and info messages here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idWASActivation;
        private string _Projectname;
        private string _ModuleID;
        private int _Keytype;
        private string _Entrykey;
        private bool _IsLocked;
        /// <summary>
        /// Nullable because the column may be empty; checkKeyOk reads null as zero tries used.
        /// </summary>
        private int? _Tries;
        private int? _MaxTries;
        private string _ExternalGroup;
        private string _ExternalID;
        private string _Notice;
        private string _CreatedBy;
        private string _ModifiedBy;
        private int? _CheckLicenceDays;
        private string _Reseller;
        private int _IsAbused;
        /// <summary>
        /// Stored as nullable, but the ExpiresAt property exposes a plain DateTime, so null and
        /// DateTime.MinValue are treated as the same "no expiry" state.
        /// </summary>
        private DateTime? _ExpiresAt;
        private int? _ExpiresAfterDays;
        private string _LicenceInfo;
        private string _MaxVersion;
        /// <summary>
        /// A field initializer does not go through the setter, so a new instance starts with 1 and
        /// no InternalTag entry is recorded as changed.
        /// </summary>
        private int _InternalTag = 1;
        /// <summary>
        /// Cache fields for the lazy Created and Modified getters; they stay null until a lookup
        /// has filled them.
        /// </summary>
        private DateTime? _Created;
        private DateTime? _Modified;

        public ASActivation()
        {
            // _tablename is inherited from Entity. The Created and Modified getters pass it to
            // LPUtils together with the key column name.
            _tablename = "tblWASActivation";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idWASActivation
        {
            get { return _idWASActivation; }
            set
            {
                // This guard records only real changes. Setting the current value again adds
                // nothing to ChangedAttributes, and a string is compared by content, not by
                // reference.
                if (_idWASActivation != value)
                {
                    _idWASActivation = value;
                    ChangedAttributes.Add("idWASActivation");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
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

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Entrykey
        {
            get { return _Entrykey; }
            set
            {
                if (_Entrykey != value)
                {
                    _Entrykey = value;
                    ChangedAttributes.Add("Entrykey");
                }
            }
        }

        public bool IsLocked
        {
            get { return _IsLocked; }
            set
            {
                if (_IsLocked != value)
                {
                    _IsLocked = value;
                    ChangedAttributes.Add("IsLocked");
                }
            }
        }

        public int? Tries
        {
            get { return _Tries; }
            set
            {
                // The comparison is on int? values, so null and 0 count as different. Moving Tries
                // from null to 0 records a change even though checkKeyOk treats both as zero.
                if (_Tries != value)
                {
                    _Tries = value;
                    ChangedAttributes.Add("Tries");
                }
            }
        }

        /// <summary>
        /// In checkKeyOk, null or 0 means the caller's maxTries argument is used. A value of -1,
        /// stored here or passed in, allows unlimited use.
        /// </summary>
        public int? MaxTries
        {
            get { return _MaxTries; }
            set
            {
                if (_MaxTries != value)
                {
                    _MaxTries = value;
                    ChangedAttributes.Add("MaxTries");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ExternalGroup
        {
            get { return _ExternalGroup; }
            set
            {
                if (_ExternalGroup != value)
                {
                    _ExternalGroup = value;
                    ChangedAttributes.Add("ExternalGroup");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ExternalID
        {
            get { return _ExternalID; }
            set
            {
                if (_ExternalID != value)
                {
                    _ExternalID = value;
                    ChangedAttributes.Add("ExternalID");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(4000)]
        public string Notice
        {
            get { return _Notice; }
            set
            {
                if (_Notice != value)
                {
                    _Notice = value;
                    ChangedAttributes.Add("Notice");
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

        public int? CheckLicenceDays
        {
            get { return _CheckLicenceDays; }
            set
            {
                if (_CheckLicenceDays != value)
                {
                    _CheckLicenceDays = value;
                    ChangedAttributes.Add("CheckLicenceDays");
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

        public int IsAbused
        {
            get { return _IsAbused; }
            set
            {
                if (_IsAbused != value)
                {
                    _IsAbused = value;
                    ChangedAttributes.Add("IsAbused");
                }
            }
        }

        [DataType(DataType.DateTime)]
        public DateTime ExpiresAt
        {
            // An unset expiry reads as DateTime.MinValue rather than null.
            get { return _ExpiresAt ?? DateTime.MinValue; }
            set
            {
                // Compares against the null-mapped value. If the field is null and MinValue is
                // assigned, MinValue equals MinValue, so nothing is recorded. If a real date is
                // stored and MinValue is assigned, the field becomes null and the change is
                // recorded.
                if ((_ExpiresAt ?? DateTime.MinValue) != value)
                {
                    // Normalises MinValue back to null so that "no expiry" is held in only one
                    // form in the backing field.
                    if (value == DateTime.MinValue)
                        _ExpiresAt = null;
                    else
                        _ExpiresAt = value;
                    ChangedAttributes.Add("ExpiresAt");
                }
            }
        }

        public int? ExpiresAfterDays
        {
            get { return _ExpiresAfterDays; }
            set
            {
                if (_ExpiresAfterDays != value)
                {
                    _ExpiresAfterDays = value;
                    ChangedAttributes.Add("ExpiresAfterDays");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(1000)]
        public string LicenceInfo
        {
            get { return _LicenceInfo; }
            set
            {
                if (_LicenceInfo != value)
                {
                    _LicenceInfo = value;
                    ChangedAttributes.Add("LicenceInfo");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string MaxVersion
        {
            get { return _MaxVersion; }
            set
            {
                if (_MaxVersion != value)
                {
                    _MaxVersion = value;
                    ChangedAttributes.Add("MaxVersion");
                }
            }
        }

        public int InternalTag
        {
            get { return _InternalTag; }
            set
            {
                if (_InternalTag != value)
                {
                    _InternalTag = value;
                    ChangedAttributes.Add("InternalTag");
                }
            }
        }

        [DatabaseAttribute(IgnoreProperty = true)]
        public DateTime Created
        {
            get
            {
                // Looks up the value only if nothing is cached yet and the entity has a positive
                // id. A new, unsaved entity with id 0 gets DateTime.MinValue and makes no LPUtils
                // call.
                if (!_Created.HasValue)
                    if (this.idWASActivation > 0)
                        _Created = LPUtils.getCreatedFromTable(this._tablename, "idWASActivation", this.idWASActivation);
                // MinValue is returned when no value has been cached.
                return _Created ?? DateTime.MinValue;
            }
        }

        [DatabaseAttribute(IgnoreProperty = true)]
        public DateTime Modified
        {
            get
            {
                // Same lazy, id-guarded lookup and caching as Created, but for the modification
                // timestamp.
                if (!_Modified.HasValue)
                    if (this.idWASActivation > 0)
                        _Modified = LPUtils.getModifiedFromTable(this._tablename, "idWASActivation", this.idWASActivation);
                return _Modified ?? DateTime.MinValue;
            }
        }

        #endregion

        /// <summary>
        /// Check if the key is okay, e.g. acknowledgeable
        /// </summary>
        /// <param name="maxTries">Max. number of valid attempts</param>
        /// <param name="isAbused">Abuse indicator in the storage</param>
        /// <param name="currentversion">Current version</param>
        /// <returns>
        ///  0 if the tries are still okay, 1 if infinite usage is allowed, -1 if the allowed tries are exceeded,
        ///  -2 if the key is locked, -4 if the key has expired, -5 if the version is outdated
        /// </returns>
        public int checkKeyOk(int maxTries, ref bool isAbused, string currentversion)
        {
            // The abuse flag is only reported and logged. It never changes the return code, so a
            // key with IsAbused = 1 can still return 0 or 1.
            isAbused = (this.IsAbused == 1);
            if (isAbused)
            {
                log.Warn(string.Format("Key '{0}' seems to be abused!", this.Entrykey));
            }

            int retVal = -3;   // not ok

            // Locking is tested first, so a locked key returns -2 even if it is also expired or
            // over its limit.
            if (this.IsLocked)
            {
                log.Info(string.Format("Key '{0}' is locked!", this.Entrykey));
                retVal = -2;        // locked
            }
            else
            {
                // Compares dates only, ignoring the time of day, against the local clock. If
                // ExpiresAt is today, the key still passes; if it is yesterday, the result is -4.
                if ((!LPUtils.isDateNotSet(this.ExpiresAt)) && (this.ExpiresAt.Date < DateTime.Now.Date))
                {
                    log.Info(string.Format("Key '{0}' has expired!", this.Entrykey));
                    retVal = -4;    // leased period is over
                }
                else if ((LPUtils.IsVersionOutdated(this.MaxVersion, currentversion)))
                {
                    // Reached only when the key is neither locked nor expired.
                    // LPUtils.IsVersionOutdated compares the row's MaxVersion with the caller's
                    // currentversion.
                    log.Info(string.Format("Version {0} is outdated({1})!", this.MaxVersion, currentversion));
                    retVal = -5;    // outdated
                }
                else
                {
                    // The row's MaxTries replaces the caller's limit unless it is null or 0. For
                    // example, with maxTries = 3 and MaxTries = 5 the limit is 5; with MaxTries
                    // null the limit stays 3.
                    int allowedTries = maxTries;
                    if ((this.MaxTries ?? 0) != 0)
                    {
                        allowedTries = this.MaxTries ?? 0;
                        log.Info(string.Format("Key '{0}' - MaxTries-value {1} will be used.", this.Entrykey, allowedTries));
                    }
                    // Example: limit 3 and Tries 2 gives 2 < 3, so the result is 0. A null Tries
                    // counts as 0, so with any positive limit it passes.
                    if ((this.Tries ?? 0) < allowedTries)
                    {
                        log.Info(string.Format("Key '{0}' - (Another) usage is allowed.", this.Entrykey));
                        retVal = 0;             // maximum number of tries is not reached
                    }
                    else if (allowedTries == -1)
                    {
                        // Reached only when Tries is not below the limit. With a limit of -1, a
                        // Tries of 0 or more fails the test above and ends here, giving 1.
                        log.Info(string.Format("Key '{0}' - is found but infinite usage is allowed.", this.Entrykey));
                        retVal = 1;             // infinite number of tries is allowed
                    }
                    else
                    {
                        // Example: limit 3 and Tries 3 gives 3 < 3 false, and 3 is not -1, so the
                        // result is -1. A limit of 0 with Tries 0 also ends here.
                        log.Info(string.Format("Key '{0}' has exceeded the allowed tries ({1}).", this.Entrykey, allowedTries));
                        retVal = -1;            // maximum number of tries is exceeded
                    }
                }
            }
            return retVal;
        }
    }
}
