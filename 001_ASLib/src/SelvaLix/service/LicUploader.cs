using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Entities;

namespace SelvaLix.service
{
    /// <summary>
    /// Upload and download of the licence value set of an activation (wraps LVSBO).
    /// </summary>
    public class LicUploader
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public LVSBO myLVS;

        public LicUploader(string connString)
        {
            myLVS = new LVSBO(connString);
        }

        /// <summary>
        /// Stores the uploaded licence value set (with a new activation if storeNewActivation).
        /// </summary>
        public int storeUploadedLic(string connString, MySqlConnection con, MySqlTransaction trans, int idWASActivation, ASActivation newAct, bool storeNewActivation)
        {
            return myLVS.storeUploadedLic(con, trans, storeNewActivation, newAct, idWASActivation);
        }

        public int getIDofLicValueSet()
        {
            return myLVS.myLicValueSet != null ? myLVS.myLicValueSet.idLicValueSet : 0;
        }

        /// <summary>
        /// A licence value set with a security code may only be downloaded with the same code.
        /// </summary>
        public static bool checkForDownload(string requestCode, string storedCode)
        {
            bool ok = string.IsNullOrEmpty(storedCode) || storedCode == (requestCode ?? "");
            if (!ok)
            {
                log.Warn("The security code of the download does not match the one of the licence value set.");
            }
            return ok;
        }
    }
}
