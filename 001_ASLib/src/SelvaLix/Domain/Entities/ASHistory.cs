/*
 * Maps a tblHistory row: its key, two int values named idxWASRequest and idxWASActivation, a Try
 * counter, a Result code, audit names, an optional next licence check date and an Active value.
 * The setters share one pattern: compare with the backing field, store on a difference and add the
 * column name to the inherited ChangedAttributes. NextCheckLicence differs from the rest: its
 * field is nullable so the column may be empty, while the property exposes a plain DateTime in
 * which DateTime.MinValue means empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblHistory"
    /// </summary>
    public class ASHistory : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idHistory;
        private int _idxWASRequest;
        private int _idxWASActivation;
        private int _Try;
        private int _Result;
        private string _CreatedBy;
        private string _ModifiedBy;
        /// <summary>
        /// Nullable so an empty column can be held; only the NextCheckLicence property reads or
        /// writes it.
        /// </summary>
        private DateTime? _NextCheckLicence;
        private int _Active;

        public ASHistory()
        {
            _tablename = "tblHistory";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idHistory
        {
            get { return _idHistory; }
            set
            {
                if (_idHistory != value)
                {
                    _idHistory = value;
                    ChangedAttributes.Add("idHistory");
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
        /// Try and Result are plain ints with no range check, and counting up is left to the
        /// caller: raising Try from 2 to 3 stores 3 and records Try once.
        /// </summary>
        public int Try
        {
            get { return _Try; }
            set
            {
                if (_Try != value)
                {
                    _Try = value;
                    ChangedAttributes.Add("Try");
                }
            }
        }

        public int Result
        {
            get { return _Result; }
            set
            {
                if (_Result != value)
                {
                    _Result = value;
                    ChangedAttributes.Add("Result");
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

        [DataType(DataType.DateTime)]
        public DateTime NextCheckLicence
        {
            // An empty value reads as DateTime.MinValue, never null, so callers must test for
            // MinValue to detect it.
            get { return _NextCheckLicence ?? DateTime.MinValue; }
            set
            {
                // The comparison goes through the same MinValue mapping: setting MinValue while
                // the field is empty is no change and records nothing, while setting MinValue
                // while a date is held clears the field to null and records the column.
                if ((_NextCheckLicence ?? DateTime.MinValue) != value)
                {
                    if (value == DateTime.MinValue)
                        _NextCheckLicence = null;
                    else
                        _NextCheckLicence = value;
                    ChangedAttributes.Add("NextCheckLicence");
                }
            }
        }

        /// <summary>
        /// Active is an int, not a bool, so values other than 0 and 1 are stored as given.
        /// </summary>
        public int Active
        {
            get { return _Active; }
            set
            {
                if (_Active != value)
                {
                    _Active = value;
                    ChangedAttributes.Add("Active");
                }
            }
        }

        #endregion
    }
}
