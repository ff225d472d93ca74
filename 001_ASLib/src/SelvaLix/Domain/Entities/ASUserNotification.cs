/*
 * Maps one row of the user-notification table onto a change-tracked object. The constructor names
 * the table. Each property setter compares the incoming value with its backing field. Only when
 * they differ does it store the value and add the column name to the ChangedAttributes collection
 * inherited from Entity. Code that wants a column counted as changed must therefore assign through
 * the property, not the field. Assigning a value equal to the current one, including a type
 * default on a fresh instance, leaves the collection untouched.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblUserNotification"
    /// </summary>
    public class ASUserNotification : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idUserNotification;
        private int _idxUser;
        private string _NotificationId;
        private bool _Rejected;
        private int _ChangeVal;
        private string _CreatedBy;
        private string _ModifiedBy;

        /// <summary>
        /// The table name goes into the inherited _tablename field here, so it is in place before
        /// any property is assigned.
        /// </summary>
        public ASUserNotification()
        {
            _tablename = "tblUserNotification";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idUserNotification
        {
            get { return _idUserNotification; }
            set
            {
                // The comparison makes an assignment of the same value a no-op. On a new instance
                // the field is 0, so setting idUserNotification to 0 records nothing, while
                // setting 5 stores it and adds "idUserNotification".
                if (_idUserNotification != value)
                {
                    _idUserNotification = value;
                    ChangedAttributes.Add("idUserNotification");
                }
            }
        }

        public int idxUser
        {
            get { return _idxUser; }
            set
            {
                if (_idxUser != value)
                {
                    _idxUser = value;
                    ChangedAttributes.Add("idxUser");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(255)]
        public string NotificationId
        {
            get { return _NotificationId; }
            set
            {
                // String inequality compares contents, so a different string object with the same
                // text is not recorded. Assigning null over null is also skipped, but null to ""
                // counts as a change.
                if (_NotificationId != value)
                {
                    _NotificationId = value;
                    ChangedAttributes.Add("NotificationId");
                }
            }
        }

        public bool Rejected
        {
            get { return _Rejected; }
            set
            {
                // Rejected starts false, so on a new instance only assigning true registers the
                // column.
                if (_Rejected != value)
                {
                    _Rejected = value;
                    ChangedAttributes.Add("Rejected");
                }
            }
        }

        public int ChangeVal
        {
            get { return _ChangeVal; }
            set
            {
                if (_ChangeVal != value)
                {
                    _ChangeVal = value;
                    ChangedAttributes.Add("ChangeVal");
                }
            }
        }

        /// <summary>
        /// CreatedBy and ModifiedBy carry a 40-character limit only as StringLength metadata; the
        /// setter does no length check, so a longer value is stored and recorded.
        /// </summary>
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
