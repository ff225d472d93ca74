/*
 * Extension methods that encrypt and decrypt strings with key material taken from the KEY
 * constant. Encrypt and Decrypt hand the whole constant to Cryptography. The EncryptString and
 * DecryptString overloads cut the salt and initialization vector out of KEY at fixed offsets, and
 * also the passphrase unless one is supplied, then pass them to SWsecurity.
 */
using CaltaLia.NET;

using SelvaLix.Impl;

namespace SelvaLix.Extensions
{
    public static class StringExtension
    {
        private const string KEY = "KEY_PLACEHOLDER_KEY_PLACEHOLDER_KEY_PLACEHOLDER_KEY_PLACEHOLDER_KEY_PLACEHOLDER_KEY_PLACEHOLDER_KEY_PLACEHOLDER_KEY_PLACEHOLDER_";

        public static string Encrypt(this string val)
        {
            return Cryptography.EncryptString(val, StringExtension.KEY);
        }

        public static string Decrypt(this string val)
        {
            return Cryptography.DecryptString(val, StringExtension.KEY);
        }

        public static string EncryptString(this string plainText)
        {
            // Each Decrypt counterpart slices KEY at the same offsets with the same hash mode,
            // iteration count and key size; changing any of them in one method alone makes
            // existing ciphertext undecryptable.
            string salt = KEY.Substring(56, 18);
            string initVector = KEY.Substring(97, 9);
            string hashMode = "SHA1";
            int iterationCount = 2;
            string passPhrase = KEY.Substring(11, 16);
            int keySize = 256;

            return SWsecurity.Encrypt(plainText, salt, initVector, hashMode, iterationCount, passPhrase, keySize);
        }

        public static string DecryptString(this string cipherText)
        {
            string salt = KEY.Substring(56, 18);
            string initVector = KEY.Substring(97, 9);
            string hashMode = "SHA1";
            int iterationCount = 2;
            string passPhrase = KEY.Substring(11, 16);
            int keySize = 256;

            return SWsecurity.Decrypt(cipherText, salt, initVector, hashMode, iterationCount, passPhrase, keySize);
        }

        public static string EncryptString(this string plainText, string passPhrase)
        {
            // In this overload the passphrase comes from the caller, and KEY supplies only the
            // salt and initialization vector, at offsets different from the parameterless
            // overload.
            string salt = KEY.Substring(25, 11);
            string hashMode = "SHA1";
            int iterationCount = 2;
            string initVector = KEY.Substring(74, 16);
            int keySize = 256;
            return SWsecurity.Encrypt(plainText, passPhrase, salt, hashMode, iterationCount, initVector, keySize);
        }

        public static string DecryptString(this string cipherText, string passPhrase)
        {
            string salt = KEY.Substring(25, 11);
            string hashMode = "SHA1";
            int iterationCount = 2;
            string initVector = KEY.Substring(74, 16);
            int keySize = 256;
            return SWsecurity.Decrypt(cipherText, passPhrase, salt, hashMode, iterationCount, initVector, keySize);
        }
    }
}
