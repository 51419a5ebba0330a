/*
 * Decrypts RSA ciphertext with a private key supplied as either XML or PEM text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Quant.Core.Security
{
	public static class SecurityHelper
	{
		/// <summary>
		/// RSA解密（PKCS#1 v1.5）：cipherBase64 为密文的Base64，privateKey 为PEM或XML格式的私钥；失败时记日志并返回空串
		/// </summary>
		public static string RSADecrypt(string cipherBase64, string privateKey)
		{
			try
			{
				using (var rsa = RSA.Create())
				{
					// Leading whitespace is ignored; a key starting with '<' is read as .NET XML,
					// and anything else as PEM.
					if (privateKey.TrimStart().StartsWith("<"))
					{
						rsa.FromXmlString(privateKey);
					}
					else
					{
						rsa.ImportFromPem(privateKey);
					}
					// The plaintext bytes are decoded as UTF-8; a null key or bad Base64 also ends
					// up in the catch.
					return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipherBase64), RSAEncryptionPadding.Pkcs1));
				}
			}
			catch (Exception ex)
			{
				LogHelper.Error("RSA解密失败", ex);
				return string.Empty;
			}
		}
	}
}
