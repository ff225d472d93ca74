/*
 * Extends ASHistory with values the class summary ties to the row's request, plus Done and
 * LocalError flags. It inherits the tblHistory table name from the base constructor and change
 * tracking for the inherited columns. Its own properties are marked Database(IgnoreProperty =
 * true) and their setters skip ChangedAttributes, so assigning them never records a change.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelteLin.NET.Dapper.Domain.Entities;
using PelteLin.NET.Dapper.Attributes;

using System.Reflection;
using log4net;


namespace SelvaLix.Domain.Entities
{
    /// <summary>
    /// Entity class for the database table: "tblHistory", loaded together with fields of its request (tblWASRequest)
    /// </summary>
    public class ASHistoryTmp : ASHistory
    {
        /// <summary>
        /// A separate logger named after ASHistoryTmp; the base class's logger field is private and
        /// not reachable from here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool _IsReactivation;
        private int _RResult;
        private int _RRequesttype;
        private string _RHostname;
        private int _RHosttype;
        private DateTime _RNextCheckLicence;
        private bool _Done;
        private bool _LocalError;

        #region Fields of its request and flags of the slot update

        /// <summary>
        /// Plain get and set with no change check: any assignment, equal or new, only stores the
        /// value.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public bool IsReactivation
        {
            get { return _IsReactivation; }
            set { _IsReactivation = value; }
        }

        [Database(IgnoreProperty = true)]
        public int RResult
        {
            get { return _RResult; }
            set { _RResult = value; }
        }

        [Database(IgnoreProperty = true)]
        public int RRequesttype
        {
            get { return _RRequesttype; }
            set { _RRequesttype = value; }
        }

        [Database(IgnoreProperty = true)]
        public string RHostname
        {
            get { return _RHostname; }
            set { _RHostname = value; }
        }

        [Database(IgnoreProperty = true)]
        public int RHosttype
        {
            get { return _RHosttype; }
            set { _RHosttype = value; }
        }

        /// <summary>
        /// Non-nullable, unlike the inherited NextCheckLicence: it starts at DateTime.MinValue and
        /// holds whatever is assigned, with no null mapping.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public DateTime RNextCheckLicence
        {
            get { return _RNextCheckLicence; }
            set { _RNextCheckLicence = value; }
        }

        [Database(IgnoreProperty = true)]
        public bool Done
        {
            get { return _Done; }
            set { _Done = value; }
        }

        /// <summary>
        /// Done and LocalError are plain flags held only on the object; they start false for each
        /// new instance.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public bool LocalError
        {
            get { return _LocalError; }
            set { _LocalError = value; }
        }

        #endregion
    }
}
