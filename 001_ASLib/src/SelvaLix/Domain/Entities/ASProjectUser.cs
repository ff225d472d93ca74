/*
 * Links a user index to a project index as a change-tracking entity whose _tablename is
 * "tblProjectUser". The three int properties add their names to ChangedAttributes only when a
 * differing value is assigned. Projectname, Projectdesc and ToDelete are plain fields marked
 * IgnoreProperty and are never tracked.
 */
using PelteLin.NET.Dapper.Attributes;
using PelteLin.NET.Dapper.Domain.Entities;
using System.ComponentModel.DataAnnotations;

namespace SelvaLix.Domain.Entities
{
    public class ASProjectUser : Entity
    {
        /// <summary>
        /// The base constructor runs first, then _tablename is set to "tblProjectUser".
        /// </summary>
        public ASProjectUser() : base()
        {
            this._tablename = "tblProjectUser";
        }

        #region Model Members

        private int _idProjectUser;
        [Key]
        [Editable(false)]
        public int idProjectUser
        {
            get { return _idProjectUser; }
            set
            {
                if (_idProjectUser != value)
                {
                    _idProjectUser = value;
                    this.ChangedAttributes.Add("idProjectUser");
                }
            }
        }
        /// <summary>
        /// idxUser and idxProject have no Key attribute; only idProjectUser is marked as the key.
        /// </summary>
        private int _idxUser;
        public int idxUser
        {
            get { return _idxUser; }
            set
            {
                if (_idxUser != value)
                {
                    _idxUser = value;
                    this.ChangedAttributes.Add("idxUser");
                }
            }
        }
        private int _idxProject;
        public int idxProject
        {
            get { return _idxProject; }
            set
            {
                if (_idxProject != value)
                {
                    _idxProject = value;
                    this.ChangedAttributes.Add("idxProject");
                }
            }
        }
        /// <summary>
        /// This setter writes the field directly and adds nothing to ChangedAttributes, so changes
        /// to Projectname never show up as tracked changes.
        /// </summary>
        private string _projectname;
        [DatabaseAttribute(IgnoreProperty = true)]
        public string Projectname
        {
            get { return _projectname; }
            set { _projectname = value; }
        }

        private string _projectdesc;
        [DatabaseAttribute(IgnoreProperty = true)]
        public string Projectdesc
        {
            get { return _projectdesc; }
            set { _projectdesc = value; }
        }

        /// <summary>
        /// A plain in-memory flag that defaults to false, is not tracked, and carries
        /// IgnoreProperty like the two names above.
        /// </summary>
        private bool _toDelete;
        [DatabaseAttribute(IgnoreProperty = true)]
        public bool ToDelete
        {
            get { return _toDelete; }
            set { _toDelete = value; }
        }

        #endregion

        /// <summary>
        /// A static logger shared by all instances and named after ASProjectUser.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    } // public class
} // namespace
