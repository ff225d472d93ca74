/*
 * Wraps a check-module call whose results go into response tokens, and builds an LPAdvRequest with
 * a caller-chosen request type and the decoded system ID.
 */
using CaltaLia.NET;
using System.Web;
using System.Security.Cryptography;
using System.Reflection;

namespace SelvaLix.service
{
    #region Check Module

    public class CallCheckModule : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gives -1 when NAS has not been set or is not numeric.
        /// </summary>
        public int NewWebActivationState
        {
            get { return getResultByToken("NAS", -1); }
            set { setResultByToken("NAS", value); }
        }

        public string NextValidation
        {
            get { return getResultByToken("NV", string.Empty); }
            set { setResultByToken("NV", value); }
        }

        public string EndValidation
        {
            get { return getResultByToken("EV", string.Empty); }
            set { setResultByToken("EV", value); }
        }

        public string Keys
        {
            get { return getResultByToken("KY", string.Empty); }
            set { setResultByToken("KY", value); }
        }

        /// <summary>
        /// This LicData hides CallBase.LicData: the base property reads LD from the request, while
        /// this one reads and writes LD in the response.
        /// </summary>
        public string LicData
        {
            get { return getResultByToken("LD", string.Empty); }
            set { setResultByToken("LD", value); }
        }

        public string Additional
        {
            get { return getResultByToken("ADD", string.Empty); }
            set { setResultByToken("ADD", value); }
        }




        /// <summary>
        /// Sets Requesttype to reqType even if the base copy failed. The raw SID is replaced by the
        /// decoded SystemID only when the base copy returns 0, which it always does.
        /// </summary>
        public int fillAdvRequest(LPAdvRequest advreq, int reqType)
        {
            int rc = base.fillAdvRequest(advreq);
            advreq.Requesttype = reqType;
            if (rc == 0)
            {
                advreq.SystemID = this.SystemID;
            }
            return rc;
        }

        public CallCheckModule(ASRPs myASRPs)
            : base(myASRPs)
        {

        }

    }

    #endregion
}
