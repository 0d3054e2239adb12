/*
 * Chooses and loads a prefab from Resources based on a device id or quality id, one entry per
 * platform. A platform entry scans its device entries in array order and loads the first whose id
 * list contains the requested id. If none match, it uses deviceFallbackId, or the last device when
 * that is negative and fallback is allowed. Otherwise loadedGo is left null.
 */
using UnityEngine;
[System.Serializable]
public class FGameObjectDeviceLoadInfo 
{
	public string name;
	public string goResourceName;
	public GameObject loadedGo;
	public int[] deviceId = new int[1]{0};
	public int[] qualityId = new int[1]{0};
	public GameObject LoadObject(string resourceFolderPath)
	{
		// An unset resource name returns null and leaves any earlier loadedGo on this entry
		// unchanged.
		if(goResourceName == null || goResourceName.Length == 0)
			return null;
		// The path is the folder, a slash, then the name. For example, "Props" and "Tree" give
		// "Props/Tree".
		loadedGo = (GameObject)Resources.Load(resourceFolderPath+"/"+goResourceName,typeof(GameObject));
		return loadedGo;
	}
}
[System.Serializable]
public class FGameObjectPlatformLoadInfo
{
	public string name;
	public FRuntimePlatformHandler platform;
	public bool disableFallback;
	public FGameObjectDeviceLoadInfo[] devices;
	public GameObject loadedGo;
	/// <summary>
	/// A negative value means no fixed fallback index. With fallback enabled, the last device is
	/// used instead.
	/// </summary>
	public int deviceFallbackId = -1;
	
	public void LoadGo()
	{
	}
	
	public void LoadGo(int platformDepId, string resourceFolderPath, bool isQualityId = false)
	{
		for(int j = 0; j < devices.Length; j++)
		{
			// The flag only chooses which id list is searched. Both branches stop at the first
			// matching id.
			if(isQualityId)
			{
				if(devices[j].qualityId != null && devices[j].qualityId.Length > 0)
				{
					for(int i = 0; i < devices[j].qualityId.Length; i++)
					{
						if(devices[j].qualityId[i] == platformDepId)
						{
							loadedGo = devices[j].LoadObject(resourceFolderPath);
							return;
						}
					}
				}
			}
			else
			{
				if(devices[j].deviceId != null && devices[j].deviceId.Length > 0)
				{
					for(int i = 0; i < devices[j].deviceId.Length; i++)
					{
						if(devices[j].deviceId[i] == platformDepId)
						{
							loadedGo = devices[j].LoadObject(resourceFolderPath);
							
							return;
						}
					}
				}
			}
		}
		int index = deviceFallbackId;
		// With disableFallback set and a negative deviceFallbackId, the index stays out of range
		// and nothing is loaded.
		if(index < 0 && !disableFallback)
			index = devices.Length - 1;
		if(0 <= index && index < devices.Length)
		{
			loadedGo = devices[index].LoadObject(resourceFolderPath);
		}
		else
		{
			if(!disableFallback)
				Debug.LogError("FPlatformGOLoader: COULT NOT FIND CORRECT QUALITY LEVEL!");
			else
			{
				if(Debug.isDebugBuild)
					Debug.Log(this + ": will not load any gameobject for quality level "+platformDepId + " because fallback id is disabled");
			}
			loadedGo = null;
		}
		
	}

}
