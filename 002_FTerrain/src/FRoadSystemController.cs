/*
 * Keeps one static controller, a scene-wide list of roads, and spline-based lookups over them.
 * GatherRoads fills the road array from the scene, and it must run before GetRoad or
 * GetClosestSpline can find anything. GetClosestSpline searches every node of every spline on each
 * road for the node nearest a position. It returns that node's spline and road, plus a fraction
 * along the spline taken from the node's index.
 */
using UnityEngine;
using System.Collections.Generic;

public class FRoadSystemController : MonoBehaviour
{
    public class PointOnSplineInfo
    {
        public Spline spline;
        public FScenarioRoad road;
        public float startParam; // value 0 to 1 along the spline
    };
    public static FRoadSystemController instance;
    public FUnityTerrainRoot terrain;

    public Material roadMat;
    public Mesh roadMesh;
    public Vector2 roadSize;

    public float segmentDensity = 10;
    public List<FIntersectionInfo> allIntersections;

    public FScenarioRoad[] roads;
    public void Awake()
    {
        instance = this;    
    }
    public void OnDestroy()
    {
        // Clears the static reference only while it still points here, so destroying an older
        // controller leaves a newer one registered.
        if (instance == this)
            instance = null;    
    }
    public void GatherRoads()
    {
        roads = GameObject.FindObjectsOfType<FScenarioRoad>();
    }
    /// <summary>
    /// Scans linearly and returns the first road whose info.name matches; null if roads were never
    /// gathered or nothing matches.
    /// </summary>
    public FScenarioRoad GetRoad(string nm)
    {
        if (roads != null)
        {
            for (int i =0;i < roads.Length; ++i)
                if (roads[i].info.name == nm)
                    return roads[i];
        }
        return null;
    }
    public PointOnSplineInfo GetClosestSpline(Vector3 pos)
    {
        PointOnSplineInfo result = new PointOnSplineInfo();
        // Nodes 1000 or more units away never qualify, so if every node is that far the result
        // stays empty and null is returned.
        float minDist = 1000;
        Vector3 diff;
        int nodeIndex = 0;

        if (roads != null)
        {
            for (int k = 0; k < roads.Length; ++k)
            {
                if (roads[k] != null && roads[k].totalSpline != null)
                {
                    for (int j = 0; j < roads[k].totalSpline.splines.Count; ++j)
                    {
                        for (int i = 0; i < roads[k].totalSpline.splines[j].splineNodesArray.Count; ++i)
                        {
                            diff = pos - roads[k].totalSpline.splines[j].splineNodesArray[i].transform.position;
                            // A strict comparison means that on equal distances the first node
                            // found wins.
                            if (Mathf.Abs(diff.magnitude) < minDist)
                            {
                                minDist = Mathf.Abs(diff.magnitude);
                                nodeIndex = i;
                                result.spline = roads[k].totalSpline.splines[j];
                                result.road = roads[k];
                            }
                        }
                    }
                }

            }


            if (result.spline != null)
            {
                // The fraction is index over node count, e.g. node 3 of 10 gives 0.3; the last
                // node gives (n-1)/n, so it never reaches 1.
                result.startParam = (float)nodeIndex / (float)result.spline.splineNodesArray.Count;

                Debug.Log("GetClosestSpline resultParam = " + result.startParam);

                return result;
            }
        }
        return null;
    }
}
