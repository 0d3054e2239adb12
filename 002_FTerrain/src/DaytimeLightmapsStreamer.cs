/*
 * Streams each time-of-day's lightmap textures and light probes in and out as FDaytime's time
 * changes. Every DaytimeLightmaps entry covers one DaytimeSpan. On each onDaytimeUpdate event a
 * coroutine first unloads the textures and probes of entries whose span misses the current time.
 * It then loads the matching entry's far and near lightmaps into FLightmapsManager slots by list
 * position, reapplies saved renderer atlasing, switches that entry's runtime lights on and loads
 * its probes. The updatingAsync flag makes a new update wait behind a running one, and start and
 * end are announced through DaytimeLightmapsStreamerEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("Streaming/Daytime Lightmaps Streamer")]
public class DaytimeLightmapsStreamer : MonoBehaviour
{
	/// <summary>
	/// The first streamer to Awake keeps this slot, and later ones do not overwrite it. OnDestroy
	/// clears it only when it still points at the destroyed streamer.
	/// </summary>
	public static DaytimeLightmapsStreamer instance;
	public DaytimeLightmapsSceneManager sceneManager;

	public List<DaytimeLightmaps> daytimeLightmaps;

	/// <summary>
	/// Guards against subscribing to FDaytime.onDaytimeUpdate twice and against unsubscribing when
	/// not subscribed.
	/// </summary>
	bool eventReg;
	bool updatingAsync;
	/// <summary>
	/// Set when the object is disabled in the middle of an update, so that OnEnable restarts the
	/// whole update.
	/// </summary>
	bool resumeUpdate;

	/// <summary>
	/// Editor reset: picks up a scene manager on the same GameObject if none is assigned, and
	/// empties the daytime list.
	/// </summary>
	void Reset() {
		if(sceneManager == null) {
			sceneManager = gameObject.GetComponent<DaytimeLightmapsSceneManager>();
		}
		daytimeLightmaps = new List<DaytimeLightmaps>();
	}

	void Awake()
	{
		if(instance == null) {
			instance = this;
		}
		RegisterEvents();
	}

	void OnEnable()
	{
		if(resumeUpdate) {
			resumeUpdate = false;
			UpdateLightmaps();
		}
	}

	/// <summary>
	/// Stopping all coroutines also drops any updates still waiting in their updatingAsync loop.
	/// The slots may be left half replaced, which is why the update is run again on enable.
	/// </summary>
	void OnDisable()
	{
		if(updatingAsync) {
			StopAllCoroutines();
			updatingAsync = false;
			resumeUpdate = true;
		}
	}
		
	/// <summary>
	/// Unsubscribing first keeps a daytime event from starting a new update while the running
	/// coroutines are stopped and every daytime is unloaded.
	/// </summary>
	void OnDestroy()
	{
		UnregisterEvents();
		StopAllCoroutines();
		UnloadAllDaytimes();
		if(instance == this) {
			instance = null;
		}
	}

	void RegisterEvents()
	{
		if(!eventReg) {
			eventReg = true;

			FDaytime.onDaytimeUpdate += OnDaytimeUpdate;
		}
	}

	void UnregisterEvents()
	{
		if(eventReg) {
			FDaytime.onDaytimeUpdate -= OnDaytimeUpdate;

			eventReg = false;
		}
	}

	public void OnDaytimeUpdate()
	{
		UpdateLightmaps();
	}

	/// <summary>
	/// Each call starts a separate coroutine. If an update is already running, the new one spins in
	/// UpdateLightmapsAsync until updatingAsync clears.
	/// </summary>
	public void UpdateLightmaps()
	{
		StartCoroutine( UpdateLightmapsAsync() );
	}

	/// <summary>
	/// Returns the span of the first entry whose span contains FDaytime.TimeOfDay, so overlapping
	/// spans resolve to the earlier list entry. Returns null when none match.
	/// </summary>
	public DaytimeSpan CurrentDaytimeSpan {
		get {
			DaytimeLightmaps dtl;
			dtl = daytimeLightmaps.Find(d => d.daytimeSpan.TimeInRange(FDaytime.TimeOfDay));
			if(dtl != null)
				return dtl.daytimeSpan;
			return null;
		}
	}

	/// <summary>
	/// Jumps the clock to the start of the entry after the current one, wrapping around. For
	/// example, with 3 entries and current index 2, (2+1)%3 = 0 gives the first entry. If no span
	/// matches, FindIndex gives -1 and (−1+1)%Count = 0 also selects the first entry.
	/// </summary>
	public void NextDaytime()
	{
		if(daytimeLightmaps == null || daytimeLightmaps.Count == 0) {
			return;
		}
		int cIndex;
		cIndex = daytimeLightmaps.FindIndex(d => d.daytimeSpan.TimeInRange(FDaytime.TimeOfDay));
		cIndex = (cIndex+1)%daytimeLightmaps.Count;
		FDaytime.TimeOfDay = daytimeLightmaps[cIndex].daytimeSpan.Begin;
	}

	public IEnumerator UpdateLightmapsAsync()
	{
		while(updatingAsync) {
			yield return null;
		}
		updatingAsync = true;
		DaytimeLightmapsStreamerEvents.OnDaytimeLightmapsUpdateStart();
		if(daytimeLightmaps != null)
		{
			Debug.Log(this + ":UpdateLightmapsAsync() [" + TimeSpan.FromSeconds(FDaytime.TimeOfDay) + "]");
			// A new LightmapData is made for every slot, so a null request leaves that texture empty.
			LightmapData data;
			DaytimeLightmaps cDtlm = null;
			int i;

			// Streamed lightmaps go into slots 0..streamLMs.Count-1, which is the reserved range
			// that ClearReservedLightmaps empties. Applying right after clearing hands
			// LightmapSettings an array without the old textures before they are unloaded below.
			FLightmapsManager.StartLightmapEditing();
			FLightmapsManager.ClearReservedLightmaps(); // Works ok if reservedLightmaps = 0, otherwise this won't fly.
			FLightmapsManager.ApplyLightmaps();

			// We need to unload the unneeded lightmaps first to preserve memory, and only then load the new lightmaps.

			// Unload all unneeded daytime lightmaps.
			for(i = 0; i < daytimeLightmaps.Count; i++) {
				cDtlm = daytimeLightmaps[i];
				// Only entries whose span excludes the current time are unloaded, so the current
				// entry's requests survive and are passed into Load below.
				if(!cDtlm.daytimeSpan.TimeInRange(FDaytime.TimeOfDay)) {
					for(int k = 0; k < cDtlm.streamLMs.Count; k++) {
						ResourcesStreamer.UnloadAsset(ref cDtlm.streamLMs[k].lightmapFarRequest);
						ResourcesStreamer.UnloadAsset(ref cDtlm.streamLMs[k].lightmapNearRequest);
					}
					cDtlm.TurnRuntimeLightsOff();
					ResourcesStreamer.UnloadAsset(ref cDtlm.lightProbesRequest);
				}
			}

			// Load current daytime lightmaps.
			cDtlm = daytimeLightmaps.Find(d=>d.daytimeSpan.TimeInRange(FDaytime.TimeOfDay));
			// When no span matches, nothing is loaded, and the reserved slots stay as cleared
			// above.
			if(cDtlm != null) 
			{
				for(int k = 0; k < cDtlm.streamLMs.Count; k++) {
					data = new LightmapData();
					ResourcesStreamer.AssetRequest r;
					// Load takes the request by ref, so the possibly changed request is written
					// back onto the entry. This lets later unloads find it.
					r = cDtlm.streamLMs[k].lightmapFarRequest;
					ResourcesStreamer.Load<Texture2D>(cDtlm.streamLMs[k].lightmapFar, ref r);
					cDtlm.streamLMs[k].lightmapFarRequest = r;
					// The coroutine yields one frame at a time until the far texture finishes
					// loading. If the loaded asset is not a Texture2D, the `as` cast leaves the
					// slot's far map null.
					if(!r.IsNull) {
						while(r.IsLoading) {
							yield return null;
						}
						data.lightmapFar = r.LoadedAsset as Texture2D;
					}

					r = cDtlm.streamLMs[k].lightmapNearRequest;
					ResourcesStreamer.Load<Texture2D>(cDtlm.streamLMs[k].lightmapNear, ref r);
					cDtlm.streamLMs[k].lightmapNearRequest = r;
					if(!r.IsNull) {
						while(r.IsLoading) {
							yield return null;
						}
						data.lightmapNear = r.LoadedAsset as Texture2D;
					}

					// The slot index is the entry's position k in streamLMs. ReplaceLightmap
					// rejects data whose two textures are both null, so such a slot keeps the
					// empty state set by ClearReservedLightmaps.
					FLightmapsManager.ReplaceLightmap(data, k);
				}
				FLightmapsManager.StopLightmapEditing();
				FLightmapsManager.ApplyLightmaps();
				// Runs after the new array is applied, so that each registered renderer gets back
				// its saved lightmapIndex and tiling offset. These values only match when the
				// streamLMs order is the same one used for the slot numbers.
				for(int k = 0; k < cDtlm.streamLMs.Count; k++) {
					cDtlm.streamLMs[k].ApplyRendererData();
				}
			}

			// Runtime lights switch on before the probes finish loading. If the loaded asset is
			// not LightProbes, LightmapSettings keeps its previous probes.
			if(cDtlm != null) {
				cDtlm.TurnRuntimeLightsOn();
				ResourcesStreamer.AssetRequest r = cDtlm.lightProbesRequest;
				ResourcesStreamer.Load<LightProbes>(cDtlm.lightProbes, ref r);
				cDtlm.lightProbesRequest = r;
				if(!r.IsNull) {
					while(r.IsLoading) {
						yield return null;
					}
					LightProbes loadedProbes = r.LoadedAsset as LightProbes;
					if(loadedProbes != null) {
						LightmapSettings.lightProbes = loadedProbes;
					}
				}
				cDtlm = null;
			}
		}
		// The flag is cleared when the coroutine finishes. If the object is deactivated early,
		// OnDisable clears it and the update runs again on enable.
		updatingAsync = false;
		DaytimeLightmapsStreamerEvents.OnDaytimeLightmapsUpdateEnd();
		Debug.Log(this + ":UpdateLightmapsAsync() [" + TimeSpan.FromSeconds(FDaytime.TimeOfDay) + "] Done updating lightmaps.");
	}

	public void EditorUnloadAllDaytimes()
	{
		UnloadAllDaytimes();
	}

	/// <summary>
	/// Unlike the update loop, this tolerates null entries, null streamLMs lists and null slot
	/// data. It releases every request and switches every entry's runtime lights off.
	/// </summary>
	protected void UnloadAllDaytimes()
	{
		if(daytimeLightmaps != null) {
			Debug.Log(this + " Unloading all daytimes");
			FLightmapsManager.ClearReservedLightmaps();
			FLightmapsManager.ApplyLightmaps();
			for(int i = 0; i < daytimeLightmaps.Count; i++) {
				
				if(daytimeLightmaps[i] == null) {
					continue;
				}
				if(daytimeLightmaps[i].streamLMs == null) {
					continue;
				}
				for(int k = 0; k < daytimeLightmaps[i].streamLMs.Count; k++) {
					if(daytimeLightmaps[i].streamLMs[k] == null) {
						continue;
					}
					ResourcesStreamer.UnloadAsset(ref daytimeLightmaps[i].streamLMs[k].lightmapFarRequest);
					ResourcesStreamer.UnloadAsset(ref daytimeLightmaps[i].streamLMs[k].lightmapNearRequest);
				}
				daytimeLightmaps[i].TurnRuntimeLightsOff();
				ResourcesStreamer.UnloadAsset(ref daytimeLightmaps[i].lightProbesRequest);
			}

			Debug.Log(this + " Unloading all daytimes DONE");
		}
	}

	/// <summary>
	/// Appends copies without clearing the caller's list first, and skips null entries. Iterating a
	/// null daytimeLightmaps list throws NullReferenceException.
	/// </summary>
	public void GetDaytimeListCopy(List<DaytimeSpan> list)
	{
		foreach(DaytimeLightmaps dtl in daytimeLightmaps) {
			if(dtl != null) {
				list.Add(dtl.daytimeSpan.Copy());
			}
		}
	}

	/// <summary>
	/// One lightmap slot of a daytime: the resource paths of its near and far textures, their load
	/// requests, and the renderers whose atlas placement must be restored after the slot is filled.
	/// </summary>
	[Serializable]
	public class DaytimeLightmapData
	{
		public string lightmapNear;
		public ResourcesStreamer.AssetRequest lightmapNearRequest;
		public string lightmapFar;
		public ResourcesStreamer.AssetRequest lightmapFarRequest;

		public List<RendererData> rendererData;

		public DaytimeLightmapData ()
		{
			lightmapFar  = null;
			lightmapNear = null;
			rendererData = new List<RendererData>();
		}

		/// <summary>
		/// Snapshots the renderer's lightmapIndex and tiling offset as they are at the time of the
		/// call.
		/// </summary>
		public void RegisterRenderer(Renderer rend)
		{
			rendererData.Add(new RendererData(rend));
		}

		public void ApplyRendererData()
		{
			for(int i = 0; i < rendererData.Count; i++) {
				if(rendererData[i] != null) {
					rendererData[i].Apply();
				}
			}
		}

		/// <summary>
		/// Here 255 marks "no index recorded". Apply then leaves the renderer's index alone but
		/// still writes the tiling offset, which stays Vector4.zero if the renderer was null at
		/// capture.
		/// </summary>
		[Serializable]
		public class RendererData {
			public Renderer renderer;
			public int lightmapIndex;
			public Vector4 lightmapTilingOffset;

			public RendererData()
			{
				renderer = null;
				lightmapIndex = 255;
				lightmapTilingOffset = Vector4.zero;
			}

			public RendererData(Renderer rend) : this()
			{
				renderer = rend;
				if(renderer != null) {
					lightmapIndex = renderer.lightmapIndex;
					lightmapTilingOffset = renderer.lightmapTilingOffset;
				}
			}

			public void Apply()
			{
				if(renderer != null) {
					if(lightmapIndex != 255) {
						renderer.lightmapIndex = lightmapIndex;
					}
					renderer.lightmapTilingOffset = lightmapTilingOffset;
				}
			}
		}
	}

	/// <summary>
	/// One time-of-day window with its light probe asset, its lightmap slots, an optional ambient
	/// colour, the value written to _FGlobalLight, and a root object of runtime lights toggled with
	/// the window.
	/// </summary>
	[Serializable]
	public class DaytimeLightmaps
	{
		public DaytimeSpan daytimeSpan;

		public string lightProbes;
		public ResourcesStreamer.AssetRequest lightProbesRequest;

		public List<DaytimeLightmapData> streamLMs;

		public bool useCustomRuntimeRenderSettings;
		public CRenderSettings runtimeRenderSettings;

		public Color frozenGlobalLight;
		public GameObject runtimeLightRoot;

		public DaytimeLightmaps ()
		{
			daytimeSpan = new DaytimeSpan();
			lightProbes = null;
			streamLMs = new List<DaytimeLightmapData>();
			useCustomRuntimeRenderSettings = false;
			runtimeRenderSettings = new CRenderSettings {ambientLight = Color.black};
			frozenGlobalLight = Color.white;
			runtimeLightRoot = null;
		}

		public DaytimeLightmaps (DaytimeSpan dts) : this()
		{
			daytimeSpan = dts.Copy();
		}

		/// <summary>
		/// The new list still shares the same DaytimeLightmapData objects as the source. The
		/// lightProbes path, the render settings and frozenGlobalLight are not copied and keep the
		/// defaults set by this().
		/// </summary>
		public DaytimeLightmaps (DaytimeLightmaps other) : this()
		{
			daytimeSpan = other.daytimeSpan.Copy();
			streamLMs = new List<DaytimeLightmapData>(other.streamLMs);
			runtimeLightRoot = other.runtimeLightRoot;
		}

		public void UpdateFrozenGlobalLight()
		{
			Shader.SetGlobalColor("_FGlobalLight", frozenGlobalLight);
		}

		/// <summary>
		/// The black default ambient colour only takes effect when useCustomRuntimeRenderSettings
		/// is set. frozenGlobalLight is pushed to shaders on every call.
		/// </summary>
		public void TurnRuntimeLightsOn()
		{
			if(useCustomRuntimeRenderSettings) {
				runtimeRenderSettings.Apply();
			}
			UpdateFrozenGlobalLight();
			if(runtimeLightRoot != null) {
				runtimeLightRoot.SetActive(true);
			}
		}

		public void TurnRuntimeLightsOff()
		{
			if(runtimeLightRoot != null) {
				runtimeLightRoot.SetActive(false);
			}
		}

		[Serializable]
		public struct CRenderSettings
		{
			public Color ambientLight;

			public void Apply()
			{
				RenderSettings.ambientLight = ambientLight;
			}
		}
	}

	/// <summary>
	/// Shadow flags applied to MeshRenderers by layer. The default empty mask matches no layer, so
	/// Apply changes nothing until layers are chosen.
	/// </summary>
	[Serializable]
	public class LayerSettings
	{
		public LayerMask layerMask;
		public bool castShadows;
		public bool receiveShadows;

		public LayerSettings()
		{
			layerMask = new LayerMask();
			castShadows = false;
			receiveShadows = true;
		}

		/// <summary>
		/// A renderer matches when its layer's bit is set in the mask. For example, layer 8 gives
		/// mask 1&lt;&lt;8 = 256, and the renderer is changed only if bit 256 is set in
		/// layerMask.value. FindObjectsOfType returns only active objects.
		/// </summary>
		public void Apply()
		{
			int mask = 0;
			MeshRenderer[] allMeshes = GameObject.FindObjectsOfType<MeshRenderer>();
			foreach(MeshRenderer mr in allMeshes) {
				mask = 1 << mr.gameObject.layer;
				if((layerMask.value & mask) == mask) {
					mr.castShadows = castShadows;
					mr.receiveShadows = receiveShadows;
				}
			}
		}
	}

	/// <summary>
	/// Defaults have renderers cast shadows before the bake and stop casting afterwards, while
	/// receiving shadows in both cases.
	/// </summary>
	[Serializable]
	public class LightmapLayerSettings {
		public LayerSettings preBakeSettings;
		public LayerSettings postBakeSettings;

		public LightmapLayerSettings()
		{
			preBakeSettings = new LayerSettings();
			preBakeSettings.castShadows = true;
			preBakeSettings.receiveShadows = true;
			postBakeSettings = new LayerSettings();
			postBakeSettings.castShadows = false;
			postBakeSettings.receiveShadows = true;
		}
	}
}
