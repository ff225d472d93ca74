using System.Collections.Generic;

namespace SelvaLix.service
{
    /// <summary>
    /// Constants and conversions of the web service.
    /// </summary>
    public static class LPWebConstants
    {
        /// <summary>
        /// Mode of a licence download/upload (bits 0-1 of LPAdvRequest.DownloadMode, bit 2 is unicode)
        /// </summary>
        public enum ASDownloadModes
        {
            ADMdownload = 0,    // full download of the licence values
            ADMupload = 1       // upload: create the activation if it is missing
        }

        /// <summary>
        /// Return codes that do not tell anything about the key (errors of the call, the project or the server):
        /// for these the real ticket and code may be returned even for an abused key.
        /// </summary>
        private static readonly List<int> returncodesWithoutKeyInfo = new List<int> { 3002, 3003, 3005, 3006, 3007, 3008, 3009, 3011, 3014, 3998, 3999 };

        public static bool ignoreAbusiveForReturncode(int returncode)
        {
            return returncodesWithoutKeyInfo.Contains(returncode);
        }

        /// <summary>
        /// Control type of the ASReq protocol (49 plain, 101 Mac, 715 Win) to the system type stored as Hosttype
        /// of the request (0 = .NET/Windows, 101 = Macintosh).
        /// </summary>
        public static int convertCTypeToSystemtype(int ctype)
        {
            return ctype == 101 ? 101 : 0;
        }

        /// <summary>
        /// Match type of a reactivation (ASSlotBO.matchesRequestWithType) to its text in tblWASActivationSlot.ReactRecogType
        /// </summary>
        public static string convertMatchType(int matchType)
        {
            switch ((SLOT_MATCHING_ALGORITHM)matchType)
            {
                case SLOT_MATCHING_ALGORITHM.MATCHS_NOTHING:
                    return "none";
                case SLOT_MATCHING_ALGORITHM.MATCHS_MIN_IDENTICAL_IGNORE_LOCAL:
                    return "identical instcodes (local ignored)";
                case SLOT_MATCHING_ALGORITHM.MATCHS_MIN_IDENTICAL:
                    return "identical instcodes";
                case SLOT_MATCHING_ALGORITHM.MATCHS_CHECKTYPES_IGNORE_LOCAL:
                    return "instcode types (local ignored)";
                case SLOT_MATCHING_ALGORITHM.MATCHS_CHECKTYPES:
                    return "instcode types";
                case SLOT_MATCHING_ALGORITHM.MATCHS_HOSTNAME:
                    return "hostname";
                default:
                    return "unknown " + matchType;
            }
        }
    }
}
