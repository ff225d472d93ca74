namespace SelvaLix.service
{
    /// <summary>
    /// How a request matched an activation slot (ASSlotBO.matchesRequestWithType, ASInstCodeAggregate.matchesWithType).
    /// </summary>
    public enum SLOT_MATCHING_ALGORITHM
    {
        MATCHS_NOTHING = 0,
        MATCHS_MIN_IDENTICAL_IGNORE_LOCAL = 1,      // minimum of identical instcodes, local instcodes ignored
        MATCHS_MIN_IDENTICAL = 2,                   // minimum of identical instcodes
        MATCHS_CHECKTYPES_IGNORE_LOCAL = 3,         // all instcode types to check, local instcodes ignored
        MATCHS_CHECKTYPES = 4,                      // all instcode types to check
        MATCHS_HOSTNAME = 11                        // hostname and hosttype
    }
}
