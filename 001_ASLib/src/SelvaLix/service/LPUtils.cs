using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using log4net;
using CaltaLia.NET;

namespace SelvaLix.service
{
    /// <summary>
    /// Helpers of the web service protocol: log output, dates and versions, instcode types, XML and
    /// the symmetric coding of the ASReq protocol.
    /// </summary>
    public static partial class LPUtils
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Random random = new Random();

        /// <summary>
        /// Instcode types that only describe the local machine (computer name, local IP address, localhost name).
        /// </summary>
        private static readonly int[] localInstcodeTypes = { 3, 4, 5 };

        #region Logging

        /// <summary>
        /// prefix of a log line for the request with the given id
        /// </summary>
        public static string outputID(string reqID)
        {
            return string.IsNullOrEmpty(reqID) ? string.Empty : "[" + reqID + "] ";
        }

        #endregion

        #region Dates and Versions

        /// <summary>
        /// true, if the date is not set (MinValue or an 'empty' date before 1900)
        /// </summary>
        public static bool isDateNotSet(DateTime dt)
        {
            return dt.Year < 1900;
        }

        /// <summary>
        /// true, if a max. version is set and the current version is higher than it.
        /// Versions are compared part by part (e.g. 6.10 > 6.9), parts that are no numbers as text.
        /// </summary>
        public static bool IsVersionOutdated(string maxVersion, string currentVersion)
        {
            if (string.IsNullOrEmpty(maxVersion) || string.IsNullOrEmpty(maxVersion.Trim()) || string.IsNullOrEmpty(currentVersion))
            {
                return false;
            }

            string[] maxParts = maxVersion.Trim().Split('.');
            string[] curParts = currentVersion.Trim().Split('.');
            for (int i = 0; i < Math.Max(maxParts.Length, curParts.Length); i++)
            {
                string maxPart = i < maxParts.Length ? maxParts[i].Trim() : "0";
                string curPart = i < curParts.Length ? curParts[i].Trim() : "0";
                int cmp;
                if (SWUtil.isStringAnInteger(maxPart) && SWUtil.isStringAnInteger(curPart))
                {
                    cmp = SWUtil.strToIntDef(curPart, 0).CompareTo(SWUtil.strToIntDef(maxPart, 0));
                }
                else
                {
                    cmp = string.Compare(curPart, maxPart, StringComparison.OrdinalIgnoreCase);
                }
                if (cmp != 0)
                {
                    return cmp > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Created of a row, read from the database of the service (connection string AS3, as ASConfiguration.ConnectionString)
        /// </summary>
        public static DateTime? getCreatedFromTable(string table, string idField, int id)
        {
            return getDateFromTable(table, idField, id, "Created");
        }

        /// <summary>
        /// Modified of a row, read from the database of the service (connection string AS3, as ASConfiguration.ConnectionString)
        /// </summary>
        public static DateTime? getModifiedFromTable(string table, string idField, int id)
        {
            return getDateFromTable(table, idField, id, "Modified");
        }

        private static DateTime? getDateFromTable(string table, string idField, int id, string field)
        {
            DateTime? result = null;
            try
            {
                DateTime dt = SWUtilMySql.getDateTimeByQuery(SWUtil.getConnectionString("AS3", string.Empty),
                    string.Format("SELECT {0} FROM {1} WHERE {2} = {3};", field, table, idField, id), field, DateTime.MinValue);
                if (!isDateNotSet(dt))
                {
                    result = dt;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Reading {0} of {1} {2} failed", field, table, id), ex);
            }
            return result;
        }

        #endregion

        #region Instcodes

        /// <summary>
        /// true, if the instcode type only describes the local machine
        /// </summary>
        public static bool isInstcodeTypeLocal(int type)
        {
            return Array.IndexOf(localInstcodeTypes, type) >= 0;
        }

        #endregion

        #region XML

        public static void addSimpleXMLElement(string name, string value, XmlElement parent, XmlDocument doc)
        {
            SWUtil.AddXMLNode(doc, parent, name, value);
        }

        public static string getStringFromNode(XmlNode node, string child, string def)
        {
            return SWUtil.ReadXMLNode(node, child, def);
        }

        public static int getIntFromNode(XmlNode node, string child, int def)
        {
            return SWUtil.strToIntDef(SWUtil.ReadXMLNode(node, child, string.Empty).Trim(), def);
        }

        public static bool getBoolFromNode(XmlNode node, string child, bool def)
        {
            string val = SWUtil.ReadXMLNode(node, child, string.Empty);
            if (SWUtil.isStrYes(val))
            {
                return true;
            }
            if (SWUtil.isStrNo(val))
            {
                return false;
            }
            return def;
        }

        #endregion

        #region Coding of the ASReq protocol

        /*
         * The coding of the ASReq protocol: AES-256 (CBC) with a random IV in front, as Base64
         * (a text that can't be decoded, as with a wrong password, gives "").
         * The keys are derived from the project password (and for the 8-variants from the ticket time)
         * by SHA-256 over a text naming the variant. Mac and Win variants differ in their key names.
         */

        public static string getMacPw2(string projPw)
        {
            return derivePw("mac2", projPw);
        }

        public static string getMacPw3(string projPw)
        {
            return derivePw("mac3", projPw);
        }

        public static string getMacPw8(string projPw, DateTime ticketUtc)
        {
            return derivePw("mac8" + ticketUtc.ToString("yyyyMMddHHmmss"), projPw);
        }

        public static string getWinPw3(string projPw)
        {
            return derivePw("win3", projPw);
        }

        public static string getWinPw4(string projPw)
        {
            return derivePw("win4", projPw);
        }

        public static string getWinPw8(string projPw, DateTime ticketUtc)
        {
            return derivePw("win8" + ticketUtc.ToString("yyyyMMddHHmmss"), projPw);
        }

        public static string codeStringForMac(string text, string pw)
        {
            return codeString("mac", text, pw);
        }

        public static string decodeStringForMac(string text, string pw)
        {
            return decodeString("mac", text, pw);
        }

        public static string codeStringForWin(string text, string pw)
        {
            return codeString("win", text, pw);
        }

        public static string decodeStringForWin(string text, string pw)
        {
            return decodeString("win", text, pw);
        }

        /// <summary>
        /// random text of letters and digits with a length between minLen and maxLen
        /// </summary>
        public static string getRandomString(int minLen, int maxLen)
        {
            StringBuilder sb = new StringBuilder();
            lock (random)
            {
                int len = random.Next(minLen, maxLen + 1);
                for (int i = 0; i < len; i++)
                {
                    sb.Append(SWUtil.get09azAZChar(random.Next(62)));
                }
            }
            return sb.ToString();
        }

        private static string derivePw(string variant, string projPw)
        {
            if (string.IsNullOrEmpty(projPw))
            {
                return string.Empty;
            }
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(variant + "#" + projPw)));
            }
        }

        private static byte[] getKey(string variant, string pw)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(variant + "#" + pw));
            }
        }

        private static string codeString(string variant, string text, string pw)
        {
            string result = string.Empty;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = getKey(variant, pw);
                    aes.GenerateIV();
                    byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    using (ICryptoTransform enc = aes.CreateEncryptor())
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(aes.IV, 0, aes.IV.Length);
                        byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                        ms.Write(cipher, 0, cipher.Length);
                        result = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Coding a string for {0} failed", variant), ex);
            }
            return result;
        }

        private static string decodeString(string variant, string text, string pw)
        {
            string result = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    byte[] data = Convert.FromBase64String(text.Trim());
                    using (Aes aes = Aes.Create())
                    {
                        aes.Key = getKey(variant, pw);
                        byte[] iv = new byte[16];
                        Array.Copy(data, 0, iv, 0, 16);
                        aes.IV = iv;
                        using (ICryptoTransform dec = aes.CreateDecryptor())
                        {
                            result = Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 16, data.Length - 16));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug(string.Format("Decoding a string for {0} failed: {1}", variant, ex.Message));
                result = string.Empty;
            }
            return result;
        }

        #endregion
    }
}
