using UnityEngine;

/// <summary>
/// Holder of a vehicle's graphic effects; the vehicle hands itself over when it gathers its
/// objects.
/// </summary>
public class FVehicleGraphicEffects : MonoBehaviour
{
	public VehicleController controller;
	
	public void VehicleControllerSetup(VehicleController cnt)
	{
		controller = cnt;
	}
}
