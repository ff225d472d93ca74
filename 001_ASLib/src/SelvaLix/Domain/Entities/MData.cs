/*
 * Maps one row of tblMData, holding a value in up to four typed slots (string, int, double, date)
 * together with two integer index fields. Each tracked setter adds the property name to the
 * inherited _changedAttributes collection only when the new value differs from the stored one.
 * This builds up a record of which columns were assigned a different value. The SECT_ properties
 * are marked IgnoreProperty and mirror the column names of MDataSection, so section values can
 * travel with a row without being stored in this table.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System;
using System.ComponentModel.DataAnnotations;

namespace SelvaLix.Domain.Entities
{
    public class MData : Entity
    {
        public MData()
        {
            // The table name is set in the constructor because the inherited Entity state is used
            // for the table name.
            _tablename = @"tblMData";
        }

        #region Attributes

        private int _idMData;
        /// <summary>
        /// The key setter skips change tracking, so assigning idMData never marks that column as
        /// changed.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idMData { get { return _idMData; } set { _idMData = value; } }


        private int _idxMDataHead;
        /// <summary>
        /// The inequality guard means that assigning the value already held leaves the column
        /// unmarked.
        /// </summary>
        public int idxMDataHead { get { return _idxMDataHead; } set { if (_idxMDataHead != value) { _idxMDataHead = value; _changedAttributes.Add("idxMDataHead"); } } }


        private int _idxMDataSection;
        public int idxMDataSection { get { return _idxMDataSection; } set { if (_idxMDataSection != value) { _idxMDataSection = value; _changedAttributes.Add("idxMDataSection"); } } }


        private string _sValue;
        [DataType(DataType.Text)]
        [StringLength(2000)]
        public string sValue { get { return _sValue; } set { if (_sValue != value) { _sValue = value; _changedAttributes.Add("sValue"); } } }


        private int _iValue;
        public int iValue { get { return _iValue; } set { if (_iValue != value) { _iValue = value; _changedAttributes.Add("iValue"); } } }


        private double _dValue;
        public double dValue { get { return _dValue; } set { if (_dValue != value) { _dValue = value; _changedAttributes.Add("dValue"); } } }


        /// <summary>
        /// A null backing field stands for "no date", and DateTime.MinValue is its public form.
        /// Setting MinValue on a field holding a real time stores null and marks the column.
        /// Setting MinValue again is equal to the exposed value, so it is skipped.
        /// </summary>
        private DateTime? _dtValue;
        [DataType(DataType.DateTime)]
        [Database(SetCurrentDateTimeOnInsert = false)]
        public DateTime dtValue { get { return _dtValue ?? DateTime.MinValue; } set { if ((_dtValue ?? DateTime.MinValue) != value) { _dtValue = (value == DateTime.MinValue) ? null : (DateTime?)value; _changedAttributes.Add("dtValue"); } } }


        private DateTime _Occurred;
        /// <summary>
        /// Unlike dtValue, this column is flagged for the current date and time on insert.
        /// </summary>
        [DataType(DataType.DateTime)]
        [Database(SetCurrentDateTimeOnInsert = true)]
        public DateTime Occurred { get { return _Occurred; } set { if (_Occurred != value) { _Occurred = value; _changedAttributes.Add("Occurred"); } } }


        private string _SECT_Projectname;
        /// <summary>
        /// The SECT_ setters compare values but never touch _changedAttributes, so changing them
        /// never marks a column.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public string SECT_Projectname { get { return _SECT_Projectname; } set { if (_SECT_Projectname != value) { _SECT_Projectname = value; } } }

        private string _SECT_ModuleID;
        [Database(IgnoreProperty = true)]
        public string SECT_ModuleID { get { return _SECT_ModuleID; } set { if (_SECT_ModuleID != value) { _SECT_ModuleID = value; } } }

        private string _SECT_MDSection;
        [Database(IgnoreProperty = true)]
        public string SECT_MDSection { get { return _SECT_MDSection; } set { if (_SECT_MDSection != value) { _SECT_MDSection = value; } } }

        private string _SECT_MDEntry;
        [Database(IgnoreProperty = true)]
        public string SECT_MDEntry { get { return _SECT_MDEntry; } set { if (_SECT_MDEntry != value) { _SECT_MDEntry = value; } } }

        private int _SECT_MDType;
        [Database(IgnoreProperty = true)]
        public int SECT_MDType { get { return _SECT_MDType; } set { if (_SECT_MDType != value) { _SECT_MDType = value; } } }

        private int _SECT_DType;
        [Database(IgnoreProperty = true)]
        public int SECT_DType { get { return _SECT_DType; } set { if (_SECT_DType != value) { _SECT_DType = value; } } }
        #endregion Attributes
    }
}
