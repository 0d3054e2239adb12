/*
 * Builds road objects from map ways. CreateSplineForWay looks up each node reference of a way in
 * mainData and places a spline node on the cell for each node it finds. It then wraps the way, its
 * new object, the spline and the found nodes in an FSingleRoadInfo and adds that to
 * generatedRoads. FSingleRoadInfo afterwards answers lookups of its nodes by id and by matching
 * coordinates.
 */
using UnityEngine;
using System.Collections.Generic;
using FTerrain;

#pragma warning disable 1591

[System.Serializable]
public class FSingleRoadInfo
{
    public string name;
    public int wantedLodLevel;
    public OSMN_Way osmWay;
    public GameObject gameObject;
    public UnityEngine.Object spline;
    /// <summary>
    /// Filled in by CreateSplineForWay after construction, not by the constructor; holds only the
    /// nodes that mainData found, in the way's order.
    /// </summary>
    public OSMNode_Base[] nodes;

    public FSingleRoadInfo() { }
    public FSingleRoadInfo(OSMN_Way way, GameObject go, UnityEngine.Object sp = null)
    {
        osmWay = way;
        gameObject = go;
        spline = sp;
        if (way.tags != null)
        {
            // The loop does not stop at the first match, so when several tags are called "name"
            // the last one's value wins; with no such tag, name stays null.
            for (int i = 0; i < way.tags.Length; i++)
            {
                if (way.tags[i].name == "name")
                {
                    name = way.tags[i].value;
                }
            }
        }
		if(spline == null){Debug.LogError("FSingleRoadInfo  Error, spline is null   on road "+name);}
    }

    /// <summary>
    /// Linear search on cId. A missing id or a null nodes array logs an error and returns null, so
    /// callers must check the result.
    /// </summary>
    public OSMNode_Base GetNode(string id)
    {
        if (nodes != null)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i].cId == id)
                {
                    return nodes[i];
                }
            }
        }
		Debug.LogError("GetNode "+id+" NOT FOUND");
        return null;
    }

    /// <summary>
    /// Compares exact lat and lon values rather than ids, and counts a match only when nd itself is
    /// inDefinedArea or usedForCellJunction; a null nodes array gives false.
    /// </summary>
    public bool HasSameNode(OSMNode_Base nd)
    {
        if (nodes != null)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nd.lat == nodes[i].lat && nd.lon == nodes[i].lon)
                {
					if(nd.inDefinedArea || nd.usedForCellJunction){
                    	return true;
					}
                }
            }
        }
        return false;
    }
}

[System.Serializable]
public class FRoadMap{
	public OSM_Data mainData;
	public GameObject roadRoot;
	public List<FSingleRoadInfo> generatedRoads;
	
		
	public void CreateSplineForWay(FTerrain.Cell cell, OSMN_Way way, Vector2 roadSize, Mesh baseRoadMesh=null, Material roadMat=null, float segmentDensity = 3f){
	}

	public void CreateEasyRoadForWay(FTerrain.Cell cell, OSMN_Way way, Vector2 roadSize){
	}


	public void AdaptTerrainToRoads(FTerrain.Cell cell){
		if(generatedRoads != null)
		{
			for(int i=0;i<generatedRoads.Count;i++)
			{
				if(generatedRoads[i].spline != null)
				{
				}
			}
		}
	}





	/// <summary>
	/// Makes a spline object under roadRoot with one node per map node of the way, placed on the
	/// cell; each map node keeps its spline node (splineNodes) and the road joins generatedRoads.
	/// </summary>
	public void CreateSplineForWay(FUnityTerrainCell cell, OSMN_Way way, Vector2 roadSize, Mesh baseRoadMesh=null, Material roadMat=null, float segmentDensity = 10f){
		GameObject roadObj = new GameObject("Road_" + way.id);
		if(roadRoot != null) roadObj.transform.parent = roadRoot.transform;
		Spline spline = roadObj.AddComponent<Spline>();
		List<OSMNode_Base> wayNodes = new List<OSMNode_Base>();
		// The null check sits in the loop condition, so a way without nodeRefs still yields a
		// road, with an empty spline and no nodes.
		for(int i = 0; way.nodeRefs != null && i < way.nodeRefs.Length; i++){
			OSMNode_Base node = mainData.GetNode(way.nodeRefs[i].refId);
			// References missing from mainData are skipped while i keeps counting, so names can
			// jump, e.g. Node_0 then Node_2 when reference 1 is missing.
			if(node == null) continue;
			GameObject sn = spline.AddSplineNode();
			sn.name = "Node_" + i;
			// Vector2d is given longitude first, as x, and latitude as y.
			sn.transform.position = cell.LocalWorldPositionAtCoords(new Vector2d(node.lon, node.lat));
			if(node.splineNodes == null) node.splineNodes = new List<UnityEngine.Object>();
			// A node shared by several ways collects one spline node from each of them.
			node.splineNodes.Add(sn);
			wayNodes.Add(node);
		}
		spline.UpdateSpline();
		FSingleRoadInfo road = new FSingleRoadInfo(way, roadObj, spline);
		road.nodes = wayNodes.ToArray();
		if(generatedRoads == null) generatedRoads = new List<FSingleRoadInfo>();
		generatedRoads.Add(road);
	}

	public void CreateRoadArchitectRoadForWay(FUnityTerrainCell cell, OSMN_Way way, Vector2 roadSize, Mesh baseRoadMesh=null, Material roadMat=null, float segmentDensity = 3f){
	}
	
	
	public void CreateSimpleSplineForWay(FUnityTerrainCell cell, OSMN_Way way, Vector2 roadSize, Mesh baseRoadMesh=null, Material roadMat=null, float segmentDensity = 3f){
	}
	
	
	public void AdaptTerrainToRoads(FUnityTerrainCell cell){
		if(generatedRoads != null)
		{
			for(int i=0;i<generatedRoads.Count;i++)
			{
				if(generatedRoads[i].spline != null)
				{
				}
			}
		}
	}
}
