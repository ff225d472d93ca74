/*
 * STAND-IN (not the product's code): OPLicence, the client of the vendor's licence service
 * ("Mirage Activation Service") that obtains the licence of the activation server itself.
 * That service can not be had, so this stand-in ALWAYS REFUSES: both server licences
 * (SHY001 = Windows, SHY002 = Mac) are reported with a Status other than 0 (not licensed),
 * no serial is accepted and there is no online result. It is compiled into ASLib
 * (001_ASLib/ASLib.csproj links this file), because ModData's fields are internal there.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace SelvaLix.Impl
{
    public static class OPLicence
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Status of a module the licence service did not confirm (anything but 0 is "not licensed").</summary>
        public const int STATUS_NOT_LICENSED = -1;

        /// <summary>Result of applyNewSerial: the serial is refused.</summary>
        public const int SERIAL_REFUSED = 3014;

        public static IEnumerable<ModData> getInfo(string connString, string companyName, string soldBy)
        {
            log.Warn("OPLicence stand-in: there is no licence service, the server licences are not confirmed.");
            return new List<ModData>
            {
                new ModData { Name = "SHY001", Status = STATUS_NOT_LICENSED, Serial = string.Empty },
                new ModData { Name = "SHY002", Status = STATUS_NOT_LICENSED, Serial = string.Empty }
            };
        }

        public static int applyNewSerial(string connString, string serial)
        {
            log.Warn("OPLicence stand-in: there is no licence service, the serial is refused.");
            return SERIAL_REFUSED;
        }

        public static LastOnlineResult getLastOnlineResult(string moduleName)
        {
            return new LastOnlineResult { ID = moduleName, Serial = string.Empty, OnlineResult = STATUS_NOT_LICENSED };
        }

        public static LastOnlineResult getLastOnlineResultForSerial(string serial)
        {
            return null;
        }

        public static string getIDforModule(string id)
        {
            switch (id)
            {
                case "SHY001":
                    return "win";
                case "SHY002":
                    return "mac";
                default:
                    return id;
            }
        }
    }
}
