/*
 * Represents one row of tblShop with an integer key, a name of up to 50 characters, a description
 * of up to 255 characters and an Active flag. Each setter stores a value and adds the column name
 * to the inherited ChangedAttributes only when the value actually differs.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblShop"
    /// </summary>
    public class ASShop : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idShop;
        private string _Name;
        private string _Description;
        private bool _Active;

        public ASShop()
        {
            // Fixes the table name for this entity before any column property can be set.
            _tablename = "tblShop";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idShop
        {
            get { return _idShop; }
            set
            {
                if (_idShop != value)
                {
                    _idShop = value;
                    ChangedAttributes.Add("idShop");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Name
        {
            get { return _Name; }
            set
            {
                // String != compares content, so assigning equal text from another string instance
                // records nothing, while changing null to an empty string counts as a change. The
                // length limit comes only from the attribute; this setter stores longer text
                // unchanged.
                if (_Name != value)
                {
                    _Name = value;
                    ChangedAttributes.Add("Name");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    ChangedAttributes.Add("Description");
                }
            }
        }

        public bool Active
        {
            get { return _Active; }
            set
            {
                // Active starts false, so setting false on a new instance leaves ChangedAttributes
                // untouched.
                if (_Active != value)
                {
                    _Active = value;
                    ChangedAttributes.Add("Active");
                }
            }
        }

        #endregion
    }
}
