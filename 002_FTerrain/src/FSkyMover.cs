using UnityEngine;

/// <summary>
/// Defines an F sky mover.
/// </summary>
public class FSkyMover : MonoBehaviour {
	/// <summary>
	/// The type of the follow.
	/// </summary>
	public FollowType followType;
	/// <summary>
	/// The ignore Y.
	/// </summary>
	public bool ignoreY;
	/// <summary>
	/// The current camera transform.
	/// </summary>
	private Transform currentCameraTransform;
	/// <summary>
	/// The this transform.
	/// </summary>
	private Transform thisTransform;
	/// <summary>
	/// The temporary position.
	/// </summary>
	private Vector3 tmpPos;
	/// <summary>
	/// True to set sky scale.
	/// </summary>
	public bool setSkyScale = true;
	/// <summary>
	/// Awake this instance.
	/// </summary>
	public void Awake()
	{
		// Subscribed in Awake and removed in OnDestroy so the static events never hold a destroyed
		// sky.
		GameController.onCameraChange += HandleonCameraChange;
		MainController.onQualityUpdate += ProcessSkySize;
		Setup();
	}
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	public void OnDestroy()
	{
		GameController.onCameraChange -= HandleonCameraChange;
		MainController.onQualityUpdate -= ProcessSkySize;
	}
	/// <summary>
	/// Setup this instance.
	/// </summary>
	private void Setup()
	{
		thisTransform = transform;
		if(GameController.actualCameraTransform != null)
		{
			currentCameraTransform = GameController.actualCameraTransform;
		}
		ProcessSkySize();
	}
	/// <summary>
	/// Processes the size of the sky.
	/// </summary>
	private void ProcessSkySize()
	{
		// Starts at zero, but is only applied when setSkyScale is on, so the scale is left alone
		// otherwise.
		Vector3 skyScale = Vector3.zero;
		if(setSkyScale)
		{
			// Uses 90% of the view distance so the sky stays inside the far clip; for 3000 the
			// scale is 2700 on each axis.
			skyScale.y = MainController.mainCameraViewDistance * 0.9f;
			skyScale.z = MainController.mainCameraViewDistance * 0.9f;
			skyScale.x = MainController.mainCameraViewDistance * 0.9f;
			transform.localScale = skyScale;
		}
	}
	/// <summary>
	/// Handles the on camera change.
	/// </summary>
	/// <param name="obj">Object.</param>
	private void HandleonCameraChange (int obj)
	{
		if(GameController.actualCameraTransform != null)
		{
			currentCameraTransform = GameController.actualCameraTransform;
		}
	}
	/// <summary>
	/// Raises the late update event.
	/// </summary>
	private void LateUpdate()
	{
		switch(followType)
		{
		case FollowType.None:
			break;
		case FollowType.Camera:
			if(currentCameraTransform == null)
			{
				break;
			}
			tmpPos = currentCameraTransform.position;
			if(ignoreY)
			{
				// Keeps the sky's own height so only horizontal camera motion moves it.
				tmpPos.y = thisTransform.position.y;
			}
			thisTransform.position = tmpPos;
			break;
		// Player follow does nothing, so the sky stays where it is.
		case FollowType.Player:
			break;
		}
	}
	/// <summary>
	/// Defines the type of the follow.
	/// </summary>
	public enum FollowType
	{
		Camera,
		Player,
		None
	}
}
