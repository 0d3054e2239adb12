using UnityEngine;

/// <summary>
/// Root of a vehicle's visible model (the player sits under it). Setup records the model's local
/// pose, CReset puts it back (parts knocked off in a crash return with their colliders).
/// mainAnimation plays the model's animations, such as bay doors.
/// </summary>
public class FVehicleGraphics : MonoBehaviour
{
	public VehicleController controller;
	public FAnimation mainAnimation;
	
	private Vector3 startLocalPosition;
	private Quaternion startLocalRotation;
	private bool settedUp;
	
	public void Setup(VehicleController cnt)
	{
		controller = cnt;
		
		if(mainAnimation == null)
		{
			mainAnimation = GetComponentInChildren<FAnimation>();
		}
		
		if(!settedUp)
		{
			startLocalPosition = transform.localPosition;
			startLocalRotation = transform.localRotation;
			settedUp = true;
		}
	}
	
	public void CReset()
	{
		if(settedUp)
		{
			transform.localPosition = startLocalPosition;
			transform.localRotation = startLocalRotation;
		}
	}
	
	/// <summary>
	/// Called by the vehicle when it is destroyed.
	/// </summary>
	public void COnDestroy()
	{
		controller = null;
	}
}
