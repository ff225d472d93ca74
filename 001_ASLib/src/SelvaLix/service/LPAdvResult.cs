namespace SelvaLix.service
{
    /// <summary>
    /// Result of the web service calls ActivateModule, AdvActivateModule and DownloadLic (the SOAP result message).
    /// </summary>
    public class LPAdvResult
    {
        public int Returncode { get; set; }
        public string Errormessage { get; set; } = "";
        public string Ticket { get; set; } = "";
        public int Ack { get; set; }                       // id in tblToAcknowledge, the client confirms the answer with it
        public int NewWebActivationState { get; set; }
        public string NextValidation { get; set; } = "";   // ISO date or a number of days
        public string EndValidation { get; set; } = "";
        public string Keys { get; set; } = "";             // "key;moduleID;key;moduleID..."
        public string licData { get; set; } = "";
        public string Additional { get; set; } = "";
    }
}
