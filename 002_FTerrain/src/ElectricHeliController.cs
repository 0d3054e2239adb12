using UnityEngine;

/// <summary>
/// Controller of the electric RC helicopters: an RC vehicle whose motors run on its battery and
/// whose stabilizer is an RCHeliElectronicStabilizer.
/// </summary>
public class ElectricHeliController : RCVehicleController
{
}
