/*
 * Describes one row of tblShopArticle: its key, the integer references idxShop and idxProject, the
 * text fields ModuleId, ShopId and ExpiryDate, an integer Days and three license values. Every
 * setter compares against its backing field, stores the new value and adds the column name to the
 * inherited ChangedAttributes only on a difference. No setter checks ranges or lengths, so this
 * class accepts negative counts and text longer than the StringLength limits; the attributes only
 * declare those limits.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblShopArticle"
    /// </summary>
    public class ASShopArticle : Entity
    {
        /// <summary>
        /// Logger for this class, resolved from the declaring type through reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idShopArticle;
        private int _idxShop;
        private int _idxProject;
        private string _ModuleId;
        private string _ShopId;
        private int _Days;
        private string _ExpiryDate;
        private bool _NetworkLicense;
        private int _SingleUserLicense;
        private int _NetworkLicenseDefaultValue;

        public ASShopArticle()
        {
            // Binds the entity to tblShopArticle during construction, before any column value is
            // assigned.
            _tablename = "tblShopArticle";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idShopArticle
        {
            get { return _idShopArticle; }
            set
            {
                if (_idShopArticle != value)
                {
                    _idShopArticle = value;
                    ChangedAttributes.Add("idShopArticle");
                }
            }
        }

        public int idxShop
        {
            get { return _idxShop; }
            set
            {
                if (_idxShop != value)
                {
                    _idxShop = value;
                    ChangedAttributes.Add("idxShop");
                }
            }
        }

        public int idxProject
        {
            get { return _idxProject; }
            set
            {
                if (_idxProject != value)
                {
                    _idxProject = value;
                    ChangedAttributes.Add("idxProject");
                }
            }
        }

        /// <summary>
        /// ModuleId allows 250 characters, unlike the 255 declared for ShopId and ExpiryDate, and
        /// the setter itself checks neither limit.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string ModuleId
        {
            get { return _ModuleId; }
            set
            {
                if (_ModuleId != value)
                {
                    _ModuleId = value;
                    ChangedAttributes.Add("ModuleId");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ShopId
        {
            get { return _ShopId; }
            set
            {
                if (_ShopId != value)
                {
                    _ShopId = value;
                    ChangedAttributes.Add("ShopId");
                }
            }
        }

        public int Days
        {
            get { return _Days; }
            set
            {
                // Days is a plain int that starts at 0. Setting 30 and then 30 again records the
                // name only on the first assignment.
                if (_Days != value)
                {
                    _Days = value;
                    ChangedAttributes.Add("Days");
                }
            }
        }

        /// <summary>
        /// ExpiryDate is held as text, not as a DateTime. Any difference in its characters counts
        /// as a change and is recorded, even when the same date is written in another form.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string ExpiryDate
        {
            get { return _ExpiryDate; }
            set
            {
                if (_ExpiryDate != value)
                {
                    _ExpiryDate = value;
                    ChangedAttributes.Add("ExpiryDate");
                }
            }
        }

        public bool NetworkLicense
        {
            get { return _NetworkLicense; }
            set
            {
                // NetworkLicense is independent of the two integer counts below, and setting it
                // does not change SingleUserLicense or NetworkLicenseDefaultValue.
                if (_NetworkLicense != value)
                {
                    _NetworkLicense = value;
                    ChangedAttributes.Add("NetworkLicense");
                }
            }
        }

        public int SingleUserLicense
        {
            get { return _SingleUserLicense; }
            set
            {
                if (_SingleUserLicense != value)
                {
                    _SingleUserLicense = value;
                    ChangedAttributes.Add("SingleUserLicense");
                }
            }
        }

        public int NetworkLicenseDefaultValue
        {
            get { return _NetworkLicenseDefaultValue; }
            set
            {
                if (_NetworkLicenseDefaultValue != value)
                {
                    _NetworkLicenseDefaultValue = value;
                    ChangedAttributes.Add("NetworkLicenseDefaultValue");
                }
            }
        }

        #endregion
    }
}
