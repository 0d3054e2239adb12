using UnityEngine;
/// 
/// Simple camera setup for menu, moves and looks at pre-configurated positions depending on zoom status
public class FMenuCamera : MonoBehaviour
{
	/// <summary>
	/// Default start position for camera, to avoid first position lerp
	/// </summary>
	public Transform startPosition;
	/// <summary>
	/// Move Speed for Lerp positioning
	/// </summary>
	public float movSpeed = 3;
	/// <summary>
	/// Rotation Speed for Lerp positioning
	/// </summary>
	public float rotSpeed = 4;
	/// <summary>
	/// Current look at target
	/// </summary>
	public FMenuCameraTargetInfo actualTarget;
	float origRotSpeed;
	float origMovSpeed;
	Transform tgt;
	/// <summary>
	/// Sets start camera position and original rotation and move speed values
	/// </summary>
	public void Awake()
	{
		origRotSpeed = rotSpeed;
		origMovSpeed = movSpeed;
		if(startPosition != null)
		{
			transform.position = startPosition.position;
			transform.rotation = startPosition.rotation;
		}
	}
	/// 
	/// Set new target for camera
	public void SetTarget(FMenuCameraTargetInfo tgt)
	{
		// A speed of 0 means use the camera's default, captured in Awake before any target sets
		// its own.
		if(tgt.rotSpeed != 0)
		{
			rotSpeed = tgt.rotSpeed;
		}
		else
		{
			rotSpeed = origRotSpeed;
		}
		if(tgt.moveSpeed != 0)
		{
			movSpeed = tgt.moveSpeed;
		}
		else
		{
			movSpeed = origMovSpeed;
		}
		actualTarget = tgt;
	}
    /// <summary>
    /// Sets MainController MainMenuCamera to this camera
    /// </summary>
    public void OnEnable()
    {
        MainController.mainMenuCamera = this;
    }
    /// <summary>
    /// Sets MainController MainMenuCamera to null
    /// </summary>
    public void OnDisable()
    {
        MainController.mainMenuCamera = null;
    }
    /// 
    /// Update is called once per frame
    public void Update()
	{
		if(actualTarget != null)
		{
			MoveTowardsTarget();
		}
	}
	/// <summary>
	/// Moves towards target in a smooth fashion
	/// </summary>
	public void MoveTowardsTarget()
	{
		if(actualTarget == null)
		{
			return;
		}
		// positionReached is never set here, so the camera keeps easing for as long as it has a
		// target.
		if(!actualTarget.positionReached)
		{
			tgt = actualTarget.GetActualTarget();
			if(tgt == null)
			{
				return;
			}
			// The Slerp step is Time.deltaTime * movSpeed, so each frame closes a fraction of the
			// gap and the target is only approached.
			transform.position = Vector3.Slerp(transform.position, tgt.position, Time.deltaTime * movSpeed);
			transform.rotation = Quaternion.Slerp(transform.rotation, tgt.rotation, Time.deltaTime * rotSpeed);
		}
	}
}
