/*
 * Carries the fields a client sends with a request and copies them into a request business object.
 * The fillRequest override first lets the base class fill its part. It then copies this class's
 * fields into bo.request, turning any null string into an empty one.
 */
using System;
using SelvaLix.Domain.BObjects;

namespace SelvaLix.service
{
    /// <summary>
    /// Request of a protected client to the web service (AdvActivateModule, UploadLic, DownloadLic and the ASReq calls).
    /// </summary>
    public class LPAdvRequest : LPRequest
    {
        /// <summary>
        /// The strings start empty but can still be set to null, which is why fillRequest applies
        /// ?? "" to each one.
        /// </summary>
        public string EMailAdr { get; set; } = "";
        public string LicFileID { get; set; } = "";
        public int LicFileVersion { get; set; }
        public DateTime LicFileDate { get; set; }
        public int RunNo { get; set; }
        public string Hostname { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Username { get; set; } = "";
        public string OS { get; set; } = "";
        public string LVSName { get; set; } = "";
        public string Code { get; set; } = "";
        public int DownloadMode { get; set; }           // bits 0-1: LPWebConstants.ASDownloadModes, bit 2: unicode
        public string Reseller { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string Additional { get; set; } = "";
        public string SystemID { get; set; } = "";
        /// <summary>
        /// LicData, Special, ActivationKeytype and Actionmode are not copied into bo.request by
        /// fillRequest.
        /// </summary>
        public string LicData { get; set; } = "";
        public string Special { get; set; } = "";
        public int ActivationKeytype { get; set; }
        public int Actionmode { get; set; }             // 0 = also create keys

        protected override void fillRequest(ASRequestBO bo, string ip, int systemtype)
        {
            // The base part runs first. If the base also sets one of the fields below, the value
            // copied here wins.
            base.fillRequest(bo, ip, systemtype);
            bo.request.eMail = EMailAdr ?? "";
            bo.request.LicenceID = LicFileID ?? "";
            bo.request.FileVersion = LicFileVersion;
            // LicFileDate is copied as is. If it was never set, it is DateTime.MinValue.
            bo.request.FileDate = LicFileDate;
            bo.request.RunNo = RunNo;
            bo.request.Hostname = Hostname ?? "";
            bo.request.Domain = Domain ?? "";
            bo.request.Username = Username ?? "";
            bo.request.OS = OS ?? "";
            bo.request.LVSName = LVSName ?? "";
            bo.request.Code = Code ?? "";
            bo.request.Downloadmode = DownloadMode;
            bo.request.Reseller = Reseller ?? "";
            bo.request.AppVersion = AppVersion ?? "";
            bo.request.Additional = Additional ?? "";
            bo.request.SystemID = SystemID ?? "";
        }
    }
}
