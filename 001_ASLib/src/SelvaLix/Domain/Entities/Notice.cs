/*
 * Maps a row of tblNotice carrying a text, an automated-notice flag and creator and modifier
 * names. Created and Modified are read-only and not persisted: on first read they are fetched
 * through LPUtils by table name, key column and idNotice, then cached in nullable fields. Text,
 * IsAutomatedNotice, CreatedBy and ModifiedBy record changes in _changedAttributes. idNotice and
 * idxWASActivation assign without tracking.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using SelvaLix.service;
namespace SelvaLix.Domain.Entities
{
    public class Notice : Entity
    {
        public Notice()
        {
            _tablename = @"tblNotice";
        }

        #region Attributes

        private int _idNotice;
        [Key]
        [Editable(false)]
        public int idNotice { get { return _idNotice; } set { _idNotice = value; } }

        private int _idxWASActivation;
        /// <summary>
        /// This setter does not add to _changedAttributes, unlike the text and flag fields below.
        /// </summary>
        public int idxWASActivation { get { return _idxWASActivation; } set { _idxWASActivation = value; } }

        private string _text;
        [DataType(DataType.Text)]
        public string Text { get { return _text; } set { if (_text != value) { _text = value; _changedAttributes.Add("Text"); } } }

        private bool _isAutomatedNotice;
        public bool IsAutomatedNotice { get { return _isAutomatedNotice; } set { if (_isAutomatedNotice != value) { _isAutomatedNotice = value; _changedAttributes.Add("IsAutomatedNotice"); } } }

        private string _createdBy;
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string CreatedBy { get { return _createdBy; } set { if (_createdBy != value) { _createdBy = value; _changedAttributes.Add("CreatedBy"); } } }

        private string _modifiedBy;
        [DataType(DataType.Text)]
        [StringLength(250)]
        public string ModifiedBy { get { return _modifiedBy; } set { if (_modifiedBy != value) { _modifiedBy = value; _changedAttributes.Add("ModifiedBy"); } } }

        private DateTime? _Created;
        [Database(IgnoreProperty = true)]
        public DateTime Created
        {
            get
            {
                // The lookup runs only while nothing is cached and the notice has a positive id. A
                // new notice with id 0 returns MinValue without a query, and once a value is
                // cached later reads skip the lookup.
                if (!_Created.HasValue && idNotice > 0)
                    _Created = LPUtils.getCreatedFromTable(_tablename, "idNotice", idNotice);

                // DateTime.MinValue is returned when no timestamp could be obtained.
                return _Created ?? DateTime.MinValue;
            }
        }

        private DateTime? _Modified;
        [Database(IgnoreProperty = true)]
        public DateTime Modified
        {
            get
            {
                // This follows the same lazy pattern as Created, using its own cache field and the
                // modified lookup.
                if (!_Modified.HasValue && idNotice > 0)
                    _Modified = LPUtils.getModifiedFromTable(_tablename, "idNotice", idNotice);

                return _Modified ?? DateTime.MinValue;
            }
        }
        #endregion Attributes
    }
}
