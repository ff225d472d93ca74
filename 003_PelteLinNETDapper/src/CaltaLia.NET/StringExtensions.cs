using System.Security.Cryptography;
using System.Text;

namespace CaltaLia.NET
{
    public static class StringExtensions
    {
        /// <summary>
        /// Get a substring of the first N characters.
        /// </summary>
        public static string Left(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;

            // A negative length counts as its size, e.g. Left("abcdef", -2) gives "ab".
            maxLength = System.Math.Abs(maxLength);

            return (value.Length <= maxLength ? value : value.Substring(0, maxLength));
        }

        /// <summary>
        /// Get a substring of the last N characters.
        /// </summary>
        public static string Right(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;

            maxLength = System.Math.Abs(maxLength);

            // For example, Right("abcdef", 2) gives "ef", and a length of 10 returns the whole
            // text.
            return (value.Length <= maxLength ? value : value.Substring(value.Length - maxLength, maxLength));
        }

        /// <summary>
        /// Hash a string using MD5
        /// </summary>
        public static string MD5Hash(this string value)
        {
            // Null or empty text gives an empty string, not the hash of no bytes.
            if (string.IsNullOrEmpty(value)) return string.Empty;

            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            // The bytes depend on Encoding.Default, so the same text can hash differently on other
            // systems. The result is 16 uppercase hex pairs joined by hyphens.
            return System.BitConverter.ToString(x.ComputeHash(Encoding.Default.GetBytes(value)));
        }
    }
}
