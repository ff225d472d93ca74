/*
 * Represents one licence value row. Besides its change-tracked properties, it carries two private
 * in-memory flags and helpers that classify the row and read or write its effective value. The
 * Grouptype and Parttype pair decides the classification helpers, and Modifier decides whether
 * LVValue or LVChangeValue counts as current. During processing a caller can tag rows with tagIt,
 * turn tags into deletion marks with deleteIfTagged, and ask hasToBeDeleted which marked rows have
 * a positive idLicVal. The flags are plain fields, not properties, so they never enter
 * ChangedAttributes.
 */
namespace SelvaLix.Domain.Entities
{
    using log4net;
    using System;
    using System.ComponentModel.DataAnnotations;
    using PelteLin.NET.Dapper.Attributes;
    using PelteLin.NET.Dapper.Domain.Entities;
    using System.Reflection;

    public class LicVal : Entity
    {
        public LicVal()
        {
            this._tablename = "tblLicVal";
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idLicVal;
        [Key, Editable(false)]
        public int idLicVal
        {
            get
            {
                return this._idLicVal;
            }
            set
            {
                if (this._idLicVal != value)
                {
                    this._idLicVal = value;
                    this.ChangedAttributes.Add("idLicVal");
                }
            }
        }
        private int _idxLicValueSet;
        public int idxLicValueSet
        {
            get
            {
                return this._idxLicValueSet;
            }
            set
            {
                if (this._idxLicValueSet != value)
                {
                    this._idxLicValueSet = value;
                    this.ChangedAttributes.Add("idxLicValueSet");
                }
            }
        }
        private int _Grouptype;
        public int Grouptype
        {
            get
            {
                return this._Grouptype;
            }
            set
            {
                if (this._Grouptype != value)
                {
                    this._Grouptype = value;
                    this.ChangedAttributes.Add("Grouptype");
                }
            }
        }
        private string _ModuleID;
        [DataType(DataType.Text), StringLength(50)]
        public string ModuleID
        {
            get
            {
                return this._ModuleID;
            }
            set
            {
                if (this._ModuleID != value)
                {
                    this._ModuleID = value;
                    this.ChangedAttributes.Add("ModuleID");
                }
            }
        }
        private int _Parttype;
        public int Parttype
        {
            get
            {
                return this._Parttype;
            }
            set
            {
                if (this._Parttype != value)
                {
                    this._Parttype = value;
                    this.ChangedAttributes.Add("Parttype");
                }
            }
        }
        private int _PartID;
        public int PartID
        {
            get
            {
                return this._PartID;
            }
            set
            {
                if (this._PartID != value)
                {
                    this._PartID = value;
                    this.ChangedAttributes.Add("PartID");
                }
            }
        }
        private string _Partname;
        [DataType(DataType.Text), StringLength(250)]
        public string Partname
        {
            get
            {
                return this._Partname;
            }
            set
            {
                if (this._Partname != value)
                {
                    this._Partname = value;
                    this.ChangedAttributes.Add("Partname");
                }
            }
        }
        private int _LVToken;
        public int LVToken
        {
            get
            {
                return this._LVToken;
            }
            set
            {
                if (this._LVToken != value)
                {
                    this._LVToken = value;
                    this.ChangedAttributes.Add("LVToken");
                }
            }
        }
        private string _LVName;
        [DataType(DataType.Text), StringLength(255)]
        public string LVName
        {
            get
            {
                return this._LVName;
            }
            set
            {
                if (this._LVName != value)
                {
                    this._LVName = value;
                    this.ChangedAttributes.Add("LVName");
                }
            }
        }
        private string _LVValue;
        [DataType(DataType.Text), StringLength(4000)]
        public string LVValue
        {
            get
            {
                return this._LVValue;
            }
            set
            {
                if (this._LVValue != value)
                {
                    this._LVValue = value;
                    this.ChangedAttributes.Add("LVValue");
                }
            }
        }
        /// <summary>
        /// Modifier drives getValue and setValue: 0 makes LVValue current, and any other number
        /// makes LVChangeValue current. setValue itself only ever writes 1.
        /// </summary>
        private int _Modifier;
        public int Modifier
        {
            get
            {
                return this._Modifier;
            }
            set
            {
                if (this._Modifier != value)
                {
                    this._Modifier = value;
                    this.ChangedAttributes.Add("Modifier");
                }
            }
        }
        /// <summary>
        /// This holds the pending value. getValue reads it only while Modifier is nonzero, so old
        /// text left here is ignored once Modifier is 0.
        /// </summary>
        private string _LVChangeValue;
        [DataType(DataType.Text), StringLength(4000)]
        public string LVChangeValue
        {
            get
            {
                return this._LVChangeValue;
            }
            set
            {
                if (this._LVChangeValue != value)
                {
                    this._LVChangeValue = value;
                    this.ChangedAttributes.Add("LVChangeValue");
                }
            }
        }
        private bool _isVisible;
        public bool isVisible
        {
            get
            {
                return this._isVisible;
            }
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    this.ChangedAttributes.Add("isVisible");
                }
            }
        }
        private bool _isSystem;
        public bool isSystem
        {
            get
            {
                return this._isSystem;
            }
            set
            {
                if (this._isSystem != value)
                {
                    this._isSystem = value;
                    this.ChangedAttributes.Add("isSystem");
                }
            }
        }
        /// <summary>
        /// This persisted, tracked int is separate from the private bool tag further down, which
        /// tagIt and unTagIt change.
        /// </summary>
        private int _Tag;
        public int Tag
        {
            get
            {
                return this._Tag;
            }
            set
            {
                if (this._Tag != value)
                {
                    this._Tag = value;
                    this.ChangedAttributes.Add("Tag");
                }
            }
        }
        /// <summary>
        /// This uses the MinValue-for-null scheme: an unset value reads as DateTime.MinValue, and
        /// writing MinValue clears the field to null.
        /// </summary>
        private DateTime? _LastApplied;
        [DataType(DataType.DateTime)]
        public DateTime LastApplied
        {
            get
            {
                return this._LastApplied ?? DateTime.MinValue;
            }
            set
            {
                if ((this._LastApplied ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        this._LastApplied = null;
                    else
                        this._LastApplied = value;
                    this.ChangedAttributes.Add("LastApplied");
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
        //Temporär verwendeter Status zur Weiterverarbeitung von Licvals, die nicht mehr im Bearbeitungsset sindt
        private bool tag;
        //Temporär verwendeter Löschstatus zur Weiterverarbeitung von Licvals, die auf der Datenbank gelöscht werden sollen
        private bool delete_Me;

        /// <summary>
        /// Sets only the in-memory bool. The Tag property and ChangedAttributes are untouched, and
        /// the flag lasts only as long as this object.
        /// </summary>
        public void tagIt()
        {
            tag = true;
        }

        /// <summary>
        /// Clears the tag but leaves in place any deletion mark from deleteMe or deleteIfTagged;
        /// nothing in this class clears delete_Me.
        /// </summary>
        public void unTagIt()
        {
            tag = false;
        }

        /// <summary>
        /// Marks the row for deletion in memory only; hasToBeDeleted decides whether the mark
        /// counts.
        /// </summary>
        public void deleteMe()
        {
            delete_Me = true;
        }

        /// <summary>
        /// Returns true only when the row is marked and idLicVal is above 0. Example: a new LicVal
        /// with idLicVal 0 returns false after deleteMe, while the same row with idLicVal 17
        /// returns true.
        /// </summary>
        public bool hasToBeDeleted()
        {
            bool result = false;
            if (delete_Me && idLicVal > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Turns a tag into a deletion mark and reports whether it did. The tag stays set, so a
        /// second call returns true again, while an untagged row returns false and keeps any
        /// earlier mark.
        /// </summary>
        public bool deleteIfTagged()
        {
            bool result = false;
            if (tag)
            {
                deleteMe();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Mode 1 accepts every row, mode 2 accepts only rows with a nonzero Modifier, and any
        /// other mode accepts none. Example: mode 2 gives false with Modifier 0 and true with
        /// Modifier 1, and mode 0 gives false either way.
        /// </summary>
        public Boolean useValue(int mode)
        {
            return mode == 1 || (mode == 2 && this.Modifier != 0);
        }

        /// <summary>
        /// Returns LVChangeValue when Modifier is nonzero and LVValue otherwise. Either may be
        /// null, and the empty-string starting value is always replaced.
        /// </summary>
        public string getValue()
        {
            string result = "";
            if (this.Modifier != 0)
            {
                result = LVChangeValue;
            }
            else
            {
                result = LVValue;
            }
            return result;
        }

        /// <summary>
        /// With Modifier 1 the value goes straight into LVChangeValue, even if it equals LVValue.
        /// Example: with LVValue "A" and Modifier 0, setValue("A") changes nothing, while
        /// setValue("B") sets LVChangeValue to "B" and Modifier to 1, so getValue returns "B". A
        /// later setValue("A") keeps Modifier at 1, and getValue returns "A".
        /// </summary>
        public void setValue(string val)
        {
            if (this.Modifier == 1)
            {
                this.LVChangeValue = val;
            }
            else
            {
                // This branch runs for Modifier 0 and for any value other than 1. With Modifier 2,
                // for example, passing a value equal to LVValue leaves LVChangeValue as it was,
                // and getValue still returns that older LVChangeValue.
                if (LVValue != val)
                {
                    this.LVChangeValue = val;
                    this.Modifier = 1;
                }
            }
        }

        /// <summary>
        /// Needs Grouptype 0 with Parttype 0. Grouptype 0 with Parttype 3 is matched by
        /// isLicenceKey instead, so a row matches at most one of the two.
        /// </summary>
        public bool isLicenceData()
        {
            bool result = false;
            if (this.Grouptype == 0 && this.Parttype == 0)
            {
                result = true;
            }
            return result;
        }

        public bool isLicenceKey()
        {
            bool result = false;
            if (this.Grouptype == 0 && this.Parttype == 3)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Needs Grouptype 1 and Parttype 1. A null or empty moduleID then matches every such row;
        /// otherwise Partname, not the ModuleID property, must equal moduleID exactly, case
        /// included. Example: Partname "M1" matches "M1" but not "m1".
        /// </summary>
        public bool isModuleData(string moduleID)
        {
            bool result = false;
            if (this.Grouptype == 1 && this.Parttype == 1)
            {
                if (String.IsNullOrEmpty(moduleID) || this.Partname == moduleID)
                {
                    result = true;
                }
            }
            return result;
        }

    }
}
