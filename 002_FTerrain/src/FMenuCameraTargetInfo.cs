using UnityEngine;
/// <summary>
/// Target Transform info for FMenuCamera
/// </summary>
[System.Serializable]
public class FMenuCameraTargetInfo
{
	/// <summary>
	/// Main Target look at position
	/// </summary>
	public Transform mainPosition;
	/// <summary>
	/// If zoom is enabled, look at target will be one of these positions
	/// </summary>
	public Transform[] zoomInPositions;
	/// <summary>
	/// Toggles if zoom is enabled or disabled
	/// </summary>
	public bool zoomStatus;
	/// <summary>
	/// TEMP!!!
	/// </summary>
	public bool positionReached;	
	/// <summary>
	/// ZoomIndex
	/// </summary>
	public int zoomInId;
	/// <summary>
	/// Used for Lerp/Slerp movement between positions. If 0, default speed will be used
	/// </summary>
	public float rotSpeed;
	/// <summary>
	/// Used for Lerp/Slerp movement between positions. If 0, default speed will be used
	/// </summary>
	public float moveSpeed;    
    /// <summary>
    /// Returns current actual target
    /// </summary>
	public Transform GetActualTarget()
	{
		// With zoom on but no zoom positions, the main position is used. zoomInId is not range
		// checked against the array.
		if(!zoomStatus ||
           (zoomStatus && 
            (zoomInPositions == null || zoomInPositions.Length == 0)))
		{
			return mainPosition;
		}
		return zoomInPositions[zoomInId];
	}
	/// <summary>
	/// Returns true is current actualTarget is valid
	/// </summary>
	public bool IsActive()
	{
		if(mainPosition == null)
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// Activates zoom to zoom index 0
	/// </summary>
	public void ActivateZoom()
	{
		ActivateZoom(0);
	}
	/// <summary>
	/// Activates zoom to param index
	/// </summary>
	public void ActivateZoom(int id)
	{
		zoomInId = id;
		zoomStatus = true;
	}
	/// <summary>
	/// Disables zoom and set index to 0
	/// </summary>
	public void DisableZoom()
	{
		zoomStatus = false;
		zoomInId = 0;
	}
}
