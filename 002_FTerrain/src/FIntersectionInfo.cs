using System;
using UnityEngine;

/// <summary>
/// A road intersection of FRoadSystemController: where it is and the roads (with their direction)
/// that leave it.
/// </summary>
[Serializable]
public class FIntersectionInfo
{
	public string name;
	public Vector3 position;
	public FScenarioRoad_PathIntersectionInfo[] paths;
}
