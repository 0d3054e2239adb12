/*
 * Links one road segment's data to its generated Spline; inRoadId sets that spline's place when
 * FScenarioRoad reorders splines.
 */
using UnityEngine;

public class FScenarioRoadSegment_mono : MonoBehaviour
{
	public string name;
	public FSingleRoadInfo segmentInfo;
	public Spline spline;
	public int inRoadId;

	/// <summary>
	/// Renames the nodes Node_0 onward to match the reversed order.
	/// </summary>
	public void ReverseSpline()
	{
		if (spline != null) {
			spline.splineNodesArray.Reverse();
			for(int i=0;i<spline.splineNodesArray.Count;i++){
				spline.splineNodesArray[i].gameObject.name = "Node_"+i;
			}
		}
	}
}

[System.Serializable]
public class FScenarioRoad_PathIntersectionInfo
{
	public string roadName;
	public float moveDirection = 1f;
}
