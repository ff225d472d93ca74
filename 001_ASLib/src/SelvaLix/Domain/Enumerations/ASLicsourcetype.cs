namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Source of a licence value set (tblLicValueSet.Sourcetype).
    /// </summary>
    public enum ASLicsourcetype
    {
        lsUpload = 1                        // uploaded by the client (2 is the upload on deactivation)
    }
}
