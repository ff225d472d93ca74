namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Control types of the ASReq protocol: which coding the client uses.
    /// </summary>
    public enum LPLicDataTypes
    {
        CTYPE_PLAIN = 49,                   // no coding
        CTYPE_MACMODE = 101,                // Macintosh client
        CTYPE_DEMO = 715                    // Windows client
    }
}
