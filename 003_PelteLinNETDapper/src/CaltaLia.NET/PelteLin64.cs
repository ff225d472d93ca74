using System;
using System.Text;

namespace CaltaLia.NET
{
    /// <summary>
    /// Base64 transport coding of licence data.
    /// </summary>
    public static class PelteLin64
    {
        public static string encode64(string data)
        {
            // Null is treated as an empty string, so the result is "" rather than an exception.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        public static string decode64(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data ?? string.Empty));
        }

        /// <summary>
        /// Encrypts the data with the key (bytewise XOR, the key repeated) and returns it as Base64.
        /// </summary>
        public static string encryptBase64(string data, string key)
        {
            return Convert.ToBase64String(xorWithKey(Encoding.UTF8.GetBytes(data ?? string.Empty), key));
        }

        /// <summary>
        /// Reverse of encryptBase64.
        /// </summary>
        public static string decryptBase64(string data, string key)
        {
            return Encoding.UTF8.GetString(xorWithKey(Convert.FromBase64String(data ?? string.Empty), key));
        }

        private static byte[] xorWithKey(byte[] bytes, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            // Byte i uses key byte i mod key length, e.g. with a 5-byte key, byte 7 uses key byte
            // 2. An empty key leaves the bytes unchanged.
            for (int i = 0; i < bytes.Length && keyBytes.Length > 0; i++)
            {
                bytes[i] ^= keyBytes[i % keyBytes.Length];
            }
            // The array is changed in place. Applying the same key twice restores it, which
            // decryptBase64 relies on.
            return bytes;
        }
    }
}
