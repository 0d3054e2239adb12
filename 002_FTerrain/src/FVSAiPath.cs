/*
 * Cycles through waypoints, wrapping to index 0 and counting a lap on each wrap. Setup resets the
 * index to -1, so the next GetNextWaypoint returns index 0; out-of-range GetWaypoint returns null.
 */
using UnityEngine;

public class FVSAiPath : MonoBehaviour
{
	public Transform[] waypoints;
	private int lap;
	private int actualWaypointId = -1;

	public void Setup()
	{
		actualWaypointId = -1;
		lap = 0;
	}

	public Transform GetNextWaypoint()
	{
		actualWaypointId++;
		if (actualWaypointId >= waypoints.Length) {
			actualWaypointId = 0;
			lap++;}
		return waypoints[actualWaypointId];
	}

	public Transform GetWaypoint(int i)
	{
		if (i >= 0 && i < waypoints.Length) {
						actualWaypointId = i;
						return waypoints [i];
				} else {
			return null;}
	}
}
