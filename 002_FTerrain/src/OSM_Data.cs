/*
 * Holds map data that XmlSerializer reads from an osm root element: node and way elements fill
 * nodes and ways, and FilterNodes derives baseNodes, poiNodes and roads from them. GetNode and
 * GetBaseNode search by cId with a linear scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

[System.Serializable]
[XmlRootAttribute("osm")]
public class OSM_Data
{

    [XmlElement("node")]
    public OSMNode_Base[] nodes;
    [XmlElement("way")]
    public OSMN_Way[] ways;
    public OSMN_Way[] roads;
    public OSMN_Way[] filteredWays;
    public OSMNode_Base[] baseNodes;
    /// <summary>
    /// Nodes with a place or highway tag, one entry per matching tag.
    /// </summary>
    public OSMNode_Base[] poiNodes;
    public OSMNode_Base[] roadOnlyNodes;


    public OSM_Data()
    {

    }

    /// <summary>
    /// Every node goes into baseNodes whether or not it is in the area; the area test is only
    /// recorded in inDefinedArea. A null nodes or ways array is treated as empty.
    /// </summary>
    public void FilterNodes(Vector2d lonLimits, Vector2d latLimits)
    {
        UnityEngine.Debug.Log("FilterNodes lon" + lonLimits.ToString() + " lat " + latLimits.ToString());
        if (nodes == null) nodes = new OSMNode_Base[0];
        if (ways == null) ways = new OSMN_Way[0];

        List<OSMNode_Base> bNodeLs = new List<OSMNode_Base>();
        List<OSMNode_Base> pNodeLs = new List<OSMNode_Base>();

        for (int i = 0; i < nodes.Length; i++)
        {
            nodes[i].inDefinedArea = IsInCoordsRect(nodes[i].lon, nodes[i].lat, lonLimits, latLimits);
            bNodeLs.Add(nodes[i]);
            // A node is added once for each place or highway tag it carries, so a node with both
            // tags appears twice in poiNodes.
            if (nodes[i].tags != null && nodes[i].tags.Length > 0)
            {
                for (int j = 0; j < nodes[i].tags.Length; j++)
                {
                    if (!string.IsNullOrEmpty(nodes[i].tags[j].name))
                    {
                        if (nodes[i].tags[j].name == "place")
                        {
                            pNodeLs.Add(nodes[i]);
                        }
                        else if (nodes[i].tags[j].name == "highway")
                        {
                            pNodeLs.Add(nodes[i]);
                        }
                    }                    
                }
            }
        }
        baseNodes = bNodeLs.ToArray();
        poiNodes = pNodeLs.ToArray();

        List<OSMN_Way> wLst = new List<OSMN_Way>();
        for(int w= 0; w < ways.Length; w++)
        {
            // Ways without tags are skipped, and a way with several highway tags is added to roads
            // once per tag.
            if(ways[w].tags != null)
            {
                for(int t = 0; t < ways[w].tags.Length; t++)
                {
                    if (ways[w].tags[t].name == "highway")
                    {
                        wLst.Add(ways[w]);
                    }
                }
            }
        }
        roads = wLst.ToArray();
    }

    /// <summary>
    /// Both ranges are inclusive, with x as the minimum and y as the maximum; a range whose x
    /// exceeds its y matches nothing. lonLimits (2, 3) accepts lon 3.0 but not 3.01.
    /// </summary>
    public bool IsInCoordsRect(double lon, double lat, Vector2d lonLimits, Vector2d latLimits)
    {
        if( lon >= lonLimits.x && lon <= lonLimits.y && lat >= latLimits.x && lat <= latLimits.y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first node whose cId equals id; when nodes is null or nothing matches, it logs
    /// an error and returns null.
    /// </summary>
    public OSMNode_Base GetNode(string id)
    {
        if(nodes != null)
        {
            for(int i = 0; i < nodes.Length; i++)
            {
                if(nodes[i].cId == id)
                {
                    return nodes[i];
                }
            }
        }
        
        UnityEngine.Debug.LogError("GetNode " + id + " NOT FOUND");
        return null;
    }

    /// <summary>
    /// Matches on baseNodes but returns the entry at the same index in nodes. FilterNodes copies
    /// every node into baseNodes in order, so both arrays hold the same object at each index while
    /// nodes stays unchanged. Returns null without logging when nothing matches.
    /// </summary>
    public OSMNode_Base GetBaseNode(string id)
    {
        if (baseNodes != null)
        {
            for (int i = 0; i < baseNodes.Length; i++)
            {
                if (baseNodes[i].cId == id)
                {
                    return nodes[i];
                }
            }
        }
        return null;
    }
}
