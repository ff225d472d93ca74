/*
 * Holds one row of the access-list item table and tracks which columns receive new values. Each
 * setter compares against its backing field. When the value differs, it stores it and adds the
 * column name to ChangedAttributes inherited from Entity. The table name is set in the
 * constructor.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblAccessListItem"
    /// </summary>
    public class AccessListItem : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idAccessListItem;
        private int _idxAccessList;
        private string _Value;
        private string _CreatedBy;
        private string _ModifiedBy;

        public AccessListItem()
        {
            _tablename = "tblAccessListItem";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idAccessListItem
        {
            get { return _idAccessListItem; }
            set
            {
                if (_idAccessListItem != value)
                {
                    _idAccessListItem = value;
                    ChangedAttributes.Add("idAccessListItem");
                }
            }
        }

        public int idxAccessList
        {
            get { return _idxAccessList; }
            set
            {
                // idxAccessList is a plain int, and nothing in this setter checks it against any
                // other row; only a differing value is stored and recorded.
                if (_idxAccessList != value)
                {
                    _idxAccessList = value;
                    ChangedAttributes.Add("idxAccessList");
                }
            }
        }

        /// <summary>
        /// Value allows 50 characters by metadata, more than the 40 of the audit columns. Assigning
        /// a string with the same text as the stored one is not recorded as a change.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Value
        {
            get { return _Value; }
            set
            {
                if (_Value != value)
                {
                    _Value = value;
                    ChangedAttributes.Add("Value");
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
