using UnityEngine;

[System.Serializable]
public class FJoystickConfiguration 
{
	public InputId xInputId;
	public bool invertX=false;
	public bool invertX_graphics=false;
	public InputId yInputId;
	public bool invertY=false;
	public bool invertY_graphics=false;
	public bool hasThrottle=false;
	/// <summary>
	/// These two flags are only used by the RC stick.
	/// </summary>
	public bool y_gravity=false;			//Used for RCStick ONLY
	public bool y_centered=false;			//Used for RCStick ONLY
}//class
