/*
 * Builds license key strings. Each Build method creates a new ActivationKey, sets all of its
 * fields to a fixed pattern for one kind of key, and returns BuildKey(). The methods differ only
 * in the values they put into module ID, install code, license count, days, expiry code, demo
 * flag, web activation and the other flags. Dates are stored as the whole-day part of
 * DateTime.ToOADate(). GetKeyType runs the other way: it extracts an existing key and reports its
 * type, or -1 if extraction fails.
 */
using System;
using System.Reflection;
using log4net;


namespace SelvaLix.service
{
	/// <summary>
	/// Kapselt die Logik zum erzeugen von ActivationKeys.
	/// </summary>
	public class ActivationKeyBuilder
	{
        // Prozessvariablen
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Demo values, also used by BuildAdditionalLicsForYesNoModKey to choose a license delta.
        /// DEMO_UNCHANGED is written as the Demo field by most builders.
        /// </summary>
        public const int DEMO_UNCHANGED = 0;
        public const int DEMO_YES = 1;
        public const int DEMO_NO = -1;

        /// <summary>
        /// Verification actions. BuildVerificationKey stores the chosen value directly in the Lics
        /// field.
        /// </summary>
        public const int VERIFICATIONKEYACTION_SWITCHOFF = 0;
        public const int VERIFICATIONKEYACTION_SWITCHON = 1;
        public const int VERIFICATIONKEYACTION_FREEZE = 2;

        /// <summary>
        /// All four tamper-detection builders target module "mirage", with relative licenses and
        /// days and WebActivation 3. They differ only in Lics (0, 1, 2, 2), in Days (the caller's
        /// value for the reset keys, 1 for switch on, 0 for switch off) and in the key type code
        /// (3, 4, 5, 6) that getKeyTypeCode turns into ExpDate.
        /// </summary>
        public string BuildTamperDetectionLocalResetKey(string plainPSK, int iDays, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = "mirage";
            tmpAK.Instcode = instcode;
            tmpAK.Lics = 0;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = iDays;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = tmpAK.getKeyTypeCode(3);     // RESET!
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = localReuse;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// Same as the local reset key, except that Lics is 1 and the key type code is 4.
        /// </summary>
        public string BuildTamperDetectionGlobalResetKey(string plainPSK, int iDays, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = "mirage";
            tmpAK.Instcode = instcode;
            tmpAK.Lics = 1;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = iDays;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = tmpAK.getKeyTypeCode(4);     // RESET!
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = localReuse;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// Lics 2 with Days 1 and key type code 5. The switch-off key differs only in Days 0 and
        /// code 6.
        /// </summary>
        public string BuildTamperDetectionSwitchOnKey(string plainPSK, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = "mirage";
            tmpAK.Instcode = instcode;
            tmpAK.Lics = 2;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = 1;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = tmpAK.getKeyTypeCode(5);     // RESET/SWITCH ON!
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = localReuse;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        public string BuildTamperDetectionSwitchOffKey(string plainPSK, string instcode, bool forceOnlineCheck, bool localReuse)
        {
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = "mirage";
            tmpAK.Instcode = instcode;
            tmpAK.Lics = 2;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = 0;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = tmpAK.getKeyTypeCode(6);     // RESET/SWITCH OFF!
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = localReuse;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// A set expiry date wins: Days becomes 0 and ExpDate becomes the whole OA day number of
        /// that date. Without one, noOfDays is used, and AbsolutDays is true only when it is
        /// non-zero. For example, noOfDays 30 gives Days 30 with AbsolutDays true, and 0 gives Days
        /// 0 with AbsolutDays false. A yes/no module always gets exactly one absolute license,
        /// whatever noOfLics says. The key has no install code.
        /// </summary>
        public string BuildSerialKey(string plainPSK, bool isYesNoModule, string moduleID, int noOfLics, int noOfDays, DateTime expiryDate, bool localReuse)
        {
            int days;
            bool absoluteDays;
            int expDate = 0;
            if (expiryDate != DateTime.MinValue)
            {
                days = 0;
                absoluteDays = false;
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                days = noOfDays;
                absoluteDays = Convert.ToBoolean(noOfDays != 0 ? 1 : 0);
                expDate = 0;
            }

            // Bugfix#2016090381000001
            int lics;
            if (isYesNoModule)
            {
                lics = 1;
            }
            else
            {
                lics = noOfLics;
            }

            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = moduleID;
            tmpAK.Instcode = "";
            tmpAK.Lics = lics;      // Bugfix#2016090381000001
            tmpAK.AbsolutLics = true;
            tmpAK.Days = days;
            tmpAK.AbsolutDays = absoluteDays;
            tmpAK.ExpDate = expDate;
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 1;   // serial numbers can be activated online with license server
            tmpAK.ForceOnlineCheck = false;
            tmpAK.LocalReuse = localReuse;
            tmpAK.IsSerial = true;      // serial numbers have highest priority
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// demoType picks the license delta: DEMO_UNCHANGED gives 0, DEMO_NO gives -1 and DEMO_YES
        /// gives +1. Any other value is logged and leaves 0. removeTimeLimitiation sets Demo to 1,
        /// otherwise 0. For example, DEMO_NO with removeTimeLimitiation true gives Lics -1 and Demo
        /// 1. Days are always relative, and ExpDate is 0 when expiryDate is DateTime.MinValue.
        /// </summary>
        public string BuildAdditionalLicsForYesNoModKey(string plainPSK, string moduleID, string instcode, int demoType, int noOfDays, DateTime expiryDate, bool removeTimeLimitiation, bool forceOnlineCheck)
        {
            int expDate = 0;
            if (expiryDate != DateTime.MinValue)
            {
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                expDate = 0; 
            }

            int lics = 0;
            // Demo 0 = nicht verändern, -1 = YesNo AUS installieren, +1 = YesNo AN installieren
            switch (demoType)
            {
                case DEMO_UNCHANGED: lics = 0; break;
                case DEMO_NO: lics = -1; break;
                case DEMO_YES: lics = 1; break;
                default: log.Warn("Unknown DemoType " + demoType + " for creating a key for a YesNo-Module."); break;
            }

            int demo;
            if (removeTimeLimitiation)
            {
                demo = 1;
            }
            else
            {
                demo = 0;
            }

            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = moduleID;
            tmpAK.Instcode = instcode;
            tmpAK.Lics = lics;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = noOfDays;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = expDate;
            tmpAK.Demo = demo;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = true;       
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// Like the yes/no variant, except that noOfLics is used directly as a relative license
        /// count instead of being derived from a demo type.
        /// </summary>
        public string BuildAdditionalLicsKey(string plainPSK, string moduleID, string instcode, int noOfLics, int noOfDays, DateTime expiryDate, bool removeTimeLimitiation, bool forceOnlineCheck)
        {
            int expDate = 0;
            if (expiryDate != DateTime.MinValue) // Nur das Datum eingestellt
            {
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                expDate = 0;
            }

            int demo;
            if (removeTimeLimitiation)
            {
                demo = 1;
            }
            else
            {
                demo = 0;
            }

            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = moduleID;
            tmpAK.Instcode = instcode;
            tmpAK.Lics = noOfLics;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = noOfDays;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = expDate;
            tmpAK.Demo = demo;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = true;       
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// The install code type travels in the Lics field, and ExpDate is the fixed code 101
        /// rather than a date.
        /// </summary>
        public string BuildCopyProtectionKey(string plainPSK, int instCodeType, string instCode)
        {
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = "mirage";
            tmpAK.Instcode = instCode;
            tmpAK.Lics = instCodeType;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = 0;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = 101;  // Setup Instcode
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = false;
            tmpAK.LocalReuse = false;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// The key is not tied to an install code. It sets Demo 1 and WebActivation 2 and carries
        /// no license, day or expiry values.
        /// </summary>
        public string BuildUnlockKeyWoCP(string plainPSK, string moduleID, bool forceOnlineCheck) 
        {
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = moduleID;
            tmpAK.Instcode = "";
            tmpAK.Lics = 0;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = 0;
            tmpAK.AbsolutDays = false;
            tmpAK.ExpDate = 0;
            tmpAK.Demo = 1;
            tmpAK.WebActivation = 2;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = true;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();

        }

        /// <summary>
        /// A null or empty moduleID targets "mirage" with Days 7; a given module keeps its ID with
        /// Days 8. Switch-off and freeze store their action value in Lics. Any other value,
        /// including an unknown one, is treated as switch on, and only then is endDate used, which
        /// sets AbsolutDays true and ExpDate to its OA day number. Extra 1 is set only by this
        /// builder.
        /// </summary>
        public string BuildVerificationKey(string plainPSK, string moduleID, string instcode, int verificationAction, DateTime endDate, bool forceOnlineCheck)
        {
            string tmpModuleID;
            int tmpDays;
            if (String.IsNullOrEmpty(moduleID))
            {
                tmpModuleID = "mirage";
                tmpDays = 7;        // Ein FinalizeAgreement für das Gesamtsystem
            }
            else
            {
                tmpModuleID = moduleID;
                tmpDays = 8;        // Ein FinalizeAgreement pro Adapter
            }

            int tmpLics;
            bool tmpAbsoluteDays = false;
            int tmpExpDate = 0;
            switch (verificationAction)
            {
                case VERIFICATIONKEYACTION_SWITCHOFF:
                    tmpLics = VERIFICATIONKEYACTION_SWITCHOFF;
                    break;
                case VERIFICATIONKEYACTION_FREEZE:
                    tmpLics = VERIFICATIONKEYACTION_FREEZE;
                    break;
                default:
                    tmpLics = VERIFICATIONKEYACTION_SWITCHON;

                    if (endDate != DateTime.MinValue) 
                    {
                        tmpAbsoluteDays = true;
                        tmpExpDate = (int)endDate.ToOADate();
                    }
                    else
                    {
                        tmpAbsoluteDays = false;
                        tmpExpDate = 0;
                    }
                    break;
            }

            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = tmpModuleID;
            tmpAK.Instcode = instcode;
            tmpAK.Lics = tmpLics;
            tmpAK.AbsolutLics = false;
            tmpAK.Days = tmpDays;
            tmpAK.AbsolutDays = tmpAbsoluteDays;
            tmpAK.ExpDate = tmpExpDate;
            tmpAK.Demo = DEMO_UNCHANGED;

            tmpAK.WebActivation = 3;
            tmpAK.ForceOnlineCheck = forceOnlineCheck;
            tmpAK.LocalReuse = true;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 1;                    // Verification Key markieren
            return tmpAK.BuildKey();

        }

        /// <summary>
        /// Erzeugt ein ActivationKey so wie es bislang für das Modul 'LocalPointWAS' gemacht wurde. Diese Methode kann für weitere 
        /// SelvaLix-Module verwendet werden, sollte bei diesen aber nicht benutzt werden.
        /// </summary>
        public string BuildAdditionalModuleKeyForOnlineActivation(string plainPSK, string moduleID, int demo, string instcode, int noOfLics, bool absoluteLics, int noOfDays, bool absoluteDays, int webActivation)
        {
            // The caller's demo value is shifted up by one, so 0 becomes 1 and -1 becomes 0.
            int tmpDemo = demo + 1;        // AdditionalKey müssen auf jeden Fall flagged werden
            
            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = moduleID;
            tmpAK.Instcode = instcode;
            tmpAK.Lics = noOfLics;
            tmpAK.AbsolutLics = absoluteLics;
            tmpAK.Days = noOfDays;
            tmpAK.AbsolutDays = absoluteDays;
            tmpAK.ExpDate = 0;
            tmpAK.Demo = tmpDemo;
            tmpAK.WebActivation = webActivation;

            tmpAK.ForceOnlineCheck = false;
            tmpAK.LocalReuse = false;
            tmpAK.IsSerial = false;
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// Kapselt die Logik zum erzeugen eines ActivationKeys, der den ActiveShop in einen aktivierten Zustand.
        /// versetzt. 
        /// </summary>
        internal string BuildStdActivationKey(string plainPSK, string moduleID, bool isYesNoModule, int noOfLics, bool absoluteLics, int noOfDays, bool absoluteDays, DateTime expiryDate, bool onlineValidationRequired, string instcode, int demoversion, int activationState, bool unlimitedInstallations, bool isSerialnumber)
        {
            // Every caller value is passed through unchanged. The only conversion is the expiry
            // date, which becomes its whole OA day number, or 0 when it is DateTime.MinValue.
            int expDate = 0;
            if (expiryDate != DateTime.MinValue) // Nur das Datum eingestellt
            {
                expDate = (int)expiryDate.ToOADate();
            }
            else
            {
                expDate = 0;
            }

            ActivationKey tmpAK = new ActivationKey();
            tmpAK.PSK = plainPSK;
            tmpAK.ModuleID = moduleID;
            tmpAK.Instcode = instcode;
            tmpAK.Lics = noOfLics;
            tmpAK.AbsolutLics = absoluteLics;
            tmpAK.Days = noOfDays;
            tmpAK.AbsolutDays = absoluteDays;
            tmpAK.ExpDate = expDate;
            tmpAK.Demo = demoversion;

            tmpAK.WebActivation = activationState;
            tmpAK.ForceOnlineCheck = onlineValidationRequired;
            tmpAK.LocalReuse = unlimitedInstallations;
            tmpAK.IsSerial = isSerialnumber;      // serial numbers have highest priority
            tmpAK.Extra = 0;
            return tmpAK.BuildKey();
        }

        /// <summary>
        /// Returns the KeyType that ExtractKey fills in when it returns 0, and -1 for any other
        /// return code.
        /// </summary>
        public int GetKeyType(string key, string plainPSK)
        {
            int retVal = -1;
            ActivationKey tmpAK = new ActivationKey();
            if (tmpAK.ExtractKey(key, plainPSK) == 0)
                retVal = tmpAK.KeyType;
            return retVal;
        }
	}
}
