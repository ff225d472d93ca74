/*
 * Wraps an acknowledge call and reads the acknowledged ID and a success flag from the request
 * parameters held by CallBase.
 */
using CaltaLia.NET;
using System.Web;
using System.Security.Cryptography;
using System.Reflection;

namespace SelvaLix.service
{
    #region Request and result/response-classes for calling the service
    #region Acknowledge
    public class CallAcknowledge : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int AckID 
        {
            get
            {
                // Looks up "ACK" first and falls back to "Ack"; a missing value logs an error and
                // gives -1, and a non-numeric value also gives -1 but without a log.
                ASRP par = asrps["ACK"];
                if (par == null)
                {
                    par = asrps["Ack"];
                }
                int theAckID = -1;
                if (par != null)
                {
                    theAckID = SWUtil.strToIntDef(par.ValueString, -1);
                }
                else
                {
                    log.Error("AckID does not exist in Params!");
                    theAckID = -1;
                }
                return theAckID;
            }
        }

        public bool Success
        {
            get
            {
                // Only the token "S" is read and judged by SWUtil.isStrYes; a missing parameter
                // gives false and logs an error.
                ASRP par = asrps["S"];
                bool theSuccess = false;
                if (par != null)
                {
                    theSuccess = SWUtil.isStrYes(par.ValueString);
                }
                else
                {
                    log.Error("Success does not exist in Params!");
                    theSuccess = false;
                }
                return theSuccess;
            }
        }

        public CallAcknowledge(ASRPs myASRPs) : base(myASRPs)
        {
        }
    
    }
    #endregion
    #endregion
}
