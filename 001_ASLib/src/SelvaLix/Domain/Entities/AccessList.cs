/*
 * Represents one row of the access-list table as a change-tracked entity. The constructor sets the
 * inherited _tablename. Each property setter writes its backing field and appends the column name
 * to the inherited ChangedAttributes collection only when the new value differs from the stored
 * one. isBlacklist, Internal and Type are plain value columns with no validation attributes. Name
 * and the audit columns carry length limits as attributes only.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblAccessList"
    /// </summary>
    public class AccessList : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idAccessList;
        private string _Name;
        private bool _isBlacklist;
        private bool _Internal;
        private int _Type;
        private string _CreatedBy;
        private string _ModifiedBy;

        public AccessList()
        {
            _tablename = "tblAccessList";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idAccessList
        {
            get { return _idAccessList; }
            set
            {
                // idAccessList is marked Key and Editable(false), yet this setter itself does not
                // block a new value; it stores and records it like any other column.
                if (_idAccessList != value)
                {
                    _idAccessList = value;
                    ChangedAttributes.Add("idAccessList");
                }
            }
        }

        /// <summary>
        /// Name allows 40 characters per StringLength, but the setter performs no length check of
        /// its own.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(40)]
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    ChangedAttributes.Add("Name");
                }
            }
        }

        public bool isBlacklist
        {
            get { return _isBlacklist; }
            set
            {
                // For a bool column only a real flip is recorded. On a new instance isBlacklist is
                // false, so assigning false adds nothing and assigning true adds "isBlacklist".
                if (_isBlacklist != value)
                {
                    _isBlacklist = value;
                    ChangedAttributes.Add("isBlacklist");
                }
            }
        }

        public bool Internal
        {
            get { return _Internal; }
            set
            {
                if (_Internal != value)
                {
                    _Internal = value;
                    ChangedAttributes.Add("Internal");
                }
            }
        }

        public int Type
        {
            get { return _Type; }
            set
            {
                // Type is an int defaulting to 0, so assigning 0 before any other value is not
                // recorded as a change.
                if (_Type != value)
                {
                    _Type = value;
                    ChangedAttributes.Add("Type");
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

        #endregion
    }
}
