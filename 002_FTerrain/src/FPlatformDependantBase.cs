using UnityEngine;
[System.Serializable]
/// <summary>
/// Defines an F platform device info.
/// </summary>
public class FPlatformDeviceInfo
{
	/// <summary>
	/// The name.
	/// </summary>
	public string name;
	/// <summary>
	/// The device identifier.
	/// </summary>
	public int[] deviceId = new int[1];
	/// <summary>
	/// Determines if this instance contains device the specified dId.
	/// </summary>
	/// <returns><c>true</c> if this instance contains device the specified dId; otherwise, <c>false</c>.</returns>
	/// <param name="dId">D identifier.</param>
	public bool ContainsDevice(int dId)
	{
		// A null or empty list matches no device.
		if(deviceId != null && deviceId.Length > 0)
		{
			for(int i = 0 ; i < deviceId.Length ; i ++)
			{
				if(deviceId[i] == dId)
				{
					return true;
				}
			}
		}
		return false;
	}
}
[System.Serializable]
/// <summary>
/// Defines an F platform load info.
/// </summary>
public class FPlatformLoadInfo
{
	/// <summary>
	/// The platform.
	/// </summary>
	public FRuntimePlatformHandler platform;
	/// <summary>
	/// The devices.
	/// </summary>
	public FPlatformDeviceInfo[] devices;
	/// <summary>
	/// Gets the device info.
	/// </summary>
	/// <returns>The device info.</returns>
	public virtual FPlatformDeviceInfo GetDeviceInfo(int platformDeviceId)
	{
		// The first entry holding the id wins, so devices sharing an id resolve by array order.
		for(int i = 0 ; i < devices.Length ; i ++)
		{
			if(devices[i].ContainsDevice(platformDeviceId))
			{
				return devices[i];
			}
		}
		return null;
	}
}

/// <summary>
/// Defines an F platform and device info.
/// </summary>
[System.Serializable]
public class FPlatformAndDeviceInfo
{
	/// <summary>
	/// The platforms.
	/// </summary>
	public FRuntimePlatformHandler[] platforms;
	/// <summary>
	/// The devices.
	/// </summary>
	public FPlatformDeviceInfo devices;
	/// <summary>
	/// Check the specified PLT and deviceId.
	/// </summary>
	/// <param name="plt">Plt.</param>
	/// <param name="deviceId">Device identifier.</param>
	public bool Check(RuntimePlatform plt,int deviceId)
	{
		// Every matching platform checks the same device list, so the loop only decides whether
		// any platform matches.
		for(int i = 0 ; i < platforms.Length ; i ++)
		{
			if(platforms[i].Check(plt))
			{
				if(devices.ContainsDevice(deviceId))
				{
					return true;
				}
			}
		}
		return false;
	}
}

/// <summary>
/// Defines an F platform dependant base.
/// </summary>
public class FPlatformDependantBase : MonoBehaviour {
	/// <summary>
	/// The platforms.
	/// </summary>
	public FPlatformLoadInfo[] platforms;
	/// <summary>
	/// The actual pl.
	/// </summary>
	public FPlatformLoadInfo actualPl;
	/// <summary>
	/// The actual info.
	/// </summary>
	public FPlatformDeviceInfo actualInfo;
	/// <summary>
	/// True to load on start.
	/// </summary>
	public bool loadOnStart = true;
	/// <summary>
	/// Start this instance.
	/// </summary>
	public virtual void Start()
	{
		if(loadOnStart)
		{
			LoadInfo(MainController.actualPlatform,MainController.actualDeviceId);
		}
	}
	/// <summary>
	/// Loads the info.
	/// </summary>
	/// <param name="plt">Plt.</param>
	/// <param name="deviceId">Device identifier.</param>
	public virtual void LoadInfo(RuntimePlatform plt, int deviceId)
	{
		if(platforms == null)
		{
			return;
		}
		for(int i = 0 ; i < platforms.Length ; i ++)
		{
			// Only the first matching platform is used, and the search stops there even if it has
			// no entry for the device.
			if(platforms[i].platform.Check(plt))
			{
				actualPl = platforms[i];
				actualInfo = actualPl.GetDeviceInfo(deviceId);
				// A missing device entry is logged and actualInfo is left null for callers to
				// check.
				if(actualInfo == null)
				{
					Debug.LogError(this + " no info for device iD = " + deviceId + " on platform " + plt);
				}
				return;
			}
		}
	}
}
