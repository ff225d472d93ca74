using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CaltaLia.NET
{
	/// <summary>
	/// Symmetric encryption of texts: Rijndael (CBC) with a key derived from a pass phrase and salt, Base64 text.
	/// (Scrambling of "Coded" fields is SWUtil.scrambleText/unscrambleText.)
	/// </summary>
	public static class SWsecurity
	{
		/// <summary>
		/// encrypts a text; initVector must have 16 ASCII characters, keySize is 128, 192 or 256
		/// </summary>
		public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// Null plainText throws here, before any key is derived.
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			using (RijndaelManaged symmetricKey = new RijndaelManaged())
			{
				symmetricKey.Mode = CipherMode.CBC;
				// The key is keySize/8 bytes and the IV is the ASCII bytes of initVector.
				// RijndaelManaged uses a 128-bit block by default, so CreateEncryptor throws
				// unless initVector gives exactly 16 bytes.
				using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(getKey(passPhrase, saltValue, hashAlgorithm, passwordIterations, keySize), Encoding.ASCII.GetBytes(initVector)))
				using (MemoryStream memoryStream = new MemoryStream())
				{
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
					{
						cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
						// Writes the last, padded block. The memory stream is read only after
						// this, so the output always ends with a whole block.
						cryptoStream.FlushFinalBlock();
					}
					return Convert.ToBase64String(memoryStream.ToArray());
				}
			}
		}

		/// <summary>
		/// decrypts a text of Encrypt with the same parameters
		/// </summary>
		public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// Text that is not Base64 throws FormatException here.
			byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
			using (RijndaelManaged symmetricKey = new RijndaelManaged())
			{
				symmetricKey.Mode = CipherMode.CBC;
				// Needs every parameter as given to Encrypt. A different key or IV gives a padding
				// error or wrong text.
				using (ICryptoTransform decryptor = symmetricKey.CreateDecryptor(getKey(passPhrase, saltValue, hashAlgorithm, passwordIterations, keySize), Encoding.ASCII.GetBytes(initVector)))
				using (MemoryStream memoryStream = new MemoryStream(cipherTextBytes))
				using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
				using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
				{
					return reader.ReadToEnd();
				}
			}
		}

		private static byte[] getKey(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, int keySize)
		{
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(saltValue), hashAlgorithm, passwordIterations);
			// The same inputs always give the same key bytes, e.g. keySize 256 gives 32 bytes and
			// 128 gives 16.
			return password.GetBytes(keySize / 8);
		}
	}
}
