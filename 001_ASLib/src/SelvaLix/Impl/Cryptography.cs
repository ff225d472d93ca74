/*
 * Encrypts and decrypts strings with a key and IV derived from a password. Text becomes UTF-16
 * bytes, is run through Rijndael via a CryptoStream and is carried as Base64. Decryption reverses
 * each step with the same derivation.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace SelvaLix.Impl
{
	public class Cryptography
	{
		private static byte[] EncryptString(byte[] clearText, byte[] Key, 
			byte[] IV)
		{
		   MemoryStream ms = new MemoryStream();
		   Rijndael alg = Rijndael.Create();
		   alg.Key = Key;
		   alg.IV = IV;
		   CryptoStream cs = new CryptoStream(ms, 
		   alg.CreateEncryptor(), CryptoStreamMode.Write);
		   cs.Write(clearText, 0, clearText.Length);
		   // Closing the CryptoStream writes the final padded block into ms, so reading ms before
		   // this would lose it. ToArray still works on the closed MemoryStream.
		   cs.Close();
		   return ms.ToArray();
		}

		public static string EncryptString(string clearText, string Password)
		{
		   byte[] clearBytes = 
		   System.Text.Encoding.Unicode.GetBytes(clearText);

		   // Both public methods pass the same password and salt, and both take the 32 key bytes
		   // before the 16 IV bytes, so decryption re-derives the exact pair. Changing that call
		   // order or the salt makes existing ciphertexts unreadable.
		   PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
		   new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
		   0x00, 0x00, 0x00, 0x00, 0x00, 0x00});

		   return Convert.ToBase64String(EncryptString(
			  clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
		}

		private static byte[] DecryptString(byte[] cipherData, byte[] Key, 
			byte[] IV)
		{
		   MemoryStream ms = new MemoryStream();
		   Rijndael alg = Rijndael.Create();
		   alg.Key = Key;
		   alg.IV = IV;
		   CryptoStream cs = new CryptoStream(ms, 
		   alg.CreateDecryptor(), CryptoStreamMode.Write);
		   cs.Write(cipherData, 0, cipherData.Length);
		   cs.Close();
		   return ms.ToArray();
		}

		public static string DecryptString(string cipherText, string Password)
		{
		   // Null or empty input returns an empty string rather than reaching the Base64 decoder.
		   if (string.IsNullOrEmpty(cipherText))
		   {
				return string.Empty;
		   }
		   else
		   {
			   byte[] cipherBytes = Convert.FromBase64String(cipherText);

			   PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
			   new byte[] {0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
			   0x00, 0x00, 0x00, 0x00, 0x00});

			   byte[] decryptedData = DecryptString(cipherBytes, 
				  pdb.GetBytes(32), pdb.GetBytes(16));

			   return System.Text.Encoding.Unicode.GetString(decryptedData);
		   }
		}

	}

}
