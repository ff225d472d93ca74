using System;
using SelvaLix.Domain.BObjects;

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
