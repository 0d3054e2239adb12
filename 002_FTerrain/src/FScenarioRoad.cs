/*
 * Builds an ordered chain of splines for one road from its OSM segment data and then fits the
 * terrain to that chain. CreateRoadSplinesOrdered picks a start segment with GetFirstSegment and
 * then adds one Spline child per segment. It chooses each next segment through a node shared with
 * another segment, or failing that, the nearest unused segment by lon/lat distance. A node found
 * in several segments is created once under a "SharedNodes" object and reused by later splines,
 * matched by equal lat and lon. The splines are collected in totalSpline, which
 * ConnectBranchingSplines and ProcessSplineBranches rework, while AdaptTerrainToRoad samples the
 * child splines to set terrain heights.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Serializable description of one road: its segments, its OSM ways and the compass side from which
/// segment ordering starts.
/// </summary>
[System.Serializable]
public class FScenarioRoadInfo
{
	public string name;
	public string type;

	public RoadStartOrientation startOrientation;

	public FSingleRoadInfo[] roadSegments;

	public OSMN_Way[] roadWays;
}

/// <summary>
/// Pairs an OSM node with the spline node GameObject made for it, so a node shared by several
/// segments is built only once.
/// </summary>
public class TmpNodeInfo
{
	public OSMNode_Base osmNode;
	public GameObject splineNode; 
	/// <summary>
	/// Matches on exact lat and lon equality, not reference identity, so two OSM nodes at the same
	/// coordinates count as one.
	/// </summary>
	public bool IsSameNode(OSMNode_Base inNode)
	{
		if(osmNode.lat == inNode.lat && osmNode.lon == inNode.lon){
			return true;
		}
		return false;
	}
}

public class FScenarioRoad : MonoBehaviour {

	public FScenarioRoadInfo info;

	/// <summary>
	/// Ordered list of segment splines, replaced by a new component on every
	/// CreateRoadSplinesOrdered call.
	/// </summary>
	public BranchingSpline totalSpline;

	/// <summary>
	/// Reference point with lon in x and lat in y, which GetFirstSegment measures from.
	/// </summary>
	public Vector2d terrainCenter;

	/// <summary>
	/// Rebuilds totalSpline.splines so that index k holds the spline of the child segment whose
	/// inRoadId is k; ids must lie in 0 to child count minus one, and an id no child uses leaves a
	/// null entry.
	/// </summary>
	public void ProcessSplineBranches()
	{
		FScenarioRoadSegment_mono[] roadSegs = gameObject.GetComponentsInChildren<FScenarioRoadSegment_mono>();
		if(roadSegs != null && totalSpline != null){
			Spline[] inRoadSplines = new Spline[roadSegs.Length];
			Debug.Log("totalSpline.splines.Count "+totalSpline.splines.Count);
			for(int i=0;i<roadSegs.Length;i++){
				inRoadSplines[roadSegs[i].inRoadId] = roadSegs[i].spline;
			}
			totalSpline.splines = inRoadSplines.ToList<Spline>();
		}

	}

	/// <summary>
	/// Sets terrain height along every child spline, at the spline point and at one point to each
	/// side, about every 50 units of length; FUnityTerrainRoot and FRoadSystemController must exist
	/// in the scene.
	/// </summary>
	public void AdaptTerrainToRoad(float yOffset = 0f)
	{
		float sampleSpace = 50f;
		FUnityTerrainRoot terrainRoot = FindObjectOfType<FUnityTerrainRoot>();
		FRoadSystemController rsc = FindObjectOfType<FRoadSystemController>();
		Spline[] splines = gameObject.GetComponentsInChildren<Spline>();
		if(splines != null){
			for(int i=0;i<splines.Length;i++){
				splines[i].UpdateSpline();
				// A length of 230 gives round(4.6) = 5 samples at t = 0, 0.2 … 0.8, so t never
				// reaches 1; a spline shorter than 25 units gives no samples.
				int nbSample = Mathf.RoundToInt(splines[i].Length / sampleSpace);
				for(int j=0;j<nbSample;j++){
					float t = (float)j / (float)nbSample;
					Vector3 splPos = splines[i].GetPositionOnSpline(t);
					splPos.y += yOffset;
					Quaternion splRot = splines[i].GetOrientationOnSpline(t);
					terrainRoot.SetHeightAtPosition(splPos);
					// Side points lie roadSize.x / 1.5 along the spline's local x axis, so a road
					// width of 12 puts them 8 units to each side.
					Vector3 leftPosition = splPos + (splRot) * new Vector3(-rsc.roadSize.x / 1.5f,0,0);
					terrainRoot.SetHeightAtPosition(leftPosition);
					Vector3 rightPosition = splPos + (splRot) * new Vector3(rsc.roadSize.x / 1.5f,0,0);
					terrainRoot.SetHeightAtPosition(rightPosition);
				}
			}
		}
	}

	/// <summary>
	/// Makes consecutive splines meet: when spline i does not start on the exact node that spline
	/// i-1 ends on, its first node is swapped for that end node. The replaced node is only renamed,
	/// not destroyed.
	/// </summary>
	public void ConnectBranchingSplines()
	{
		for(int i=1;i<totalSpline.splines.Count;i++)
		{
			if(totalSpline.splines[i].splineNodesArray[0] != totalSpline.splines[i-1].splineNodesArray[totalSpline.splines[i-1].splineNodesArray.Count-1])
			{
				totalSpline.splines[i].splineNodesArray[0].gameObject.name += "_Shared_discarded";
				totalSpline.splines[i].splineNodesArray[0] = totalSpline.splines[i-1].splineNodesArray[totalSpline.splines[i-1].splineNodesArray.Count-1];
				totalSpline.splines[i].splineNodesArray[0].gameObject.name += "_Shared";
			}
		}
	}

	/// <summary>
	/// Creates one Spline child per segment, in chain order, under the given road and registers
	/// each non-empty one in a fresh totalSpline.
	/// </summary>
	public void CreateRoadSplinesOrdered(FScenarioRoad road)
	{
		List<TmpNodeInfo> sharedNodes = new List<TmpNodeInfo>();
		GameObject sharedNodesObj = new GameObject();
		sharedNodesObj.name = "SharedNodes";
		sharedNodesObj.transform.position = road.transform.position;
		sharedNodesObj.transform.parent = road.transform;
		if (totalSpline != null) {
			DestroyImmediate(totalSpline);
		}
		totalSpline = road.gameObject.AddComponent<BranchingSpline>();

		FSingleRoadInfo tmpRoad = null;
		List<FSingleRoadInfo> usedRoadInfos = new List<FSingleRoadInfo>();
		FSingleRoadInfo prevRoadInfo = null;
		// roadInfo always holds the segment chosen for the next pass; prevRoadInfo holds the one
		// just emitted.
		FSingleRoadInfo roadInfo = GetFirstSegment(road.info.roadSegments, terrainCenter, road.info.startOrientation);
		if(roadInfo == null){
			Debug.LogError (">>>>>>>>>>>>> road "+road.name+">>>>>>>>>> NO START ROAD FOUND !!!!");
		}
		// This runs Length times, so with n segments at most n are chained. If no next segment
		// is found, the remaining iterations only log errors.
		for(int i=0;i<road.info.roadSegments.Length;i++){
			tmpRoad = roadInfo;
			roadInfo = null;
			if(tmpRoad == null){
				Debug.LogError("CreateRoadSPlinesOrdered road "+road.name+" roadInfo is null !");
			}else{
				// Marked used before its nodes are scanned, so the shared-road and distance
				// searches skip it.
				usedRoadInfos.Add(tmpRoad);
				GameObject newSplineObj = new GameObject();
				newSplineObj.name = "Spline_"+road.name;
				FScenarioRoadSegment_mono sRoadSeg = newSplineObj.AddComponent<FScenarioRoadSegment_mono>();
				sRoadSeg.segmentInfo = tmpRoad;
				Spline newSpline = newSplineObj.AddComponent<Spline>();
				sRoadSeg.spline = newSpline;
				newSplineObj.transform.parent = road.transform;
				for(int j=0;j<tmpRoad.nodes.Length;j++){
					OSMNode_Base node = tmpRoad.nodes[j];
					// A node found only in this segment gets a fresh spline node under this spline
					// object, placed at the node's first existing spline node.
					if(!NodeIsShared(road.info.roadSegments, tmpRoad, node) && node.splineNodes.Count > 0){
						GameObject sn = newSpline.AddSplineNode();
						sn.name = "Spl_Node_"+j;
						sn.transform.position = ((GameObject)node.splineNodes[0]).transform.position;
						sn.transform.parent = newSplineObj.transform;
					}else{
						// With several shared nodes, the last one that leads to an unused segment
						// decides the next segment.
						FSingleRoadInfo shared = GetSharedRoad(road.info.roadSegments, node, usedRoadInfos);
						if(shared != null && !usedRoadInfos.Contains(shared)){
							roadInfo = shared;
						}
						TmpNodeInfo snode = IsNodeInTMP(sharedNodes, node);
						// The first encounter creates the node under SharedNodes and records it;
						// later encounters, from any segment, append that same SplineNode instead.
						if(snode == null){
							if(node.splineNodes.Count > 0){
								TmpNodeInfo tmp = new TmpNodeInfo();
								tmp.osmNode = node;
								GameObject sn = newSpline.AddSplineNode();
								sn.name = "Spl_Node_"+j;
								sn.transform.position = ((GameObject)node.splineNodes[0]).transform.position;
								sn.transform.parent = sharedNodesObj.transform;
								tmp.splineNode = sn;
								sharedNodes.Add(tmp);
							}else{
								Debug.LogError("CreateRoadSplines for "+road.name+" could not handle node");
							}
						}else{
							if(newSpline.splineNodesArray == null){
								newSpline.splineNodesArray = new List<SplineNode>();
							}
							newSpline.splineNodesArray.Add(snode.splineNode.GetComponent<SplineNode>());
						}
					}
				}

				double dist1 = 0;
				double dist2 = 0;
				// Fallback when no shared node led anywhere: both ends of this segment are
				// measured to the nearest node of any unused segment.
				if(roadInfo == null)
				{
					dist1 = GetNextSegmentByDistance_Dist(road.info.roadSegments, usedRoadInfos, tmpRoad.nodes[(tmpRoad.nodes.Length - 1)]);
					dist2 = GetNextSegmentByDistance_Dist(road.info.roadSegments, usedRoadInfos, tmpRoad.nodes[0]);
					FSingleRoadInfo next1 = GetNextSegmentByDistance(road.info.roadSegments, usedRoadInfos, tmpRoad.nodes[(tmpRoad.nodes.Length - 1)]);
					FSingleRoadInfo next2 = GetNextSegmentByDistance(road.info.roadSegments, usedRoadInfos, tmpRoad.nodes[0]);

					// A null segment stands for "nothing found". The end of the segment nearer
					// to an unused segment wins, and leaving from the first node flips this
					// spline.
					if(next1 != null && (next2 == null || dist2 > dist1))
					{
						roadInfo = next1;
					}else{
						if(next2 != null){
							if(next1 == null || dist1 > dist2){
								roadInfo = next2;
								newSpline.splineNodesArray.Reverse();
							}
						}
					}
				}

				// Orients the spline to start at the end nearer the previous segment's last OSM
				// node; with this segment's last node 0.001 away and its first node 0.004 away,
				// the nodes are reversed.
				if(prevRoadInfo != null){
					dist2 = GetNodeDist(tmpRoad.nodes[0], prevRoadInfo.nodes[prevRoadInfo.nodes.Length-1]);
					dist1 = GetNodeDist(tmpRoad.nodes[(tmpRoad.nodes.Length - 1)], prevRoadInfo.nodes[prevRoadInfo.nodes.Length-1]);
					if(dist1 < dist2){
						newSpline.splineNodesArray.Reverse();
					}
				}

				if(totalSpline.splines == null){
					totalSpline.splines = new List<Spline>();
				}

				// A segment that yielded no spline nodes keeps its GameObject but stays out of
				// totalSpline.
				if(newSpline.splineNodesArray != null && newSpline.splineNodesArray.Count > 0){
					totalSpline.splines.Add(newSpline);
				}

				prevRoadInfo = tmpRoad;

			}
		}
	}

	/// <summary>
	/// Plain Euclidean distance in degrees of lon and lat, with no latitude scaling; nodes 0.003
	/// apart in lon and 0.004 apart in lat give 0.005.
	/// </summary>
	public double GetNodeDist(OSMNode_Base nd1, OSMNode_Base nd2)
	{
		Vector2d sqrMgtd = new Vector2d(nd1.lon,nd1.lat);
		Vector2d val = new Vector2d(nd2.lon,nd2.lat);
		return (sqrMgtd - val).magnitude;
	}

	/// <summary>
	/// Returns the unused segment that owns the node closest to the given node, comparing squared
	/// lon/lat distance, or null when every segment is used. The Abs calls leave the squared length
	/// unchanged.
	/// </summary>
	public FSingleRoadInfo GetNextSegmentByDistance(FSingleRoadInfo[] segments, List<FSingleRoadInfo> usedSegments, OSMNode_Base node)
	{
		Vector2d curMin = new Vector2d();
		FSingleRoadInfo curInfo = null;
		Vector2d nodeVec2 = new Vector2d(node.lon, node.lat);
		for(int i=0;i<segments.Length;i++){
			for(int j=0;j<segments[i].nodes.Length;j++){
				Vector2d nextPos = new Vector2d(segments[i].nodes[j].lon,segments[i].nodes[j].lat);
				Vector2d res = nextPos - nodeVec2;
				res.x = Math.Abs(res.x);
				res.y = Math.Abs(res.y);
				// A null segment means nothing has been chosen yet.
				if(curInfo == null || res.sqrMagnitude < curMin.sqrMagnitude)
				{
					if(!usedSegments.Contains(segments[i]))
					{
						curInfo = segments[i];
						curMin = res;
					}
				}
			}
		}
		return curInfo;
	}

	/// <summary>
	/// Runs the same search as GetNextSegmentByDistance but returns the squared distance to the
	/// closest node, or 0 when every segment is used; the two must stay in step, since their
	/// results are paired.
	/// </summary>
	public double GetNextSegmentByDistance_Dist(FSingleRoadInfo[] segments, List<FSingleRoadInfo> usedSegments, OSMNode_Base node)
	{
		Vector2d curMin = new Vector2d();
		FSingleRoadInfo curInfo = null;
		Vector2d nodeVec2 = new Vector2d(node.lon, node.lat);
		for(int i=0;i<segments.Length;i++){
			for(int j=0;j<segments[i].nodes.Length;j++){
				Vector2d nextPos = new Vector2d(segments[i].nodes[j].lon,segments[i].nodes[j].lat);
				Vector2d res = nextPos - nodeVec2;
				res.x = Math.Abs(res.x);
				res.y = Math.Abs(res.y);
				if(curInfo == null || res.sqrMagnitude < curMin.sqrMagnitude)
				{
					if(!usedSegments.Contains(segments[i]))
					{
						curInfo = segments[i];
						curMin = res;
					}
				}
			}
		}
		return curMin.sqrMagnitude;
	}

	/// <summary>
	/// Returns the first segment in array order that has a node at the same position, ignoring
	/// those in skip.
	/// </summary>
	public FSingleRoadInfo GetSharedRoad(FSingleRoadInfo[] segments, OSMNode_Base node, List<FSingleRoadInfo> skip = null)
	{
		if(segments != null){
			for(int i=0;i<segments.Length;i++){
				if(segments[i].HasSameNode(node) && (skip == null || !skip.Contains(segments[i]))){
					return segments[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the segment owning the most extreme node relative to tc, or null if no node
	/// qualifies. The +180 and +90 shifts apply to both points, so differences are unchanged. None
	/// picks the node farthest away; North and East pick the largest positive lat or lon offset.
	/// The comparison starts from a zero vector, so South and West only pick nodes with a negative
	/// offset, the most negative one winning.
	/// </summary>
	public FSingleRoadInfo GetFirstSegment(FSingleRoadInfo[] segments, Vector2d tc, RoadStartOrientation wOrientation)
	{
		Vector2d curMax = new Vector2d();
		tc.x += 180;
		tc.y += 90;
		FSingleRoadInfo curInfo = null;
		for(int i=0;i<segments.Length;i++){
			for(int j=0;j<segments[i].nodes.Length;j++){
				Vector2d nextPos = new Vector2d(segments[i].nodes[j].lon + 180,segments[i].nodes[j].lat + 90);
				Vector2d res = nextPos - tc;
				switch(wOrientation)
				{
				case RoadStartOrientation.None:
					res.x = Math.Abs(res.x);
					res.y = Math.Abs(res.y);
					if(res.sqrMagnitude > curMax.sqrMagnitude)
					{
						curInfo = segments[i];
						curMax = res;
					}
					break;
				case RoadStartOrientation.North:
					if(res.y > curMax.y){
						curInfo = segments[i];
						curMax = res;
					}
					break;
				case RoadStartOrientation.South:
					if(res.y < curMax.y){
						curInfo = segments[i];
						curMax = res;
					}
					break;
				case RoadStartOrientation.East:
					if(res.x > curMax.x){
						curInfo = segments[i];
						curMax = res;
					}
					break;
				case RoadStartOrientation.West:
					if(res.x < curMax.x){
						curInfo = segments[i];
						curMax = res;
					}
					break;
					
				}
			}
		}
		return curInfo;

	}

	/// <summary>
	/// Exact-coordinate membership test over a list; returns false for a null list.
	/// </summary>
	public bool ListHasNode(List<OSMNode_Base> allNodes, OSMNode_Base thisNode)
	{
		if(allNodes != null){
			for(int i=0;i<allNodes.Count;i++){
				if(allNodes[i].lat == thisNode.lat && allNodes[i].lon == thisNode.lon){
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the stored entry whose OSM node has exactly the same lat and lon, or null.
	/// </summary>
	public TmpNodeInfo IsNodeInTMP(List<TmpNodeInfo> sharedNodes, OSMNode_Base node)
	{
		TmpNodeInfo output = null;
		if(sharedNodes != null){
			for(int i=0;i<sharedNodes.Count;i++){
				if(sharedNodes[i].IsSameNode(node)){
					return sharedNodes[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// True when any other segment, skipped by reference, has a node at the same position.
	/// </summary>
	public bool NodeIsShared(FSingleRoadInfo[] segments, FSingleRoadInfo aSegment, OSMNode_Base node)
	{
		for(int i=0;i<segments.Length;i++){
			if(segments[i] != aSegment){
				if(segments[i].HasSameNode(node))
				{
					return true;
				}
			}
		}
		return false;
	}
}
