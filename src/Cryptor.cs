using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts save files with AES (CBC, PKCS7) under a key derived from the given text (the player's
/// id, or none). An encrypted file is a 4-byte mark, a fresh 16-byte IV and the cipher text. With
/// save encryption turned off in the debug settings the data is written as it is, and files without
/// the mark are read back unchanged.
/// </summary>
public static class Cryptor
{
	static readonly byte[] _mark = { (byte)'S', (byte)'A', (byte)'V', (byte)'1' };
	const int IV_SIZE = 16;

	public static byte[] EncryptData(byte[] data, string key)
	{
		if (data == null || (GameplayController.DEBUG != null && !GameplayController.DEBUG.EncryptSave))
		{
			return data;
		}

		using (Aes aes = CreateAes(key))
		{
			aes.GenerateIV();
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
				byte[] result = new byte[_mark.Length + IV_SIZE + cipher.Length];
				Buffer.BlockCopy(_mark, 0, result, 0, _mark.Length);
				Buffer.BlockCopy(aes.IV, 0, result, _mark.Length, IV_SIZE);
				Buffer.BlockCopy(cipher, 0, result, _mark.Length + IV_SIZE, cipher.Length);
				return result;
			}
		}
	}

	/// <summary>
	/// Decrypts what EncryptData wrote with the same key; a wrong key throws a CryptographicException.
	/// </summary>
	public static byte[] DecryptData(byte[] data, string key)
	{
		if (data == null || !IsEncrypted(data))
		{
			return data;
		}

		using (Aes aes = CreateAes(key))
		{
			byte[] iv = new byte[IV_SIZE];
			Buffer.BlockCopy(data, _mark.Length, iv, 0, IV_SIZE);
			aes.IV = iv;
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
			{
				int offset = _mark.Length + IV_SIZE;
				return decryptor.TransformFinalBlock(data, offset, data.Length - offset);
			}
		}
	}

	static bool IsEncrypted(byte[] data)
	{
		if (data.Length < _mark.Length + IV_SIZE + IV_SIZE)
		{
			return false;
		}

		for (int i = 0; i < _mark.Length; i++)
		{
			if (data[i] != _mark[i])
			{
				return false;
			}
		}

		return true;
	}

	static Aes CreateAes(string key)
	{
		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		aes.Padding = PaddingMode.PKCS7;
		using (SHA256 sha = SHA256.Create())
		{
			aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
		}
		return aes;
	}
}
