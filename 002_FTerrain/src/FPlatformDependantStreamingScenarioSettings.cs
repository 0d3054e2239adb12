using UnityEngine;
/// <summary>
/// Defines an F grid streamer settings.
/// </summary>
[System.Serializable]
public class FGridStreamer_Settings
{
	/// <summary>
	/// The name of the streamer.
	/// </summary>
	public string streamerName;
	/// <summary>
	/// The view distance.
	/// </summary>
	public int viewDistance = -999;
	/// <summary>
	/// The camera based view dist multiplier.
	/// </summary>
	public float cameraBasedViewDistMultiplier = 1f;
	/// <summary>
	/// The length of the load batch.
	/// </summary>
	public int loadBatchLength = -999;
	/// <summary>
	/// The length of the unload batch.
	/// </summary>
	public int unloadBatchLength = -999;
	/// <summary>
	/// The use view direction.
	/// </summary>
	public int useViewDirection = -999;
	/// <summary>
	/// The view direction cull multiplier.
	/// </summary>
	public int viewDirectionCullMultiplier = -999;
}
/// <summary>
/// Defines an F platform device info streaming scenario settings.
/// </summary>
[System.Serializable]
public class FPlatformDeviceInfo_StreamingScenarioSettings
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
	/// The streamers settings.
	/// </summary>
	public FGridStreamer_Settings[] streamersSettings;
	/// <summary>
	/// The name of the streamer.
	/// </summary>
	public string streamerName;
	/// <summary>
	/// The terrain load batch length.
	/// </summary>
	public int terrain_loadBatchLength = -999;
	/// <summary>
	/// The terrain view distance.
	/// </summary>
	public int terrain_viewDistance = 1;
	/// <summary>
	/// The terrain view distance level1.
	/// </summary>
	public int terrain_viewDistance_Lod1 = 2;
	/// <summary>
	/// The terrain detail view distance.
	/// </summary>
	public float terrain_detailViewDistance = 100f;
	/// <summary>
	/// The terrain detail density.
	/// </summary>
	public float terrain_detailDensity = 0.5f;
	/// <summary>
	/// The max shadow distance.
	/// </summary>
	public float maxShadowDistance = 500f;
	/// <summary>
	/// True to disable cubemap update.
	/// </summary>
	public bool disableCubemapUpdate;
	/// <summary>
	/// The main cubemap update rate.
	/// </summary>
	public float mainCubemapUpdateRate = 10f;
	/// <summary>
	/// The main cubemap resolution.
	/// </summary>
	public int mainCubemapResolution = 32;
	/// <summary>
	/// True to ignore thread priority.
	/// </summary>
	public bool ignoreThreadPriority;
	/// <summary>
	/// The load thread priority.
	/// </summary>
	public ThreadPriority loadThreadPriority = ThreadPriority.Normal;
	/// <summary>
	/// The pool mass object handler cam based view distance multiplier.
	/// </summary>
	public float poolMassObjHandler_camBasedViewDistMult = 1.2f;
	/// <summary>
	/// The slod mass object handler cam based view distance multiplier.
	/// </summary>
	public float slodMassObjHandler_camBasedViewDistMult = 1.2f;
	/// <summary>
	/// True to disable all audio filters.
	/// </summary>
	public bool disableAllAudioFilters;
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
/// Defines an F platform load info streaming scenario settings.
/// </summary>
[System.Serializable]
public class FPlatformLoadInfo_StreamingScenarioSettings
{
	/// <summary>
	/// The name.
	/// </summary>
	public string name;
	/// <summary>
	/// The platform.
	/// </summary>
	public FRuntimePlatformHandler platform;
	/// <summary>
	/// The devices.
	/// </summary>
	public FPlatformDeviceInfo_StreamingScenarioSettings[] devices;
	/// <summary>
	/// Gets the device info.
	/// </summary>
	/// <returns>The device info.</returns>
	public virtual FPlatformDeviceInfo_StreamingScenarioSettings GetDeviceInfo(int platformDeviceId)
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
	public virtual FPlatformDeviceInfo_StreamingScenarioSettings GetDeviceInfoQuality(int qualitySetting)
	{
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
