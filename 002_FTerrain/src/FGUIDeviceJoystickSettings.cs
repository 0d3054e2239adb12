using UnityEngine;

/// <summary>
/// Scene-wide placement of the on-screen joysticks, read by every TouchJoystickArea that does not
/// override it.
/// </summary>
public class FGUIDeviceJoystickSettings : MonoBehaviour
{
	public FGUIPositionHandler guiPositions;
}
