using System;
using System.Collections;
using CaltaLia.NET;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Enumerations;

namespace SelvaLix.service
{
    /// <summary>
    /// Request of a protected client to the web service (ActivateModule).
    /// </summary>
    public class LPRequest
    {
        protected static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public string Projectname { get; set; } = "";
        public string Modulename { get; set; } = "";
        public string EntryKey { get; set; } = "";
        public string Customername { get; set; } = "";
        public string OEMName { get; set; } = "";
        public int Requesttype { get; set; }
        public string LPVersion { get; set; } = "";
        public string InstCodes { get; set; } = "";     // "c1;c2;...;cN", the position is the instcode type
        public string Ticket { get; set; } = "";

        /// <summary>
        /// Checks that the project exists, the fields needed are given and, if asked, the ticket.
        /// </summary>
        /// <returns>0 or a return code (errormsg tells why)</returns>
        public int checkRequest(ref string errormsg, WebProjects projects, bool checkTicket, string reqID)
        {
            int ret = (int)ASReturnCodes.Enoerror;
            WebProject proj = null;
            if (projects == null || projects.Count == 0)
            {
                ret = 3005;
                errormsg = "no projects";
            }
            else if ((proj = projects.findProject(Projectname ?? "")) == null)
            {
                ret = (int)ASReturnCodes.Enoprojectname;
                errormsg = "unknown project " + Projectname;
            }
            else if (string.IsNullOrEmpty(EntryKey) || (string.IsNullOrEmpty(Modulename) && (Requesttype == 2 || Requesttype == 21 || Requesttype == 22 || Requesttype == 41)))
            {
                ret = 3003;
                errormsg = "unsufficient data: key or module missing";
            }
            else if (checkTicket && !isTicketOk(Ticket, proj))
            {
                ret = (int)ASReturnCodes.Ecallnotallowed;
                errormsg = "security error";
            }
            if (ret != 0)
            {
                log.Warn(LPUtils.outputID(reqID) + "Request refused: " + errormsg);
            }
            return ret;
        }

        /// <summary>
        /// true, if the ticket of a call is valid for the project, or the project accepts calls without a valid ticket
        /// </summary>
        public static bool isTicketOk(string ticket, WebProject proj)
        {
            if (SWUtil.isTicketValid(ticket ?? "", WSWorker.sTicketKey1 + WSWorker.sCallTicketKey2 + WSWorker.sTicketKey3, proj.TicketValidMinutes))
            {
                return true;
            }
            log.Warn(string.Format("Invalid ticket for project {0}{1}", proj.Projectname, proj.AcceptCallWithoutValidTicket ? ", accepted anyway" : ""));
            return proj.AcceptCallWithoutValidTicket;
        }

        /// <summary>
        /// The first instcode (InstCodes "c1;c2;...", the position is the type) of a type the project uses.
        /// </summary>
        /// <param name="instCodeTypes">instcode types of the project, in their order</param>
        /// <param name="usedCopyProtection">gets the type of the instcode returned</param>
        /// <returns>the instcode or "" if none is given</returns>
        public string getValidInstcode(ArrayList instCodeTypes, ref int usedCopyProtection)
        {
            string[] codes = (InstCodes ?? "").Split(';');
            foreach (int type in instCodeTypes)
            {
                if (type >= 1 && type <= codes.Length && !string.IsNullOrEmpty(codes[type - 1].Trim()))
                {
                    usedCopyProtection = type;
                    return codes[type - 1].Trim();
                }
            }
            log.Warn(string.Format("No instcode of the types of project {0} in '{1}'", Projectname, InstCodes));
            return "";
        }

        /// <summary>
        /// Stores the request with its instcodes in tblWASRequest/tblInstcode.
        /// </summary>
        /// <param name="connString">database</param>
        /// <param name="ip">IP address of the caller</param>
        /// <param name="systemtype">system type of the caller (Hosttype)</param>
        /// <returns>the stored request or null</returns>
        public ASRequestBO protocolRequest(string connString, string ip, int systemtype)
        {
            ASRequestBO req_bo = null;
            try
            {
                ASRequestBO bo = new ASRequestBO();
                fillRequest(bo, ip, systemtype);
                if (!string.IsNullOrEmpty(InstCodes))
                {
                    bo.insertInstcodes(InstCodes);
                }
                if (bo.SaveWithInstcodes(connString))
                {
                    req_bo = bo;
                }
                else
                {
                    log.Error(string.Format("Request of project {0} for module {1} could not be stored", Projectname, Modulename));
                }
            }
            catch (Exception ex)
            {
                log.Error("Storing the request failed", ex);
            }
            return req_bo;
        }

        /// <summary>
        /// Maps the fields of the request onto the entity of tblWASRequest.
        /// </summary>
        protected virtual void fillRequest(ASRequestBO bo, string ip, int systemtype)
        {
            bo.request.Projectname = Projectname ?? "";
            bo.request.ModuleID = Modulename ?? "";
            bo.request.TheKey = EntryKey ?? "";
            bo.request.Customername = Customername ?? "";
            bo.request.OEMname = OEMName ?? "";
            bo.request.Requesttype = Requesttype;
            bo.request.LPVersion = LPVersion ?? "";
            bo.request.Ticket = Ticket ?? "";
            bo.request.IPAddress = ip ?? "";
            bo.request.Hosttype = systemtype;
            bo.request.RequestTime = DateTime.Now;
            bo.request.CallerType = "WebService";
            bo.request.Result = 0;
            bo.request.IsReactivation = false;
            bo.request.Downloaded = false;
            bo.request.Uploaded = false;
        }
    }
}
