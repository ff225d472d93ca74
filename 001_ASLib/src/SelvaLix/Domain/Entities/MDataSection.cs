/*
 * Maps a row of tblMDataSection, which names an entry by project, module ID, section and entry
 * text, plus two integer type codes. Every non-key setter records its property name in
 * _changedAttributes only on a real change. The length limits differ by field: 100 for
 * Projectname, 50 for ModuleID and 255 for MDSection and MDEntry.
 */
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;

namespace SelvaLix.Domain.Entities
{
    public class MDataSection : Entity
    {
        public MDataSection()
        {
            _tablename = @"tblMDataSection";
        }

        #region Attributes

        private int _idMDataSection;
        [Key]
        [Editable(false)]
        public int idMDataSection { get { return _idMDataSection; } set { _idMDataSection = value; } }


        private string _Projectname;
        [DataType(DataType.Text)]
        [StringLength(100)]
        public string Projectname { get { return _Projectname; } set { if (_Projectname != value) { _Projectname = value; _changedAttributes.Add("Projectname"); } } }


        private string _ModuleID;
        [DataType(DataType.Text)]
        [StringLength(50)]
        public string ModuleID { get { return _ModuleID; } set { if (_ModuleID != value) { _ModuleID = value; _changedAttributes.Add("ModuleID"); } } }


        private string _MDSection;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string MDSection { get { return _MDSection; } set { if (_MDSection != value) { _MDSection = value; _changedAttributes.Add("MDSection"); } } }


        private string _MDEntry;
        [DataType(DataType.Text)]
        [StringLength(255)]
        public string MDEntry { get { return _MDEntry; } set { if (_MDEntry != value) { _MDEntry = value; _changedAttributes.Add("MDEntry"); } } }


        private int _MDType;
        /// <summary>
        /// The int type codes use the same compare-then-record pattern as the string fields.
        /// </summary>
        public int MDType { get { return _MDType; } set { if (_MDType != value) { _MDType = value; _changedAttributes.Add("MDType"); } } }


        private int _DType;
        public int DType { get { return _DType; } set { if (_DType != value) { _DType = value; _changedAttributes.Add("DType"); } } }


        #endregion Attributes
    }
}
