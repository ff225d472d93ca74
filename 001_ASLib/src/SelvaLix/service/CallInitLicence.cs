/*
 * Wraps an init-licence call. Systemtype reads ST from the request. Licfile encodes and decodes
 * the LF response value with a key derived from the request's RPW, chosen by control type.
 * fillAdvRequest marks the request as type 31 and fills its identity fields from the call.
 */
using CaltaLia.NET;
using System.Web;
using System.Security.Cryptography;
using System.Reflection;

namespace SelvaLix.service
{
    #region Init Licence


    public class CallInitLicence : CallBase
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public int Systemtype
        {
            get
            {
                // A missing ST logs an error and gives -1; a non-numeric ST also gives -1, without
                // a log.
                ASRP par = asrps["ST"];
                int theSystemtype = -1;
                if (par != null)
                {
                    theSystemtype = SWUtil.strToIntDef(par.ValueString, -1);
                }
                else
                {
                    log.Error("Systemtype does not exist in Params!");
                    theSystemtype = -1;
                }
                return theSystemtype;
            }
        }

        /// <summary>
        /// The getter and setter use the same control-type switch. 101 uses the Mac coding with
        /// getMacPw2 and 715 the Win coding with getWinPw3. 49 gives empty both ways. Any other
        /// type logs an error and gives empty, so setting Licfile then stores an empty LF.
        /// </summary>
        public string Licfile
        {
            get 
            {
                string licfilestring = asrrs.getParam("LF");
                string decoded = "";
                switch (asrps.ControlType)
                {
                    case 101:
                        decoded = LPUtils.decodeStringForMac(licfilestring, LPUtils.getMacPw2(asrps.RPW));
                        break;
                    case 715:
                        decoded = LPUtils.decodeStringForWin(licfilestring, LPUtils.getWinPw3(asrps.RPW));
                        break;
                    case 49:
                        break;
                    default:
                        log.Error("Getting Licfile: controltype " + asrps.ControlType + " not supported.");
                        decoded = "";
                        break;
                }
                return decoded; 
            }
            set 
            {
                string encoded = "";
                switch (asrps.ControlType)
                {
                    case 101:
                        encoded = LPUtils.codeStringForMac(value, LPUtils.getMacPw2(asrps.RPW));
                        break;
                    case 715:
                        encoded = LPUtils.codeStringForWin(value, LPUtils.getWinPw3(asrps.RPW));
                        break;
                    case 49:
                        break;
                    default:
                        log.Error("Setting Licfile: controltype " + asrps.ControlType + " not supported.");
                        encoded = "";
                        break;
                }
                asrrs.setParam("LF", encoded); 
            }
        }


        public int fillAdvRequest(LPAdvRequest advreq)
        {
            int rc = base.fillAdvRequest(advreq);
            if (rc == 0)
            {
                advreq.Requesttype = 31;
                advreq.Projectname = this.Projectname;
                // EntryKey gets the decoded SystemID, replacing the EK token value that the base
                // copy set.
                advreq.EntryKey = this.SystemID;
                advreq.Customername = this.Customername;
                advreq.EMailAdr = this.EMailAdr;
                advreq.SystemID = this.SystemID;
            }
            return rc;
        }

        public CallInitLicence(ASRPs myASRPs)
            : base(myASRPs)
        {
        }

    }

    #endregion
}
