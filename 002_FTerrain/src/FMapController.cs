/*
 * Static registry shared by the map code: FMapObject instances add and remove themselves,
 * FMapScenarioInfo sets the scenario bounds, map resource and image border, and GetScenarioUV
 * turns world positions into coordinates relative to the scenario box.
 */
using System.Collections.Generic;
using UnityEngine;

public class FMapController : MonoBehaviour {

	public static List<FMapObject> mapObjects;

	public static Vector3 scenarioSize;
	public static Vector3 bottomLeftCorner;
	public static FResource mapGUI;
	public static Vector2 mapImage_border;

	public static void RegisterMapObject(FMapObject obj)
	{
		if (mapObjects == null)
			mapObjects = new List<FMapObject>();

		// The same object is never listed twice.
		if(!mapObjects.Contains(obj))
			mapObjects.Add(obj);
	}

	public static void DeRegisterMapObject(FMapObject obj)
	{
		if (mapObjects != null)
			mapObjects.Remove(obj);
	}

	public static void SetScenarioInfo(Vector3 ss, Vector3 blc, FResource mG,
		Vector2 img_border)
	{
		scenarioSize = ss;
		bottomLeftCorner = blc;
		mapGUI = mG;
		mapImage_border = img_border;
	}

	public static Vector3 GetScenarioUV(Vector3 pos)
	{
		Vector3 scenarioCoords = Vector3.zero;

		// Example: corner (0,0,0), size (2000,100,1000), position (500,50,250) gives (0.25, 0.5,
		// 0.25); points outside the box give values below 0 or above 1.
		scenarioCoords = pos - bottomLeftCorner;

		scenarioCoords.x /= scenarioSize.x;
		scenarioCoords.y /= scenarioSize.y;
		scenarioCoords.z /= scenarioSize.z;
		
		return scenarioCoords;
	}
}
