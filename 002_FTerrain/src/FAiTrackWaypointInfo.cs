/*
 * Serializable per-waypoint record holding AI driving settings for one track waypoint, with a copy
 * constructor and a parameterless constructor for default creation.
 */
using UnityEngine;

[System.Serializable]
public class FAiTrackWaypointInfo {
	public int id;
	public GameObject waypointGO;
	public FAiTrackWaypoint.TrackSideInfo bestSide = FAiTrackWaypoint.TrackSideInfo.Center;
	public Vector3 speedLimits = new Vector3(-1,-1,-1);
	public Vector3 mainInputModifier = Vector3.one;
	public float zxModifier;
	public float lastSpeed;
	public Vector3 dirFromPrevious;
	public Vector3 dirFromPrevious2;
	public float xDistFromPrevious;
	/// <summary>
	/// Copies only the configured fields; lastSpeed, both dirFromPrevious fields and
	/// xDistFromPrevious keep their defaults.
	/// </summary>
	public FAiTrackWaypointInfo(FAiTrackWaypointInfo input){
		id = input.id;
		bestSide = input.bestSide;
		speedLimits = input.speedLimits;
		mainInputModifier = input.mainInputModifier;
		waypointGO = input.waypointGO;
		zxModifier = input.zxModifier;
	}
	public FAiTrackWaypointInfo () {}
}
