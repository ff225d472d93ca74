/*
 * Groups one licence record with its module and config aggregates so that they can be passed
 * around as a single licence object.
 */
using SelvaLix.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using SelvaLix.Domain.Services;
using log4net;
using MySql.Data.MySqlClient;
using System.Reflection;

namespace SelvaLix.Domain.BObjects
{
    public class ASPLicenceBO
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        #region Public properties

        public PLicence plicence { get; set; }
        public PModuleAggregate pmodules { get; set; }
        public PConfigAggregate pconfigs { get; set; }
        #endregion

        #region constructors 
        /// <summary>
        /// All three parts start as new, empty objects, so a fresh instance never holds null parts.
        /// </summary>
        public ASPLicenceBO()
        {
            plicence = new PLicence();
            pmodules = new PModuleAggregate();
            pconfigs = new PConfigAggregate();
        }
        #endregion

    }
}
