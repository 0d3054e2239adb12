/*
 * An empty component: its constructor, Start and Update do nothing.
 */
using UnityEngine;

public class FGUI_JoystickAxisInfo : MonoBehaviour {

	public FGUI_JoystickAxisInfo ()
	{
	}

	void Start () {
	
	}
	
	void Update () {
	
	}
}
