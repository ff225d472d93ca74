using System;
using System.Collections.Generic;
using System.Linq;
using CaltaLia.NET;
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
        /// Builds the licence value set of the activation from the transport string of a client (the reverse of LVSBO.readLVS):
        /// the stored set of that name is read and the uploaded values are applied to it.
        /// </summary>
        /// <returns>0 or a return code</returns>
        public int buildObjectsFromTransportstring(string connString, string lvsname, string licData, int idWASActivation, int sourcetype, string code,
            bool multipleLVS, string lvsDefaultName, bool overwriteServerChanges)
        {
            int ret = 3998;
            try
            {
                string name = (multipleLVS && !string.IsNullOrEmpty(lvsname)) ? lvsname : lvsDefaultName;
                ret = myLVS.readLVSbyQuery(string.Format(@"
from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet
where a.idxWASActivation = {0}
and v.LVSName = {1}", idWASActivation, SWUtilMySql.asSQLString(name)));
                if (ret == 0)
                {
                    List<string> al = PelteLin64.decode64(PelteLin64.decryptBase64(licData, "ENCRYPTION_KEY_PLACEHOLDER")).Split(clsVB.Chr(0)[0]).ToList();
                    if (al.Count > 0 && al[0] == "$##$ID4##$$#$")
                    {
                        al = al.Skip(1).Select(SWUtil.Hex4StringToString).ToList();
                    }
                    ret = myLVS.applyTransportData(al, overwriteServerChanges);
                    myLVS.myLicValueSet.LVSName = name;
                    myLVS.myLicValueSet.code = code;
                    myLVS.myLicValueSet.Sourcetype = sourcetype;
                }
            }
            catch (Exception ex)
            {
                log.Error("Building the licence value set from the transport string failed", ex);
                ret = 3006;
            }
            return ret;
        }

        /// <summary>
        /// Stores the uploaded licence value set (with a new activation if storeNewActivation). Outside a transaction of
        /// the caller (con null) its values are saved here, else the caller saves them after its commit (DataWorker.storeAll).
        /// </summary>
        public int storeUploadedLic(string connString, MySqlConnection con, MySqlTransaction trans, int idWASActivation, ASActivation newAct, bool storeNewActivation)
        {
            int ret = myLVS.storeUploadedLic(con, trans, storeNewActivation, newAct, idWASActivation);
            if (ret == 0 && con == null)
            {
                myLVS.SaveLicValsAsync(connString, getIDofLicValueSet());
            }
            return ret;
        }

        /// <summary>
        /// Reads the licence value set of the activation (of that name, if there may be more) as transport string.
        /// </summary>
        /// <returns>0 or a return code (3040 none found, 3014 wrong code)</returns>
        public int downloadLic(string lvsname, int idWASActivation, int sourcetype, bool full, bool useUnicode, string code, ref string licData, bool multipleLVS, ref int idLVS)
        {
            string qry = string.Format(@"
select v.* 
from tblLVSActivation a inner join tblLicValueSet v on a.idxLicValueSet = v.idLicValueSet
where a.idxWASActivation = {0}", idWASActivation);
            if (multipleLVS && !string.IsNullOrEmpty(lvsname))
            {
                qry += " and v.LVSName = " + SWUtilMySql.asSQLString(lvsname);
            }
            int ret = myLVS.readLVS(qry + " order by v.Created DESC", code, full ? 1 : 2, useUnicode, idWASActivation, ref licData);
            idLVS = ret == 0 ? getIDofLicValueSet() : 0;
            return ret;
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
