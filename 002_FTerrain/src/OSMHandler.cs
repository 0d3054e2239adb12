/*
 * Fetches map data for a longitude/latitude box from an XAPI endpoint and deserializes the XML
 * reply into OSM_Data, whose nodes are then filtered to the same box. The serializable classes
 * below mirror the reply's elements: tags are k/v pairs, nodes carry id, lat, lon and tags, and
 * ways carry nd references and tags. Their copy constructors rebuild tag and reference arrays with
 * new objects, but node lists get new lists that share the same elements.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System;
using System.Xml.Schema;
using System.IO;
using System.Collections.Generic;
 
//----------------------------------------------

public static class OSMHandler  
{ 
	/// <summary>
	/// The XAPI map endpoint the bbox query is sent to, open.mapquestapi.com's as the game named it;
	/// a setting, so a local mirror or a file:// copy of the data can stand in.
	/// </summary>
	public static string xapiMapUrl = "http://open.mapquestapi.com/xapi/api/0.6/map";

	public static OSM_Data GetDataOnline(Vector2d longLimits, Vector2d latLimits)
	{
		// The bbox parameter lists longLimits.x, latLimits.x, longLimits.y and latLimits.y in that
		// order. For example, longitude limits (13.3, 13.4) and latitude limits (52.5, 52.6) give
		// bbox=13.3,52.5,13.4,52.6.
		string incode = xapiMapUrl + "?bbox="+ longLimits.x + "," + latLimits.x + "," + longLimits.y + "," + latLimits.y;
		Debug.Log("Getting Data with request " + incode);
		OSM_Data results = null;
		using(WWW www = new WWW(incode)) 
		{ while (!www.isDone) {}
			byte[] bytes = www.bytes;
			// With no bytes, results stays null and the caller receives null.
			if(bytes!=null)
			{
				XmlSerializer serializer = new XmlSerializer(typeof(OSM_Data));
				Stream stream = new MemoryStream(bytes);
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// DTDs are ignored and no resolver is set, so the parser fetches no external
				// entities or schemas while reading the reply.
				readerSettings.DtdProcessing = DtdProcessing.Ignore;
				readerSettings.XmlResolver = null;
				using(XmlReader reader = XmlReader.Create(stream, readerSettings))
				{
					// XmlSerializer throws InvalidOperationException when the XML does not fit
					// OSM_Data's mapping, and the as-cast yields null for any other result type.
					results = serializer.Deserialize(reader) as OSM_Data;
				}
				if(results!=null)
				{
					// FilterNodes receives the same limits that were used in the request.
					results.FilterNodes(longLimits, latLimits);

				}
			}

		}
		// Logged whether or not any data was parsed.
		Debug.Log("GOT DATA");
		return results;
	}
}
 
//----------------------------------------------
 
[System.Serializable]
public class OSMNodeTag
{
	/// <summary>
	/// The k and v attributes of a tag element map to name and value.
	/// </summary>
	[XmlAttribute("k")]
	[UnityEngine.SerializeField]
	public string name;
 
	[XmlAttribute("v")]
	[UnityEngine.SerializeField]
	public string value;

	public OSMNodeTag ()
	{
	}

	public OSMNodeTag(OSMNodeTag inTag)
	{
		name = inTag.name;
		value = inTag.value;
	}
}
 
//----------------------------------------------
[System.Serializable]
public class OSMNode_Base
{
	[XmlAttribute("id")]
	[UnityEngine.SerializeField]
	public string cId;

	[UnityEngine.SerializeField]
	public bool inDefinedArea;
	
	[UnityEngine.SerializeField]
	public bool usedForCellJunction;

	[UnityEngine.SerializeField]
	public bool intersectsWithWay;
	
	public List<OSMN_Way> intersections;
	public string name;

	[XmlAttribute("lat")]
	[UnityEngine.SerializeField]
	public double lat;
	
	[XmlAttribute("lon")]
	[UnityEngine.SerializeField]
	public double lon;

	/// <summary>
	/// Each tag child element becomes one entry, in document order.
	/// </summary>
	[XmlElement("tag")]
	[UnityEngine.SerializeField]
	public OSMNodeTag[] tags;

	[UnityEngine.SerializeField]
	public List<UnityEngine.Object> splineNodes;

	public OSMNode_Base ()
	{
	}

	public OSMNode_Base(OSMNode_Base inNode)
	{
		cId = inNode.cId;
		inDefinedArea = inNode.inDefinedArea;
		usedForCellJunction = inNode.usedForCellJunction;
		intersectsWithWay = inNode.intersectsWithWay;
		
		// intersections and splineNodes get new lists holding the same way and Unity objects,
		// while tags are rebuilt as new OSMNodeTag instances. Null collections stay null.
		if(inNode.intersections!=null)
		{
			intersections = new List<OSMN_Way>();

			for(int j = 0; j < inNode.intersections.Count; j++)
			{
				intersections.Add(inNode.intersections[j]);
			}
		}
		
		name = inNode.name;
		
		lat = inNode.lat;
		lon = inNode.lon;
		
		if(inNode.tags!=null)
		{
			tags = new OSMNodeTag[inNode.tags.Length];

			for(int j = 0; j < inNode.tags.Length; j++)
			{
				tags[j] = new OSMNodeTag(inNode.tags[j]);
			}
		}
		
		if(inNode.splineNodes!=null)
		{
			splineNodes = new List<UnityEngine.Object>();
			
			for(int j = 0; j < inNode.splineNodes.Count; j++)
			{ 
				splineNodes.Add(inNode.splineNodes[j]);
			}
		}
			
	}
}
 
//----------------------------------------------
 
[System.Serializable]
public class OSMN_Way
{
 
	[XmlAttribute("id")]
	public string id;	
 
	[XmlAttribute("visible")]
	public bool visible;
	
	/// <summary>
	/// Each nd child element becomes one reference, in document order.
	/// </summary>
	[XmlElement("nd")]
	public OSMNode_Ref[] nodeRefs;

	public List<OSMNode_Ref> tmpNodeRefs;

	[XmlElement("tag")]
	public OSMNodeTag[] tags;

	public OSMN_Way ()
	{
	}

	public OSMN_Way(OSMN_Way inWay)
	{
		id = inWay.id;
		visible = inWay.visible;
		tags = inWay.tags;

		if(inWay.tags!=null)
		{
			tags = new OSMNodeTag[inWay.tags.Length];
			
			for(int j = 0; j < inWay.tags.Length; j++)
			{
				tags[j] = new OSMNodeTag(inWay.tags[j]);
			}
		}
		
		// Node references are copied one by one as new objects, while tmpNodeRefs is not copied
		// and stays null.
		if(inWay.nodeRefs!=null)
		{ 
			nodeRefs = new OSMNode_Ref[inWay.nodeRefs.Length];

			for(int j = 0; j < inWay.nodeRefs.Length; j++)
			{
				nodeRefs[j] = new OSMNode_Ref(inWay.nodeRefs[j]);
			}
		}
	
	}

	public string Name()
	{
		// Returns the value of the first tag whose key is "name", or an empty string when there
		// are no tags or none match.
		if(tags!=null)
		{
			for(int j = 0; j < tags.Length; j++)
			{
				if(tags[j].name=="name")
				{return tags[j].value;}
			}
		}
		return string.Empty;
	}
} 
//----------------------------------------------
[System.Serializable]
public class OSMNode_Ref
{
	/// <summary>
	/// The ref attribute of an nd element, which is the id of a node the way passes through.
	/// </summary>
	[XmlAttribute("ref")]
	[UnityEngine.SerializeField]
	public string refId;

	public OSMNode_Ref ()
	{
	}

	public OSMNode_Ref(OSMNode_Ref inRef)
	{
		refId = inRef.refId;
	}
}
