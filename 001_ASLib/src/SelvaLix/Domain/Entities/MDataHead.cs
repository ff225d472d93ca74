/*
 * Maps a row of tblMDataHead: an optional activation index, a key string of up to 255 characters,
 * an anonymized flag and an insert-time timestamp. Persisted setters record their property name in
 * _changedAttributes only when the value differs. Serial and ModuleId are excluded from the
 * database and are never tracked.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System;
using System.ComponentModel.DataAnnotations;

namespace SelvaLix.Domain.Entities
{
    public class MDataHead : Entity
    {
        public MDataHead()
        {
            _tablename = @"tblMDataHead";
        }

        #region Attributes

        private int _idMDataHead;
        [Key]
        [Editable(false)]
        public int idMDataHead { get { return _idMDataHead; } set { _idMDataHead = value; } }


        private int? _idxWASActivation;
        /// <summary>
        /// The lifted != on int? treats null and null as equal but null and 5 as different, so
        /// clearing a set value is tracked.
        /// </summary>
        public int? idxWASActivation { get { return _idxWASActivation; } set { if (_idxWASActivation != value) { _idxWASActivation = value; _changedAttributes.Add("idxWASActivation"); } } }


        private string _MDKey;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string MDKey { get { return _MDKey; } set { if (_MDKey != value) { _MDKey = value; _changedAttributes.Add("MDKey"); } } }

        private string _serial;
        /// <summary>
        /// This is a non-persisted carrier value, and its setter only guards against redundant
        /// assignment.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public string Serial { get { return _serial; } set { if (_serial != value) { _serial = value; } } }

        private string _ModuleId;
        [Database(IgnoreProperty = true)]
        public string ModuleId { get { return _ModuleId; } set { if (_ModuleId != value) { _ModuleId = value; } } }

        private bool _Anonymized;
        public bool Anonymized { get { return _Anonymized; } set { if (_Anonymized != value) { _Anonymized = value; _changedAttributes.Add("Anonymized"); } } }


        private DateTime _Occurred;
        /// <summary>
        /// This column is flagged to receive the current date and time on insert.
        /// </summary>
        [DataType(DataType.DateTime)]
        [Database(SetCurrentDateTimeOnInsert = true)]
        public DateTime Occurred { get { return _Occurred; } set { if (_Occurred != value) { _Occurred = value; _changedAttributes.Add("Occurred"); } } }

        #endregion Attributes
    }
}
