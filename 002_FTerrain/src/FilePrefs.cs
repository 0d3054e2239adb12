using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Local key/value store for data too big for PlayerPrefs (account pools "OffPool"/"OnPool",
/// "FLastLoginId", the local scoreboard "locsb/sc"). Kept, plain, in
/// persistentDataPath/FilePrefs.xml as &lt;prefs&gt;&lt;p k="key"&gt;value&lt;/p&gt;...; every set is written at once.
/// </summary>
public static class FilePrefs
{
	const string FileName = "FilePrefs.xml";

	static readonly Dictionary<string, string> values = new Dictionary<string, string>();
	static string loadedFrom;

	static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, FileName); }
	}

	public static bool HasKey(string key)
	{
		Load();
		return key != null && values.ContainsKey(key);
	}

	public static string GetString(string key, string defaultValue)
	{
		Load();
		string value;
		return (key != null && values.TryGetValue(key, out value)) ? value : defaultValue;
	}

	public static void SetString(string key, string value)
	{
		Load();
		values[key] = value ?? string.Empty;
		Save();
	}

	// Reads the file once per persistentDataPath, so a changed data folder gets its own store.
	static void Load()
	{
		string path = FilePath;
		if (path == loadedFrom)
			return;
		loadedFrom = path;
		values.Clear();
		if (!File.Exists(path))
			return;
		try
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(path);
			foreach (XmlElement p in doc.SelectNodes("/prefs/p"))
				values[p.GetAttribute("k")] = p.InnerText;
		}
		catch (System.Exception ex)
		{
			Debug.LogError("FilePrefs: cannot read " + path + ": " + ex.Message);
		}
	}

	static void Save()
	{
		string path = FilePath;
		string tmp = path + ".tmp";
		using (XmlWriter w = XmlWriter.Create(tmp, new XmlWriterSettings { Indent = true }))
		{
			w.WriteStartElement("prefs");
			foreach (KeyValuePair<string, string> kv in values)
			{
				w.WriteStartElement("p");
				w.WriteAttributeString("k", kv.Key);
				w.WriteString(kv.Value);
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}
		File.Move(tmp, path, true);
	}
}
