namespace SelvaLix.service
{
    /// <summary>
    /// Error codes of key generation, key analysis and customer handling.
    /// Besides AS_NoError they are the ids of their texts in the language file.
    /// </summary>
    public class Constants
    {
        public enum AS_ErrorCode
        {
            AS_NoError = 0,
            AS_PL_HhasNoModules = 4104,
            AS_Database_Error = 4105,
            AS_NoValidDataProvided = 4106,
            AS_DoesNotExist = 4107,
            AS_NoValidKey = 4108,
            AS_PROJECTUNKNOWN = 4109,
            AS_NoConfigForProject = 4110,
            AS_MissingPSK = 4111
        }
    }
}
