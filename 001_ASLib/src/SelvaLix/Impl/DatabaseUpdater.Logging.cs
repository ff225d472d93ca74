/*
 * Declares the log4net logger for the partial DatabaseUpdater class, named after its declaring
 * type.
 */
using CaltaLia.NET;
using MySql.Data.MySqlClient;

using PelteLin.NET;
using System.Security.AccessControl;

using System.Reflection;
using log4net;

namespace SelvaLix.Impl
{
    public static partial class DatabaseUpdater
    {
        #region Logging
        private static readonly ILog log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
