/*
 * Builds and reads 30-character activation keys written in a 62-symbol alphabet: digits 0-9, then
 * a-z, then A-Z. BuildKey turns the module ID, install code, licence count, day count, expiry
 * value and status flags into fixed-width base-62 groups and mixes them with five random digits in
 * a fixed order. It then wraps the result in a two-digit MD5-derived checksum, shifts every symbol
 * by a key stream taken from CodedPSK, and splits the output into dash-separated blocks.
 * ExtractKey reverses those steps into the same instance fields and sets ok. The two description
 * methods read those fields and return nothing unless ok is true, so they must run after a
 * successful ExtractKey.
 */
using SelvaLix.Impl;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace SelvaLix.service
{
    /// <summary>
    /// One instance carries the data of one key. Fill it through the property setters and call
    /// BuildKey, or call ExtractKey to fill it from a key string; the description methods and
    /// KeyType read the same fields afterwards.
    /// </summary>
    public class ActivationKey
    {
        /// <summary>
        /// Values reported by KeyType. Types 1 and 3 to 6 come from ExpDate codes 101 and 103 to
        /// 106 (see get_KeyType and getKeyTypeCode). Type 2 is type 1 with Lics 0. Types 7 and 8
        /// come from Extra 1 combined with Days 7 or 8.
        /// </summary>
        public const int KEYTYPE_STANDARD = 0;
        public const int KEYTYPE_COPYPROTECT = 1;
        public const int KEYTYPE_COPYUNPROTECT = 2;
        public const int KEYTYPE_RESETLOCALRUNNO = 3;
        public const int KEYTYPE_RESETGLOBALRUNNO = 4;
        public const int KEYTYPE_TAMPERDETECTIONON = 5;
        public const int KEYTYPE_TAMPERDETECTIONOFF = 6;
        public const int KEYTYPE_LICENCEVERIFICATION = 7;
        public const int KEYTYPE_MODULEVERIFICATION = 8;
        public const int VERIFICATIONKEYACTION_SWITCHOFF = 0;
        public const int VERIFICATIONKEYACTION_SWITCHON = 1;
        public const int VERIFICATIONKEYACTION_FREEZE = 2;
        public const string KEYBLOCKSEPARATOR = "-";
        public const string PROBLEMATIC_CHARS_IN_KEY = "oO0lI";
        /// <summary>
        /// Plain shared text; CodedPSK derives the symbol shift sequence from it. ExtractKey
        /// overwrites it with its second argument, so a later BuildKey on the same instance encodes
        /// with that value.
        /// </summary>
        public string PSK = "What a beautiful morning";
        private string fModuleID = "";
        private string fInstcode = "";
        /// <summary>
        /// Set only by ExtractKey, to the key exactly as passed in (dashes included), and shown in
        /// the descriptions.
        /// </summary>
        public string TheKey = "";
        private int fLics;
        public bool AbsolutLics;
        private int fDays;
        public bool AbsolutDays;
        /// <summary>
        /// Stored in the key as three base-62 digits, so values from 0 to 238327 survive a round
        /// trip. The descriptions show a positive value as an OLE Automation date serial. For
        /// module "mirage", values 101 and 103 to 106 select a special key type instead.
        /// </summary>
        public int ExpDate;
        private int fDemo;
        private int fWebActivation;
        public bool ForceOnlineCheck;
        public bool LocalReuse;
        public bool IsSerial;
        /// <summary>
        /// Result flag of the last ExtractKey; the description methods return an empty list or
        /// dictionary while it is false.
        /// </summary>
        public bool ok;
        /// <summary>
        /// Filled from status bits 5 and 6 by ExtractKey; BuildKey always writes 0 there, and
        /// KeyType does not read this field.
        /// </summary>
        private int xKeytype;
        private int fExtra;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public bool AllowAlternativeTries = true;
        /// <summary>
        /// Shared by all instances; GetRandomNumber locks on it because System.Random must not be
        /// used from several threads at once.
        /// </summary>
        private static readonly Random getrandom = new Random();

        public int KeyType
        {
            get
            {
                // get_KeyType works from module, expiry code, Extra and Days. Type 1 with zero
                // licences is reported as 2; for example ModuleID "MIRAGE", ExpDate 101 and Lics 0
                // give 2.
                var num = this.get_KeyType(this.ModuleID, this.ExpDate, this.Extra, this.Days);
                if (num == 1 && this.Lics == 0)
                {
                    num = 2;
                }
                return num;
            }
        }

        public int Extra
        {
            get
            {
                return this.fExtra;
            }

            set
            {
                // Only two bits (512 and 1024 in the status word) hold Extra, so the value is
                // masked; setting 5 stores 1.
                this.fExtra = value & 3;
            }
        }

        public string CodedPSK
        {
            get
            {
                // Each PSK character becomes its hex code point, and CodeDecode XORs that hex text
                // byte by byte with the repeating hex key. The result is uppercase hex, all of
                // whose symbols belong to the base-62 alphabet, so Fit09azAZ keeps it whole when
                // used as a shift sequence.
                return this.CodeDecode(this.StringToHex2String(this.PSK), "B3F5AA23");
            }
        }

        public string ModuleID
        {
            get
            {
                return this.fModuleID;
            }

            set
            {
                // Trim runs first, so a null value throws. Characters outside the alphabet are
                // dropped with a warning, and valid ones after the sixth are dropped too. For
                // example " ab-cdefgh " becomes "ABCDEF" with warnings for '-', 'g' and 'h'.
                var trim = value.Trim();
                var fitvalue = "";

                for (var index = 0; index < trim.Length; ++index)
                {
                    if (this.GetNrOf09azAZ(trim[index]) < 0)
                    {
                        log.Warn((object)("Ignoring invalid character " + (object)trim[index] + " at setting ModuleID for Key."));
                    }
                    else if (fitvalue.Length < 6)
                    {
                        fitvalue += trim[index].ToString();
                    }
                    else
                    {
                        log.Warn((object)("Ignoring character " + (object)trim[index] + " at setting ModuleID for Key. Only 6 characters are allowed!"));
                    }
                }
                // Uppercasing after the filter means lower- and uppercase input give the same
                // stored ID; get_KeyType compares case-insensitively against it.
                this.fModuleID = fitvalue.ToUpper();
            }
        }

        public string Instcode
        {
            get
            {
                return this.fInstcode;
            }

            set
            {
                // Accepts either empty or exactly eight characters after trimming; each character
                // must belong to the 62-symbol alphabet. An empty value is stored as "" and is
                // replaced by GetEmptyInstCode inside BuildKey.
                var toUpper = value.Trim().ToUpper();
                if (string.IsNullOrEmpty(toUpper) || toUpper.Length == 8)
                {
                    for (var index = 0; index < toUpper.Length; ++index)
                    {
                        if (this.GetNrOf09azAZ(toUpper[index]) < 0)
                        {
                            throw new Exception("Instcode to set contains invalid non-hex character '" + (object)toUpper[index] + "'");
                        }
                    }
                }
                else
                {
                     throw new Exception("Instcode to set has to contain 8 hex characters");
                }
                this.fInstcode = toUpper;
            }
        }

        public int Lics
        {
            get
            {
                return this.fLics;
            }

            set
            {
                // Clamped to -23327..23328 with a warning rather than rejected; GetAddValueEx can
                // encode magnitudes up to 32767.
                if (value < -23327)
                {
                    this.fLics = -23327;
                    log.Warn((object)(value + " underruns the minimum value of -23327. Using the minimum value..."));
                }
                else if (value > 23328)
                {
                    this.fLics = 23328;
                    log.Warn((object)(value + " exceeds the maximum value of 23328. Using the maximum value..."));
                }
                else
                {
                    this.fLics = value;
                }
            }
        }

        public int Days
        {
            get
            {
                return this.fDays;
            }

            set
            {
                // Same clamping as Lics. ExtractKey writes fDays directly through a ref, so
                // decoded values skip this range.
                if (value < -23327)
                {
                    this.fDays = -23327;
                    log.Warn((object)(value + " underruns the minimum value of -23327. Using the minimum value..."));
                }
                else if (value > 23328)
                {
                    this.fDays = 23328;
                    log.Warn((object)(value + " exceeds the maximum value of 23328. Using the maximum value..."));
                }
                else
                {
                    this.fDays = value;
                }
            }
        }

        public int Demo
        {
            get
            {
                return this.fDemo;
            }

            set
            {
                // Only 0, 1 and 2 are accepted; the descriptions read 0 as unchanged, 1 as no and
                // anything else as yes. The status word's two bits could hold 3.
                if (value < 0 || value > 2)
                {
                    throw new Exception("Invalid Demo value " + (object)value + " for building a key");
                }
                this.fDemo = value;
            }
        }

        public int WebActivation
        {
            get
            {
                return this.fWebActivation;
            }

            set
            {
                // 0 to 3 fill the two status bits; the descriptions name them none, required, done
                // and unchanged.
                if (value < 0 || value > 3)
                {
                    throw new Exception("Invalid WebActivation value " + (object)value + " for building a key");
                }
                this.fWebActivation = value;
            }
        }

        public static int GetRandomNumber(int seed)
        {
            // Returns a value from 0 up to seed - 1.
            lock (getrandom)
                return getrandom.Next(seed);
        }

        /// <summary>
        /// Returns 0 on success, -3 when the stripped key is not 30 symbols long, and -2 on a
        /// checksum mismatch. A 35-character key with five dashes strips to 30.
        /// </summary>
        public int ExtractKey(string sKey, string sPlainPSK)
        {
            this.TheKey = sKey;
            this.PSK = sPlainPSK;
            var num = 0;
            // Removes dashes, spaces and any other non-alphabet characters before the length test.
            var sCode = this.Fit09azAZ(sKey);
            if (sCode.Length == 30)
            {
                num = this.ExtractKeyData23(sCode);
            }
            else
            {
                num = -3;
            }

            // On failure ok becomes false, but fields decoded by an earlier successful call stay
            // in place.
            this.ok = num >= 0;
            return num;
        }

        public int ExtractKeyData23(string tmpKey)
        {
            var num = 0;
            // Undoes the symbol shift. The first and last decoded symbols are the checksum, and
            // the 28 in between are the payload.
            var text1 = this.Decode09azAZ(tmpKey, this.CodedPSK);
            // BuildKey puts checksum symbol 1 first and symbol 0 last, so last plus first rebuilds
            // the checksum in its original order.
            var str1 = string.Concat((object)text1[text1.Length - 1], (object)text1[0]);
            var str2 = text1.Substring(1, text1.Length - 2);
            var checksumEx1 = this.GetChecksumEx(str2);
            // On a mismatch no field is touched and -2 is returned.
            if (str1 != checksumEx1)
            {
                num = -2;
            }
            if (num >= 0)
            {
                // These payload indices must mirror the order in BuildKey exactly; module symbols
                // 0 to 5 sit at 18, 6, 2, 9, 27 and 22. FitModuleID then strips the '0' padding,
                // so an ID that itself begins with '0' loses those zeros.
                this.ModuleID = this.FitModuleID(string.Concat((object)str2[18], (object)str2[6], (object)str2[2], (object)str2[9], (object)str2[27], (object)str2[22]));
                // ReturnInstcodeEx turns two three-digit groups into two four-digit hex halves.
                // The resulting eight characters pass the Instcode setter's length check.
                this.Instcode = this.ReturnInstcodeEx(string.Concat((object)str2[23], (object)str2[10], (object)str2[12], (object)str2[20], (object)str2[15], (object)str2[17]));
                // The ref arguments write fLics and fDays directly, bypassing the clamping
                // setters.
                this.ReturnAddValueEx(string.Concat((object)str2[21], (object)str2[1], (object)str2[11]), ref this.fLics, ref this.AbsolutLics);
                this.ReturnAddValueEx(string.Concat((object)str2[26], (object)str2[8], (object)str2[7]), ref this.fDays, ref this.AbsolutDays);
                this.ReturnStatusEx(string.Concat((object)str2[5], (object)str2[16]), ref this.fDemo, ref this.fWebActivation, ref this.xKeytype, ref this.ForceOnlineCheck, ref this.LocalReuse, ref this.IsSerial, ref this.fExtra);
                // Payload positions 0, 3, 13, 19 and 25 hold the random digits and are not read
                // back.
                this.ExpDate = this.ReturnMaxDateEx(string.Concat((object)str2[24], (object)str2[14], (object)str2[4]));
            }
            return num;
        }

        public string BuildKey()
        {
            var str1 = "";
            // Left-pads with '0' to six symbols, for example "AB" becomes "0000AB"; the ModuleID
            // setter already caps IDs at six characters.
            var moduleIdEx = this.GetModuleIDEx(this.ModuleID);
            if (string.IsNullOrEmpty(this.Instcode))
            {
                // XOR with zero leaves the key bytes unchanged, so this assigns "B3F5AA23", the
                // value the descriptions report as universal. Instcode on the instance keeps it
                // after BuildKey returns.
                this.Instcode = this.GetEmptyInstCode();
            }

            // Each four-hex-digit half (at most 65535) fits in three base-62 digits, since 62^3 is
            // 238328.
            var instcodeEx = this.GetInstcodeEx(this.Instcode);
            var addValueEx1 = this.GetAddValueEx(this.Lics, this.AbsolutLics);
            var addValueEx2 = this.GetAddValueEx(this.Days, this.AbsolutDays);
            // Values of 238328 or more lose their high digits here, because GetIntAs09azAZ keeps
            // only the last three.
            var maxDateEx = this.GetMaxDateEx(this.ExpDate);

            // The key-type bits are always written as 0; special types are carried by ExpDate,
            // Days and Extra instead.
            var statusEx = this.GetStatusEx(this.Demo, this.WebActivation, 0, this.ForceOnlineCheck, this.LocalReuse, this.IsSerial, this.Extra);
            // 62^5 is 916132832, so a bound of 916132830 keeps every random value within five
            // base-62 digits.
            var randomEx = this.GetRandomEx(916132830);

            // Produces 28 symbols in a fixed interleaving; any change in this order must be
            // repeated index for index in ExtractKeyData23, or existing keys stop decoding.
            var sCode = randomEx.Substring(2, 1) + 
                        addValueEx1.Substring(1, 1) + moduleIdEx.Substring(2, 1) + randomEx.Substring(1, 1) + maxDateEx.Substring(2, 1) + statusEx.Substring(0, 1) + 
                        moduleIdEx.Substring(1, 1) + addValueEx2.Substring(2, 1) + addValueEx2.Substring(1, 1) + moduleIdEx.Substring(3, 1) + instcodeEx.Substring(1, 1) + 
                        addValueEx1.Substring(2, 1) + instcodeEx.Substring(2, 1) + randomEx.Substring(3, 1) + maxDateEx.Substring(1, 1) + instcodeEx.Substring(4, 1) + 
                        statusEx.Substring(1, 1) + instcodeEx.Substring(5, 1) + moduleIdEx.Substring(0, 1) + randomEx.Substring(4, 1) + instcodeEx.Substring(3, 1) + 
                        addValueEx1.Substring(0, 1) + moduleIdEx.Substring(5, 1) + instcodeEx.Substring(0, 1) + maxDateEx.Substring(0, 1) + randomEx.Substring(0, 1) + 
                        addValueEx2.Substring(0, 1) + moduleIdEx.Substring(4, 1);
            var checksumEx = this.GetChecksumEx(sCode);
            // Wrapping gives 30 symbols, which is the length ExtractKey requires.
            var str2 = checksumEx.Substring(1, 1) + sCode + checksumEx.Substring(0, 1);
            // Five-symbol blocks turn the 30 symbols into six groups joined by five dashes, 35
            // characters in all.
            str1 = KeyBlock(this.Encode09azAZ(str2, this.CodedPSK), 5);
            return str1;
        }

        public List<string> getKeyDescription()
        {
            var stringList = new List<string>();
            if (this.ok)
            {
                string str1;
                // An empty install code and the value GetEmptyInstCode produces are both reported
                // as usable on every system.
                if (string.IsNullOrEmpty(this.Instcode) || this.Instcode == "B3F5AA23")
                    str1 = "This is an Universal key - applyable on all systems";
                else
                    str1 = string.Format("This key in applyable only on system with Instcode {0}", (object)this.Instcode);
                var str2 = !this.LocalReuse ? "This key can only be used once on the same system." : "This key can be unlimited used on the same system.";
                string str3;
                // For key types 7 and 8, Lics holds a verification state (0, 1 or 2) rather than a
                // count.
                if (this.Lics == 0)
                    str3 = "Off";
                else if (this.Lics == 1)
                    str3 = "Ongoing Verification";
                else if (this.Lics == 2)
                    str3 = "License locked";
                else
                    str3 = "????";
                var str4 = !this.ForceOnlineCheck ? "(No online check required.)" : "This key has to checked online!";
                // KeyType reports 2 only when Lics is 0, so the Lics > 0 test inside the case
                // decides between the on and off text.
                switch (this.KeyType)
                {
                    case 1:
                    case 2:
                        if (this.Lics > 0)
                        {
                            stringList.Add(string.Format("Activation Key {0} is to switch on Copy protection type {1} on system with Instcode {2}.", (object)this.TheKey, (object)this.Lics, (object)this.Instcode));
                            break;
                        }
                        stringList.Add(string.Format("Activation Key {0} is to switch off Copy protection on system with Instcode {1}.", (object)this.TheKey, (object)this.Instcode));
                        break;
                    case 3:
                        stringList.Add(string.Format("Activation Key {0} is for Tamper Detection to reset the local Run Number.", (object)this.TheKey));
                        stringList.Add(str2);
                        stringList.Add(str4);
                        stringList.Add(str1);
                        break;
                    case 4:
                        stringList.Add(string.Format("Activation Key {0} is for Tamper Detection to reset the global Run Number within {1} days.", (object)this.TheKey, (object)this.Days));
                        stringList.Add(str2);
                        stringList.Add(str4);
                        stringList.Add(str1);
                        break;
                    case 5:
                        stringList.Add(string.Format("Activation Key {0} is for activating Tamper Detection.", (object)this.TheKey));
                        stringList.Add(str2);
                        stringList.Add(str4);
                        stringList.Add(str1);
                        break;
                    case 6:
                        stringList.Add(string.Format("Activation Key {0} is for deactivating Tamper Detection.", (object)this.TheKey));
                        stringList.Add(str2);
                        stringList.Add(str4);
                        stringList.Add(str1);
                        break;
                    case 7:
                    case 8:
                        if (this.KeyType == 8)
                            stringList.Add(string.Format("Activation Key {0} is to set Verification of Module {1} to State {2}.", (object)this.TheKey, (object)this.ModuleID, (object)str3));
                        else
                            stringList.Add(string.Format("Activation Key {0} is to set Verification of Licence to State {1}.", (object)this.TheKey, (object)str3));
                        // The end date is only reported when Days was marked absolute; an ExpDate
                        // of zero or less means the date stays as it is.
                        if (this.AbsolutDays)
                        {
                            if (this.ExpDate > 0)
                                stringList.Add(string.Format("End of Verification is set to {0}.", (object)DateTime.FromOADate(Convert.ToDouble(this.ExpDate))));
                            else
                                stringList.Add(string.Format("End of Verification stays unchanged."));
                        }
                        stringList.Add(str2);
                        stringList.Add(str4);
                        stringList.Add(str1);
                        break;
                    default:
                        string str5;
                        if (this.Lics == 0 && !this.AbsolutLics)
                            str5 = "none";
                        else
                            str5 = string.Format("{0}{1}", (object)this.Lics, this.AbsolutLics ? (object)" (absolute)" : (object)string.Empty);
                        var str6 = string.Format("??? {0}", (object)this.Lics);
                        // For a yes/no module, Lics -1, 0 and 1 are read as no, unchanged and yes;
                        // any other value keeps the "???" text.
                        if (this.Lics == -1)
                            str6 = "no";
                        if (this.Lics == 0)
                            str6 = "unchanged";
                        if (this.Lics == 1)
                            str6 = "yes";
                        // A positive ExpDate is shown as an OLE Automation date; zero or less is
                        // shown as unchanged.
                        var str7 = this.ExpDate <= 0 ? "unchanged" : string.Format("{0}", (object)DateTime.FromOADate(Convert.ToDouble(this.ExpDate)));
                        var str8 = this.Days == 0 && !this.AbsolutDays ? "none" : string.Format("{0}{1}", (object)this.Days, this.AbsolutDays ? (object)" (absolute)" : (object)string.Empty);
                        var str9 = string.Empty;
                        switch (this.WebActivation)
                        {
                            case 0:
                                str9 = "none";
                                break;
                            case 1:
                                str9 = "required";
                                break;
                            case 2:
                                str9 = "done";
                                break;
                            case 3:
                                str9 = "Unchanged";
                                break;
                        }
                        stringList.Add(string.Format("Activation Key {0} is {2}for Module {1}.", (object)this.TheKey, (object)this.ModuleID, this.IsSerial ? (object)"a Serial " : (object)string.Empty));
                        stringList.Add(string.Format("Licences {0} or {1} for Yes/no Module.", (object)str5, (object)str6));
                        stringList.Add(str2);
                        stringList.Add(str4);
                        if (this.Demo == 0)
                            stringList.Add("Demoversion stays unchanged");
                        else if (this.Demo == 1)
                            stringList.Add("Demoversion is set to NO (Removes time limitation)");
                        else
                            stringList.Add("Demoversion is set to YES (Removes time limitation)");
                        stringList.Add(string.Format("New expiry date: {0}.", (object)str7));
                        stringList.Add(string.Format("No of Days: {0}.", (object)str8));
                        stringList.Add(string.Format("Activation: {0}.", (object)str9));
                        stringList.Add(str1);
                        break;
                }
            }
            return stringList;
        }

        /// <summary>
        /// Same case analysis as getKeyDescription, but labels and texts come from
        /// LanguageCollection ids for the given language. The labels are the dictionary keys, so
        /// they must differ in that language, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        public Dictionary<string, string> getKeyDescriptionForGUI(ProjectXML pxml, string language)
        {
            var dictionary = new Dictionary<string, string>();
            if (this.ok)
            {
                string key1;
                if (string.IsNullOrEmpty(this.Instcode) || this.Instcode == "B3F5AA23")
                    key1 = LanguageCollection.getTextForID(language, 4052);
                else
                    key1 = LanguageCollection.getTextForID(language, 4053, this.Instcode);
                string key2;
                if (this.LocalReuse)
                    key2 = LanguageCollection.getTextForID(language, 4054);
                else
                    key2 = LanguageCollection.getTextForID(language, 4055);
                string key3;
                if (this.ForceOnlineCheck)
                    key3 = LanguageCollection.getTextForID(language, 4054);
                else
                    key3 = LanguageCollection.getTextForID(language, 4055);
                // Calls get_KeyType directly, so a key with Lics 0 lands in case 1 as well, and
                // the Lics > 0 test splits it.
                switch (this.get_KeyType(this.ModuleID, this.ExpDate, this.Extra, this.Days))
                {
                    case 1:
                    case 2:
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        if (this.Lics > 0)
                        {
                            dictionary.Add(string.Format(LanguageCollection.getTextForID(language, 4057, this.Lics.ToString()), new object[0]), LanguageCollection.getTextForID(language, 4053, this.Instcode));
                            break;
                        }
                        dictionary.Add(string.Format(LanguageCollection.getTextForID(language, 4058), new object[0]), LanguageCollection.getTextForID(language, 4053, this.Instcode));
                        break;
                    case 3:
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4060));
                        dictionary.Add(LanguageCollection.getTextForID(language, 4061), key2);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4062), key3);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4063), key1);
                        break;
                    case 4:
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4064));
                        dictionary.Add(LanguageCollection.getTextForID(language, 4065), this.Days.ToString());
                        dictionary.Add(LanguageCollection.getTextForID(language, 4061), key2);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4062), key3);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4063), key1);
                        break;
                    case 5:
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4066));
                        dictionary.Add(LanguageCollection.getTextForID(language, 4061), key2);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4062), key3);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4063), key1);
                        break;
                    case 6:
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4059), LanguageCollection.getTextForID(language, 4067));
                        dictionary.Add(LanguageCollection.getTextForID(language, 4061), key2);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4062), key3);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4063), key1);
                        break;
                    case 7:
                    case 8:
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        // Only type 8 names the module; pxml supplies the display name for the ID.
                        if (this.KeyType == 8)
                            dictionary.Add(LanguageCollection.getTextForID(language, 4068), string.Format("{0} - {1}", (object)this.ModuleID, (object)pxml.getModuleNameByID(this.ModuleID)));
                        string str1;
                        if (this.Lics == 0)
                            str1 = LanguageCollection.getTextForID(language, 4069);
                        else if (this.Lics == 1)
                            str1 = LanguageCollection.getTextForID(language, 4070);
                        else if (this.Lics == 2)
                            str1 = LanguageCollection.getTextForID(language, 4071);
                        else
                            str1 = "????";
                        dictionary.Add(LanguageCollection.getTextForID(language, 4072), str1);
                        if (this.AbsolutDays)
                        {
                            // Dates are shown as yyyy-MM-dd; zero or less gets text 4073 instead.
                            var str3 = this.ExpDate <= 0 ? LanguageCollection.getTextForID(language, 4073) : DateTime.FromOADate(Convert.ToDouble(this.ExpDate)).ToString("yyyy-MM-dd");
                            dictionary.Add(LanguageCollection.getTextForID(language, 4074), str3);
                        }
                        dictionary.Add(LanguageCollection.getTextForID(language, 4061), key2);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4062), key3);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4063), key1);
                        break;
                    default:
                        var moduletypeForId = pxml.getModuletypeForID(this.ModuleID);
                        string key4;
                        string key5;
                        // For every module type other than 4, Lics is shown as a count, with text
                        // 4076 wrapping absolute values. For type 4, only -1, 0 and 1 have texts
                        // (4077 to 4079).
                        if (moduletypeForId != 4)
                        {
                            key5 = "";
                            if (this.Lics == 0 && !this.AbsolutLics)
                                key4 = LanguageCollection.getTextForID(language, 4075);
                            else
                            {
                                key4 = this.Lics.ToString();
                                if (this.AbsolutLics)
                                    key4 = LanguageCollection.getTextForID(language, 4076, key4.ToString());
                            }
                        }
                        else
                        {
                            key4 = "";
                            switch (this.Lics)
                            {
                                case -1:
                                    key5 = LanguageCollection.getTextForID(language, 4077);
                                    break;
                                case 0:
                                    key5 =  LanguageCollection.getTextForID(language, 4078);
                                    break;
                                case 1:
                                    key5 = LanguageCollection.getTextForID(language, 4079);
                                    break;
                                default:
                                    key5 = string.Format("??? ({0})", (object)this.Lics);
                                    break;
                            }
                        }
                        string key6;
                        if (this.Demo == 0)
                            key6 = LanguageCollection.getTextForID(language, 4080);
                        else if (this.Demo == 1)
                            key6 = LanguageCollection.getTextForID(language, 4081);
                        else
                            key6 = LanguageCollection.getTextForID(language, 4082);
                        var str4 = this.ExpDate <= 0 ? LanguageCollection.getTextForID(language, 4083) : DateTime.FromOADate(Convert.ToDouble(this.ExpDate)).ToString("yyyy-MM-dd");
                        string key7;
                        if (this.Days == 0 && !this.AbsolutDays)
                            key7 = LanguageCollection.getTextForID(language, 4084);
                        else
                        {
                            key7 = this.Days.ToString();
                            if (this.AbsolutDays)
                                key7 = LanguageCollection.getTextForID(language, 4085, key7.ToString());
                        }
                        var key8 = string.Empty;
                        switch (this.WebActivation)
                        {
                            case 0:
                                key8 = LanguageCollection.getTextForID(language, 4086);
                                break;
                            case 1:
                                key8 = LanguageCollection.getTextForID(language, 4087);
                                break;
                            case 2:
                                key8 = LanguageCollection.getTextForID(language, 4088);
                                break;
                            case 3:
                                key8 = LanguageCollection.getTextForID(language, 4089);
                                break;
                            default:
                                key8 = "";
                                break;
                        }
                        // Each case clears before filling, so the entries come out in a fixed
                        // order for the GUI.
                        dictionary.Clear();
                        dictionary.Add(LanguageCollection.getTextForID(language, 4056), this.TheKey);
                        if (this.IsSerial)
                            dictionary.Add(LanguageCollection.getTextForID(language, 4090), LanguageCollection.getTextForID(language, 4091));
                        dictionary.Add(LanguageCollection.getTextForID(language, 4068), string.Format("{0} - {1}", (object)this.ModuleID, (object)pxml.getModuleNameByID(this.ModuleID)));
                        if (moduletypeForId != 4)
                            dictionary.Add(LanguageCollection.getTextForID(language, 4092), key4);
                        else
                            dictionary.Add(LanguageCollection.getTextForID(language, 4093), key5);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4061), key2);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4062), key3);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4094), key6);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4095), str4);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4096), key7);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4097), key8);
                        dictionary.Add(LanguageCollection.getTextForID(language, 4063), key1);
                        break;
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Extra 1 with Days 7 or 8 gives 7 for module "mirage" (any case) and 8 for any other
        /// module; Extra 1 with other Days gives 0. Otherwise only "mirage" with ExpDate 101 or 103
        /// to 106 gives types 1 and 3 to 6; 102 and everything else give 0.
        /// </summary>
        private int get_KeyType(string sModule, int dtDate, int iExtra, int iAddDays)
        {
            var num = 0;
            if (iExtra == 1)
            {
                if (iAddDays == 7 || iAddDays == 8)
                    num = !(sModule.ToLower() == "mirage") ? 8 : 7;
            }
            else if (sModule.ToLower() == "mirage")
            {
                if (dtDate == 101)
                    num = 1;
                if (dtDate == 103)
                    num = 3;
                if (dtDate == 104)
                    num = 4;
                if (dtDate == 105)
                    num = 5;
                if (dtDate == 106)
                    num = 6;
            }
            return num;
        }

        /// <summary>
        /// Gives the ExpDate code that get_KeyType maps back to the type. Type 2 has no code of its
        /// own; it arises from code 101 with Lics 0, so 2, 7, 8 and unknown types give 0.
        /// </summary>
        public int getKeyTypeCode(int keyType)
        {
            int num;
            switch (keyType)
            {
                case 1:
                    num = 101;
                    break;
                case 3:
                    num = 103;
                    break;
                case 4:
                    num = 104;
                    break;
                case 5:
                    num = 105;
                    break;
                case 6:
                    num = 106;
                    break;
                default:
                    num = 0;
                    break;
            }
            return num;
        }

        /// <summary>
        /// Drops leading '0' symbols added by GetModuleIDEx: "0000AB" gives "AB", and an all-zero
        /// or empty input gives "".
        /// </summary>
        public string FitModuleID(string sModul)
        {
            var sOut = "";
            for (var index = 0; index < sModul.Length; ++index)
            {
                if (sModul[index] != '0')
                {
                    sOut = sModul.Substring(index, sModul.Length - index);
                    break;
                }
            }
            return sOut;
        }

        /// <summary>
        /// Reads each three-symbol half as a number and writes it as four uppercase hex digits; 255
        /// gives "00FF". BuildKey never stores a half above 65535, so each half stays four digits
        /// long.
        /// </summary>
        private string ReturnInstcodeEx(string sIn)
        {
            this.FitForCodeDecode(sIn, 6);
            var intA09azAz = Get09azAZAsInt(sIn.Substring(0, 3));
            return this.IntToHex(intA09azAz, 4) + this.IntToHex(Get09azAZAsInt(sIn.Substring(3, 3)), 4);
        }

        /// <summary>
        /// Keeps the rightmost iLen characters or left-pads with '0'. "ABC" with length 6 gives
        /// "000ABC", and "12345678" gives "345678".
        /// </summary>
        private string FitForCodeDecode(string sInput, int iLen)
        {
            var str = sInput;
            if (str.Length > iLen)
                str = str.Substring(str.Length - iLen, iLen);
            if (str.Length < iLen)
                str = this.FillString(str, '0', iLen, true);
            return str;
        }

        /// <summary>
        /// Pads up to maxLen with c at the front or back; a string already at or over maxLen is
        /// returned unchanged.
        /// </summary>
        private string FillString(string s, char c, int maxLen, bool atFront)
        {
            var stringBuilder = new StringBuilder(maxLen);
            stringBuilder.Append(s);
            for (var index = s.Length; index < maxLen; ++index)
            {
                if (atFront)
                    stringBuilder.Insert(0, c);
                else
                    stringBuilder.Append(c);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reverses GetAddValueEx: 65536 and above marks absolute, then 32768 and above marks
        /// negative. For example 98309 gives 32773 with absolute set, then -5. It always returns
        /// true.
        /// </summary>
        public bool ReturnAddValueEx(string sIn, ref int val, ref bool isAbsolute)
        {
            var flag = true;
            bool flag1;
            var num = this.Get09azAZAsInt(sIn);
            if (num >= 65536)
            {
                flag1 = true;
                num -= 65536;
            }
            else
                flag1 = false;
            if (num >= 32768)
                num = -(num - 32768);
            val = num;
            isAbsolute = flag1;
            return flag;
        }

        /// <summary>
        /// Status bit layout: bits 0-1 Demo, 2-3 WebActivation, 4 ForceOnlineCheck, 5-6 key type, 7
        /// LocalReuse, 8 IsSerial, 9-10 Extra. The highest value 2047 fits in two base-62 digits
        /// (at most 3843).
        /// </summary>
        private bool ReturnStatusEx(string sIn, ref int iDemo, ref int iWebActivation, ref int iKeytype, ref bool bForceOnlineCheck, ref bool bLocalReuse, ref bool bIsSerial, ref int iExtra)
        {
            var flag = true;
            var num = this.Get09azAZAsInt(sIn);
            iDemo = num & 3;
            iWebActivation = (num & 12) / 4;
            bForceOnlineCheck = (num & 16) == 16;
            iKeytype = (num & 96) / 32;
            bLocalReuse = (num & 128) == 128;
            bIsSerial = (num & 256) == 256;
            iExtra = (num & 1536) / 512;
            return flag;
        }

        private int ReturnMaxDateEx(string sIn)
        {
            return this.Get09azAZAsInt(sIn);
        }

        /// <summary>
        /// Throws for any symbol outside the alphabet, then left-pads shorter IDs with '0' to six
        /// symbols.
        /// </summary>
        private string GetModuleIDEx(string sModule)
        {
            var str = sModule.Trim();
            for (var index = 0; index < sModule.Length; ++index)
            {
                if (this.GetNrOf09azAZ(sModule[index]) < 0)
                    throw new Exception("Module " + sModule + " contains an invalid character");
            }
            if (str.Length < 6)
            {
                str = "000000".Substring(0, 6 - str.Length) + str;
                if (str.Length > 6)
                    throw new Exception("Module " + sModule + " is too long (max 6 chars)");
            }
            return str;
        }

        private string GetEmptyInstCode()
        {
            return CodeDecode("00000000", "B3F5AA23");
        }

        /// <summary>
        /// XORs a hex string pair by pair with the key hex repeated until it is long enough. For
        /// example, data "41" with key byte B3 gives "F2". A trailing odd digit is ignored, and any
        /// exception leaves the output built so far.
        /// </summary>
        private string CodeDecode(string data, string PSK)
        {
            var str = "";
            try
            {
                var data1 = "";
                var str1 = data;
                var length = str1.Length / PSK.Length + 1;
                for (var index = 1; index <= length; ++index)
                    data1 += PSK;
                for (var index1 = 0; index1 <= str1.Length / 2 - 1; ++index1)
                {
                    var num = HexToInt(data1.Substring(index1 * 2, 2));
                    var index2 = HexToInt(str1.Substring(index1 * 2, 2));
                    length = num ^ index2;
                    str += this.IntToHex(length, 2);
                }
            }
            catch (Exception)
            {
            }
            return str;
        }

        /// <summary>
        /// Normalizes to eight characters, then encodes each four-hex-digit half as three base-62
        /// digits. "0000FFFF" gives "000" plus "h31" (65535 is 17·3844 + 3·62 + 1). HexToInt skips
        /// non-hex letters here.
        /// </summary>
        private string GetInstcodeEx(string sInstcode)
        {
            var data = FitForCodeDecode(sInstcode, 8);
            var s09azAz = GetIntAs09azAZ(HexToInt(data.Substring(0, 4)), 3);
            var str = s09azAz + GetIntAs09azAZ(HexToInt(data.Substring(4, 4)), 3);
            return FitForCodeDecode(str, 6);
        }

        /// <summary>
        /// Magnitude capped at 32767, plus 32768 if negative and 65536 if absolute. Days -5
        /// absolute gives 98309, which encodes as "pzD"; Lics 10 gives "00a".
        /// </summary>
        private string GetAddValueEx(int iVal, bool bIsAbsolute)
        {
            var num = Math.Abs(iVal);
            if (num > 32767)
                num = 32767;
            if (iVal < 0)
                num += 32768;
            if (bIsAbsolute)
                num += 65536;
            return this.GetIntAs09azAZ(num, 3);
        }

        private string GetMaxDateEx(int dtDate)
        {
            return this.GetIntAs09azAZ(dtDate, 3);
        }

        /// <summary>
        /// Each field is range-checked and placed in its bit slot. For example Demo 1,
        /// WebActivation 2, ForceOnlineCheck, LocalReuse and Extra 1 give 1+8+16+128+512 = 665,
        /// which encodes as "aJ".
        /// </summary>
        private string GetStatusEx(int iDemo, int iWebActivation, int iKeytype, bool bForceOnlineCheck, bool bLocalReuse, bool bIsSerial, int iExtra)
        {
            if (iDemo > 3 || iDemo < 0)
                throw new Exception("Demovalue (" + (object)iDemo + ") is out of range.");
            if (iWebActivation > 3 || iWebActivation < 0)
                throw new Exception("WebActivation (" + (object)iWebActivation + ") is out of range.");
            if (iKeytype > 3 || iKeytype < 0)
                throw new Exception("Keytype (" + (object)iKeytype + ") is out of range.");
            var num = iDemo;
            var data = num + 4 * iWebActivation;
            if (bForceOnlineCheck)
                data += 16;
            var s09azAz = data + 32 * iKeytype;
            if (bLocalReuse)
                s09azAz += 128;
            if (bIsSerial)
                s09azAz += 256;
            var intAs09azAz = s09azAz + 512 * iExtra;
            return GetIntAs09azAZ(intAs09azAz, 2);
        }

        private string GetRandomEx(int seed)
        {
            return GetIntAs09azAZ(GetRandomNumber(seed), 5);
        }

        /// <summary>
        /// Takes the MD5 of the text and XORs hash bytes 0-7 into a low byte and bytes 4-11 into a
        /// high byte. The 16-bit result keeps only its two lowest base-62 digits, so 65535 becomes
        /// "31". The text holds only alphabet symbols, so their bytes match across ASCII-compatible
        /// default encodings.
        /// </summary>
        private string GetChecksumEx(string text)
        {
            var cryptoServiceProvider = new MD5CryptoServiceProvider();
            var bytes = Encoding.Default.GetBytes(text);
            var hash = cryptoServiceProvider.ComputeHash(bytes);
            var num1 = (byte)(hash[0] ^ hash[1] ^ hash[2] ^ hash[3] ^ hash[4] ^ hash[5] ^ hash[6] ^ hash[7]);
            var num2 = (byte)(hash[4] ^ hash[5] ^ hash[6] ^ hash[7] ^ hash[8] ^ hash[9] ^ hash[10] ^ hash[11]);
            var num6 = num1 + 256 * num2;
            return this.GetIntAs09azAZ(num6, 2);
        }

        /// <summary>
        /// Keeps only the 62 alphabet symbols, removing dashes, spaces and anything else; the
        /// result may be empty.
        /// </summary>
        private string Fit09azAZ(string sCode)
        {
            var str = "";
            for (var index = 0; index < sCode.Length; ++index)
            {
                if (this.GetNrOf09azAZ(sCode[index]) >= 0)
                    str += sCode[index].ToString();
            }
            return str;
        }

        /// <summary>
        /// '0'-'9' map to 0-9, 'a'-'z' to 10-35, 'A'-'Z' to 36-61; anything else gives -1, which
        /// callers use to reject or drop the character.
        /// </summary>
        private int GetNrOf09azAZ(char c)
        {
            var num1 = -1;
            var num2 = c;
            if (num2 >= 48 && num2 <= 57)
                num1 = num2 - 48;
            else if (num2 >= 97 && num2 <= 122)
                num1 = num2 - 97 + 10;
            else if (num2 >= 65 && num2 <= 90)
                num1 = num2 - 65 + 36;
            return num1;
        }

        /// <summary>
        /// Inverse of GetNrOf09azAZ; a digit outside 0-61 becomes '0'.
        /// </summary>
        private char Get09azAZChar(int digit)
        {
            var ch = '0';
            if (digit >= 0 && digit <= 9)
                ch = (char)(48 + digit);
            else if (digit >= 10 && digit <= 35)
                ch = (char)(87 + digit);
            else if (digit >= 36 && digit <= 61)
                ch = (char)(29 + digit);
            return ch;
        }

        /// <summary>
        /// Subtracts the shift symbol mod 62 from each input symbol. The shift sequence is read
        /// backwards from index len - 5 % len - 1 and wraps to the end. With a 16-symbol code it
        /// uses 10, 9, ... 0, 15, 14. An empty code makes 5 % 0 throw.
        /// </summary>
        private string Decode09azAZ(string sEncoded, string sCode)
        {
            var str1 = "";
            var str2 = this.Fit09azAZ(sCode);
            var index1 = str2.Length - 5 % str2.Length - 1;
            for (var index2 = 0; index2 < sEncoded.Length; ++index2)
            {
                var nrOf09azAz = this.GetNrOf09azAZ(sEncoded[index2]) - this.GetNrOf09azAZ(str2[index1]);
                if (nrOf09azAz < 0)
                    nrOf09azAz = 62 + nrOf09azAz;
                str1 += this.Get09azAZChar(nrOf09azAz).ToString();
                var index3 = index1 - 1;
                index1 = index3;
                if (index3 < 0)
                    index1 = str2.Length + index1;
            }
            return str1;
        }

        /// <summary>
        /// Mirror of Decode09azAZ: the same start index and walk, but adding mod 62, so decoding
        /// with the same code restores the input. For example digit 60 with shift 5 gives 65 % 62 =
        /// 3.
        /// </summary>
        private string Encode09azAZ(string toEncode, string code)
        {
            var str1 = "";
            var str2 = this.Fit09azAZ(code);
            var index1 = str2.Length - 5 % str2.Length - 1;
            for (var index2 = 0; index2 < toEncode.Length; ++index2)
            {
                var num = (this.GetNrOf09azAZ(toEncode[index2]) + this.GetNrOf09azAZ(str2[index1]));
                var nrOf09azAz = num % 62;
                str1 += this.Get09azAZChar(nrOf09azAz).ToString();
                var index3 = index1 - 1;
                index1 = index3;
                if (index3 < 0)
                    index1 = str2.Length + index1;
            }
            return str1;
        }

        /// <summary>
        /// Reads at most the last five symbols as a base-62 number, most significant first. "a0"
        /// gives 10·62 = 620, and "h31" gives 65535. Five digits stay below 62^5, which fits an
        /// int.
        /// </summary>
        int Get09azAZAsInt(string s09azAZ)
        {
            var num1 = 0;
            var num2 = 1;
            var index1 = s09azAZ.Length - 5;
            if (index1 < 0)
                index1 = 0;
            for (var index2 = s09azAZ.Length - 1; index2 >= index1; --index2)
            {
                var nrOf09azAz = this.GetNrOf09azAZ(s09azAZ[index2]);
                var num3 = nrOf09azAz * num2;
                num1 += num3;
                num2 *= 62;
            }
            return num1;
        }

        /// <summary>
        /// Uppercase hex, left-padded to len with '0' but never truncated, so larger values give
        /// longer strings.
        /// </summary>
        private string IntToHex(int i, int len)
        {
            return this.FillString(i.ToString("X"), '0', len, true);
        }

        /// <summary>
        /// Non-hex characters are skipped without advancing the place value; "0a" gives 10 and "G1"
        /// gives 1.
        /// </summary>
        private int HexToInt(string sHex)
        {
            var num1 = 0;
            var num2 = 1;
            for (var index = sHex.Length - 1; index >= 0; --index)
            {
                var num3 = sHex[index];
                var num4 = -1;
                if (num3 >= 48 && num3 <= 57)
                    num4 = num3 - 48;
                else if (num3 >= 65 && num3 <= 70)
                    num4 = num3 - 65 + 10;
                else if (num3 >= 97 && num3 <= 102)
                    num4 = num3 - 97 + 10;
                if (num4 >= 0)
                {
                    num1 += num4 * num2;
                    num2 *= 16;
                }
            }
            return num1;
        }

        /// <summary>
        /// The first loop counts how many base-62 digits the value needs, and the second emits them
        /// from most significant down. The result is then cut to the rightmost len symbols or
        /// left-padded with '0'. 620 with len 3 gives "0a0", and 238328 with len 3 gives "000".
        /// </summary>
        private string GetIntAs09azAZ(int value, int len)
        {
            var num1 = 0;
            int num2;
            do
            {
                var num3 = Convert.ToInt32(Math.Pow(62.0, num1));
                num2 = value / num3;
                ++num1;
            }
            while (num2 >= 62);
            var str = "";
            for (var index = num1 - 1; index >= 0; --index)
            {
                var num3 = Math.Pow(62.0, index);
                var num4 = value / Convert.ToInt32(num3);
                str += this.Get09azAZChar(num4).ToString();
                value -= Convert.ToInt32(Convert.ToInt32(num3) * num4);
            }
            if (str.Length > len)
                str = str.Substring(str.Length - len, len);
            if (str.Length < len)
                str = this.FillString("", '0', len, true).Substring(0, len - str.Length) + str;
            return str;
        }

        /// <summary>
        /// Strips non-alphabet characters, then inserts a dash after every noChars symbols except
        /// at the very end; 30 symbols in blocks of 5 give six groups.
        /// </summary>
        private string KeyBlock(string key, int noChars)
        {
            var str = "";
            var str1 = this.Fit09azAZ(key);
            for (var index = 0; index < str1.Length; ++index)
            {
                str += str1[index].ToString();
                if ((index + 1) % noChars == 0 && index < str1.Length - 1)
                    str += "-";
            }
            return str;
        }

        /// <summary>
        /// Each character becomes its code point in uppercase hex with no padding, so "Hi" gives
        /// "4869".
        /// </summary>
        public string StringToHex2String(string plain)
        {
            var str = "";
            for (var index = 0; index < plain.Length; ++index)
            {
                var ch = plain[index];
                str += Convert.ToInt32(ch).ToString("X");
            }
            return str;
        }
    }
}
