/*
 * Maps one row of tblWASActivationSlot to an object using the same change-tracking pattern: each
 * setter writes its backing field and adds the property name to the inherited ChangedAttributes,
 * but only when the value actually differs. The row holds a host name and type, activation and
 * reactivation counters, an active flag and several idx values. The nullable idx values can be
 * null when unset, while idxWASActivation is a plain int that defaults to 0. Created and Modified
 * have no setters; they are fetched lazily through LPUtils with the table name from the
 * constructor and the idWASActivationSlot key, then cached.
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
    /// Entity class for the database table: "tblWASActivationSlot"
    /// </summary>
    public class ASActivationSlot : Entity
    {
        /// <summary>
        /// Class-wide logger keyed to the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private int _idWASActivationSlot;
        private int _idxWASActivation;
        /// <summary>
        /// These four idx fields are nullable, so "not set" is held as null rather than 0. Unlike
        /// idxWASActivation, they cannot default to 0 by accident.
        /// </summary>
        private int? _idxRequestForInstcodes;
        private int? _idxRequestOfLastActivation;
        private int? _idxRequestOfLastReactivation;
        private int? _idxRequestOfLastDeactivation;
        private string _Hostname;
        private int _Hosttype;
        private string _ReactRecogType;
        /// <summary>
        /// Plain int counters. The class does not check their range, so any value assigned,
        /// including a negative one, is stored and recorded.
        /// </summary>
        private int _NoOfActivations;
        private int _NoOfReactivations;
        private bool _Active;
        private string _CreatedBy;
        private string _ModifiedBy;
        /// <summary>
        /// Caches for the lazy Created and Modified getters; they stay null until filled.
        /// </summary>
        private DateTime? _Created;
        private DateTime? _Modified;

        public ASActivationSlot()
        {
            // Sets the inherited table name that the Created and Modified lookups pass to LPUtils.
            _tablename = "tblWASActivationSlot";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idWASActivationSlot
        {
            get { return _idWASActivationSlot; }
            set
            {
                // Records a change only when the value differs, so assigning the current id again
                // leaves ChangedAttributes untouched.
                if (_idWASActivationSlot != value)
                {
                    _idWASActivationSlot = value;
                    ChangedAttributes.Add("idWASActivationSlot");
                }
            }
        }

        public int idxWASActivation
        {
            get { return _idxWASActivation; }
            set
            {
                if (_idxWASActivation != value)
                {
                    _idxWASActivation = value;
                    ChangedAttributes.Add("idxWASActivation");
                }
            }
        }

        public int? idxRequestForInstcodes
        {
            get { return _idxRequestForInstcodes; }
            set
            {
                // Compared as int? values: going from null to 0, or from 0 to null, counts as a
                // change and is recorded.
                if (_idxRequestForInstcodes != value)
                {
                    _idxRequestForInstcodes = value;
                    ChangedAttributes.Add("idxRequestForInstcodes");
                }
            }
        }

        public int? idxRequestOfLastActivation
        {
            get { return _idxRequestOfLastActivation; }
            set
            {
                if (_idxRequestOfLastActivation != value)
                {
                    _idxRequestOfLastActivation = value;
                    ChangedAttributes.Add("idxRequestOfLastActivation");
                }
            }
        }

        public int? idxRequestOfLastReactivation
        {
            get { return _idxRequestOfLastReactivation; }
            set
            {
                if (_idxRequestOfLastReactivation != value)
                {
                    _idxRequestOfLastReactivation = value;
                    ChangedAttributes.Add("idxRequestOfLastReactivation");
                }
            }
        }
        public int? idxRequestOfLastDeactivation
        {
            get { return _idxRequestOfLastDeactivation; }
            set
            {
                if (_idxRequestOfLastDeactivation != value)
                {
                    _idxRequestOfLastDeactivation = value;
                    ChangedAttributes.Add("idxRequestOfLastDeactivation");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Hostname
        {
            get { return _Hostname; }
            set
            {
                if (_Hostname != value)
                {
                    _Hostname = value;
                    ChangedAttributes.Add("Hostname");
                }
            }
        }

        public int Hosttype
        {
            get { return _Hosttype; }
            set
            {
                if (_Hosttype != value)
                {
                    _Hosttype = value;
                    ChangedAttributes.Add("Hosttype");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ReactRecogType
        {
            get { return _ReactRecogType; }
            set
            {
                if (_ReactRecogType != value)
                {
                    _ReactRecogType = value;
                    ChangedAttributes.Add("ReactRecogType");
                }
            }
        }

        public int NoOfActivations
        {
            get { return _NoOfActivations; }
            set
            {
                // Incrementing the counter always produces a different value, so each increment
                // records NoOfActivations. Assigning the same count again does not.
                if (_NoOfActivations != value)
                {
                    _NoOfActivations = value;
                    ChangedAttributes.Add("NoOfActivations");
                }
            }
        }

        public int NoOfReactivations
        {
            get { return _NoOfReactivations; }
            set
            {
                if (_NoOfReactivations != value)
                {
                    _NoOfReactivations = value;
                    ChangedAttributes.Add("NoOfReactivations");
                }
            }
        }

        public bool Active
        {
            get { return _Active; }
            set
            {
                // Only a real flip between true and false is recorded; re-assigning the same flag
                // records nothing.
                if (_Active != value)
                {
                    _Active = value;
                    ChangedAttributes.Add("Active");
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

        [DatabaseAttribute(IgnoreProperty = true)]
        public DateTime Created
        {
            get
            {
                // Looks up the timestamp only if none is cached and the slot has a positive id. A
                // new slot with id 0 returns DateTime.MinValue without calling LPUtils.
                if (!_Created.HasValue)
                    if (this.idWASActivationSlot > 0)
                        _Created = LPUtils.getCreatedFromTable(this._tablename, "idWASActivationSlot", this.idWASActivationSlot);
                return _Created ?? DateTime.MinValue;
            }
        }

        [DatabaseAttribute(IgnoreProperty = true)]
        public DateTime Modified
        {
            get
            {
                // Same lazy, id-guarded lookup and caching as Created, but for the modification
                // timestamp keyed on idWASActivationSlot.
                if (!_Modified.HasValue)
                    if (this.idWASActivationSlot > 0)
                        _Modified = LPUtils.getModifiedFromTable(this._tablename, "idWASActivationSlot", this.idWASActivationSlot);
                return _Modified ?? DateTime.MinValue;
            }
        }

        #endregion
    }
}
