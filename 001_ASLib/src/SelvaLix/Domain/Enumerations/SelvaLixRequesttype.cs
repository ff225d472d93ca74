namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Request types of requests that are not sent by a client but made by a user in the admin GUI
    /// (the views of DatabaseUpdater keep the request types 11 and 12 apart: they have no history).
    /// </summary>
    public enum SelvaLixRequesttype
    {
        asacReqtypeUSER_DEACTIVATE = 11     // deactivation of an activation (slot) by a user
    }
}
