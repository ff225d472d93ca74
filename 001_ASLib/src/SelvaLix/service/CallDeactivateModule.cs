/*
 * Wraps a deactivate-module call; its only addition to CallBase is a fillAdvRequest that fixes the
 * request type at 22 and replaces the raw SID with the decoded system ID.
 */
using CaltaLia.NET;
using System.Web;
using System.Security.Cryptography;
using System.Reflection;

namespace SelvaLix.service
{
    #region Deactivate Module

    public class CallDeactivateModule : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int fillAdvRequest(LPAdvRequest advreq)
        {
            int rc = base.fillAdvRequest(advreq);
            advreq.Requesttype = 22;
            if (rc == 0)
            {
                advreq.SystemID = this.SystemID;
            }
            return rc;
        }

        public CallDeactivateModule(ASRPs myASRPs)
            : base(myASRPs)
        {

        }

    }

    #endregion
}
