using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Encrypts the key exchange for the server's public key. The key is PEM text
/// ("-----BEGIN PUBLIC KEY-----", SubjectPublicKeyInfo) and the padding is OAEP with SHA-1;
/// the result is base 64. A 2048-bit key takes up to 214 bytes, enough for the exchange.
/// </summary>
public static class RSAWrapper
{
	public static string EncryptString(string plainText, string publicKey)
	{
		try
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportFromPem(publicKey);
				byte[] encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(plainText), RSAEncryptionPadding.OaepSHA1);
				return Convert.ToBase64String(encrypted);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("RSACryptor exception: " + ex.Message + ' ' + ex.StackTrace);
			return null;
		}
	}
}
