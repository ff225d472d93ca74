namespace SelvaLix.Domain.Enumerations
{
    /// <summary>
    /// Key states as returned by ASActivation.checkKeyOk.
    /// </summary>
    public static class ConstValues
    {
        public const int KEYSTATUS_KEY_FOOLED = 1;      // infinite usage
        public const int KEYSTATUS_KEY_USED = 0;        // tries still ok
        public const int KEYSTATUS_OK_NOT_USED = -1;    // allowed tries exceeded
        public const int KEYSTATUS_KEY_LOCKED = -2;
        public const int KEYSTATUS_CHECK_FAILURE = -3;
        public const int KEYSTATUS_KEY_OVERDUE = -4;
        public const int KEYSTATUS_KEY_VERSION = -5;
    }
}
