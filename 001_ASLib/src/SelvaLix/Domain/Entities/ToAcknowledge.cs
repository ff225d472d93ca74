/*
 * Holds one row of tblToAcknowledge, with one property per column and the same change tracking as
 * the other entities: a setter that receives a different value stores it and adds the property
 * name to ChangedAttributes. The row has int columns whose names begin with idx, a ticket, an
 * AckType number and a rollback script. The nested EnumAckType gives names to the AckType numbers.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblToAcknowledge"
    /// </summary>
    public class ToAcknowledge : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idToAcknowledge;
        private int _idxWASRequest;
        private int _idxWASActivation;
        private string _Ticket;
        private string _CreatedBy;
        private string _ModifiedBy;
        private int _idxHistory;
        private int _AckType;
        private string _RollbackScript;

        public ToAcknowledge()
        {
            // Sets only the inherited table name. The ids start at 0, and AckType starts at 0,
            // which is EnumAckType.do_not_acknowledge.
            _tablename = "tblToAcknowledge";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idToAcknowledge
        {
            get { return _idToAcknowledge; }
            set
            {
                // Only a differing value is stored and recorded, so reassigning the same id adds
                // nothing to ChangedAttributes.
                if (_idToAcknowledge != value)
                {
                    _idToAcknowledge = value;
                    ChangedAttributes.Add("idToAcknowledge");
                }
            }
        }

        public int idxWASRequest
        {
            get { return _idxWASRequest; }
            set
            {
                if (_idxWASRequest != value)
                {
                    _idxWASRequest = value;
                    ChangedAttributes.Add("idxWASRequest");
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

        /// <summary>
        /// Ticket is text of up to 255 characters by annotation. The setter neither trims nor
        /// checks it.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string Ticket
        {
            get { return _Ticket; }
            set
            {
                if (_Ticket != value)
                {
                    _Ticket = value;
                    ChangedAttributes.Add("Ticket");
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

        public int idxHistory
        {
            get { return _idxHistory; }
            set
            {
                if (_idxHistory != value)
                {
                    _idxHistory = value;
                    ChangedAttributes.Add("idxHistory");
                }
            }
        }

        /// <summary>
        /// AckType is a plain int, not EnumAckType. Any number is accepted, including numbers the
        /// enum has no name for, such as 5.
        /// </summary>
        public int AckType
        {
            get { return _AckType; }
            set
            {
                if (_AckType != value)
                {
                    _AckType = value;
                    ChangedAttributes.Add("AckType");
                }
            }
        }

        /// <summary>
        /// RollbackScript has a text annotation but, unlike the other strings here, no
        /// StringLength, so no maximum length is declared for it.
        /// </summary>
        [DataType(DataType.Text)]
        public string RollbackScript
        {
            get { return _RollbackScript; }
            set
            {
                if (_RollbackScript != value)
                {
                    _RollbackScript = value;
                    ChangedAttributes.Add("RollbackScript");
                }
            }
        }

        #endregion

        /// <summary>
        /// What an entry of tblToAcknowledge asks for (column AckType); the same values as ASAcknowledgetype
        /// </summary>
        public enum EnumAckType
        {
            /// <summary>
            /// Because AckType is an int, code compares it as (int)EnumAckType.do_not_acknowledge
            /// and so on. A stored 0 therefore maps to this member.
            /// </summary>
            do_not_acknowledge = 0,     // no acknowledge after success
            analyze_for_action = 1      // roll back (RollbackScript) if it is not acknowledged: ASAcknowledgetype.asackKeyOccur
        }
    }
}
