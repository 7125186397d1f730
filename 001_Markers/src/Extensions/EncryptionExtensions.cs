/*
 * Encrypts and decrypts strings with a passphrase. Both methods derive the same 32-byte key and
 * 16-byte IV from the password and a fixed salt with Rfc2898DeriveBytes, then run Rijndael in CBC
 * mode through a CryptoStream and pass the ciphertext as Base64. Decrypt reverses Encrypt only
 * when given the same password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Markers.Extensions
{
	/// <summary>
	/// Extenstion fro encrypt/decrypt string
	/// </summary>
	public static class EncryptionExtensions
	{
		/// <summary>
		/// Encrypt method
		/// </summary>
		/// <param name="secret">secret string</param>
		/// <param name="password">pass phrase</param>
		/// <returns>Encrypted string</returns>
		public static string Encrypt(this string secret, string password)
		{
			byte[] data = Encoding.UTF8.GetBytes(secret);

			var key = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("<salt-placeholder>"));
			var ms = new MemoryStream();
			var alg = Rijndael.Create();
			alg.Mode = CipherMode.CBC;
			// The key and IV are read in this order from one derivation stream, so the IV is the
			// next 16 bytes after the key, and Decrypt must read them in the same order.
			alg.Key = key.GetBytes(32);
			alg.IV = key.GetBytes(16);
			var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
			cs.Write(data, 0, data.Length);
			// Closing flushes the last padded block before ToArray. With the default PKCS7
			// padding, a 5-byte secret becomes 16 cipher bytes, or 24 Base64 characters.
			cs.Close();
			string result = Convert.ToBase64String(ms.ToArray());

			return result;
		}

		/// <summary>
		/// Decrypt method
		/// </summary>
		/// <param name="secret">Secret string</param>
		/// <param name="password">pass phrase</param>
		/// <returns>Decrypted string</returns>
		public static string Decrypt(this string secret, string password)
		{
			try
			{
				byte[] data = Convert.FromBase64String(secret);

				var key = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("<salt-placeholder>"));
				var ms = new MemoryStream();
				var alg = Rijndael.Create();
				alg.Mode = CipherMode.CBC;
				alg.Key = key.GetBytes(32);
				alg.IV = key.GetBytes(16);
				var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
				cs.Write(data, 0, data.Length);
				cs.Close();
				string result = Encoding.UTF8.GetString(ms.ToArray());
				return result;
			}
			catch (Exception)
			{
				// Bad Base64, or a wrong password that fails the padding check, ends here as an
				// empty string.
				return "";
			}
		}
	}
}
