/*
 * Stores one text string per save name as an encrypted, authenticated file. SaveStringEncrypted
 * derives separate encryption and MAC keys from the save name. It encrypts with a fresh random IV
 * and writes the IV, the ciphertext and an HMAC over both. LoadEncryptedString recomputes the HMAC
 * over everything except the last 32 bytes and compares it in fixed time, and decrypts only after
 * that check passes. Both methods catch every exception, log it and return false rather than
 * throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The offline account's progress store: persistentDataPath/accdata/&lt;name&gt;.dat holds
/// IV(16) + AES-256-CBC(UTF-8 text) + HMAC-SHA256(IV + cipher), with both keys derived from a
/// constant and the save name. A missing, altered or foreign file reads back as nothing.
/// </summary>
public static class FAccDataManagement
{
	const string DirName = "accdata";
	const string KeySeed = "FAccDataManagement.v1/";

	static string PathFor(string name)
	{
		return Path.Combine(Application.persistentDataPath, DirName, name + ".dat");
	}

	static byte[] DeriveKey(string purpose, string name)
	{
		// The purpose ("enc" or "mac") and the save name both feed the hash, so the two keys
		// differ, and a file copied under another save name fails the MAC check. SHA-256 yields 32
		// bytes, which is an AES-256 key.
		return SHA256.HashData(Encoding.UTF8.GetBytes(KeySeed + purpose + "/" + name));
	}

	public static bool SaveStringEncrypted(string name, string text)
	{
		try
		{
			byte[] cipher;
			byte[] iv;
			using (Aes aes = Aes.Create())
			{
				aes.Key = DeriveKey("enc", name);
				// A new IV on every save means saving the same text twice produces different
				// ciphertext.
				aes.GenerateIV();
				iv = aes.IV;
				cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
			}
			byte[] body = new byte[iv.Length + cipher.Length];
			Buffer.BlockCopy(iv, 0, body, 0, iv.Length);
			Buffer.BlockCopy(cipher, 0, body, iv.Length, cipher.Length);
			// The MAC covers the IV as well as the ciphertext, so changing either one is detected
			// on load.
			byte[] mac = HMACSHA256.HashData(DeriveKey("mac", name), body);

			string path = PathFor(name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// File.Create truncates an existing save, so a failed write can leave a file that
			// later fails the MAC check.
			using (FileStream fs = File.Create(path))
			{
				fs.Write(body, 0, body.Length);
				fs.Write(mac, 0, mac.Length);
			}
			return true;
		}
		catch (Exception ex)
		{
			Debug.LogError("FAccDataManagement: cannot save '" + name + "': " + ex.Message);
			return false;
		}
	}

	public static bool LoadEncryptedString(string name, out string text)
	{
		text = null;
		string path = PathFor(name);
		if (!File.Exists(path))
			return false;
		try
		{
			byte[] all = File.ReadAllBytes(path);
			const int ivLen = 16, macLen = 32;
			// 64 bytes is the smallest valid file: a 16-byte IV, at least one 16-byte CBC block
			// (padding produces a block even for empty text) and a 32-byte MAC.
			if (all.Length < ivLen + macLen + 16)
				return false;
			// For example, a 96-byte file gives bodyLen 64: the IV is at 0-15, the ciphertext at
			// 16-63 and the MAC at 64-95.
			int bodyLen = all.Length - macLen;
			byte[] mac = HMACSHA256.HashData(DeriveKey("mac", name), new ReadOnlySpan<byte>(all, 0, bodyLen));
			if (!CryptographicOperations.FixedTimeEquals(mac, new ReadOnlySpan<byte>(all, bodyLen, macLen)))
			{
				Debug.LogError("FAccDataManagement: '" + name + "' does not match its checksum.");
				return false;
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = DeriveKey("enc", name);
				// DecryptCbc strips PKCS7 padding; padding that does not check out throws, and the
				// catch below turns that into false.
				byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(all, ivLen, bodyLen - ivLen), new ReadOnlySpan<byte>(all, 0, ivLen));
				text = Encoding.UTF8.GetString(plain);
			}
			return true;
		}
		catch (Exception ex)
		{
			Debug.LogError("FAccDataManagement: cannot read '" + name + "': " + ex.Message);
			return false;
		}
	}
}
