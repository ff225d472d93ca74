namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Request types of the web service (LPAdvRequest.Requesttype) that are set by the server itself.
    /// </summary>
    public enum ASReqtype
    {
        reqtypeModuleActivate = 2,          // keys for a module
        reqtypeKeyCheckAndSendInfo = 51     // check key and return licence info
    }
}
