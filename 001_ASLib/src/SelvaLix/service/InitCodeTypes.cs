namespace SelvaLix.service
{
    /// <summary>
    /// Codes of the client errors returned when a project definition, a simple product (serial)
    /// or the project file for a client can not be used. The CFGSERVERPROJECTDEF... codes are also
    /// the ids of their texts in the language file (next to 4511-4521 of the ProjectXML checks).
    /// </summary>
    public class InitCodeTypes
    {
        public enum eClientErrorCode
        {
            NONE = 0,

            // project definition (texts in the language file)
            CFGSERVERPROJECTDEFUNEXPECTEDERROR = 4522,
            CFGSERVERPROJECTDEFWORKFLOWNOTEXISTS = 4523,
            CFGSERVERPROJECTDEFPROJECTXMLNOTEXISTS = 4524,
            CFGSERVERPROJECTDEFNODETFORMODULEINXML = 4525,
            CFGSERVERPROJECTDEFEMPTYPROJECTNAME = 4526,
            CFGSERVERPROJECTDEFINVALIDWEBACTIVATION = 4527,
            CFGSERVERPROJECTDEFTOOLONGSETTING = 4528,

            // project file for the client
            LVSINVALIDPROJECTFILE = 4540,

            // simple product (serial)
            SERIALNOSIMPLEPRODUCT = 4550,
            SERIALCONFIGNOTFOUND = 4551,
            SERIALINVALIDCONFIG = 4552,
            SERIALWRONGMODULEID = 4553,
            SERIALMISSESPROJECTXML = 4554,
            SERIALINVALIDPROJECTXML = 4555,
            SERIALINVALIDPSK = 4556
        }
    }
}
