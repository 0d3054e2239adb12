/*
 * Scales a displayed vehicle model to its mini-screen or regular size. While rotate is on, it
 * spins the model about its own up axis.
 */
using UnityEngine;

public class FGUIVehicleDisplay : MonoBehaviour 
{
	public	Vector3 	miniScreenScale;
	public	Vector3 	regularScale;
	public	float 		rotSpeed;
	public	bool		rotate;
	public	bool		isMiniScreen;
	public	Rect		touchArea;
	public	string		miniScreenLayer;
	
	public	Transform	thisTransform;
	Vector3				wRotation;
	
	public void Awake()
	{
		thisTransform = transform;
	}
	
	#region Setups
	public void SetupDisplay(bool isMini)
	{
		isMiniScreen = isMini;
		
		if(isMiniScreen)
		{
			transform.localScale =  miniScreenScale;
		}
		else
		{
			transform.localScale = 	regularScale;
		}
	}
	#endregion
	
	public void Update()
	{
		if(rotate)
		{
			// The angle is in degrees, and multiplying by deltaTime makes rotSpeed a rate per
			// second, independent of frame rate.
			thisTransform.RotateAround(thisTransform.position,thisTransform.up,rotSpeed*Time.deltaTime);
		}
	}
}
