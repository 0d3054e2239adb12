/*
 * Settings panel that shows terrain streamer, resource streamer, shadow, cubemap and quality
 * values as editable text boxes. On first show it copies the FGridStreamer list, creates one
 * settings widget per grid streamer from a prototype, then fills every box from the live values;
 * showing it again while visible only refreshes the display. ApplyStreamer parses each box, writes
 * back only the values that parse, forwards to each per-streamer widget, then reapplies terrain
 * LOD settings and grid options. Hiding destroys the per-streamer widgets, and a few buttons
 * unload assets, force garbage collection, or print and clear hiccup reports.
 */
using UnityEngine;

public class FGUI_StreamingSettingsPanel : FGUIBasePanel
{
	// streamer settings
	public FGUI_GridStreamer_settings streamerSettingsPrototype;
	public System.Collections.Generic.List<FGUI_GridStreamer_settings>
		streamersSettings;
	public dfControl streamersPanel;

	/// <summary>
	/// Assigned in ShowPanel; UpdateStreamerDisplay and ApplyStreamer dereference it, so they
	/// depend on ShowPanel having run first.
	/// </summary>
	FUnityTerrainGridStreamer terrainStreamer;
	FGridStreamer[] gridStreamers;

	public dfTextbox loadbatchLength_in;
	public int loadbatchLength;

	public dfTextbox unloadBatchLength_in;
	public int unloadBatchLength;

	public dfTextbox viewDistance_in;
	public int viewDistance;

	public dfTextbox viewDistanceLod1_in;
	public int viewDistanceLod;

	public dfTextbox viewDirCullMultiplier_in;
	public int viewDirCullMultiplier;

	public dfTextbox unloadQueueCapacity_in;

	public dfTextbox maxLoadRequestsPerFrame_in;

	public dfTextbox maxBigAssetUnloadPerFrame_in;

	public dfTextbox maxMediumAssetUnloadPerFrame_in;

	public dfTextbox maxSmallAssetUnloadPerFrame_in;

	public dfTextbox threadLoadPriority_in;

	public dfTextbox wantedFPS_in;

	public dfTextbox vSync_in;

	public dfTextbox viewDirActive_in;

	public dfTextbox terrainDetailDensity_in;
	public dfTextbox terrainDetailViewDistance_in;

	public dfTextbox useLoadAsync_in;

	public dfLabel resourcesStreamer_Stats;

	public dfLabel lodRunning_disp;

	public dfLabel cellsToLoad_disp;

	public dfLabel cellsToUnload_disp;

	public dfTextbox mainCameraViewDistance_in;

	public dfTextbox shadowMaxDistance_in;

	public dfTextbox cubemapRenderToggle_in;

	public dfTextbox terrainLOD0CastShadows_in;

	public override void ShowPanel()
	{
		// Already visible: only the values are refreshed, so widgets are not created a second
		// time.
		if (this.actualStatus)
		{
			UpdateStreamerDisplay();
			return;
		}

		base.ShowPanel();

		// ToArray takes a snapshot, so later changes to the static list do not change the set of
		// widgets built here.
		if (FGridStreamer.streamers != null)
			gridStreamers = FGridStreamer.streamers.ToArray();
		else
			gridStreamers = new FGridStreamer[0];

		terrainStreamer = FUnityTerrainGridStreamer.instance;

		if (gridStreamers != null)
		{
			streamersSettings = new System.Collections.Generic.List<FGUI_GridStreamer_settings>();
			for (int i = 0; i < gridStreamers.Length; i++)
			{
				// Each widget is a fresh copy of the prototype, activated and added under
				// streamersPanel; DestroyStuff destroys these copies on hide.
				FGUI_GridStreamer_settings gs = ((GameObject)Instantiate(streamerSettingsPrototype.gameObject)).
					GetComponent<FGUI_GridStreamer_settings>();
				gs.gameObject.SetActive(true);
				gs.Setup(gridStreamers[i]);
				streamersPanel.AddControl(gs.control);
				streamersSettings.Add(gs);
			}
		}

		UpdateStreamerDisplay();
	}

	public override void HidePanel()
	{
		base.HidePanel();
		DestroyStuff();
	}

	public void DestroyStuff()
	{
		if (streamersSettings != null)
		{
			for (int i = 0; i < streamersSettings.Count; i++)
			{
				Destroy(streamersSettings[i].gameObject);
			}
		}
		streamersSettings = null;
	}

	public void UpdateStreamerDisplay()
	{
		mainCameraViewDistance_in.Text = "" + MainController.mainCameraViewDistance;
		// Only the y component of shadowRange is shown and edited as the maximum shadow distance.
		shadowMaxDistance_in.Text = "" + FShadowDistanceHandler.instance.shadowRange.y;
		RealtimeCubemapRenderer rtcr =
			RealtimeCubemapRenderer.GetBestInstance("MainCubemapRenderer");
		// Without a renderer found under this name, the toggle box keeps whatever text it had.
		if (rtcr != null)
		{
			// Booleans are written as 0 or 1 so ApplyStreamer can parse them back as integers.
			if (rtcr.render)
				cubemapRenderToggle_in.Text = "" + 1;
			else
				cubemapRenderToggle_in.Text = "" + 0;
		}

		loadbatchLength_in.Text = "" + terrainStreamer.lodLoadBatchLength;
		unloadBatchLength_in.Text = "" + terrainStreamer.lodUnloadBatchLength;
		// Index 0 feeds the main view distance box and index 1 the LOD1 box, so lodRadius needs at
		// least two entries.
		viewDistance_in.Text = "" + terrainStreamer.lodRadius[0];
		viewDistanceLod1_in.Text = "" + terrainStreamer.lodRadius[1];
		viewDirCullMultiplier_in.Text = "" +
			terrainStreamer.lodViewDirCullCenterOffMult;
		unloadQueueCapacity_in.Text = "" +
			ResourcesStreamer.sharedStreamer.config.UnloadQueueCapacity;
		maxLoadRequestsPerFrame_in.Text = "" +
			ResourcesStreamer.sharedStreamer.config.MaxConcurrentLoadingAssets;
		maxBigAssetUnloadPerFrame_in.Text = "" +
			ResourcesStreamer.sharedStreamer.config.MaxBigAssetUnloadPerCycle;
		maxMediumAssetUnloadPerFrame_in.Text = "" +
			ResourcesStreamer.sharedStreamer.config.MaxMediumAssetUnloadPerCycle;
		maxSmallAssetUnloadPerFrame_in.Text = "" +
			ResourcesStreamer.sharedStreamer.config.MaxSmallAssetUnloadPerCycle;
		// The ThreadPriority enum is shown as its integer value; ApplyStreamer casts the parsed
		// integer back.
		threadLoadPriority_in.Text = "" +
			(int)ResourcesStreamer.sharedStreamer.config.backgroundLoadingPriority;

		// Only the first runtime LOD setting's detail distance, density and shadow flag are shown.
		terrainDetailViewDistance_in.Text = "" +
			FUnityTerrainGridStreamer.instance.terrainRoot.
			runtimeLodSettings[0].detailObjectDistance;
		terrainDetailDensity_in.Text = "" +
			FUnityTerrainGridStreamer.instance.terrainRoot.
			runtimeLodSettings[0].detailObjectDensity;
		if (FUnityTerrainGridStreamer.instance.terrainRoot.
			runtimeLodSettings[0].castShadows)
			terrainLOD0CastShadows_in.Text = "" + 1;
		else
			terrainLOD0CastShadows_in.Text = "" + 0;

		useLoadAsync_in.Text = "" + 0;
		wantedFPS_in.Text = "" + Application.targetFrameRate;
		vSync_in.Text = "" + QualitySettings.vSyncCount;
		lodRunning_disp.Text = "" + terrainStreamer.IsLODProcessRunning;

		cellsToLoad_disp.Text = "" + terrainStreamer.CountCellsToLoad();
		cellsToUnload_disp.Text = "" + terrainStreamer.CountCellsToUnload();

		// The flag is inverted for display: lodDontUseViewDir true shows 0, meaning view-direction
		// culling is off.
		if (terrainStreamer.lodDontUseViewDir)
			viewDirActive_in.Text = "" + 0;
		else
			viewDirActive_in.Text = "" + 1;

		resourcesStreamer_Stats.Text = "CurrentlyLoadedResources :" +
			ResourcesStreamer.sharedStreamer.CurrentlyLoadedResources + "\n" +
			"  AssetsLoading : " + ResourcesStreamer.sharedStreamer.AssetsLoading +
			" \n \n TotalAssetsInUnloadQueue : " +
			ResourcesStreamer.sharedStreamer.AssetsInUnloadQueues;


		// Each per-streamer widget refreshes its own fields after the shared values.
		if (streamersSettings != null)
		{
			for (int i = 0; i < streamersSettings.Count; i++)
				streamersSettings[i].UpdateStreamerDisplay();
		}
	}

	public void ApplyStreamer()
	{
		// Each box is parsed on its own; one that fails to parse, such as empty text or "abc",
		// leaves its setting unchanged while the rest still apply.
		int v = -1;
		float f = -1;

		if (int.TryParse(loadbatchLength_in.Text, out v))
			terrainStreamer.lodLoadBatchLength = v;
		if (int.TryParse(unloadBatchLength_in.Text, out v))
			terrainStreamer.lodUnloadBatchLength = v;
		if (int.TryParse(viewDistance_in.Text, out v))
			terrainStreamer.lodRadius[0] = v;
		if (int.TryParse(viewDistanceLod1_in.Text, out v))
			terrainStreamer.lodRadius[1] = v;
		if (int.TryParse(viewDirCullMultiplier_in.Text, out v))
			terrainStreamer.lodViewDirCullCenterOffMult = v;
		// 0 turns view-direction culling off; any other integer turns it on.
		if (int.TryParse(viewDirActive_in.Text, out v))
		{
			if (v == 0)
				terrainStreamer.lodDontUseViewDir = true;
			else
				terrainStreamer.lodDontUseViewDir = false;
		}


		if (int.TryParse(unloadQueueCapacity_in.Text, out v))
			ResourcesStreamer.sharedStreamer.config.UnloadQueueCapacity = v;
		if (int.TryParse(maxLoadRequestsPerFrame_in.Text, out v))
			ResourcesStreamer.sharedStreamer.config.MaxConcurrentLoadingAssets = v;
		if (int.TryParse(maxBigAssetUnloadPerFrame_in.Text, out v))
			ResourcesStreamer.sharedStreamer.config.MaxBigAssetUnloadPerCycle = v;
		if (int.TryParse(maxMediumAssetUnloadPerFrame_in.Text, out v))
			ResourcesStreamer.sharedStreamer.config.MaxMediumAssetUnloadPerCycle = v;
		if (int.TryParse(maxSmallAssetUnloadPerFrame_in.Text, out v))
			ResourcesStreamer.sharedStreamer.config.MaxSmallAssetUnloadPerCycle = v;

		// Per-streamer widgets apply their own values before the global frame rate, vSync and
		// terrain settings.
		if (streamersSettings != null)
		{
			for (int i = 0; i < streamersSettings.Count; i++)
				streamersSettings[i].ApplyStreamer();
		}

		// The parsed integer is cast straight to ThreadPriority, the same form the display writes.
		if (int.TryParse(threadLoadPriority_in.Text, out v))
			ResourcesStreamer.sharedStreamer.config.backgroundLoadingPriority =
				(ThreadPriority)v;
		if (int.TryParse(wantedFPS_in.Text, out v))
			Application.targetFrameRate = v;
		if (int.TryParse(vSync_in.Text, out v))
			QualitySettings.vSyncCount = v;

		// Detail and shadow edits go into runtimeLodSettings[0] and take effect only through the
		// ApplyLodSettings call after them.
		if (FUnityTerrainGridStreamer.instance != null &&
			FUnityTerrainGridStreamer.instance.terrainRoot != null)
		{
			if (float.TryParse(terrainDetailViewDistance_in.Text, out f))
				FUnityTerrainGridStreamer.instance.terrainRoot.
					runtimeLodSettings[0].detailObjectDistance = f;
			if (float.TryParse(terrainDetailDensity_in.Text, out f))
				FUnityTerrainGridStreamer.instance.terrainRoot.
					runtimeLodSettings[0].detailObjectDensity = f;



			if(int.TryParse(terrainLOD0CastShadows_in.Text, out v))
			{
				// Here only values above 0 enable shadows, so -1 disables them, unlike the other
				// toggles where any non-zero value enables.
				if(v > 0)
					FUnityTerrainGridStreamer.instance.terrainRoot.
					runtimeLodSettings[0].castShadows = true;
				else
					FUnityTerrainGridStreamer.instance.terrainRoot.
					runtimeLodSettings[0].castShadows = false;
			}
			FUnityTerrainGridStreamer.instance.terrainRoot.ApplyLodSettings();
		}

		if (float.TryParse(mainCameraViewDistance_in.Text, out f))
		{
			MainController.mainCameraViewDistance = f;
			// Layer culling is rebuilt so the camera uses the new view distance.
			if(GameController.cameraController != null) GameController.cameraController.SetupLayerCullingInfo();
		}

		if (float.TryParse(shadowMaxDistance_in.Text, out f))
			FShadowDistanceHandler.instance.shadowRange.y = f;
		RealtimeCubemapRenderer rtcr =
			RealtimeCubemapRenderer.GetBestInstance("MainCubemapRenderer");
		if (rtcr != null)
		{
			// 0 stops cubemap rendering; any other integer starts it.
			if (int.TryParse(cubemapRenderToggle_in.Text, out v))
			{
				if (v == 0)
					rtcr.render = false;
				else
					rtcr.render = true;
			}
		}


		// Runs last so the grid picks up the batch lengths, radii and culling values set above.
		terrainStreamer.ApplyLodGridOptions();
	}

	/// <summary>
	/// Drops the references to the streamers so this destroyed panel no longer holds them.
	/// </summary>
	public void OnDestroy()
	{
		if (gridStreamers != null)
		{
			for (int i = 0; i < gridStreamers.Length; i++)
			{
				gridStreamers[i] = null;
			}
		}
		gridStreamers = null;
		terrainStreamer = null;
	}

	public void UnloadUnusedAssets_button()
	{
		// Unity's asset unload; results show in the resources stats on the next display refresh.
		Resources.UnloadUnusedAssets();
	}

	public void GCCollect_button()
	{
		System.GC.Collect();
	}

	public void PrintHiccupStats_button()
	{
		CGameObjectStreamer.PrintHiccupReport();
	}

	public void ClearHiccupsStats_button()
	{
		CGameObjectStreamer.ClearHiccupReport();
	}
}
