/*
 * HostDataOptions packs match-listing fields into one string. Each field is UTF-8 encoded, Base64
 * encoded, and the results are joined with ';'. Base64 output never contains ';', so splitting
 * recovers each field by its position. The rank and port values are kept as raw strings and
 * exposed as int properties that fall back to 0. FHostDataEx stores this packed string in a
 * HostData's comment and reads it back.
 */
using System;
using System.Text;
using UnityEngine;

[Serializable]
public struct HostDataOptions
{
	public string description;
    public string sceneName;
    public string gameModeName;
    public string levelName;
    /// <summary>
    /// Raw strings, packed as they are; playerRank, networkRank and proxyPort parse and format
    /// them.
    /// </summary>
    public string m_playerRank;
    public string m_networkRank;
    public string proxyIp;
    public string m_proxyPort;

	public int playerRank
	{
		get
		{
			int result;
			// Null or non-numeric text yields 0; for example, "12" gives 12 and "abc" gives 0.
			if (m_playerRank != null && int.TryParse(m_playerRank, out result))
				return result;
			return 0;
		}
		set { m_playerRank = value.ToString(); }
	}
	public int networkRank
	{
		get
		{
			int result;
			if (m_networkRank != null && int.TryParse(m_networkRank, out result))
				return result;
			return 0;
		}
		set { m_networkRank = value.ToString(); }
	}
	public int proxyPort
	{
		get
		{
			int result;
			if (m_proxyPort != null && int.TryParse(m_proxyPort, out result))
				return result;
			return 0;
		}
		set { m_proxyPort = value.ToString(); }
	}
	public string hostUID;

    /// <summary>
    /// Fields are assigned by position. A string with fewer than nine parts leaves the remaining
    /// fields null, and extra parts are ignored. Split always returns at least one part, so the
    /// first field is always decoded. A null serial throws, and a part that is not valid Base64
    /// makes Convert.FromBase64String throw FormatException. For example, "aGk=" alone gives
    /// description "hi" and every other field null.
    /// </summary>
    public static HostDataOptions FromString(string serial)
    {
        HostDataOptions pd = new HostDataOptions();
        string[] parts = serial.Split(new char[] {';'});
        Encoding enc = Encoding.UTF8;
        int count = parts.Length;
        if(count > 0) pd.description = enc.GetString(Convert.FromBase64String(parts[0]));
        if(count > 1) pd.sceneName = enc.GetString(Convert.FromBase64String(parts[1]));
        if(count > 2) pd.gameModeName = enc.GetString(Convert.FromBase64String(parts[2]));
        if(count > 3) pd.levelName = enc.GetString(Convert.FromBase64String(parts[3]));
        if(count > 4) pd.m_playerRank = enc.GetString(Convert.FromBase64String(parts[4]));
        if(count > 5) pd.m_networkRank = enc.GetString(Convert.FromBase64String(parts[5]));
        if(count > 6) pd.proxyIp = enc.GetString(Convert.FromBase64String(parts[6]));
        if(count > 7) pd.m_proxyPort = enc.GetString(Convert.FromBase64String(parts[7]));
        if(count > 8) pd.hostUID = enc.GetString(Convert.FromBase64String(parts[8]));
        return pd;
    }

    /// <summary>
    /// Null fields are written as empty strings, so the output always has nine parts and eight
    /// separators. A round trip through FromString turns null into "".
    /// </summary>
    public override string ToString()
    {
        Encoding enc = Encoding.UTF8;
        string[] parts = new string[]
        {
            Convert.ToBase64String(enc.GetBytes(description ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(sceneName ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(gameModeName ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(levelName ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(m_playerRank ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(m_networkRank ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(proxyIp ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(m_proxyPort ?? string.Empty)),
            Convert.ToBase64String(enc.GetBytes(hostUID ?? string.Empty))
        };
        return string.Join(";", parts);
    }
}

public static class FHostDataEx
{
	/// <summary>
	/// Parses the HostData comment, so it throws on a comment that is not in this packed format.
	/// </summary>
	public static HostDataOptions GetOptions(this HostData thiz)
	{
		return HostDataOptions.FromString(thiz.comment);
	}

	/// <summary>
	/// The ref parameter is only read; options is not modified.
	/// </summary>
	public static void SetOptions(this HostData thiz, ref HostDataOptions options)
	{
		thiz.comment = options.ToString();
	}
}
