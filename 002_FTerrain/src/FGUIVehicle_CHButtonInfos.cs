using UnityEngine;

/// <summary>
/// Vehicle side of the HUD channel buttons (CH5..): when its vehicle belongs to the local player it
/// hands its button descriptions to the game GUI, and takes the buttons back when disabled.
/// </summary>
public class FGUIVehicle_CHButtonInfos : MonoBehaviour
{
	public string[] descriptions;

	VehicleController vehicle;

	public void Awake()
	{
		vehicle = GetComponentInParent<VehicleController>();
	}

	public void OnEnable()
	{
		GameController.onLocalPlayerSpawned -= Setup;
		GameController.onLocalPlayerSpawned += Setup;
		Setup();
	}

	public void OnDisable()
	{
		GameController.onLocalPlayerSpawned -= Setup;

		if(GameController.sceneGUIController != null)
		{
			GameController.sceneGUIController.RemoveChannelButtons(this);
		}
	}

	public void Setup()
	{
		if(vehicle != null && vehicle.player != null && vehicle.player.isLocal && GameController.sceneGUIController != null)
		{
			GameController.sceneGUIController.SetupChannelButtons(this, descriptions != null ? descriptions : new string[0]);
		}
	}
}
