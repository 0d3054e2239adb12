/*
 * Marks a scene object for the map: it registers with FMapController on Awake and deregisters on
 * OnDestroy. It carries the type, colour, label and orientation options read by map markers, and
 * turns its position into 2D map coordinates.
 */
using UnityEngine;

public class FMapObject : MonoBehaviour {

	public enum Type { LocalPlayer, Player, MissionTarget, Airport,AirportRunway,
		Town, Archeo, Cow };
		
	public enum WColor {White,Green,Red,Yellow};

	public Type type;

	public bool requiresOrientation;

	public Transform thisTransform;



	public WColor wantedColor;

	public bool displayName;
	public string nameToDisplay;

	public Vector2 labelLocalPos = Vector2.zero;
	public Vector2 spritePos = Vector2.zero;

	public Vector3 scenarioUVCoords;



	public void Awake()
	{
		// Defaults to this object's own transform when none is assigned.
		if (thisTransform == null)
			thisTransform = transform;

		FMapController.RegisterMapObject(this);
	}

	public void OnDestroy()
	{
		FMapController.DeRegisterMapObject(this);
	}

	public Vector2 GetScenarioUV()
	{
		scenarioUVCoords = FMapController.GetScenarioUV(thisTransform.position);
		
		// The full 3D result is kept in scenarioUVCoords, but the map uses x and z as its two axes
		// and drops the height.
		Vector2 vec2 =
			new Vector2(scenarioUVCoords.x,scenarioUVCoords.z);
		return vec2;
	}

	public void SetName(string nm)
	{
		nameToDisplay = nm;
	}

}
