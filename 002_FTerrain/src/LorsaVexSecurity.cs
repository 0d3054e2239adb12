using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Client-side password hashing: only the hash is sent to the server and kept in the account pools.
/// </summary>
public static class LorsaVexSecurity
{
	/// <summary>SHA-256 of the UTF-8 password, lower-case hex (64 chars); null for null.</summary>
	public static string PasswordHash(string plainTextPassword)
	{
		if (plainTextPassword == null)
			return null;
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(plainTextPassword));
		StringBuilder sb = new StringBuilder(hash.Length * 2);
		foreach (byte b in hash)
			sb.Append(b.ToString("x2"));
		return sb.ToString();
	}
}
