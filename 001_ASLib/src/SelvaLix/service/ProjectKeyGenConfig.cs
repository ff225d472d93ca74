namespace SelvaLix.service
{
    /// <summary>
    /// Kind of serials a project generates (WebProject.SerialType; XML text lp, digits, lowercase, lowercasedigits, uppercase, uppercasedigits).
    /// </summary>
    public class ProjectKeyGenConfig
    {
        public enum PKeyGenConfig
        {
            LP = 0,
            BIGDIG = 1,
            LOWCHAR = 2,
            LOWCHAR_WITH_DIGITS = 3,
            BIGCHAR = 4,
            BIGCHAR_WITH_DIGITS = 5
        }
    }
}
