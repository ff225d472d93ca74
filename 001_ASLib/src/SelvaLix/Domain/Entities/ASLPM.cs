/*
 * Represents a tblASLPM row with an int key and three text columns, ID, Serial and ModData, the
 * last annotated up to 4000 characters. Setters store only differing values and add the column
 * name to the inherited ChangedAttributes.
 */
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblASLPM"
    /// </summary>
    public class ASLPM : Entity
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _idASLPM;
        private string _ID;
        private string _Serial;
        private string _ModData;

        public ASLPM()
        {
            _tablename = "tblASLPM";
        }

        #region POCO Properties for our tablecolumns

        /// <summary>
        /// This is used to uniquely identify this instance of the posted data.
        /// </summary>
        [Key]
        [Editable(false)]
        public int idASLPM
        {
            get { return _idASLPM; }
            set
            {
                if (_idASLPM != value)
                {
                    _idASLPM = value;
                    ChangedAttributes.Add("idASLPM");
                }
            }
        }

        /// <summary>
        /// ID is a text column separate from the int key idASLPM; assigning one never changes the
        /// other.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ID
        {
            get { return _ID; }
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                    ChangedAttributes.Add("ID");
                }
            }
        }

        [DataType(DataType.Text)]
        [StringLength(50)]
        public string Serial
        {
            get { return _Serial; }
            set
            {
                if (_Serial != value)
                {
                    _Serial = value;
                    ChangedAttributes.Add("Serial");
                }
            }
        }

        /// <summary>
        /// Comparison is by full string contents, so each assignment to ModData compares the whole
        /// text, and a one-character edit still records the column.
        /// </summary>
        [DataType(DataType.Text)]
        [StringLength(4000)]
        public string ModData
        {
            get { return _ModData; }
            set
            {
                if (_ModData != value)
                {
                    _ModData = value;
                    ChangedAttributes.Add("ModData");
                }
            }
        }

        #endregion
    }
}
