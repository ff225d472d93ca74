/*
 * Static string helpers for the web front end. They trim input and strip quotes, turn a bool into
 * 1 or 0 for SQL text, map request result codes to readable text, pull an id out of a "name (id)"
 * label, build a semicolon-separated instcode row and percent-escape a string. The methods share
 * no state; the logger is used only by InstCodeString.
 */
using System;
using log4net;
using System.Reflection;
using SelvaLix.service;


namespace SelvaLix.Impl
{
    public class WebFrontendHelper
    {
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Trims the value and removes every single quote, e.g. " O'Brien " becomes "OBrien". A
        /// null argument throws at Trim.
        /// </summary>
        public static string ValidateString(string val)
        {
            val = val.Trim();
            if (val.IndexOf("'") != -1)
            {
                val = val.Replace("'", String.Empty);
            }
            return val;
        }

        public static int BoolToSQL(bool val)
        {
            if (val)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// result is the code as text; 3018 has three texts, chosen by requesttype (2, 4, anything
        /// else). Any code not listed comes back unchanged, e.g. "3021" stays "3021", and null
        /// falls to the default and returns null.
        /// </summary>
        public static string GetRequestResultString(string result, int requesttype)
        {
            string output = "";
            switch (result) 
            {
                case "0":
                        output = "no error";
                    break;
                case "3002":
                        output = "load config failed";
                    break;
                case "3003":
                        output = "unsufficient data";
                    break;
                case "3004":
                        output = "unknown instcode type";
                    break;
                case "3005":
                        output = "no projects";
                    break;
                case "3006":
                        output = "bad input";
                    break;
                case "3007":
                        output = "unknown repuest type";
                    break;
                case "3008":
                        output = "store error";
                    break;
                case "3009":
                        output = "database error";
                    break;
                case "3010":
                        output = "key already used";
                    break;
                case "3011":
                        output = "unknown project";
                    break;
                case "3012":
                        output = "bad ALG output";
                    break;
                case "3013":
                        output = "ALG failed";
                    break;
                case "3014":
                        output = "security error";
                    break;
                case "3015":
                        output = "key doesn´t exist";
                    break;
                case "3016":
                        output = "load output failed";
                    break;
                case "3017":
                        output = "no output";
                    break;
                case "3018":
                        switch (requesttype)
                        {
                            case 2:
                                output = "module is locked";
                                break;
                            case 4:
                                output = "licence is locked";
                                break;
                            default:
                                output = "activation key is locked";
                                break;
                        }
                    break;
                case "3020":
                        output = "filterd by blacklist";
                    break;
                case "3030":
                        output = "deactivation not possible";
                    break;
                case "3998":
                        output = "unhandled error (check log file)";
                    break;
                case "3999":
                        output = "unknown error (check log file)";
                    break;
                default: 
                    output = result;
                    break;
            }

            return output;
        }


        /// <summary>
        /// Returns the text between the first " (" and the last character, assuming the label ends
        /// in ")". Example: for "Editor (MOD7)", " (" is at index 6, so the start is 8 and the
        /// length 13 - 6 - 3 = 4, giving "MOD7". A label without " (" is returned unchanged.
        /// </summary>
        public static string AcquireModuleID(string modid_name)
        {
            if (modid_name.IndexOf(" (") != -1)
            {
                return modid_name.Substring(
                    modid_name.IndexOf(" (") + 2,
                    modid_name.Length - modid_name.IndexOf(" (") - 3);
            }
            return modid_name;
        }


        /// <summary>
        /// Produces NumberOfInstCodes fields, each closed by ';', with instcode in the 1-based
        /// field given by type. Example: 4 fields, type "2" and instcode "X" give ";X;;;". A type
        /// outside that range gives only semicolons. A non-numeric type throws before the loop, is
        /// logged, and returns an empty string.
        /// </summary>
        public static string InstCodeString(string instcode, string type)
        {
            string output = "";

            try
            {
                int target = Convert.ToInt32(type, 10);
                for (int position = 1; position <= ASConfiguration.NumberOfInstCodes; position++)
                {
                    if (position == target)
                    {
                        output += instcode + ";";
                    }
                    else
                    {
                        output += ";";
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("InstCodeString failed with: ", ex);
            }
            return output;
        }


        /// <summary>
        /// '%' is replaced first so the '%' signs added by later replacements are not escaped
        /// again. Example: "a b%" becomes "a%20b%25", where escaping '%' last would give
        /// "a%2520b%25". German umlauts and ß become single-byte ISO-8859-1 codes, not UTF-8
        /// sequences, and unlisted characters pass through.
        /// </summary>
        public static string NormalizeString2URL(string value)
        {
            value = value.Replace("%", "%25");
            value = value.Replace("\n", "%0A");
            value = value.Replace("\r", "%0D");
            value = value.Replace(" ", "%20");
            value = value.Replace("!", "%21");
            value = value.Replace("#", "%23");
            value = value.Replace("*", "%2A");
            value = value.Replace("/", "%2F");
            value = value.Replace("<", "%3C");
            value = value.Replace(">", "%3E");
            value = value.Replace("?", "%3F");
            value = value.Replace("ä", "%E4");
            value = value.Replace("Ä", "%C4");
            value = value.Replace("ü", "%FC");
            value = value.Replace("Ü", "%DC");
            value = value.Replace("ö", "%F6");
            value = value.Replace("Ö", "%D6");
            value = value.Replace("ß", "%DF");
            return value;
        }
    }
}
