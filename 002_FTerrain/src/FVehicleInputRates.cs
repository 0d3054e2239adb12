/*
 * Holds low, medium and high FInputRCRates presets set in the inspector.
 */
using UnityEngine;

public class FVehicleInputRates : MonoBehaviour 
{
	public FInputRCRates lowRate;
	public FInputRCRates medRate;
	public FInputRCRates highRate;
}
