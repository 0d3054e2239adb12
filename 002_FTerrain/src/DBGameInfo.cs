/*
 * Holds name/value settings read from an XML payload and hands them out as strings, ints or
 * floats. TryParse merges every named "o" entry under the root "r" into one dictionary, but only
 * when the payload's "v" version text differs from the last version applied. The getters then read
 * that dictionary and fall back to a caller-supplied default when a key is missing or its text
 * will not convert.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class DBGameInfo
{
	protected Dictionary<string, string>  info;
	
	public string Version = string.Empty;
	
	public bool HasInfo { get { return (info != null) && (info.Count > 0); } }
	
	public DBGameInfo()
	{
		info = new Dictionary<string, string>();
	}
	
	public FGameDB.DataParseResult TryParse(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return FGameDB.DataParseResult.Error;  
		}
		else
		{
			FGameDB.DataParseResult result = FGameDB.DataParseResult.Error;
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				// With no resolver, external references in the payload are not fetched while the
				// XML loads.
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(data);
				
				XmlNodeList xmlVersionList = xmlDocument.SelectNodes("/r/v");
				if ((xmlVersionList != null) && (xmlVersionList.Count > 0))
				{
					string newVersion = xmlVersionList[0].InnerText;
					
					// Any difference counts, not just a newer version; an equal version leaves the
					// dictionary untouched and reports DataUnchanged.
					if (Version.CompareTo(newVersion) != 0)
					{
						xmlVersionList = xmlDocument.SelectNodes("/r/o");
						foreach (XmlNode xmlObject in xmlVersionList)
						{
							if (xmlObject.Attributes.Count <= 0)
							{
								continue;  
							}
							else
							{
								XmlNode nameNode = xmlObject.Attributes.GetNamedItem("n");
								if ((nameNode == null) || (nameNode.InnerText.Length <= 0) || (xmlObject.InnerText.Length <= 0))
								{
									continue;  
								}
								string name = nameNode.InnerText;
								string value = xmlObject.InnerText;
								
								// Entries are merged rather than replaced, so keys absent from the
								// new payload keep their old values.
								info[name] = value;
							}
						}
						Version = newVersion;
						result = FGameDB.DataParseResult.DataUpdated;
					}
					else
					{
						result = FGameDB.DataParseResult.DataUnchanged;
					}
				}
			}
			catch (Exception e)
			{
				Debug.Log("[ERROR] " + this + ":TryParse() " + e.ToString());	
			}
			// The result stays Error when the text is not valid XML or has no /r/v node.
			return result;
		}
	}
	
	public string GetString(string name, string defaultValue = null)
	{
		if (info.ContainsKey(name))
		{
			return info[name];   
		}
		return defaultValue;
	}
	
	public int GetInt(string name, int defaultValue = int.MaxValue)
	{
		int value = defaultValue;
		if (info.ContainsKey(name))
		{
			try
			{
				// Text such as "abc" throws here; the exception is logged and the default is
				// returned instead.
				value = Convert.ToInt32(info[name]);
			}
			catch (Exception e)
			{
				Debug.LogException(e);  
			}
		}
		return value;
	}
	
	public float GetFloat(string name, float defaultValue = float.MaxValue)
	{
		float value = defaultValue;
		if (info.ContainsKey(name))
		{
			try
			{
				value = Convert.ToSingle(info[name]);
			}
			catch (Exception e)
			{
				Debug.LogException(e);  
			}
		}
		return value;
	}
}
