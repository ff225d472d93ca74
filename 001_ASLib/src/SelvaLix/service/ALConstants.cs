namespace SelvaLix.service
{
    /// <summary>
    /// Check days of a module (LPModule.CheckModuleDays: -2 means no value set, use the project's CheckLicenceDays).
    /// </summary>
    public class ALConstants
    {
        public enum eModuleCheckDays
        {
            USE_DEFAULTVALUE = -2
        }
    }
}
