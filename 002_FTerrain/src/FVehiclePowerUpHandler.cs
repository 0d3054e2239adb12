using UnityEngine;

/// <summary>
/// Power-up holder of a vehicle; the vehicle hands itself over in MainSetup. Engine power-ups
/// themselves go through VehicleController.SetEnginesPowerUpMultiplier.
/// </summary>
public class FVehiclePowerUpHandler : MonoBehaviour
{
	public VehicleController controller;
	
	public void Setup(VehicleController cnt)
	{
		controller = cnt;
	}
}
