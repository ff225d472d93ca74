/*
 * Bundles static helpers that callers use without creating an instance: parsing and formatting
 * dates and numbers, reading configuration with fallbacks, string slicing and quoting, XML node
 * helpers, file and process utilities, an HTTP GET and an MD5 hex digest. The scrambling routines
 * form one chain. Values are written as digits in a 62-character alphabet (0-9, a-z, A-Z), random
 * filler is interleaved at positions that depend only on the two lengths, and the result is
 * shifted character by character against a key. Unscrambling decodes with the same key, then finds
 * the original positions by rebuilding the same interleave from placeholder strings. getTicket and
 * isTicketValid use that chain with a UTC timestamp and 12 filler characters, so both sides need
 * the same key and count. Many methods catch exceptions and return a supplied or fixed default
 * instead of throwing.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using log4net;
using System.Collections.Specialized;
using System.Configuration;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using System.Net;
using System.Xml;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;

namespace CaltaLia.NET
{
    /// <summary>
    /// Holds only static members; its only static fields are the logger and the two scramble
    /// constants, and none of them is reassigned in this class.
    /// </summary>
    public class SWUtil
    {
        /// <summary>
        /// One logger named after the declaring type serves every method; the config readers and
        /// command runners write their arguments to it at debug level.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Filler count for the one-argument scrambleText and unscrambleText; both must agree,
        /// because unscrambling takes the original length as the scrambled length minus this count.
        /// </summary>
        private const int ScrambleLen = 9;
        /// <summary>
        /// Key for the one-argument scramble pair; encode09azAZ and decode09azAZ keep only its
        /// characters from the 62-character alphabet, so any other characters in it have no effect.
        /// </summary>
        private const string ScrambleKey = "ScrambleKeyPlaceholder";

        /// <summary>
        /// Looks up a key in a semicolon-separated list of key=value pairs; the key compare ignores
        /// case, the first matching pair wins, and a missing key gives an empty string. Each pair
        /// is split only at its first '=', so "Server=x;Opt=a=b" with key "opt" gives "a=b".
        /// </summary>
        public static string extractParamValue(string paramString, string paramKey)
        {
            foreach(string p in paramString.Split(';'))
            {
                string[] kv = p.Split(new char[] { '=' }, 2);
                // Checking the length guards kv[1]: a segment with no '=' splits into one element
                // and is skipped even when it equals the key.
                if(string.Compare(kv[0], paramKey, true) == 0 && kv.GetLength(0) > 1)
                {
                    return(kv[1]);
                }
            }            
            return("");
        }

        /// <summary>
        /// Builds a quoted year-month-day hour:minute:second literal, padding the year to four
        /// digits and the rest to two, so 9:04:02 appears as 09:04:02; the single quotes are part
        /// of the returned text, so callers must not add their own.
        /// </summary>
        public static string getDateTimeToMySqlStr(DateTime dt)
        {
           return(string.Format("'{0}-{1}-{2} {3}:{4}:{5}'"
                , dt.Year.ToString("D4")
                , dt.Month.ToString("D2")
                , dt.Day.ToString("D2")
                , dt.Hour.ToString("D2")
                , dt.Minute.ToString("D2")
                , dt.Second.ToString("D2")
                ));
        }

        /// <summary>
        /// Same quoting and padding as the date-time variant but only year, month and day; the time
        /// part is dropped, not rounded.
        /// </summary>
        public static string getDateToMySqlStr(DateTime dt)
        {
            return(string.Format("'{0}-{1}-{2}'"
                , dt.Year.ToString("D4")
                , dt.Month.ToString("D2")
                , dt.Day.ToString("D2")));
        }

        /// <summary>
        /// Unquoted year-month-day hour:minute:second text with a space instead of 'T', padded by
        /// intTo0Str; this is one of the layouts parseISO accepts, so its output parses back.
        /// </summary>
        public static string getDateTimeToISOStr(DateTime dt)
        {
            return(intTo0Str(dt.Year, 4) + "-" + intTo0Str(dt.Month, 2) + "-" + intTo0Str(dt.Day, 2)
                + " "
                + intTo0Str(dt.Hour, 2) + ":" + intTo0Str(dt.Minute, 2) + ":" + intTo0Str(dt.Second, 2));
        }

        /// <summary>
        /// Parses many ISO-like layouts with the invariant culture; when none matches it logs an
        /// error and throws a plain Exception, and null or empty input fails the same way.
        /// </summary>
        public static DateTime parseISO(string input)
        {
          string sNormalized = input;
          // A trailing Z is rewritten as an explicit +0000 offset before matching; the length
          // check keeps a lone "Z" as it is, so it fails to parse.
          if (!String.IsNullOrEmpty(input) && StringExtensions.Right(input,1) == "Z" && input.Length > 1) {
            sNormalized = input.Substring(0, input.Length - 1) + "+0000";
          }
          // TryParseExact with an array tries these patterns, and the whole string must match one
          // of them; for the two time-only patterns the date part becomes the current date.
          String[] format = {
            //ISO with time zone
            "yyyy-MM-ddTHH:mm:ss.fffzzz",
            "yyyy-MM-ddTHH:mm:sszzz",
            "yyyy-MM-ddTHH:mm:sszz",
            "yyyy-MM-dd HH:mm:ss zzz",
            "yyyy-MM-dd HH:mm:ss zz",
            // ISO without time zone
            "yyyy-MM-ddTHH:mm:ss",
            // ISO without T
            "yyyy-MM-dd HH:mm:ss",
            //without seconds
            "yyyy-MM-dd HH:mm",
            //extended compact
            "yyyyMMddHHmmsszz",
            //basic compact
            "yyyyMMddHHmmss",
            //basic short
            "yyyyMMdd",
            //ISO short
            "yyyy-MM-dd",
            // ISO Time
            "HH:mm:ss", 
              //without seconds
            "HH:mm"};
            DateTime date;

            // DateTimeStyles.None allows no leading or trailing white space, so padded input falls
            // through to the exception.
            if (DateTime.TryParseExact(sNormalized, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out date))
            {
                return date;
            }

            log.Error("Parsing ISO " + input + " failed!");
            throw new Exception("date string is not valid");
        }

        /// <summary>
        /// Reports whether parseISO accepts the text; because it works by catching parseISO's
        /// exception, a rejected value still writes parseISO's error log line.
        /// </summary>
        public static bool isISODate(string s)
        {
            bool bReturn = false;
            try
            {
                parseISO(s);
                bReturn = true;
            }
            catch
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Returns DateTime.MinValue instead of throwing for unparseable text, so callers compare
        /// against MinValue to detect failure; as with isISODate, the failed parse is still logged.
        /// </summary>
        public static DateTime getDateTimeFromISOString(string isostring) 
        {
            DateTime dtreturn = DateTime.MinValue;
            try
            {
                dtreturn = parseISO(isostring);
            }
            catch
            {
                dtreturn = DateTime.MinValue;
            }
            return dtreturn;
        }

        /// <summary>
        /// Accepts yes, y, 1, -1, t, true and on after trimming and lower-casing. isStrYes and
        /// isStrNo are not complements: null, empty or unknown text such as "maybe" makes both
        /// return false.
        /// </summary>
        public static bool isStrYes(string s)
        {
            s = String.IsNullOrEmpty(s) ? "": s.Trim().ToLower();
            return s.Equals("yes") || s.Equals("1") || s.Equals("-1") || s.Equals("y")
                 || s.Equals("t") || s.Equals("true") || s.Equals("on");
        }
        
        /// <summary>
        /// Recognises no, n, 0, f, false and off after the same trimming and lower-casing; text
        /// that neither method recognises can be detected only by testing both.
        /// </summary>
        public static bool isStrNo(string s)
        {
            s = String.IsNullOrEmpty(s) ? "": s.Trim().ToLower();
            return s.Equals("no") || s.Equals("0") || s.Equals("n") || s.Equals("f")
                 || s.Equals("false") || s.Equals("off"); 
        }


        /// <summary>
        /// Reads an entry from a custom configuration section cast to NameValueCollection. def is
        /// used only when an exception occurs, for example when the section is missing or has
        /// another type; a section that exists without the entry returns null, not def.
        /// </summary>
        public static string getConfig(string section, string entry, string def)
        {
            string sConfiguration = "";
            try
            {
                log.Debug("getConfig('" + section + "', '" + entry + "', default is '" + def + "')...");
                sConfiguration = ((NameValueCollection)ConfigurationSettings.GetConfig(section))[entry];
            }
            catch(Exception e) 
            {
                log.Warn("getConfig failed, using default '" + def + "'", e);
                sConfiguration = def;
            }
            return sConfiguration;
        }

        public static string getAppConfig(string entry, string def)
        {
            return(getAppConfig(entry, def, false));
        }

        /// <summary>
        /// Returns the appSettings value, or def when the entry is missing or empty. With
        /// addBaseDir2Default set, only the default becomes a path under the application base
        /// directory: base C:\app and default logs\x.log give C:\app\logs\x.log, while a configured
        /// value is returned as written.
        /// </summary>
        public static string getAppConfig(string entry, string def, bool addBaseDir2Default)
        {
            string sConfiguration = "";
            try
            {
                log.Debug("getAppConfig('" + entry + "', default is '" + def + "')...");
                sConfiguration = ConfigurationManager.AppSettings[entry];
                // The && true leaves the condition equal to addBaseDir2Default alone.
                if(addBaseDir2Default && true)
                {
                    def = fitPath(Thread.GetDomain().BaseDirectory) + def;
                }
                if(String.IsNullOrEmpty(sConfiguration))
                {
                    sConfiguration = def;
                }
            }
            catch(Exception e) 
            {
                log.Warn("getAppConfig failed, using default '" + def + "'", e);
                sConfiguration = def;
            }
            return sConfiguration;
        }


        /// <summary>
        /// Integer variant: a missing or empty entry yields def, and text that Convert.ToInt32
        /// rejects, such as "12a" or a number beyond int range, is logged as a warning and also
        /// yields def.
        /// </summary>
        public static int getAppConfig(string entry, int def)
        {
            int iConfigValue;
            try
            {
                log.Debug("getAppConfig('" + entry + "', default is '" + Convert.ToString(def) + "')...");
                string sConfiguration = ConfigurationManager.AppSettings[entry];
                if(String.IsNullOrEmpty(sConfiguration))
                {
                    iConfigValue = def;
                }
                else
                {
                    iConfigValue = Convert.ToInt32(sConfiguration);
                }
            }
            catch(Exception e) 
            {
                log.Warn("getAppConfig failed, using default '" + def + "'", e);
                iConfigValue = def;
            }
            return(iConfigValue);
        }

        /// <summary>
        /// Reads a named connection string. A missing name makes the ConnectionStrings indexer
        /// return null, the property access then throws, and the catch logs a warning and returns
        /// def.
        /// </summary>
        public static string getConnectionString(string entry, string def)
        {
            string sConfiguration = "";
            try
            {
                log.Debug("getConnectionString('" + entry + "')...");
                sConfiguration = ConfigurationManager.ConnectionStrings[entry].ConnectionString;
                if(sConfiguration == null)
                {
                    sConfiguration = def;
                }
            }
            catch(Exception e) 
            {
                log.Warn("getConnectionString failed, using default", e);
                sConfiguration = def;
            }
            return sConfiguration;
        }

        /// <summary>
        /// Appends the platform separator unless the path already ends in a backslash or a slash,
        /// so either separator style is left as it is; a null path throws.
        /// </summary>
        public static string fitPath(string inpath)
        {
            string sPath = inpath;
            if(!sPath.EndsWith("\\") && !sPath.EndsWith("/"))
            {
                sPath += System.IO.Path.DirectorySeparatorChar;
            }
            return sPath;
        }

        /// <summary>
        /// Pads s with c to iMaxLen characters, at the front or at the back; a string already at or
        /// beyond iMaxLen comes back unchanged and is never cut. Called with "", it builds a run of
        /// iMaxLen copies of c, which is how the scramble code makes its placeholder strings.
        /// </summary>
        public static string fillString(string s, char c, int iMaxLen, bool onFront)
        {
            string s1 = s;
            for(int i = s.Length; i < iMaxLen; i++)
            {
                if(onFront)
                {
                    s1 = c.ToString() + s1;
                }
                else
                {
                    s1 = s1 + c.ToString();
                }
            }
            return(s1);
        }

        /// <summary>
        /// Maps a character to its digit in the 62-character alphabet: '0'-'9' give 0-9, 'a'-'z'
        /// give 10-35 and 'A'-'Z' give 36-61, so 'c' is 12 and 'C' is 38. Any other character gives
        /// -1, which fit09azAZ uses as its filter.
        /// </summary>
        public static int getNrOf09azAZ(char c)
        {
            int rc = -1;
            if(c >= '0' && c <= '9')
            {
                rc = c-'0';
            }
            else if(c >= 'a' && c <= 'z')
            {
                rc = c-'a'+10;
            }
            else if(c >= 'A' && c <= 'Z')
            {
                rc = c-'A'+10+26;
            }
            return rc;
        }

        /// <summary>
        /// Inverse of getNrOf09azAZ for 0-61, so 38 gives 'A' + 38 - 36 = 'C'; any value outside
        /// that range returns '0', so it cannot be told apart from 0.
        /// </summary>
        public static char get09azAZChar(int iDigit)
        {
            char c = '0';
            if(iDigit >= 0 && iDigit <= 9)
            {
                c = (char)('0' + iDigit);
            }
            else if(iDigit >= 10 && iDigit <= 35)
            {
                c = (char)('a' + iDigit-10);
            }
            else if(iDigit >= 36 && iDigit <= 61)
            {
                c = (char)('A' + iDigit-10-26);
            }
            return c;
        }

        /// <summary>
        /// Writes a non-negative value as base-62 digits in exactly iLen characters. The first loop
        /// counts the digits and the second emits them from the most significant down. Longer
        /// results keep only the rightmost iLen digits and shorter ones are left-padded with '0'.
        /// For example 1000 is 16*62+8, giving "g8"; with iLen 1 it becomes "8", with iLen 3 "0g8".
        /// </summary>
        public static string getLongIntAs09azAZ(long lValue, int iLen)
        {
            string sValue = "";
            int nr = 0; long n;
            // nr ends as the digit count because it rises until the quotient drops below 62: 0 to
            // 61 give one digit and 62 to 3843 give two.
            do
            {
                long base_n = (long)Math.Pow(62.0, (double)nr);
                n = lValue / base_n;
                nr++;
            }
            while(n >= 62);
            for(int i = nr-1; i >= 0; i--)
            {
                long base_n = (long)Math.Pow(62.0, (double)i);
                int n1 = (int)(lValue / base_n);
                sValue += get09azAZChar(n1).ToString();
                // Subtracting the emitted digit's weight leaves the remainder for the next lower
                // position.
                lValue -= base_n * n1;
            }
            if(sValue.Length > iLen)
            {
                sValue = sValue.Substring(sValue.Length-iLen, iLen);
            }
            if(sValue.Length < iLen)
            {
                sValue = fillString("", '0', iLen-sValue.Length, true) + sValue;
            }
            return sValue;
        }

        /// <summary>
        /// Reads base-62 text back into a number, going from the last character towards the front
        /// with weights 1, 62, 62 squared and so on; only the last six characters count. "g8" gives
        /// 8 + 16*62 = 1000, an empty string gives 0, and a character outside the alphabet adds -1
        /// times its weight.
        /// </summary>
        public static long get09azAZAsLongInt(string s09azAZ)
        {
            long lValue = 0;
            long basesub = 1;
            int i2 = s09azAZ.Length-5;
            if(i2 < 1) { i2 = 1; }
            for(int i = s09azAZ.Length; i >= i2; i--)
            {
                int val = getNrOf09azAZ(s09azAZ[i-1]);
                lValue += val*basesub;
                basesub *= 62;
            }
            return lValue;
        }

        /// <summary>
        /// Drops every character outside the 62-character alphabet, so "ab-12!" becomes "ab12";
        /// encode09azAZ and decode09azAZ pass the key through it, so punctuation in a key is
        /// ignored.
        /// </summary>
        public static string fit09azAZ(string sCode) 
        {
            StringBuilder sb = new StringBuilder(sCode.Length);
            for(int i = 0; i < sCode.Length ; i++)
            {
                if(getNrOf09azAZ(sCode[i]) >= 0)
                {
                    sb.Append(sCode[i]);
                }
            }
            return(sb.ToString());
        }

        /// <summary>
        /// Shifts each input character by the value of a key character, modulo 62, walking the
        /// filtered key backwards and wrapping to its end. Output length always equals input
        /// length, which unscrambleText relies on.
        /// </summary>
        public static string encode09azAZ(string sString, string sCode)
        {
            StringBuilder sb = new StringBuilder(sString.Length*2);
            sCode = fit09azAZ(sCode);
            // Because % binds tighter than -, the start index is Length - (5 % Length) - 1: a
            // 20-character key starts at index 14 and a 5-character key at index 4. An empty
            // filtered key makes 5 % 0 throw DivideByZeroException.
            int icodePos = sCode.Length-5%sCode.Length-1;
            for(int i = 0; i < sString.Length; i++)
            {
                int nChar = getNrOf09azAZ(sString[i]);
                int nCode = getNrOf09azAZ(sCode[icodePos]);
                // The modulo wraps past the top: 'Z' (61) shifted by key character 'b' (11) gives
                // 72 % 62 = 10, written 'a'.
                int nEncoded = (nChar + nCode) % 62;
                sb.Append(get09azAZChar(nEncoded));
                icodePos--;
                if(icodePos < 0) { icodePos += sCode.Length; }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Undoes encode09azAZ with the same key: it starts at the same key index and walks the key
        /// the same way, but subtracts instead of adding.
        /// </summary>
        public static string decode09azAZ(string sEncoded, string sCode)
        {
            StringBuilder sb = new StringBuilder(sEncoded.Length);
            sCode = fit09azAZ(sCode);
            int icodePos = sCode.Length-5%sCode.Length-1;
            for(int i = 0; i < sEncoded.Length; i++)
            {
                int nChar = getNrOf09azAZ(sEncoded[i]);
                int nCode = getNrOf09azAZ(sCode[icodePos]);
                int nEncoded = (nChar - nCode);
                // Adding 62 back undoes the wrap, so 'a' (10) minus 'b' (11) is -1, raised to 61,
                // giving 'Z'.
                if(nEncoded < 0) { nEncoded += 62; }
                sb.Append(get09azAZChar(nEncoded));
                icodePos--;
                if(icodePos < 0) { icodePos += sCode.Length; }
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Interleaves the shorter string into the longer one, inserting the next shorter character
        /// after every iPart longer characters, where iPart = longer length / (shorter length + 1).
        /// For "abcdefgh" and "XYZ", iPart is 2 and the result is "abXcdYefZgh". If sAdd is longer,
        /// the roles swap. With equal lengths, sAdd's last character is held back and appended at
        /// the end. The layout depends only on the two lengths, which getValidFromMerged relies on.
        /// </summary>
        private static string mergeStrings(string sMain, string sAdd)
        {
            StringBuilder sb = new StringBuilder(sMain.Length+sAdd.Length+10);
            string s1 = "";
            string s2 = "";
            string s3 = "";
            if(sMain.Length > sAdd.Length)
            {
                s1 = sMain;
                s2 = sAdd;
                s3 = "";
            }
            else if(sMain.Length < sAdd.Length)
            {
                s1 = sAdd;
                s2 = sMain;
                s3 = "";
            }
            else
            {
                s1 = sMain;
                s2 = sAdd.Substring(0, sAdd.Length-1);
                s3 = sAdd.Substring(sAdd.Length-1, 1);
            }
            // An empty shorter string, including a one-character sAdd of equal length, leaves
            // nothing to interleave, so the result is s1 followed by any held-back character.
            if(s2.Equals(""))
            {
                sb.Append(s1 + s3);
            }
            else
            {
                int iPart = s1.Length / (s2.Length+1);
                int icount = 0;
                int is2pos = 0;
                for(int i1 = 0; i1 < s1.Length; i1++)
                {
                    sb.Append(s1[i1]);
                    icount++;
                    // Once the shorter string is used up, the rest of s1 is copied without
                    // insertions, as with the trailing "gh" in the example above.
                    if(icount >= iPart && is2pos < s2.Length)
                    {
                        sb.Append(s2[is2pos]);
                        icount = 0;
                        is2pos++;
                    }
                }
                if(!s3.Equals(""))
                {
                    sb.Append(s3);
                }
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Timestamp variant of the interleave, in which sMain always stays the frame. When sAdd is
        /// as long or longer, the first sMain.Length-1 filler characters are merged in, and the
        /// rest go into that longer result by a recursive call. With the 9-character timestamp and
        /// 12 filler characters, 8 go in with iPart 1 (17 characters), then 4 with iPart 17/5 = 3,
        /// giving 21.
        /// </summary>
        private static string mergeStringsForScrambleTimestamp(string sMain, string sAdd)
        {
            StringBuilder sb = new StringBuilder(sMain.Length+sAdd.Length+10);
            if(sAdd.Equals(""))
            {
                sb.Append(sMain);
            }
            else if(sAdd.Length < sMain.Length)
            {
                int iPart = sMain.Length / (sAdd.Length+1);
                int icount = 0;
                int is2pos = 0;
                for(int i1 = 0; i1 < sMain.Length; i1++)
                {
                    sb.Append(sMain[i1]);
                    icount++;
                    if(icount >= iPart && is2pos < sAdd.Length)
                    {
                        sb.Append(sAdd[is2pos]);
                        icount = 0;
                        is2pos++;
                    }
                }
            }
            else
            {
                string sstart = mergeStringsForScrambleTimestamp(sMain, sAdd.Substring(0, sMain.Length-1));
                sb.Append(mergeStringsForScrambleTimestamp(sstart, sAdd.Substring(sMain.Length-1, sAdd.Length-sMain.Length+1)));
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Recovers the original characters after mergeStrings by merging a run of iOrgLen 'A's
        /// with a run of iAddchars 'B's the same way; each 'A' marks a position that held an
        /// original character. If sAll's length does not match that layout, an empty string is
        /// returned.
        /// </summary>
        private static string getValidFromMerged(string sAll, int iOrgLen, int iAddchars)
        {
            StringBuilder sb = new StringBuilder(sAll.Length+iAddchars);
            string sMerged = mergeStrings(fillString("" , 'A', iOrgLen, true), fillString("", 'B', iAddchars, true));
            if(sAll.Length == sMerged.Length)
            {
                for(int i = 0; i < sMerged.Length; i++)
                {
                    if(sMerged[i].Equals('A'))
                    {
                        sb.Append(sAll[i]);
                    }
                }
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Same position recovery, but using the timestamp interleave, which places the filler
        /// differently once the filler is at least as long as the main string.
        /// </summary>
        private static string getValidFromMergedForScrambleTimestamp(string sAll, int iOrgLen, int iAddchars)
        {
            StringBuilder sb = new StringBuilder(sAll.Length+iAddchars);
            string sMerged = mergeStringsForScrambleTimestamp(fillString("" , 'A', iOrgLen, true), fillString("", 'B', iAddchars, true));
            if(sAll.Length == sMerged.Length)
            {
                for(int i = 0; i < sMerged.Length; i++)
                {
                    if(sMerged[i].Equals('A'))
                    {
                        sb.Append(sAll[i]);
                    }
                }
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Encodes a moment in base 62 as 9 characters, in the order second, day, month,
        /// millisecond (two), hour, year (two), minute; each one-character field stays below 62.
        /// Random filler is then interleaved and the whole is key-shifted, so the same instant
        /// scrambles differently on each call. The year keeps only its two lowest base-62 digits,
        /// which covers years up to 3843.
        /// </summary>
        public static string scrambleTimestamp(DateTime dt, string sKey, int iAddchars)
        {
            string sRC = "";
            Random r = new Random();
            string sadd = "";
            for(int i = 0; i < iAddchars; i++)
            {
                // r.Next(62) returns 0 to 61, so every filler character is a valid alphabet
                // character.
                sadd += get09azAZChar(r.Next(62)).ToString();
            }
            sRC += getLongIntAs09azAZ(dt.Second, 1);
            sRC += getLongIntAs09azAZ(dt.Day, 1);
            sRC += getLongIntAs09azAZ(dt.Month, 1);
            sRC += getLongIntAs09azAZ(dt.Millisecond, 2);
            sRC += getLongIntAs09azAZ(dt.Hour, 1);
            sRC += getLongIntAs09azAZ(dt.Year, 2);
            sRC += getLongIntAs09azAZ(dt.Minute, 1);

            sRC = mergeStringsForScrambleTimestamp(sRC, sadd);
            sRC = encode09azAZ(sRC, sKey);
            return sRC;
        }

        /// <summary>
        /// Interleaves random filler into the text and key-shifts the result, giving text length
        /// plus iAddchars characters; empty text returns an empty string without filler. Only
        /// characters from the 62-character alphabet survive a round trip, because others have no
        /// digit value.
        /// </summary>
        public static string scrambleText(string text, string sKey, int iAddchars)
        {
            string sRC = "";
            Random r = new Random();
            if(!text.Equals(""))
            {
                string sadd = "";
                for(int i = 0; i < iAddchars; i++)
                {
                    sadd += get09azAZChar(r.Next(62)).ToString();
                }
                sRC = text;
                sRC = mergeStrings(sRC, sadd);
                sRC = encode09azAZ(sRC, sKey);
            }
            return sRC;
        }

        /// <summary>
        /// Reverses scrambleText: it decodes with the key, takes the original length as scrambled
        /// length minus iAddchars, and keeps the positions the interleave gave to original
        /// characters. Empty input or any exception gives an empty string, and a different key
        /// gives different text rather than an error.
        /// </summary>
        public static string unscrambleText(string sScrambled, string sKey, int iAddchars)
        {
            try
            {
                if(!sScrambled.Equals(""))
                {
                    string sRC = decode09azAZ(sScrambled, sKey);
                    return(getValidFromMerged(sRC, sScrambled.Length-iAddchars, iAddchars));
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Uses the class constants, so the result must be unscrambled by the one-argument
        /// unscrambleText or with the same key and filler count.
        /// </summary>
        public static string scrambleText(string text)
        {
            return scrambleText(text, ScrambleKey, ScrambleLen);
        }
        
        public static string unscrambleText(string sScrambled)
        {
            return unscrambleText(sScrambled, ScrambleKey, ScrambleLen);
        }
        
        /// <summary>
        /// Reverses scrambleTimestamp: after decoding and removing the filler, the nine characters
        /// are read back by position in the order they were written. Any failure, including fields
        /// that form no valid date such as month 0, returns new DateTime(0) instead of throwing.
        /// </summary>
        public static DateTime unscrambleTimestamp(string sScrambled, string sKey, int iAddchars) 
        {
            DateTime dtRC = new DateTime(0);
            try
            {
                string sRC = decode09azAZ(sScrambled, sKey);
                // The main length is fixed at 9 because scrambleTimestamp always writes exactly
                // nine characters.
                string sRC2 = getValidFromMergedForScrambleTimestamp(sRC, 9, iAddchars);
                int sec = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(0, 1));
                int day = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(1, 1));
                int mon = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(2, 1));
                int mil = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(3, 2));
                int hrs = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(5, 1));
                int yea = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(6, 2));
                int min = (int)SWUtil.get09azAZAsLongInt(sRC2.Substring(8, 1));
                dtRC = new DateTime(yea,mon,day,hrs,min,sec,mil);
            }
            catch
            {
                dtRC = new DateTime(0);
            }
            return(dtRC);
        }

        /// <summary>
        /// Accepts a value from getTicket if its embedded UTC time lies within ticketValidMinutes
        /// before or after the current UTC time; both sides use 12 filler characters and the same
        /// key. With a 10-minute window, a value made at 12:00 passes checks from 11:50 to 12:10. A
        /// value that cannot be decoded unscrambles to DateTime(0), far outside any ordinary
        /// window.
        /// </summary>
        public static bool isTicketValid(string ticket, string key, int ticketValidMinutes) 
        {
            bool bReturn = false;
            try
            {
                DateTime dtTicket = unscrambleTimestamp(ticket, key, 12);
                // The check and getTicket both use UTC, so the window does not depend on either
                // machine's time zone.
                DateTime dtNow = System.DateTime.Now.ToUniversalTime();
                bReturn = dtNow.AddMinutes(-ticketValidMinutes) <= dtTicket && dtNow.AddMinutes(ticketValidMinutes) >= dtTicket;
                if(!bReturn)
                {
                    log.Debug("Ticket invalid: Ticket is '" + ticket + "', " + dtTicket + " vs " + dtNow + ", alloweddiff " +  ticketValidMinutes);
                }
            }
            catch(Exception e)
            {
                log.Error("isTicketValid failed.", e);
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Scrambles the current UTC time with 12 filler characters, giving 21 characters;
        /// isTicketValid expects exactly this filler count.
        /// </summary>
        public static string getTicket(string key)
        {
            return(scrambleTimestamp(DateTime.Now.ToUniversalTime(), key, 12));
        }


        /// <summary>
        /// Left-pads the decimal form of i with zeros to iLen and never cuts longer numbers, so
        /// intTo0Str(7, 3) is "007" and intTo0Str(1234, 2) stays "1234".
        /// </summary>
        public static string intTo0Str(int i, int iLen)
        {
           string returnValue = i.ToString().Trim();
           while (returnValue.Length < iLen)
              returnValue = "0" + returnValue;

           return returnValue;
        }
              
        /// <summary>
        /// Returns the n-th piece of theString between delimiters, counting from 1. For "a;b;c"
        /// with ";", n = 2 gives "b", n = 3 gives "c" (the rest after the last delimiter), and n =
        /// 4 or any n below 1 gives an empty string.
        /// </summary>
        public static string getNthSubstrDelimitedBy(string theString, string delimiter, int n)
        {
            string sReturn = "";
            int si = 0;
            for(int i = 0; i < n; i++)
            {
                int iPos = theString.IndexOf(delimiter, si);
                if(iPos >= 0)
                {
                    if(i+1 == n)
                    {
                        sReturn = theString.Substring(si, iPos-si);
                        break;
                    }
                    else
                    {
                        // Skipping the whole delimiter length lets multi-character delimiters
                        // work.
                        si = iPos + delimiter.Length;
                    }
                }
                else
                {
                    if(i+1 == n)
                    {
                        sReturn = theString.Substring(si, theString.Length-si);
                        break;
                    }
                    else
                    {
                        sReturn = "";
                        break;
                    }
                }
            }
            return sReturn;
        }

        /// <summary>
        /// Null or empty text yields def directly; anything Convert.ToInt32 rejects, such as "1.5"
        /// or a number beyond int range, yields def through the catch.
        /// </summary>
        public static int strToIntDef(string sInt, int def)
        {
            int rc;
            if(String.IsNullOrEmpty(sInt))
            {
                rc = def;
            }            
            else
            {
                try
                {
                    rc = Convert.ToInt32(sInt);
                }
                catch
                {
                    rc = def;
                }
            }
            return rc;
        }

        /// <summary>
        /// Makes the decimal separator match the current culture before converting. If both ',' and
        /// '.' appear, the last one is the decimal point and the other is grouping, so under a '.'
        /// culture "1.234,56" becomes "1234.56", which is 1234.56. A lone ',' or '.' is read as the
        /// decimal point, so there "1,234" becomes 1.234. Null text throws before the try, and
        /// unparseable text returns def.
        /// </summary>
        public static double strToDoubleDef(string sDouble, double def)
        {
            double rc;
            char cSystemDec = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            bool isPoint = sDouble.Contains(".");
            bool isComma = sDouble.Contains(",");
            if (isComma && isPoint)
            {
                int commaPos = sDouble.LastIndexOf(',');
                int pointPos = sDouble.LastIndexOf('.');
                char chToUse = commaPos > pointPos ? ',' : '.';
                char chToRemove = commaPos < pointPos ? ',' : '.';
                // If the culture already uses the decimal character, only the grouping character
                // is removed. Otherwise the culture's character, the grouping mark in a ',' or '.'
                // culture, is removed first and the decimal character replaced after, so the two
                // replacements cannot collide.
                if(cSystemDec == chToUse)
                {
                    sDouble = sDouble.Replace(chToRemove.ToString(), "");
                }
                else
                {
                    sDouble = sDouble.Replace(cSystemDec.ToString(), "");
                    sDouble = sDouble.Replace(chToUse, cSystemDec);
                }
            }
            else if (isComma)
            {
                if(cSystemDec != ',')
                {
                    sDouble = sDouble.Replace(',', cSystemDec);
                }
            }
            else if (isPoint)
            {
                if(cSystemDec != '.')
                {
                    sDouble = sDouble.Replace('.', cSystemDec);
                }
            }

            try
            {
                rc = Convert.ToDouble(sDouble);
            }
            catch
            {
                rc = def;
            }
            return rc;
        }

        /// <summary>
        /// Same separator normalisation as strToDoubleDef, followed by Convert.ToDecimal, which
        /// keeps decimal fractions exact, so "0,1" becomes exactly 0.1m.
        /// </summary>
        public static decimal strToDecimalDef(string sDecimal, decimal def)
        {
            decimal rc;
            char cSystemDec = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            bool isPoint = sDecimal.Contains(".");
            bool isComma = sDecimal.Contains(",");
            if (isComma && isPoint)
            {
                int commaPos = sDecimal.LastIndexOf(',');
                int pointPos = sDecimal.LastIndexOf('.');
                char chToUse = commaPos > pointPos ? ',' : '.';
                char chToRemove = commaPos < pointPos ? ',' : '.';
                if(cSystemDec == chToUse)
                {
                    sDecimal = sDecimal.Replace(chToRemove.ToString(), "");
                }
                else
                {
                    sDecimal = sDecimal.Replace(cSystemDec.ToString(), "");
                    sDecimal = sDecimal.Replace(chToUse, cSystemDec);
                }
            }
            else if (isComma)
            {
                if(cSystemDec != ',')
                {
                    sDecimal = sDecimal.Replace(',', cSystemDec);
                }
            }
            else if (isPoint)
            {
                if(cSystemDec != '.')
                {
                    sDecimal = sDecimal.Replace('.', cSystemDec);
                }
            }

            try
            {
                rc = Convert.ToDecimal(sDecimal);
            }
            catch
            {
                rc = def;
            }
            return rc;
        }

        /// <summary>
        /// Returns true when the file never existed or was deleted, and false only if the check or
        /// the delete throws, for example for a locked or read-only file.
        /// </summary>
        public static bool deleteFileifExists(string filename)
        {
            bool brc = true;
            try
            {
                if(File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch(Exception)
            {
                brc = false;
            }
            return brc;
        }
        
        /// <summary>
        /// Returns the text before the first occurrence of upTo, or ifNotFound when it is absent:
        /// "key=val" with "=" gives "key", and a match at the start gives "".
        /// </summary>
        public static string getStrUpTo(string theString, string upTo, string ifNotFound)
        {
            string returnValue = ifNotFound;
            int pos = theString.IndexOf(upTo, 0);
            if (pos >= 0)
            {
                if (pos == 0)
                    returnValue = "";
                else
                    returnValue = theString.Substring(0, pos);
            }
            return returnValue;
        }
        /// <summary>
        /// Returns the text after the first occurrence of from, or ifNotFound when it is absent:
        /// "key=val" with "=" gives "val", and a match at the very end gives "".
        /// </summary>
        public static string getStrFrom(string theString, string from, string ifNotFound)
        {
            string returnValue = ifNotFound;
            int pos = theString.IndexOf(from, 0);
            if (pos >= 0)
            {
                if (pos + from.Length >= theString.Length)
                    returnValue = "";
                else
                    returnValue = theString.Substring(pos + from.Length);
            }
            return returnValue;
        }
        
        /// <summary>
        /// Fills placeholders numbered from 1, so arr[0] replaces $1 and arr[1] replaces $2; every
        /// occurrence of each placeholder is replaced.
        /// </summary>
        public static string resReplace(string basestr, string[] arr)
        {
            string s = basestr;
            // from the last, so that $1 does not replace the start of $10
            for(int i = arr.Length - 1; i >= 0; i--)
            {
                s = s.Replace("$" + Convert.ToString(i+1), arr[i]);
            }
            return s;
        }

        /// <summary>
        /// Signed whole seconds from dtStart to dtEnde, negative when dtEnde is earlier, with
        /// fractions dropped toward zero: an end 90.7 seconds before the start gives -90. It sums
        /// the TimeSpan components in int arithmetic, which holds spans up to roughly 68 years.
        /// </summary>
        public static int diffInSeconds(DateTime dtStart, DateTime dtEnde)
        {
            int iReturn = 0;
            TimeSpan ts;
            int iSign = 1;
            if(dtEnde > dtStart)
            {
                ts = dtEnde.Subtract(dtStart);
                iSign = 1;
            }
            else
            {
                ts = dtStart.Subtract(dtEnde);
                iSign = -1;
            }
            iReturn = (iReturn + ts.Seconds + ts.Minutes*60 + ts.Hours*3600 + ts.Days*3600*24)*iSign;
            return iReturn;
        }

        /// <summary>
        /// Signed whole minutes worked out the same way; seconds are dropped, so 119 seconds count
        /// as 1 minute.
        /// </summary>
        public static int diffInMinutes(DateTime dtStart, DateTime dtEnde)
        {
            int iReturn = 0;
            TimeSpan ts;
            int iSign = 1;
            if(dtEnde > dtStart)
            {
                ts = dtEnde.Subtract(dtStart);
                iSign = 1;
            }
            else
            {
                ts = dtStart.Subtract(dtEnde);
                iSign = -1;
            }
            iReturn = (iReturn + ts.Minutes + ts.Hours*60 + ts.Days*24*60)*iSign;
            return iReturn;
        }

        /// <summary>
        /// True when Convert.ToInt64 accepts the text, so the test uses the long range and the
        /// current culture, not the int range.
        /// </summary>
        public static bool isStringAnInteger(string sInt)
        {
            try
            {
                Convert.ToInt64(sInt);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits on spaces outside double quotes: the lookbehind matches a space only if the text
        /// before it holds an even number of quotes. Tokens are trimmed and empty ones dropped. A
        /// quoted token loses its outer quotes and has doubled quotes made single, so a "b c"
        /// "d""e" gives a, b c and d"e.
        /// </summary>
        public static List<string> splitByBlank(string sinput)
        {
            string pattern = @"(?<=^(?:[^""]*""[^""]*"")*[^""]*) ";
            string[] tokens = System.Text.RegularExpressions.Regex.Split(sinput, pattern);
            List<string> lsReturn = new List<string>();
            foreach(string token in tokens)
            {
                string t1 = token.Trim();
                if(t1.Length > 0)
                {
                    if(t1.Length > 1 && t1.Substring(0, 1) == "\"" && t1.Substring(t1.Length-1, 1) == "\"")
                    {
                        t1 = t1.Substring(1, t1.Length-2);
                        t1 = t1.Replace("\"\"", "\"");
                    }
                    lsReturn.Add(t1);
                }
            }
            return lsReturn;
        }

        /// <summary>
        /// Produces the quoting splitByBlank reads: it wraps the text in double quotes and doubles
        /// each inner quote, so say "hi" becomes "say ""hi"""; null or empty text gives a bare pair
        /// of quotes.
        /// </summary>
        public static string doubleQuote(string sinput)
        {
            string sr;
            if(String.IsNullOrEmpty(sinput))
            {
                sr = "";
            }
            else
            {
                sr = sinput.Replace("\"", "\"\"");
            }
            return "\"" + sr + "\"";
        }

        /// <summary>
        /// Writes a fixed-width stamp with six fractional digits, so the seventh tick digit is
        /// dropped; SWStringToDateTime parses the same pattern.
        /// </summary>
        public static string DateTimeToSWString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-ddTHH:mm:ss.ffffff");
        }

        /// <summary>
        /// Parses exactly the DateTimeToSWString pattern with the invariant culture; anything else,
        /// including text with fewer fractional digits, yields defaultdt.
        /// </summary>
        public static DateTime SWStringToDateTime(string datetimestring, DateTime defaultdt)
        {
            DateTime dtReturn = defaultdt;
            if(!DateTime.TryParseExact(datetimestring 
                ,"yyyy-MM-ddTHH:mm:ss.ffffff"
                , CultureInfo.InvariantCulture
                , DateTimeStyles.None
                , out dtReturn))
            {
                // TryParseExact sets its out argument to MinValue on failure, so the default has
                // to be assigned again.
                dtReturn = defaultdt;
            }
            return(dtReturn);
        }

        /// <summary>
        /// Flag values combine with |; AllowLastWordToGoOverMaxLength takes effect only together
        /// with FinishWord.
        /// </summary>
        [Flags]
        public enum TruncateOptions
        {
            None = 0,
            FinishWord = 1,
            AllowLastWordToGoOverMaxLength = 2,
            IncludeEllipsis = 4,
        }

        public static string TruncateString(string valueToTruncate, int maxLength)
        {
            return TruncateString(valueToTruncate, maxLength, TruncateOptions.None);
        }

        /// <summary>
        /// Shortens text to maxLength, optionally ending on a word boundary. With maxLength 12,
        /// "the quick brown fox" becomes "the quick br" by default. FinishWord gives "the quick",
        /// cut at the last space at or before index 12. Adding AllowLastWordToGoOverMaxLength gives
        /// "the quick brown", cut at the first space at or after index 12. With no space to cut at,
        /// FinishWord keeps the whole string.
        /// </summary>
        public static string TruncateString(string valueToTruncate, int maxLength, TruncateOptions options)
        {
            // if string is null return an empty string
            if (valueToTruncate == null)
                return "";

            // if the string length is less than or equals to the max length, do nothing
            if (valueToTruncate.Length <= maxLength)
                return valueToTruncate;

            var includeEllipsis = (options & TruncateOptions.IncludeEllipsis) == TruncateOptions.IncludeEllipsis;
            var finishWord = (options & TruncateOptions.FinishWord) == TruncateOptions.FinishWord;
            var exceedMaxLength = (options & TruncateOptions.AllowLastWordToGoOverMaxLength) == TruncateOptions.AllowLastWordToGoOverMaxLength;

            string valueAsString = valueToTruncate;

            // take in to account the elipsis inclusion
            if (includeEllipsis)
                maxLength--;

            // get the last space index
            var lastSpacePosition = valueAsString.LastIndexOf(" ", maxLength, System.StringComparison.CurrentCultureIgnoreCase);

            // if we aren't worried about finishing the last word then just do a normal string truncation
            if (!finishWord)
            {
                valueAsString = valueAsString.Remove(maxLength);
            }
            else
            {
                if (exceedMaxLength)
                {
                    // find the index of the first space after the max length
                    var firstSpaceAfterMaxLength = valueAsString.IndexOf(" ", maxLength, System.StringComparison.CurrentCultureIgnoreCase);

                    // if none was found, then we cannot strip anything, so do nothing
                    if (firstSpaceAfterMaxLength != -1)
                        valueAsString = valueAsString.Remove(firstSpaceAfterMaxLength);
                }
                else
                {
                    // if the space is -1 then there are no spaces, so just take the original string
                    valueAsString = lastSpacePosition == -1 ? valueAsString : valueAsString.Remove(lastSpacePosition);
                }
            }

            // append the ellipsis only if something was cut off
            if (includeEllipsis && valueAsString.Length < valueToTruncate.Length)
                valueAsString += "&hellip;";

            // With IncludeEllipsis the result ends in the HTML entity &hellip;, eight raw
            // characters that render as one glyph, against the single position reserved earlier.
            return valueAsString;
        }

        // cuts off the milliseconds in a DateTime, as this is especially not reliable between databases
        public static DateTime truncateMilliseconds(DateTime dt)
        {
            // Subtracts the ticks past the whole second and keeps dt.Kind, so a UTC or local mark
            // survives; 12:00:01.750 becomes 12:00:01.000, and sub-millisecond ticks go too.
            return new DateTime(dt.Ticks - (dt.Ticks % TimeSpan.TicksPerSecond), dt.Kind);
        }

        /// <summary>
        /// Replaces each character above 255, outside the Latin-1 range, with '?', so "a€b" becomes
        /// "a?b". The first scan returns the input unchanged when there is no such character. A
        /// character outside the Basic Multilingual Plane is two UTF-16 units and becomes "??".
        /// </summary>
        public static string removeUnicodeChars(string s)
        {
            string sReturn = "";
            bool bHasUnicode = false;
            for(int i = 0; i < s.Length; i++)
            {
                if(s[i] > 255)
                {
                    bHasUnicode = true;
                    break;
                }
            }
            if(bHasUnicode)
            {
                for(int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    if(c > 255)
                    {
                        sReturn = sReturn + "?";
                    }
                    else
                    {
                        sReturn = sReturn + c;
                    }
                }
            }
            else
            {
                sReturn = s;
            }
            return sReturn;
        }

        /// <summary>
        /// Reads four hex digits per character as one UTF-16 code unit, so "00410042" gives "AB"; a
        /// trailing group shorter than four digits is ignored, and a group that is not hex throws
        /// FormatException.
        /// </summary>
        public static string Hex4StringToString(string hexstring)
        {            
            string sReturn = "";
            for(int i = 0; i < hexstring.Length-3; i += 4)
            {
                char c = (char)Convert.ToInt32("0x" + hexstring.Substring(i, 4), 16);
                sReturn += c;
            }
            return(sReturn);                
        }
      
        /// <summary>
        /// Inverse of Hex4StringToString: each UTF-16 unit becomes four upper-case hex digits, so
        /// "AB" gives "00410042" and the output is always four times the input length.
        /// </summary>
        public static string StringToHex4String(string inputstring)
        {
            StringBuilder sb = new StringBuilder();
            string s1 = inputstring;
            foreach (char c in s1)
            {
                sb.Append(((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

       /// <summary>
       /// Creates an element named sName, optionally with one attribute and inner text, appends it
       /// under xmlNode and returns the appended node. An empty sPropertyName skips the attribute
       /// and an empty sValue leaves no text. A null document or parent throws ApplicationException
       /// naming all four values.
       /// </summary>
       public static XmlNode AddXMLProperty(XmlDocument xmlDoc, XmlNode xmlNode, string sName, string sValue, string sPropertyName, string sPropertyValue) 
       {
         XmlNode retNode = null;

         if (xmlDoc != null) 
         {
            if (xmlNode != null) 
            {
               // alle werte sind vorhanden, dann new xml
             XmlElement xmlElement = xmlDoc.CreateElement(sName);
               if(sPropertyName != "") {
               XmlAttribute xmlAttribute = xmlDoc.CreateAttribute(sPropertyName);
               xmlAttribute.Value = sPropertyValue;
               xmlElement.Attributes.Append(xmlAttribute);
             }
               if(sValue != "") {
               xmlElement.InnerText = sValue;
             }
                retNode = xmlNode.AppendChild(xmlElement);             
            } 
            else 
            {
               throw new ApplicationException("xmlNode is null in AddXMLProperty sName= " + sName + " sValue=" + sValue + " sPropertyName=" + sPropertyName + " sPropertyValue=" + sPropertyValue);
           }
         }
         else
         {
            throw new ApplicationException("xmlDoc is null in AddXMLProperty sName= " + sName + " sValue=" + sValue + " sPropertyName=" + sPropertyName + " sPropertyValue=" + sPropertyValue);
          }
       return retNode;
        }

        /// <summary>
        /// Appends a child element with the given text and, unlike AddXMLProperty, checks no
        /// argument, so a null document or parent throws NullReferenceException.
        /// </summary>
        public static void AddXMLNode(XmlDocument xmlDoc, XmlNode xmlParentNode, string sNodeName, string sNodeValue)
        {
          XmlElement el = xmlDoc.CreateElement(sNodeName);
            el.InnerText = sNodeValue;
            xmlParentNode.AppendChild(el);        
        }

        public static void addXmlAttribute(XmlNode node, string attributeName, string attributeValue)
        {

        }

        /// <summary>
        /// sNodename is an XPath expression evaluated relative to parent, and only the first match
        /// is read. Its InnerText, which includes the text of all descendants, is returned, or
        /// sDefault when nothing matches.
        /// </summary>
        public static string ReadXMLNode(XmlNode parent, string sNodename, string sDefault) 
        {
          string returnValue = sDefault;
          XmlNode node = parent.SelectSingleNode(sNodename);
            if (node != null) {
            returnValue = node.InnerText;
           }
       return returnValue;
        }
        
        /// <summary>
        /// Returns the attribute's value, or defaultVal when the node is null or lacks the
        /// attribute; an attribute with an empty value returns empty, not the default.
        /// </summary>
        public static string readXmlAttribute(XmlNode node, string attributeName, string defaultVal) 
        {
          string returnValue = defaultVal;
          if(node != null)
          {
              XmlAttribute attr = node.Attributes[attributeName];
              if (attr != null) 
              {
              returnValue = attr.Value;
              }
          }
          return returnValue;
        }

        /// <summary>
        /// Changes an attribute only if it already exists and reports whether it did; a missing
        /// attribute is not created, and false is returned.
        /// </summary>
        public static bool setXmlAttribute(XmlNode node, string attributeName, string val) 
        {
          bool brc = false;
          if(node != null)
          {
              XmlAttribute attr = node.Attributes[attributeName];
              if (attr != null) 
              {
                  attr.Value = val;
                  brc = true;
              }
          }
          return brc;
        }

    /// <summary>
    /// Copies the files of sourceDirName into destDirName, creating that folder if needed, and with
    /// copySubDirs recurses into each subfolder. Any exception, such as a missing source or an
    /// existing target file while overwrite is false, is logged and gives false; files copied
    /// before the failure remain.
    /// </summary>
    public static bool DirectoryCopy(string sourceDirName, string destDirName
        , bool copySubDirs, bool overwrite)
    {
        bool brc = false;
        try
        {
            DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDirName);
            // GetDirectories runs before the Exists check, so a missing source already throws
            // here; either way the catch returns false.
            DirectoryInfo[] dirs = sourceDirInfo.GetDirectories();
            if(!sourceDirInfo.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // If the destination directory doesn't exist, create it. 
            if(!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = sourceDirInfo.GetFiles();
            foreach(FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, overwrite);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if(copySubDirs)
            {
                foreach(DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // A failed subfolder ends the copy at once; the nested call has already logged
                    // its own error.
                    if(!DirectoryCopy(subdir.FullName, temppath, copySubDirs, overwrite))
                    {
                        return false;
                    }
                }
            }
            brc = true;
        }
        catch(Exception e)
        {
            log.Error("DirectoryCopy " + sourceDirName + " to " + destDirName + " failed.", e);
            brc = false;
        }
        return brc;
    }

    /// <summary>
    /// Deletes the files directly in sourceDirName and, with delSubDirs, each subfolder
    /// recursively, where each nested call also removes its own folder. Unless keepBaseFolder is
    /// set, the folder is removed with Delete(true), which is recursive, so subfolders then go even
    /// when delSubDirs is false. Errors are logged and give false, and whatever was already deleted
    /// stays deleted.
    /// </summary>
    public static bool DirectoryDelete(string sourceDirName, bool delSubDirs, bool keepBaseFolder)
    {
        bool brc = false;
        try
        {
            DirectoryInfo sourceDirInfo = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = sourceDirInfo.GetDirectories();
            if(!sourceDirInfo.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }
            // Delete the files in the directory.
            FileInfo[] files = sourceDirInfo.GetFiles();
            foreach(FileInfo file in files)
            {
                file.Delete();
            }

            // If deleting subdirectories, delete them and their contents. 
            if(delSubDirs)
            {
                foreach(DirectoryInfo subdir in dirs)
                {
                    if(!DirectoryDelete(subdir.FullName, delSubDirs, false))
                    {
                        return false;
                    }
                }
            }
            if(!keepBaseFolder)
            {
                sourceDirInfo.Delete(true);
            }
            brc = true;

        }
        catch(Exception e)
        {
            log.Error("DirectoryDelete " + sourceDirName + " failed.", e);
            brc = false;
        }
        return brc;
    }

    /// <summary>
    /// Passes the address to Process.Start. A Win32Exception counts as failure only with error code
    /// -2147467259; any other Win32Exception is caught and the method still returns true. Other
    /// exceptions log and return false.
    /// </summary>
    public static bool openURL(string theURL)
    {
        bool brc = true;
        try
        {
            Process.Start(theURL);
        }
        catch(Win32Exception e)
        {
            if(e.ErrorCode == -2147467259)
            {
                log.Error("opening URL '" + theURL + "' failed.", e);
                brc = false;
            }
        }
        catch(Exception e)
        {
            log.Error("opening URL '" + theURL + "' failed.", e);
            brc = false;
        }
        return brc;
    }

    /// <summary>
    /// Starts the command without a shell or window and collects its output and error text. Exit
    /// code 0 logs the output at debug level and returns true. Any other code logs the error text
    /// and returns false, as does an exception such as a missing executable.
    /// </summary>
    public static bool RunCommand(string sCommand, string sParameters)
    {
        bool bRC = false;
        try
        {
            log.Debug("executing command: " + sCommand + " " + sParameters);

            Process process = Process.Start(
                new ProcessStartInfo(sCommand) 
                { 
                    UseShellExecute = false, 
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true, 
                    CreateNoWindow = true,  
                    Arguments = sParameters 
                } 
            );
            // Closing standard input at once means a command that reads input sees end of stream
            // instead of waiting.
            process.StandardInput.Close();
            // read both streams while the command runs, else it blocks on a full pipe
            System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            int iReturnCode = process.ExitCode;         

            if(iReturnCode == 0)
            {
                try
                {                       
                    // Result rethrows a read failure wrapped in AggregateException, and the catch
                    // turns that into an "Output: None" line.
                    log.Debug("Output: " + output.Result);
                }
                catch
                {
                    log.Debug("Output: None");
                }
                bRC = true;
            }
            else
            {
                bRC = false;
                log.Error("Error " + iReturnCode + " while executing command: " + sCommand + " " + sParameters);
                log.Error(error.Result);
            }
        }
        catch(Exception e)
        {
            log.Error("Exception while executing command: " + sCommand , e);
            bRC = false;
        }

        return bRC;
    }

    /// <summary>
    /// Same start and stream handling as RunCommand, but returns standard output on exit code 0; a
    /// non-zero exit or an exception returns an empty string, with the error text or exception
    /// logged.
    /// </summary>
    public static string RunCommandAndGetOutput(string sCommand, string sParameters)
    {
        string sRC = "";
        try
        {
           log.Debug("executing command: " + sCommand + " " + sParameters);

            Process process = Process.Start(
                new ProcessStartInfo(sCommand) 
                { 
                    UseShellExecute = false, 
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true, 
                    CreateNoWindow = true,  
                    Arguments = sParameters 
                } 
            );
            process.StandardInput.Close();
            // read both streams while the command runs, else it blocks on a full pipe
            System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
            System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
            process.WaitForExit();
            int iReturnCode = process.ExitCode;         

            if(iReturnCode == 0)
            {
                try
                {                       
                    sRC = output.Result;
                }
                catch
                {
                    sRC = "";
                }
            }
            else
            {
                log.Error("Error " + iReturnCode + " while executing command: " + sCommand + " " + sParameters);
                log.Error(error.Result);
            }
        }
        catch(Exception e)
        {
            log.Error("Exception while executing command: " + sCommand , e);
            sRC = "";
        }

        return sRC;
    }

    /// <summary>
    /// Runs a batch file through cmd.exe /c, in dir when one is given, and returns its exit code
    /// after logging both output streams. Standard error is read asynchronously while standard
    /// output is read on this thread, so neither pipe can fill and stall the batch. Exceptions from
    /// starting the process are not caught and reach the caller.
    /// </summary>
    public static int RunBatchInDir(string batchfile, string dir) 
    {
        int returnCode = -1;
        ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/c " + batchfile);
        startInfo.CreateNoWindow = true;
        startInfo.UseShellExecute = false;
        if (!String.IsNullOrEmpty(dir)) 
        {
            startInfo.WorkingDirectory = dir;
        }
        startInfo.RedirectStandardError = true;
        startInfo.RedirectStandardOutput = true;

        Process p = System.Diagnostics.Process.Start(startInfo);
        System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
        String sOut = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        String sError = error.Result;

        returnCode = p.ExitCode;
        log.Debug("Running batch " + batchfile + " returns " + returnCode + " output: " + sOut + " error: " + sError);

        p.Close();
        return(returnCode);        
    }

    /// <summary>
    /// Sends a GET request and returns the whole response body with surrounding white space
    /// trimmed. Any exception, including the WebException raised for HTTP error status codes, is
    /// logged and gives an empty string.
    /// </summary>
    public static string HttpGet(string URI)
    {
        string sResponse = "";
        try
        {
            WebRequest req = WebRequest.Create(URI);
            using (WebResponse resp = req.GetResponse())
            using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
            {
                sResponse = sr.ReadToEnd().Trim();
            }
        }
        catch(Exception e)
        {
            log.Error("Error calling httpGet", e);
            sResponse = "";
        }
        return(sResponse);
    }

    /// <summary>
    /// Replaces each occurrence of oldValue under the given comparison, so "aAb" with "a" to "x"
    /// under OrdinalIgnoreCase gives "xxb". The search resumes after each match, so inserted text
    /// is never searched again.
    /// </summary>
    public static string ReplaceString(string str, string oldValue, string newValue, StringComparison comparison)
    {
        StringBuilder sb = new StringBuilder();

        int previousIndex = 0;
        int index = str.IndexOf(oldValue, comparison);
        while (index != -1)
        {
            sb.Append(str.Substring(previousIndex, index - previousIndex));
            sb.Append(newValue);
            index += oldValue.Length;

            previousIndex = index;
            index = str.IndexOf(oldValue, index, comparison);
        }
        sb.Append(str.Substring(previousIndex));

        return sb.ToString();
    }    

    /// <summary>
    /// Treats mapping as alternating search and result tokens split by splitByBlank, so quoted
    /// tokens may hold spaces: for a 1 "b c" 2, searching "b c" returns "2". Only tokens at even
    /// positions are compared, trimmed and ignoring case by default, and the token after the first
    /// match is returned. No match, a match on the last token, or an empty searchvalue returns
    /// defaultvalue.
    /// </summary>
    public static string getMappingFor(string mapping, string searchvalue, string defaultvalue, 
        bool isCaseSensitive = false) 
    {
        string sReturn = defaultvalue;
        try
        {
            if(string.IsNullOrEmpty(searchvalue))
            {
                // Throwing here routes the empty search value through the catch, which logs it and
                // leaves defaultvalue as the result.
                throw new Exception("value to search for is empty");
            }
            List<string> lsTokens = SWUtil.splitByBlank(mapping);
            // isSearchValue flips after every token, so a result token is never taken as a key
            // even when it equals searchvalue.
            bool isSearchValue = true;
            bool found = false;
            foreach(string token in lsTokens)
            {
                if(found)
                {
                    sReturn = token;
                    break;
                }
                if(isSearchValue)
                {
                    if(isCaseSensitive)
                    {
                        if(searchvalue.Trim() == token.Trim()) 
                        {
                            found = true;
                        }
                    }
                    else
                    {
                        if(searchvalue.Trim().ToLower() == token.Trim().ToLower()) 
                        {
                            found = true;
                        }
                    }
                }
                isSearchValue = !isSearchValue;
            }
        }
        catch(Exception e)
        {
            log.Error("Error getting mapping for " + searchvalue, e);
        }
        return sReturn;
    }

    /// <summary>
    /// Returns the MD5 digest as BitConverter text: 16 bytes as upper-case hex pairs joined by
    /// hyphens, 47 characters in all; null or empty text returns an empty string. The bytes come
    /// from Encoding.Default, so text outside ASCII can hash differently on machines with another
    /// default encoding.
    /// </summary>
    public static string GetMD5Hash(string TextToHash)
    {
        //Check wether data was passed
        if ((TextToHash == null) || (TextToHash.Length == 0))
        {
            return string.Empty;
        }

        //Calculate MD5 hash. This requires that the string is splitted into a byte[].
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] textToHash = Encoding.Default.GetBytes(TextToHash);
        
        //And the hash computed from the byte[] is returned.
        return BitConverter.ToString(md5.ComputeHash(textToHash));
    }
   }
}
