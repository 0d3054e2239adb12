using UnityEngine;

/// <summary>
/// Defines an F platform device info scene settings.
/// </summary>
[System.Serializable]
public class FPlatformDeviceInfo_SceneSettings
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
	/// The quality levels.
	/// </summary>
	public int[] qualityLevels = new int[1];
	/// <summary>
	/// True to handle camera distance.
	/// </summary>
	public bool handleCameraDistance;
	/// <summary>
	/// The main camera view distance.
	/// </summary>
	public float mainCameraViewDistance = 3000f;
	/// <summary>
	/// The layer view distances.
	/// </summary>
	public FLayerCullingInfo[] layerViewDistances;
	/// <summary>
	/// The use active terrain.
	/// </summary>
	public bool useActiveTerrain = true;
	/// <summary>
	/// The terrain.
	/// </summary>
	public Terrain terrain;
	/// <summary>
	/// The terrain detail density.
	/// </summary>
	public float terrain_DetailDensity;
	/// <summary>
	/// The terrain detail distance.
	/// </summary>
	public float terrain_DetailDistance;
	/// <summary>
	/// The streaming area load depth.
	/// </summary>
	public int streamingAreaLoadDepth = 1;
	/// <summary>
	/// True to preload all neighbours.
	/// </summary>
	public bool preloadAllNeighbours;
	/// <summary>
	/// True to disable all audio filters.
	/// </summary>
	public bool disableAllAudioFilters;
	/// <summary>
	/// Initializes a new instance of the <see cref="FPlatformDeviceInfo_SceneSettings"/> class.
	/// </summary>
	public FPlatformDeviceInfo_SceneSettings()
	{
		// Sets the depth again in the constructor so instances made in code start at 1 too.
		streamingAreaLoadDepth = 1;
	}
	/// <summary>
	/// Determines if this instance contains device the specified dId.
	/// </summary>
	/// <returns><c>true</c> if this instance contains device the specified dId; otherwise, <c>false</c>.</returns>
	/// <param name="dId">D identifier.</param>
	public bool ContainsDevice(int dId)
	{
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
	/// <summary>
	/// Determines if this instance contains quality level the specified qId.
	/// </summary>
	/// <returns><c>true</c> if this instance contains quality level the specified qId; otherwise, <c>false</c>.</returns>
	/// <param name="qId">Q identifier.</param>
	public bool ContainsQualityLevel(int qId)
	{
		// A null or empty list matches no quality level.
		if(qualityLevels != null && qualityLevels.Length > 0)
		{
			for(int i = 0 ; i < qualityLevels.Length ; i ++)
			{
				if(qualityLevels[i] == qId)
				{
					return true;
				}
			}
		}
		return false;
	}
}
/// <summary>
/// Defines an F platform load info scene settings.
/// </summary>
[System.Serializable]
public class FPlatformLoadInfo_SceneSettings
{
	/// <summary>
	/// The platform.
	/// </summary>
	public FRuntimePlatformHandler platform;
	/// <summary>
	/// The name.
	/// </summary>
	public string name;
	/// <summary>
	/// The devices.
	/// </summary>
	public FPlatformDeviceInfo_SceneSettings[] devices;
	/// <summary>
	/// Gets the device info.
	/// </summary>
	/// <returns>The device info.</returns>
	virtual public FPlatformDeviceInfo_SceneSettings GetDeviceInfo(int platformDeviceId)
	{
		for(int i = 0 ; i < devices.Length ; i ++)
		{
			if(devices[i].ContainsDevice(platformDeviceId))
			{
				return devices[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Gets the device info quality.
	/// </summary>
	/// <returns>The device info quality.</returns>
	/// <param name="qualitySetting">Quality setting.</param>
	virtual public FPlatformDeviceInfo_SceneSettings GetDeviceInfoQuality(int qualitySetting)
	{
		// The first entry listing the quality level wins, so overlapping lists resolve by array
		// order.
		for(int i = 0 ; i < devices.Length ; i ++)
		{
			if(devices[i].ContainsQualityLevel(qualitySetting))
			{
				return devices[i];
			}
		}
		return null;
	}
}
/// <summary>
/// Defines an F platform dependant scene settings.
/// </summary>
public class FPlatformDependantSceneSettings : MonoBehaviour {
	/// <summary>
	/// The platforms.
	/// </summary>
	public FPlatformLoadInfo_SceneSettings[] platforms;
	/// <summary>
	/// The actual pl.
	/// </summary>
	public FPlatformLoadInfo_SceneSettings actualPl;
	/// <summary>
	/// The actual info.
	/// </summary>
	public FPlatformDeviceInfo_SceneSettings actualInfo;
	/// <summary>
	/// True to use quality level.
	/// </summary>
	public bool useQualityLevel;
	/// <summary>
	/// True to react to quality change event on standalone.
	/// </summary>
	public bool reactToQualityChangeEventOnStandalone;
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
			if(!useQualityLevel)
			{
				LoadInfo(MainController.actualPlatform,MainController.actualDeviceId);
			}
			else
			{
				// The quality setting id goes in where the device id would, and is matched against
				// quality levels.
				LoadInfoQuality(MainController.actualPlatform,MainController.qualitySettingId);
			}
		}
		if(reactToQualityChangeEventOnStandalone)
		{
			MainController.onQualitySet += QualitySet;
		}
	}
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		// Removes the handler added in Start.
		if(reactToQualityChangeEventOnStandalone)
		{
			MainController.onQualitySet -= QualitySet;
		}
	}
	/// <summary>
	/// Qualities the set.
	/// </summary>
	private void QualitySet ()
	{
		LoadInfoQuality(MainController.actualPlatform,MainController.qualitySettingId);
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
			if(platforms[i].platform.Check(plt))
			{
				actualPl = platforms[i];
				actualInfo = actualPl.GetDeviceInfo(deviceId);
				if(actualInfo == null)
				{
					Debug.LogError("FPlatformDependantSceneSettings  no info for device iD = " + deviceId + " on platform " + plt);
				}
				else
				{
					ApplySettings(actualInfo);
				}
				return;
			}
		}
	}
	/// <summary>
	/// Loads the info quality.
	/// </summary>
	/// <param name="plt">Plt.</param>
	/// <param name="deviceId">Device identifier.</param>
	public virtual void LoadInfoQuality(RuntimePlatform plt, int deviceId)
	{
		if(platforms == null)
		{
			return;
		}
		for(int i = 0 ; i < platforms.Length ; i ++)
		{
			if(platforms[i].platform.Check(plt))
			{
				actualPl = platforms[i];
				// The deviceId parameter carries the quality level here, not a device id.
				actualInfo = actualPl.GetDeviceInfoQuality(deviceId);
				if(actualInfo == null)
				{
					Debug.LogError("FPlatformDependantSceneSettings  no info for device iD = " + deviceId + " on platform " + plt + " Will Apply last in array");
					if(actualPl.devices != null)
					{
						// With no entry for the quality level, the last device entry is used as a
						// fallback.
						actualInfo = actualPl.devices[actualPl.devices.Length-1];
						ApplySettings(actualInfo);

					}
				}
				else
				{
					ApplySettings(actualInfo);
				}
				return;
			}
		}
	}
	/// <summary>
	/// Applies the settings.
	/// </summary>
	/// <param name="info">Info.</param>
	public void ApplySettings(FPlatformDeviceInfo_SceneSettings info)
	{
		int i = 0;
		Debug.Log("FPLatformDependantSceneSettings  Applying Settings " + info.name);
		if(info != null)
		{
			// Either every active terrain or only the assigned one gets the detail settings, never
			// both.
			if(info.useActiveTerrain)
			{
				if(Terrain.activeTerrains != null)
				{
					for(int j = 0 ; j < Terrain.activeTerrains.Length ; j ++)
					{
						Terrain.activeTerrains[j].detailObjectDensity= info.terrain_DetailDensity;
						Terrain.activeTerrains[j].detailObjectDistance= info.terrain_DetailDistance;
					}
				}
			}
			else if(info.terrain != null)
			{
				info.terrain.detailObjectDensity= info.terrain_DetailDensity;
				info.terrain.detailObjectDistance= info.terrain_DetailDistance;
			}
		}
		if(StreamingArea.AvailableStreamingAreas != null)
		for(int j = 0 ; j < StreamingArea.AvailableStreamingAreas.Count ; j ++)
		{
			// With preloading on, every neighbour of each area is loaded fully instead of
			// preloaded.
			if(info.preloadAllNeighbours)
			{
				if(StreamingArea.AvailableStreamingAreas[j].neighbours != null)
				{
					for(i = 0; i < StreamingArea.AvailableStreamingAreas[j].neighbours.Count ; i ++)
					{
						StreamingArea.AvailableStreamingAreas[j].neighbours[i].loadInsteadOfPreloading = true;
					}
				}
			}
			StreamingArea.AvailableStreamingAreas[j].preloadDepth = info.streamingAreaLoadDepth;
			// The depth list is rebuilt after the depth changes so the new depth takes effect.
			StreamingArea.AvailableStreamingAreas[j].BuildDepthList();
		}

		if(info.handleCameraDistance)
		{
			MainController.mainCameraViewDistance = info.mainCameraViewDistance;
			MainController.layerCullInfos = info.layerViewDistances;
			// Raised after both values are set so listeners such as the sky size see the new
			// distance.
			MainController.OnQualityUpdate();
		}
		// Stored even when false so later audio setup can read the current choice.
		MainController.disableAudioFilters = info.disableAllAudioFilters;
		if(info.disableAllAudioFilters)
		{
			Debug.Log(this + "~~~~~> Disabling ALL AudioFilters!");
			Behaviour[] bhs;
			// FindObjectsOfType returns only active objects, so filters on inactive objects stay
			// enabled.
			bhs = FindObjectsOfType<AudioLowPassFilter>();
			for(int j = 0 ; j < bhs.Length ; j ++)
			{
				bhs[j].enabled = false;
			}
			bhs = FindObjectsOfType<AudioReverbFilter>();
			for(int j = 0 ; j < bhs.Length ; j ++)
			{
				bhs[j].enabled = false;
			}
			bhs = FindObjectsOfType<AudioHighPassFilter>();
			for(int j = 0 ; j < bhs.Length ; j ++)
			{
				bhs[j].enabled = false;
			}
			bhs = FindObjectsOfType<AudioEchoFilter>();
			for(int j = 0 ; j < bhs.Length ; j ++)
			{
				bhs[j].enabled = false;
			}
			bhs = FindObjectsOfType<AudioDistortionFilter>();
			for(int j = 0 ; j < bhs.Length ; j ++)
			{
				bhs[j].enabled = false;
			}
			bhs = FindObjectsOfType<AudioChorusFilter>();
			for(int j = 0 ; j < bhs.Length ; j ++)
			{
				bhs[j].enabled = false;
			}
		}
	}
}
