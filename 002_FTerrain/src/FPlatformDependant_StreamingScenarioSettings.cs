/*
 * Applies per-platform, per-device streaming, terrain, camera, shadow and audio settings to global
 * singletons and static MainController values. ProcessInfo reads the current platform and either
 * the device id or the quality id from MainController. It picks the first platform entry whose
 * Check passes, then that entry's device info, and passes it to ApplySettings. It runs on Start
 * when loadOnStart is set, and again on each MainController.onQualitySet event when subscribed.
 * Within ApplySettings, the camera view distance is written before the mass-object and grid
 * streamers derive their view distances from it.
 */
using UnityEngine;

/// <summary>
/// Platform and device ID dependant configuration script for the StreamingScenarioSettings
/// //
/// Загрузка зависимой конфигурации для стриминга и терраина (так же применение)
/// </summary>
public class FPlatformDependant_StreamingScenarioSettings : MonoBehaviour {

	public FPlatformLoadInfo_StreamingScenarioSettings[] platforms;
	/// <summary>
	/// The platform entry and device info chosen by the most recent successful lookup. They are
	/// left unchanged when no platform matches.
	/// </summary>
	public FPlatformLoadInfo_StreamingScenarioSettings actualPl;
	public FPlatformDeviceInfo_StreamingScenarioSettings actualInfo;
	public bool useQualityLevel;
	public bool loadOnStart = true;
	/// <summary>
	/// When no device entry matches, the last entry in the platform's devices array is applied
	/// instead.
	/// </summary>
	public bool useLastIfNotFound = true;
	
	public bool reactToQualityChangeEventOnStandalone = true;

	public virtual void Start() 
	{
		// Subscription happens after the first load, so the handler only covers later quality
		// changes.
		if(loadOnStart)
			ProcessInfo();
		if(reactToQualityChangeEventOnStandalone)
			MainController.onQualitySet += OnQualitySet;
	}

	/// <summary>
	/// Removes the quality handler added in Start.
	/// </summary>
	void OnDestroy()
	{
		if(reactToQualityChangeEventOnStandalone)
			MainController.onQualitySet -= OnQualitySet;
	}

	void OnQualitySet()
	{
		ProcessInfo();
	}

	public virtual void ProcessInfo()
	{
		// The two paths differ only in which MainController id is matched and how the platform
		// entry looks it up.
		if(!useQualityLevel)
			LoadInfo(MainController.actualPlatform, MainController.actualDeviceId);
		else
			LoadInfoQuality(MainController.actualPlatform, MainController.qualitySettingId);
	}

	public virtual void LoadInfo(RuntimePlatform plt, int deviceId)
	{
		if(platforms == null)
			return;
		// Only the first platform whose Check accepts plt is used. If none accept it, no settings
		// are applied.
		for(int i = 0; i < platforms.Length; i++)
		{
			if( platforms[i].platform.Check(plt))
			{
				actualPl = platforms[i];
				actualInfo = actualPl.GetDeviceInfo(deviceId);

				if(actualInfo == null)
				{
					if(actualPl.devices != null && useLastIfNotFound)
					{
						// The fallback is applied, and the error below is still logged, because
						// the requested id had no entry.
						actualInfo = actualPl.devices[actualPl.devices.Length-1];
						ApplySettings(actualInfo);
					}
					Debug.LogError("FPlatformDependant_StreamingScenarioSettings  no info for device iD = "+deviceId+" on platform "+plt);
					return;
				}
				ApplySettings(actualInfo);
				return;
			}
		}
	}

	/// <summary>
	/// Despite its name, deviceId here carries the quality setting id from ProcessInfo.
	/// </summary>
	public virtual void LoadInfoQuality(RuntimePlatform plt, int deviceId)
	{
		if(platforms == null)
			return;
		for(int i = 0; i < platforms.Length; i++)
		{
			if( platforms[i].platform.Check(plt))
			{
				actualPl = platforms[i];
				actualInfo = actualPl.GetDeviceInfoQuality(deviceId);
				if(actualInfo == null)
				{
					if(actualPl.devices != null && useLastIfNotFound)
					{
						actualInfo = actualPl.devices[actualPl.devices.Length-1];

						ApplySettings(actualInfo);
					}
					Debug.LogError("FPlatformDependant_StreamingScenarioSettings  no info for device iD = "+deviceId+" on platform "+plt);
					return ;
				}
				ApplySettings(actualInfo);
				return;
			}
		}

	}

	public void ApplySettings(FPlatformDeviceInfo_StreamingScenarioSettings info)
	{
		Debug.Log(">>>>>>>>>>   FPlatformDependant_StreamingScenarioSettings  Applying Settings "+info.name+" <<<<<<<<<<<<<<");
		// The terrain block needs both the streamer singleton and its terrain root. Without them,
		// only the non-terrain settings below are applied.
		if(FUnityTerrainGridStreamer.instance != null && FUnityTerrainGridStreamer.instance.terrainRoot != null)
		{
			// Throughout ApplySettings, a value of -999 leaves the current setting unchanged.
			if(info.terrain_viewDistance != -999)
				FUnityTerrainGridStreamer.instance.lodRadius[0] = info.terrain_viewDistance;
			if(info.terrain_viewDistance_Lod1 != -999)
			{
				// Cell size is the grid's world size divided by its cell count on each axis. The y
				// components of gridSize and gridResolution are used for the Z axis.
				float cellSizeX = FUnityTerrainGridStreamer.instance.gridSize.x / FUnityTerrainGridStreamer.instance.gridResolution.x;
				float cellSizeZ = FUnityTerrainGridStreamer.instance.gridSize.y / FUnityTerrainGridStreamer.instance.gridResolution.y;

				// this is a 'special' case that introduces 'Lod1' grid radius range
				// but lets make sure it is within reasonable range
				float minSizeOfACell = Mathf.Min(cellSizeX,cellSizeZ);
				float minTerrainViewDistance = info.terrain_viewDistance_Lod1 * minSizeOfACell;
				// The Lod1 radius is counted in cells, so it is converted to world units with the
				// smaller cell side and raised until it reaches the camera view distance. Example:
				// cells of 100 by 80 with a radius of 3 give 240. Against a camera distance of
				// 500, the radius becomes ceil(500 / 80), which is 7.
				if( minTerrainViewDistance < info.mainCameraViewDistance )
				{
					int adjustedLod1Radius = Mathf.CeilToInt(info.mainCameraViewDistance/minSizeOfACell);
					Debug.LogWarning(this + " minTerrainViewDistance: "+minTerrainViewDistance + " < info.mainCameraViewDistance: "+info.mainCameraViewDistance +
					                 ".\nAdjusted info.terrain_viewDistance_Lod1: "+info.terrain_viewDistance_Lod1 + " -> "+ adjustedLod1Radius +
					                 "\nminSizeOfACell: "+minSizeOfACell);
					// The corrected radius is written back into the shared info object, so later
					// applications of the same entry start from it.
					info.terrain_viewDistance_Lod1 = adjustedLod1Radius;
				}

				FUnityTerrainGridStreamer.instance.lodRadius[1] = info.terrain_viewDistance_Lod1;
			}
			if(info.terrain_detailDensity != -999)
				FUnityTerrainGridStreamer.instance.terrainRoot.runtimeLodSettings[0].detailObjectDensity = info.terrain_detailDensity;
			if(info.terrain_detailViewDistance != -999)
				FUnityTerrainGridStreamer.instance.terrainRoot.runtimeLodSettings[0].detailObjectDistance = info.terrain_detailViewDistance;
			
			// The detail density and distance above only take effect on the terrain through this
			// call.
			FUnityTerrainGridStreamer.instance.terrainRoot.ApplyLodSettings();
			
			if(info.terrain_loadBatchLength != -999)
				FUnityTerrainGridStreamer.instance.lodLoadBatchLength = info.terrain_loadBatchLength;
			
			// lodRadius and the batch length set above are pushed to the grid through this call.
			FUnityTerrainGridStreamer.instance.ApplyLodGridOptions();	
		}
		else
			Debug.LogError("FPlatformDependant_StreamingScenarioSettings ApplySettings ERROR TERRAIN NOT FOUND ");
		if(info.handleCameraDistance)
		{
			// This must precede the mass handlers and grid streamers below, which all multiply
			// MainController.mainCameraViewDistance.
			MainController.mainCameraViewDistance = info.mainCameraViewDistance;
			MainController.layerCullInfos = info.layerViewDistances;
		}
		// A negative multiplier skips the handler and keeps its current view distance.
		if(FMassPoolObjectHandler.Instance && info.poolMassObjHandler_camBasedViewDistMult >= 0)
			FMassPoolObjectHandler.Instance.SetViewDistance(MainController.mainCameraViewDistance * info.poolMassObjHandler_camBasedViewDistMult);

		if(FMassSLODHandler.Instance && info.slodMassObjHandler_camBasedViewDistMult >= 0)
			FMassSLODHandler.Instance.SetViewDistance(MainController.mainCameraViewDistance * info.slodMassObjHandler_camBasedViewDistMult);

		///	CUSTOM GRASS SHADER CONTROLLER
		if(CustomGrassShaderController.sharedController && info.terrain_detailViewDistance >= 0 )
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("Applying CustomGrassShaderController  view Dist =" + info.terrain_detailViewDistance);
			}
			// The grass controller takes a squared distance. For example, 60 becomes 3600.
			CustomGrassShaderController.sharedController.GrassSqrViewDistance = info.terrain_detailViewDistance * info.terrain_detailViewDistance;
		}
		else
			Debug.LogError("CustomGrassShaderController Setup ERROR");
		//	API EXTENTION
		if(info.streamersSettings != null)
		{
			for(int i = 0;i < info.streamersSettings.Length; i++)
			{
				if(info.streamersSettings[i] != null)
				{
					FGridStreamer_Settings streamInfo = info.streamersSettings[i];
					// Each streamer is looked up by name. Entries whose streamer is not found are
					// logged and skipped.
					FGridStreamer target = FGridStreamer.GetStreamer(info.streamersSettings[i].streamerName);
					if(target != null)
					{
						if(streamInfo.viewDistance != -999)
							target.lodRadius[0] = streamInfo.viewDistance;
						if(streamInfo.loadBatchLength != -999)
							target.lodLoadBatchLength = streamInfo.loadBatchLength;
						if(streamInfo.unloadBatchLength != -999)
							target.lodUnloadBatchLength = streamInfo.unloadBatchLength;
						if(streamInfo.useViewDirection != -999)
							target.lodDontUseViewDir = (streamInfo.useViewDirection == 0);
						if(streamInfo.viewDirectionCullMultiplier != -999)
							target.lodViewDirCullCenterOffMult = streamInfo.viewDirectionCullMultiplier;
						// This call has no -999 check, so it always runs, scaled by the camera
						// view distance set above.
						target.SetViewDistance(streamInfo.cameraBasedViewDistMultiplier * MainController.mainCameraViewDistance);
						target.ApplyLodGridOptions();
					}
					else
						Debug.LogError("--- [ERROR] Grid Streamer "+info.streamersSettings[i].streamerName +" not found. Cannot apply scenario settings");
				}
			}
		}
		if(info.maxShadowDistance != -999)
		{
			QualitySettings.shadowDistance = info.maxShadowDistance;
			MainController.maxShadowDistance = info.maxShadowDistance;
		}
		if(info.mainCubemapUpdateRate != -999)
			MainController.mainCubemapUpdateRate = info.mainCubemapUpdateRate;
		if(info.mainCubemapResolution != -999)
			MainController.mainCubemapResolution = info.mainCubemapResolution;
		if(ResourcesStreamer.sharedStreamer != null && !info.ignoreThreadPriority)
			ResourcesStreamer.sharedStreamer.config.backgroundLoadingPriority = info.loadThreadPriority;
		// Runs after every value above has been written, so MainController sees the final camera
		// and shadow settings.
		if(info.handleCameraDistance)
			MainController.OnQualityUpdate();
		// The flag is stored even when false. Only filters found by FindObjectsOfType at this
		// moment are disabled here.
		MainController.disableAudioFilters = info.disableAllAudioFilters;
		if(info.disableAllAudioFilters)
		{
			Debug.Log(this + "~~~~~> Disabling ALL AudioFilters!");
			// Reset all audio filters
			Behaviour[] all = FindObjectsOfType<AudioLowPassFilter>();
			foreach (Behaviour child in all) 
				child.enabled = false;

			all = FindObjectsOfType<AudioReverbFilter>();
			foreach (Behaviour child in all) 
				child.enabled = false;

			all = FindObjectsOfType<AudioHighPassFilter>();
			foreach (Behaviour child in all) 
				child.enabled = false;

			all = FindObjectsOfType<AudioEchoFilter>();
			foreach (Behaviour child in all) 
				child.enabled = false;

			all = FindObjectsOfType<AudioDistortionFilter>();
			foreach (Behaviour child in all) 
				child.enabled = false;

			all = FindObjectsOfType<AudioChorusFilter>();
			foreach (Behaviour child in all) 
				child.enabled = false;
		}
	}
}
