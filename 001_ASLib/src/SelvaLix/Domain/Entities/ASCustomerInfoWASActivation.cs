/*
 * Represents one row of tblCustomerInfoWASActivation: its own key plus two int values,
 * idxCustomerInfo and idxWASActivation. As in the other entity classes, each setter stores a
 * differing value and adds the column name to the inherited ChangedAttributes, ignoring equal
 * values.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblCustomerInfoWASActivation"
    /// </summary>
    public class ASCustomerInfoWASActivation : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idCustomerInfoWASActivation;
        private int _idxCustomerInfo;
        private int _idxWASActivation;

        public ASCustomerInfoWASActivation()
        {
            _tablename = "tblCustomerInfoWASActivation";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idCustomerInfoWASActivation
        {
            get { return _idCustomerInfoWASActivation; }
            set
            {
                // [Editable(false)] does not stop reassignment; a different key is stored and
                // recorded like any other column.
                if (_idCustomerInfoWASActivation != value)
                {
                    _idCustomerInfoWASActivation = value;
                    ChangedAttributes.Add("idCustomerInfoWASActivation");
                }
            }
        }

        /// <summary>
        /// Nothing here checks that this value, or idxWASActivation, matches an existing row; any
        /// int is accepted, and 0 on a new instance records no change.
        /// </summary>
        public int idxCustomerInfo
        {
            get { return _idxCustomerInfo; }
            set
            {
                if (_idxCustomerInfo != value)
                {
                    _idxCustomerInfo = value;
                    ChangedAttributes.Add("idxCustomerInfo");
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

        #endregion
    }
}
