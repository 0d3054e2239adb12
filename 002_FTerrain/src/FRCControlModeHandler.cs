/*
 * Switches touch sticks between stored control-mode layouts: SetControlMode uses the mode's
 * integer value as an index into controlModes. It records that entry as the current setup and
 * passes its left and right FJoystickConfiguration to the two TouchJoystickArea sticks.
 */
using UnityEngine;

[System.Serializable]
public class FRCControlModeSetup
{
	public string name;
	public int id;
	public FJoystickConfiguration leftStick;
	public FJoystickConfiguration rightStick;
}

public class FRCControlModeHandler : MonoBehaviour 
{
	public TouchJoystickArea leftStick;
	public TouchJoystickArea rightStick;
	public FRCControlModeSetup[] controlModes;
	public FRCControlModeSetup actualControlModeSetup;
	public FRCControlMode actualControlMode=FRCControlMode.Mode2;

	public void SetControlMode(FRCControlMode mode)
	{
		// A mode whose integer value is past the end of controlModes is ignored and nothing
		// changes.
		if((int)mode < controlModes.Length)
		{
			actualControlMode = mode;
			actualControlModeSetup = controlModes[(int)mode];
			leftStick.SetControlMode(actualControlModeSetup.leftStick);
			rightStick.SetControlMode(actualControlModeSetup.rightStick);
		}
	}
}
