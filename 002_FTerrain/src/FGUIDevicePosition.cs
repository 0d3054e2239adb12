using UnityEngine;

/// <summary>
/// Placement of a GUI object for one device or aspect ratio (FGUIPositionHandler entries).
/// </summary>
[System.Serializable]
public class FGUIDevicePosition
{
	public int aspectRatioId;
	public int deviceId;
	public Rect rect;
	public Vector3 position;
	/// <summary>
	/// Zero means no scale is stored.
	/// </summary>
	public Vector3 scale;

	public FGUIDevicePosition()
	{
	}

	public FGUIDevicePosition(int aspectRatio)
	{
		aspectRatioId = aspectRatio;
	}

	public FGUIDevicePosition(int aspectRatio, Vector3 pos)
	{
		aspectRatioId = aspectRatio;
		position = pos;
	}

	/// <summary>
	/// The stored x and y with the given z, so the object keeps its depth.
	/// </summary>
	public Vector3 GetPosition(float zPosition)
	{
		return new Vector3(position.x, position.y, zPosition);
	}

	public Vector3 GetScale()
	{
		return scale;
	}
}
