/*
 * Pairs a ReferenceId string with the int idxCustomerInfo as an Entity whose constructor sets the
 * table name and whose setters add each changed property's name to ChangedAttributes.
 * NumberOfReferences is the exception: it carries IgnoreProperty in its Database attribute, and
 * its setter records nothing. It can therefore hold a value alongside the other fields without
 * ever appearing in the change list.
 */
namespace SelvaLix.Domain.Entities
{
    using log4net;
    using System.ComponentModel.DataAnnotations;
    using PelteLin.NET.Dapper.Attributes;
    using PelteLin.NET.Dapper.Domain.Entities;
    using System.Reflection;

    public class CustomerInfoReferenceId : Entity
    {
        public CustomerInfoReferenceId()
        {
            this._tablename = "tblCustomerInfoReferenceId";
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idCustomerInfoReferenceId;
        [Key, Editable(false)]
        public int idCustomerInfoReferenceId
        {
            get
            {
                return this._idCustomerInfoReferenceId;
            }
            set
            {
                if (this._idCustomerInfoReferenceId != value)
                {
                    this._idCustomerInfoReferenceId = value;
                    this.ChangedAttributes.Add("idCustomerInfoReferenceId");
                }
            }
        }
        /// <summary>
        /// This defaults to 0 and is not validated. Assigning 0 on a new object records nothing,
        /// because the field already holds 0.
        /// </summary>
        private int _idxCustomerInfo;
        public int idxCustomerInfo
        {
            get
            {
                return this._idxCustomerInfo;
            }
            set
            {
                if (this._idxCustomerInfo != value)
                {
                    this._idxCustomerInfo = value;
                    this.ChangedAttributes.Add("idxCustomerInfo");
                }
            }
        }
        /// <summary>
        /// The comparison is by value, so assigning an identical string, even a different instance,
        /// records nothing. The 255 limit is not checked by the setter.
        /// </summary>
        private string _ReferenceId;
        [DataType(DataType.Text), StringLength(255)]
        public string ReferenceId
        {
            get
            {
                return this._ReferenceId;
            }
            set
            {
                if (this._ReferenceId != value)
                {
                    this._ReferenceId = value;
                    this.ChangedAttributes.Add("ReferenceId");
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
        private int _NumberOfReferences;
        /// <summary>
        /// Unlike the other setters, this one neither compares nor tracks; each assignment simply
        /// overwrites the field. Example: setting it from 0 to 5 on an untouched object leaves
        /// ChangedAttributes empty.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public int NumberOfReferences
        {
            get
            {
                return this._NumberOfReferences;
            }
            set
            {
                this._NumberOfReferences = value;
            }
        }
    }
}
