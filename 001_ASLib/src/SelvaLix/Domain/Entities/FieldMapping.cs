/*
 * Holds one record that links a Field name, a Control name and an XPath string under an idxShop
 * value. It is an Entity whose constructor sets the table name and whose setters record in
 * ChangedAttributes each property whose value really changes. It holds data only; nothing here
 * evaluates the XPath or looks up the field or control.
 */
namespace SelvaLix.Domain.Entities
{
    using log4net;
    using System.ComponentModel.DataAnnotations;
    using PelteLin.NET.Dapper.Attributes;
    using PelteLin.NET.Dapper.Domain.Entities;
    using System.Reflection;

    public class FieldMapping : Entity
    {
        public FieldMapping()
        {
            this._tablename = "tblFieldMapping";
        }
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idFieldMapping;
        [Key, Editable(false)]
        public int idFieldMapping
        {
            get
            {
                return this._idFieldMapping;
            }
            set
            {
                if (this._idFieldMapping != value)
                {
                    this._idFieldMapping = value;
                    this.ChangedAttributes.Add("idFieldMapping");
                }
            }
        }
        /// <summary>
        /// This defaults to 0 and accepts any int. A mapping built without setting it reports 0 and
        /// leaves no trace in ChangedAttributes.
        /// </summary>
        private int _idxShop;
        public int idxShop
        {
            get
            {
                return this._idxShop;
            }
            set
            {
                if (this._idxShop != value)
                {
                    this._idxShop = value;
                    this.ChangedAttributes.Add("idxShop");
                }
            }
        }
        private string _Field;
        [DataType(DataType.Text), StringLength(255)]
        public string Field
        {
            get
            {
                return this._Field;
            }
            set
            {
                if (this._Field != value)
                {
                    this._Field = value;
                    this.ChangedAttributes.Add("Field");
                }
            }
        }
        private string _Control;
        [DataType(DataType.Text), StringLength(255)]
        public string Control
        {
            get
            {
                return this._Control;
            }
            set
            {
                if (this._Control != value)
                {
                    this._Control = value;
                    this.ChangedAttributes.Add("Control");
                }
            }
        }
        /// <summary>
        /// The XPath text is stored exactly as given, under a 4000-character limit stated only in
        /// metadata. Its syntax is not checked, so any string is accepted here.
        /// </summary>
        private string _XPath;
        [DataType(DataType.Text), StringLength(4000)]
        public string XPath
        {
            get
            {
                return this._XPath;
            }
            set
            {
                if (this._XPath != value)
                {
                    this._XPath = value;
                    this.ChangedAttributes.Add("XPath");
                }
            }
        }
    }
}
