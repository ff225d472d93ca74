/*
 * Holds one row of tblWASRequestActivationLink: a required integer key, a required integer
 * idxWASRequest, and two nullable integers, idxWASActivation and idxWASActivationSlot. Each setter
 * writes its backing field and adds the property name to the ChangedAttributes collection
 * inherited from Entity. It does this only when the new value differs from the stored one.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblWASRequestActivationLink"
    /// </summary>
    public class ASRequestActivationLink : Entity
    {
        /// <summary>
        /// Per-class log4net logger, named after ASRequestActivationLink through the reflected
        /// declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idWASRequestActivationLink;
        private int _idxWASRequest;
        private int? _idxWASActivation;
        private int? _idxWASActivationSlot;

        public ASRequestActivationLink()
        {
            // Sets the inherited table name during construction, so it is already in place when an
            // object initializer assigns properties.
            _tablename = "tblWASRequestActivationLink";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idWASRequestActivationLink
        {
            get { return _idWASRequestActivationLink; }
            set
            {
                // A new instance starts at 0, so assigning 0 records nothing. Assigning 5 stores
                // it and records the name; assigning 5 again records nothing more.
                if (_idWASRequestActivationLink != value)
                {
                    _idWASRequestActivationLink = value;
                    ChangedAttributes.Add("idWASRequestActivationLink");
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

        public int? idxWASActivation
        {
            get { return _idxWASActivation; }
            set
            {
                // Uses the lifted int? comparison: null to 3 and 3 to null both count as changes
                // and are recorded, but null to null does not.
                if (_idxWASActivation != value)
                {
                    _idxWASActivation = value;
                    ChangedAttributes.Add("idxWASActivation");
                }
            }
        }

        public int? idxWASActivationSlot
        {
            get { return _idxWASActivationSlot; }
            set
            {
                if (_idxWASActivationSlot != value)
                {
                    _idxWASActivationSlot = value;
                    ChangedAttributes.Add("idxWASActivationSlot");
                }
            }
        }

        #endregion
    }
}
