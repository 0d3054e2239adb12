/*
 * Publishes its scenario bounds, map resource and image border to FMapController on Awake, and on
 * destroy unloads and clears the shared map resource.
 */
using UnityEngine;

public class FMapScenarioInfo : MonoBehaviour {

	public Vector3 scenarioSize;
	public Vector3 bottomLeftCorner;
	public FResource mapGUI;
	public Vector2 imageBorder_percentage = new Vector2(0,0);

	public void Awake()
	{
		FMapController.SetScenarioInfo(scenarioSize,bottomLeftCorner, mapGUI, 
			imageBorder_percentage);

	}

	public void OnDestroy()
	{
		if(FMapController.mapGUI != null)
			FMapController.mapGUI.Unload();
		// Cleared so SetupMap will not load this scenario's map after it is gone.
		FMapController.mapGUI = null;
	}
}
