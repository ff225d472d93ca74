namespace SelvaLix.service
{
    /// <summary>
    /// Web activation state of a module (LPModule: NOT_ALLOWED=0;REQUIRED=1;DONE=2;ERRONEOUS=3).
    /// </summary>
    public class AppConstants
    {
        public enum eModuleActivation
        {
            NA = 0,
            REQ = 1,
            DONE = 2,
            ERR = 3
        }
    }
}
