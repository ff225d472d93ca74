/*
 * Records a link between two int keys, idxLicValueSet and idxWASActivation, plus creator and
 * modifier names. It is an Entity whose constructor sets the table name and whose setters add a
 * property's name to ChangedAttributes only when its value changes. The class has no logic beyond
 * that tracking, and nothing here checks that either key matches an existing row.
 */
namespace SelvaLix.Domain.Entities
{
    using log4net;
    using System.ComponentModel.DataAnnotations;
    using PelteLin.NET.Dapper.Attributes;
    using PelteLin.NET.Dapper.Domain.Entities;
    using System.Reflection;

    public class LVSActivation : Entity
    {
        public LVSActivation()
        {
            this._tablename = "tblLVSActivation";
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idLVSActivation;
        [Key, Editable(false)]
        public int idLVSActivation
        {
            get
            {
                return this._idLVSActivation;
            }
            set
            {
                if (this._idLVSActivation != value)
                {
                    this._idLVSActivation = value;
                    this.ChangedAttributes.Add("idLVSActivation");
                }
            }
        }
        /// <summary>
        /// This is a plain int with no range check. Nothing in this class ties it to
        /// LicValueSet.idLicValueSet, so keeping the two matching is up to the caller.
        /// </summary>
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
        /// <summary>
        /// This is set independently of idxLicValueSet. Changing both calls Add once for each of
        /// the two names.
        /// </summary>
        private int _idxWASActivation;
        public int idxWASActivation
        {
            get
            {
                return this._idxWASActivation;
            }
            set
            {
                if (this._idxWASActivation != value)
                {
                    this._idxWASActivation = value;
                    this.ChangedAttributes.Add("idxWASActivation");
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
    }
}
