/*
 * Streams one area's baked lightmap textures and light probes in and out at runtime, choosing
 * entries by time of day and LOD level. The public LoadAsync loads each eligible map's far and
 * near textures through ResourcesStreamer, registers them with FLightmapsManager between
 * StartLightmapEditing and StopLightmapEditing, points the area's renderers at the new slot, and
 * then subscribes to FDaytime.onDaytimeUpdate, which forces an unload followed by a reload. Light
 * probes are shared scene state, so the static lightProbesOwner tracks which area last claimed
 * LightmapSettings.lightProbes, and a new owner tells the previous one to release its probes.
 * Boolean flags stop each coroutine from re-entering, and they make loads and unloads wait for
 * each other. The nested Settings class holds bake parameters that round-trip through XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xml = System.Xml;
using XmlSerialization = System.Xml.Serialization;

[AddComponentMenu("Streaming/Lightmapped Area")]
[DisallowMultipleComponent]
public class LightmappedArea : MonoBehaviour {

    /// <summary>
    /// One lightmap slot's data: the texture paths, the streamer handles, the daytime span in which
    /// the map applies, and the atlas info that is pushed to renderers once a slot is enabled.
    /// </summary>
    [Serializable]
    public class StreamedLightmapData {
        public StreamedLightmapData() {
            // With int.MaxValue the test LODLevel < QualitySettings.maximumLODLevel is always
            // false, so by default a map is never skipped for LOD.
            LODLevel = int.MaxValue;
            // 0xFF means the map holds no FLightmapsManager slot; unloading skips such maps, and
            // loading treats 0xFF returned by EnableLightmap as failure.
            currentIndex = 0xFF;
            lightmapNear = null;
            lightmapFar = null;
            daytimeSpan = new DaytimeSpan();
            renderersInfo = new List<FLightmappingUtils.AtlasInfo>();
        }

        /// <summary>
        /// Maps whose level is below QualitySettings.maximumLODLevel are neither loaded nor
        /// unloaded; for example, level 0 is skipped when maximumLODLevel is 1.
        /// </summary>
        public int LODLevel;

        /// <summary>
        /// Slot returned by FLightmapsManager.EnableLightmap; it is also the base index passed to
        /// ApplyAtlasInfo for this map's renderers.
        /// </summary>
        public int currentIndex;

        public string lightmapNear;
        /// <summary>
        /// Handle kept across load and unload; UnloadAsset takes it by ref when the map is
        /// released.
        /// </summary>
        public ResourcesStreamer.AssetRequest lightmapNearRequest;
        public string lightmapFar;
        public ResourcesStreamer.AssetRequest lightmapFarRequest;
        public DaytimeSpan daytimeSpan;
        public List<FLightmappingUtils.AtlasInfo> renderersInfo;
    }

    [Serializable]
    public class StreamedLightprobeData {
        public StreamedLightprobeData() {
            daytimeSpan = new DaytimeSpan();
            lightProbes = null;
            loadedProbes = null;
        }

        public DaytimeSpan daytimeSpan;
        public string lightProbes;
        public ResourcesStreamer.AssetRequest lightProbesRequest;
        public LightProbes loadedProbes;
    }

    /// <summary>
    /// This class assigns only Loaded, at the end of the inner LoadAsync, and Unloaded, at the end
    /// of UnloadAsync.
    /// </summary>
    public enum RuntimeState {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Unloading = 3,
    }
    public RuntimeState runtimeState = RuntimeState.Unloaded;

    public bool isBaked = false;

    /// <summary>
    /// Set at the end of the inner LoadAsync even when there are no maps, and cleared as soon as an
    /// unload begins; OnDaytimeUpdate reloads only while it is true.
    /// </summary>
    protected bool m_Loaded = false;

    public bool hasLoadedMaps { get { return m_Loaded; } }

    /// <summary>
    /// Shared by all instances: the area that most recently claimed the scene probes.
    /// Internal_BecomeProbesOwner installs that area's probes into LightmapSettings.lightProbes.
    /// </summary>
    protected static LightmappedArea lightProbesOwner = null;

    public static LightmappedArea LightProbesOwner { get { return lightProbesOwner; } }

    /// <summary>
    /// The areaProbes entry that LoadProbesAsync selected, or null while nothing is loaded or a
    /// load is in progress.
    /// </summary>
    protected StreamedLightprobeData loadedProbes = null;

    public bool isLoadedProbeDataValid {
        // Turns false as soon as FDaytime.TimeOfDay leaves the entry's span, even though the
        // probes are still loaded.
        get { return loadedProbes != null && loadedProbes.daytimeSpan.TimeInRange(FDaytime.TimeOfDay); }
    }

    public bool hasLoadedProbes { get { return isLoadedProbeDataValid && loadedProbes.loadedProbes != null; } }

    public List<StreamedLightprobeData> areaProbes = null;

    public List<StreamedLightmapData> highResAreaMaps = null;

    public StreamingArea[] localStreamingAreas;

    #region Unity Methods

    private void Awake() {
    }

    /// <summary>
    /// Coroutines on this component are stopped first so none of them resumes after the forced
    /// unload has released their assets; the static owner is then cleared so it does not point at a
    /// destroyed area.
    /// </summary>
    private void OnDestroy() {
        StopAllCoroutines();
        UnloadForcedIfLoaded(highResAreaMaps);
        if (lightProbesOwner == this) lightProbesOwner = null;
    }

    #endregion

    #region Lightmap Lifetime

    /// <summary>
    /// loadFlag tracks a load request made through the public API, while isLoading and isUnloading
    /// guard the list coroutines themselves.
    /// </summary>
    private bool loadFlag = false;
    private bool isLoading = false;
    private bool isUnloading = false;

    /// <summary>
    /// Coroutines stopped by StopAllCoroutines never reach the lines that clear their own flags, so
    /// the forced unload resets all of them here.
    /// </summary>
    private void ResetAllCoroutineFlags() {
        loadFlag = isUnloading = isLoading = m_BecomingPO = m_GivingupPO = m_LoadingProbes = m_UnloadingProbes = false;
    }

    protected void Load() {
        StartCoroutine(LoadAsync());
    }

    /// <summary>
    /// The body starts on the first MoveNext, and that step sets loadFlag, so later calls end at
    /// once until Unload clears it. Each value the inner coroutine yields is forwarded, so whatever
    /// runs this enumerator waits on the same requests.
    /// </summary>
    public IEnumerator LoadAsync(bool claimProbesOwnership = false) {
        if (loadFlag) yield break;
        loadFlag = true;

        IEnumerator ie = LoadAsync(highResAreaMaps, claimProbesOwnership);
        while (ie.MoveNext()) yield return ie.Current;
    }

    /// <summary>
    /// Returns without action unless a load was requested. Without force, it also needs every local
    /// streaming area to be empty; for example, if one area still has active content, the maps stay
    /// loaded.
    /// </summary>
    public void Unload(bool force = false) {
        if (!loadFlag || (!force && !AllAreasUnloaded())) return;
        loadFlag = false;

        StartCoroutine(UnloadAsync(highResAreaMaps));
    }

    /// <summary>
    /// Synchronous counterpart of UnloadAsync, used by OnDestroy. It unsubscribes from daytime
    /// updates before any early return, so a destroyed component is never called back.
    /// </summary>
    protected void UnloadForcedIfLoaded(List<StreamedLightmapData> maps) {
        FDaytime.onDaytimeUpdate -= OnDaytimeUpdate;

        if (!loadFlag) return;
        loadFlag = false;

        // loadFlag has already been cleared, so an area with no maps still counts as unloaded
        // after this return.
        if (maps == null || maps.Count == 0) return;

        StopAllCoroutines();
        ResetAllCoroutineFlags();

        isUnloading = true;
        m_Loaded = false;

        int mapsUnloaded = 0;
        StreamedLightmapData map = null;

        FLightmapsManager.StartLightmapEditing();

        for (int x = 0; x < maps.Count; x++) {
            map = maps[x];
            // Same skip rule as loading: maps excluded by LOD, and maps never given a slot, have
            // nothing to release.
            if ((map.LODLevel < QualitySettings.maximumLODLevel) || map.currentIndex == 0xFF) continue;
            ClearRenderers(map.renderersInfo);
            FLightmapsManager.DisableLightmap(map.currentIndex);
            ResourcesStreamer.UnloadAsset(ref map.lightmapNearRequest);
            ResourcesStreamer.UnloadAsset(ref map.lightmapFarRequest);
            ++mapsUnloaded;
        }

        FLightmapsManager.StopLightmapEditing();

        // ApplyLightmaps runs once after all edits, and only if at least one slot was disabled.
        if (mapsUnloaded > 0) FLightmapsManager.ApplyLightmaps();

        // Unlike UnloadProbesAsync, this releases probes without waiting for a probe load, because
        // that coroutine was stopped above. Scene probes are cleared first when they are the ones
        // being freed.
        if (areaProbes != null) {
            StreamedLightprobeData probe = null;

            for (int x = 0; x < areaProbes.Count; x++) {
                probe = areaProbes[x];
                if (probe != null && probe.loadedProbes != null) {
                    if (probe.loadedProbes == LightmapSettings.lightProbes) LightmapSettings.lightProbes = null;
                    ResourcesStreamer.UnloadAsset(ref probe.lightProbesRequest);
                }
            }

            loadedProbes = null;
        }

        if (lightProbesOwner == this) lightProbesOwner = null;

        isUnloading = false;
    }

    // Utility method to determine if all streaming areas are empty (no level)
    private bool AllAreasUnloaded() {
        // Null entries count as empty, so the result is false only when some non-null area reports
        // hasActiveContent.
        bool result = true;
        for (int x = 0; x < localStreamingAreas.Length; x++) {
            if (localStreamingAreas[x] != null && localStreamingAreas[x].hasActiveContent) {
                result = false;
                break;
            }
        }
        return result;
    }

    #endregion

    #region Lightmap Loading

    public bool IsLoading { get { return isLoading; } }

    /// <summary>
    /// Returns early if a load is running or already done, and waits for a running unload. With a
    /// null or empty list it skips all loading, but it still marks the area Loaded and subscribes
    /// to daytime updates.
    /// </summary>
    private IEnumerator LoadAsync(List<StreamedLightmapData> maps, bool clamProbesOwnership = false) {
        int loadedMaps = 0;
        IEnumerator ie = null;

        if (maps != null && maps.Count > 0) {
            if (isLoading || m_Loaded) yield break;
            while (isUnloading) yield return null;
            isLoading = true;

            // Avoid asking for probes invalidation if this is the owner and the loaded probes are valid
            if (clamProbesOwnership || (lightProbesOwner == this && hasLoadedProbes)) {
                // The claim is stepped inline, so the texture loads below start only after the
                // probes have loaded and been installed.
                ie = Internal_BecomeProbesOwner();
                while (ie.MoveNext()) yield return ie.Current;
            }

            // Each map gets its own LightmapData, so a map whose texture request is null leaves
            // that field empty.
            LightmapData data;

            FLightmapsManager.StartLightmapEditing();

            StreamedLightmapData map = null;
            for (int x = 0; x < maps.Count; x++) {
                map = maps[x];
                // A map outside its daytime span gets 0xFF, so a later unload skips it; for
                // example, a night map is skipped at noon.
                if (map.LODLevel < QualitySettings.maximumLODLevel || !map.daytimeSpan.TimeInRange(FDaytime.TimeOfDay)) {
                    map.currentIndex = 0xFF;
                    continue;
                }

                data = new LightmapData();
                // The handle is copied out, filled by Load through ref, and written back, so the
                // map keeps the request that UnloadAsset later releases.
                ResourcesStreamer.AssetRequest asset = map.lightmapFarRequest;
                ResourcesStreamer.Load<Texture2D>(map.lightmapFar, ref asset);
                map.lightmapFarRequest = asset;
                // The far texture is loaded before the near one, and each wait polls once per
                // frame until IsLoading clears.
                if (!asset.IsNull) {
                    while (asset.IsLoading) yield return null;
                    data.lightmapFar = asset.LoadedAsset as Texture2D;
                }

                asset = map.lightmapNearRequest;
                ResourcesStreamer.Load<Texture2D>(map.lightmapNear, ref asset);
                map.lightmapNearRequest = asset;
                if (!asset.IsNull) {
                    while (asset.IsLoading) yield return null;
                    data.lightmapNear = asset.LoadedAsset as Texture2D;
                }

                // If no slot is given, the renderers are left untouched and loadedMaps is not
                // incremented.
                map.currentIndex = FLightmapsManager.EnableLightmap(data);

                if (map.currentIndex != 0xFF) {
                    loadedMaps++;
                    ApplyAtlasInfo(map.renderersInfo, map.currentIndex);
                }
            }

            FLightmapsManager.StopLightmapEditing();
            if (loadedMaps > 0) FLightmapsManager.ApplyLightmaps();
            isLoading = false;
        }

        m_Loaded = true;

        runtimeState = RuntimeState.Loaded;

        // Removing before adding keeps a single subscription when the area is loaded more than
        // once.
        FDaytime.onDaytimeUpdate -= OnDaytimeUpdate;
        FDaytime.onDaytimeUpdate += OnDaytimeUpdate;
    }

    /// <summary>
    /// Unsubscribes first, so a time change during the unload does not trigger a reload. With no
    /// maps it returns immediately, leaving runtimeState and probe ownership unchanged. A second
    /// unload exits at once, and a running load is waited for.
    /// </summary>
    private IEnumerator UnloadAsync(List<StreamedLightmapData> maps) {

        FDaytime.onDaytimeUpdate -= OnDaytimeUpdate;

        if (maps == null || maps.Count == 0) yield break;

        if (isUnloading) yield break;
        while (isLoading) yield return null;

        isUnloading = true;
        m_Loaded = false;

        int mapsUnloaded = 0;
        StreamedLightmapData map = null;
        IEnumerator ie = null;

        FLightmapsManager.StartLightmapEditing();

        for (int x = 0; x < maps.Count; x++) {
            map = maps[x];
            if ((map.LODLevel < QualitySettings.maximumLODLevel) || map.currentIndex == 0xFF) continue;
            ClearRenderers(map.renderersInfo);
            FLightmapsManager.DisableLightmap(map.currentIndex);
            ResourcesStreamer.UnloadAsset(ref map.lightmapNearRequest);
            ResourcesStreamer.UnloadAsset(ref map.lightmapFarRequest);
            ++mapsUnloaded;
        }

        FLightmapsManager.StopLightmapEditing();
        if (mapsUnloaded > 0) FLightmapsManager.ApplyLightmaps();

        // Probes are released after the maps; if this area still owns them, stepping this also
        // clears the static owner.
        ie = Internal_GiveupProbesOwnership();
        while (ie.MoveNext()) yield return ie.Current;

        isUnloading = false;

        runtimeState = RuntimeState.Unloaded;
    }

    #endregion

    #region LightProbes Handling

    private bool m_BecomingPO = false;

    public bool BecomingPO { get { return m_BecomingPO; } }

    /// <summary>
    /// Ownership is taken before loading, so a competing claim during the loading yields overwrites
    /// it. Afterwards the previous owner is told to give up, which unloads its probes. For example,
    /// if A owns and B claims, the owner becomes B, B's probes go into the scene, and A releases
    /// its own probes but leaves the owner as B.
    /// </summary>
    public IEnumerator Internal_BecomeProbesOwner() {
        if (m_BecomingPO) yield break;
        m_BecomingPO = true;

        LightmappedArea lpo = lightProbesOwner;
        lightProbesOwner = this;

        if (!isLoadedProbeDataValid) {
            IEnumerator ie = LoadProbesAsync(areaProbes);
            while (ie.MoveNext()) yield return ie.Current;
        }

        // Ownership is checked again because another area may have claimed it while the load was
        // yielding.
        if (lightProbesOwner == this && isLoadedProbeDataValid && LightmapSettings.lightProbes != loadedProbes.loadedProbes) {
            LightmapSettings.lightProbes = loadedProbes.loadedProbes;
        }

        if (lpo != null && lpo != this) lpo.GiveupLightProbesOwnership();

        m_BecomingPO = false;
    }

    private bool m_GivingupPO = false;

    protected void GiveupLightProbesOwnership() {
        // Skips starting a coroutine that would exit at once.
        if (m_GivingupPO) return;
        StartCoroutine(Internal_GiveupProbesOwnership());
    }

    private IEnumerator Internal_GiveupProbesOwnership() {
        if (m_GivingupPO) yield break;
        m_GivingupPO = true;

        // The owner is cleared only if it is still this area, so a newer owner is kept.
        if (lightProbesOwner == this) lightProbesOwner = null;

        IEnumerator ie = UnloadProbesAsync(areaProbes);
        while (ie.MoveNext()) yield return ie.Current;

        m_GivingupPO = false;
    }

    private bool m_LoadingProbes = false;
    private bool m_UnloadingProbes = false;

    /// <summary>
    /// Loads only the first entry whose span contains the current time; the loop breaks after that
    /// entry whether or not its asset loaded. loadedProbes is set to null before loading starts, so
    /// validity reads false until the load finishes.
    /// </summary>
    private IEnumerator LoadProbesAsync(List<StreamedLightprobeData> probes) {
        if (isLoadedProbeDataValid) yield break;
        if (m_LoadingProbes) yield break;
        m_LoadingProbes = true;
        while (m_UnloadingProbes) yield return null;

        loadedProbes = null;

        int probesLoaded = 0;
        if (probes != null) {
            StreamedLightprobeData probe = null;

            for (int x = 0; x < probes.Count; x++) {
                probe = probes[x];

                // For example, with [night, day] at noon, the night entry is skipped, the day
                // entry is loaded, and the loop stops.
                if (probe == null || !probe.daytimeSpan.TimeInRange(FDaytime.TimeOfDay)) continue;

                ResourcesStreamer.AssetRequest asset = probe.lightProbesRequest;
                ResourcesStreamer.Load<LightProbes>(probe.lightProbes, ref asset);
                probe.lightProbesRequest = asset;
                if (!asset.IsNull) {
                    while (asset.IsLoading) yield return asset;
                    probe.loadedProbes = asset.LoadedAsset as LightProbes;
                }

                if (probe.loadedProbes != null) {
                    loadedProbes = probe;
                    probesLoaded++;
                }
                break;
            }
        }

        // Logged when no entry matches the current time or the matching entry produced no probes.
        if (probesLoaded == 0) {
            Debug.LogWarning(this + " No LightProbes for daytime " + FDaytime.TimeOfDay);
        }
        m_LoadingProbes = false;
    }

    private IEnumerator UnloadProbesAsync(List<StreamedLightprobeData> probes) {
        // Probes are freed whenever probe data is loaded, even after the time has moved past its
        // span; with no loaded data this step does nothing.
        if (loadedProbes == null) yield break;
        // A second unload exits at once, and a running probe load finishes before anything is
        // freed.
        if (m_UnloadingProbes) yield break;
        m_UnloadingProbes = true;
        while (m_LoadingProbes) yield return null;

        // Every entry holding probes is freed, not only the selected one.
        if (probes != null) {
            StreamedLightprobeData probe = null;

            for (int x = 0; x < probes.Count; x++) {
                probe = probes[x];
                if (probe != null && probe.loadedProbes != null) {
                    if (probe.loadedProbes == LightmapSettings.lightProbes) LightmapSettings.lightProbes = null;
                    ResourcesStreamer.UnloadAsset(ref probe.lightProbesRequest);
                }
            }

            loadedProbes = null;
        }

        m_UnloadingProbes = false;
    }

    /// <summary>
    /// On a time change, the area reloads so that maps and probes for the new span replace the old
    /// ones, and ownership is reclaimed if this area held it. Unload clears loadFlag and m_Loaded,
    /// so the new LoadAsync is not skipped, and its inner step waits while isUnloading is set.
    /// </summary>
    protected void OnDaytimeUpdate() {
        if (m_Loaded) {
            bool claimOwnership = lightProbesOwner == this;
            this.Unload(force: true);
            StartCoroutine(this.LoadAsync(claimProbesOwnership: claimOwnership));
        }
    }

    #endregion

    #region Addition / Removal Utility Methods

    /// <summary>
    /// Moves renderers that lie inside any local area, and that pass the filter, from renderList
    /// into areaList. Anything already in areaList is also dropped from renderList. For example,
    /// with renderList [a, b] and only a inside, areaList gains a and renderList becomes [b].
    /// Inside renderers that fail the filter stay in renderList.
    /// </summary>
    public void GetAllRenderersInArea(List<Renderer> renderList, List<Renderer> areaList, Func<Renderer, bool> RendererFilter = null) {
        if (renderList == null) return;

        int count = renderList.Count;
        Renderer renderer = null;

        for (int x = 0; x < count; x++) {
            renderer = renderList[x];
            if (!areaList.Contains(renderer) && RendererInsideAreas(renderer)) {
                if (RendererFilter == null || RendererFilter(renderer)) areaList.Add(renderer);
            }
        }
        renderList.RemoveAll(x => areaList.Contains(x));
    }

    /// <summary>
    /// Returns true at the first area containing the renderer's GameObject; null entries are logged
    /// and skipped.
    /// </summary>
    private bool RendererInsideAreas(Renderer aRenderer) {
        if (aRenderer == null || aRenderer.gameObject == null || localStreamingAreas == null || localStreamingAreas.Length == 0) return false;

        for (int x = 0; x < localStreamingAreas.Length; x++) {
            if (localStreamingAreas[x] != null) {
                if (localStreamingAreas[x].GameObjectInsideArea(aRenderer.gameObject)) return true;
            } else {
                Debug.LogWarning(this + " localStreamingAreas[" + x + "] == null");
            }
        }

        return false;
    }

    #endregion

    #region LightmapInfo / Renderer Utility Methods

    /// <summary>
    /// Passes the enabled slot to each AtlasInfo.Apply as its base index; null entries are skipped.
    /// </summary>
    private void ApplyAtlasInfo(List<FLightmappingUtils.AtlasInfo> infoList, int baseIndex = 0, bool tileOffsetOnly = false) {
        if (infoList == null) return;

        int atlasCount = infoList.Count;
        FLightmappingUtils.AtlasInfo info = null;

        for (int x = 0; x < atlasCount; x++) {
            info = infoList[x];
            if (info == null) continue;
            info.Apply(baseIndex, tileOffsetOnly);
        }
    }

    /// <summary>
    /// Clears the lightmap data on each entry's renderer, for use before the slot is disabled.
    /// </summary>
    private void ClearRenderers(List<FLightmappingUtils.AtlasInfo> infoList) {
        if (infoList == null) return;

        int atlasCount = infoList.Count;
        FLightmappingUtils.AtlasInfo info = null;

        for (int x = 0; x < atlasCount; x++) {
            info = infoList[x];
            if (info == null) continue;
            FLightmappingUtils.ClearLightmapData(info.renderer);
        }
    }

    #endregion

    #region Area Settings

    /// <summary>
    /// Bake parameters for an area, stored as XML under the LightmappedAreaSettings root; the
    /// constructor provides the defaults.
    /// </summary>
    [Serializable]
    [XmlSerialization.XmlRoot("LightmappedAreaSettings")]
    [XmlSerialization.XmlInclude(typeof(DaytimeSpan))]
    public class Settings {
        public Settings() {
            ambientLight = Color.black;

            aoAmount = 0f;
            aoContrast = 0f;
            aoMaxDistance = 0f;

            bounceBoost = 0f;
            bounceIntensity = 0f;
            bounces = 0;

            finalGatherContrastThreshold = 0f;
            finalGatherGradientThreshold = 0f;
            finalGatherInterpolationPoints = 0;
            finalGatherRays = 0;

            lastUsedResolution = 0;
            lockAtlas = false;
            maxAtlasHeight = 1024;
            maxAtlasWidth = 1024;
            padding = 0;
            quality = 0;
            resolution = 0;

            skyLightColor = Color.blue;
            skyLightIntensity = 0f;

            daytimeSpan = new DaytimeSpan();
        }

        /// <summary>
        /// MemberwiseClone copies the value fields, and daytimeSpan is copied separately so the two
        /// objects do not share one span.
        /// </summary>
        public Settings Copy() {
            Settings copy = this.MemberwiseClone() as Settings;
            copy.daytimeSpan = daytimeSpan.Copy();
            return copy;
        }

        /// <summary>
        /// Returns the settings as XML text, or null after logging if serialization fails. The
        /// stream is rewound before reading because writing leaves its position at the end.
        /// </summary>
        public override string ToString() {
            string result = null;
            try {
                XmlSerialization.XmlSerializer serializer = new XmlSerialization.XmlSerializer(this.GetType());
                using (MemoryStream memStream = new MemoryStream()) {
                    Xml.XmlTextWriter xmlWriter = new Xml.XmlTextWriter(memStream, Encoding.UTF8);
                    serializer.Serialize(xmlWriter, this);
                    memStream.Position = 0;
                    using (StreamReader reader = new StreamReader(memStream)) {
                        result = reader.ReadToEnd();
                    }
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }
            return result;
        }

        /// <summary>
        /// Inverse of ToString: returns null after logging when the text cannot be parsed,
        /// including when source is null, because GetBytes throws inside the try.
        /// </summary>
        public static Settings FromXml(string source) {
            Settings result = null;
            try {
                XmlSerialization.XmlSerializer serializer = new XmlSerialization.XmlSerializer(typeof(Settings));
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(source))) {
                    stream.Position = 0;
                    result = serializer.Deserialize(stream) as Settings;
                }
            } catch (Exception e) {
                Debug.LogException(e);
            }

            return result;
        }

        /// <summary>
        /// Overwrites this object field by field from other and deep-copies its daytimeSpan; it
        /// returns false, changing nothing, only when other is null.
        /// </summary>
        public bool Copy(Settings other) {
            if (other == null) return false;

            ambientLight = other.ambientLight;

            aoAmount = other.aoAmount;
            aoContrast = other.aoContrast;
            aoMaxDistance = other.aoMaxDistance;

            bounceBoost = other.bounceBoost;
            bounceIntensity = other.bounceIntensity;
            bounces = other.bounces;

            finalGatherContrastThreshold = other.finalGatherContrastThreshold;
            finalGatherGradientThreshold = other.finalGatherGradientThreshold;
            finalGatherInterpolationPoints = other.finalGatherInterpolationPoints;
            finalGatherRays = other.finalGatherRays;

            lastUsedResolution = other.lastUsedResolution;
            lockAtlas = other.lockAtlas;
            maxAtlasHeight = other.maxAtlasHeight;
            maxAtlasWidth = other.maxAtlasWidth;
            padding = other.padding;
            quality = other.quality;
            resolution = other.resolution;

            skyLightColor = other.skyLightColor;
            skyLightIntensity = other.skyLightIntensity;

            daytimeSpan = other.daytimeSpan.Copy();
            return true;
        }

        public Color ambientLight;

        public float aoAmount;
        public float aoContrast;
        public float aoMaxDistance;

        public float bounceBoost;
        public float bounceIntensity;
        public int bounces;

        public float finalGatherContrastThreshold;
        public float finalGatherGradientThreshold;
        public int finalGatherInterpolationPoints;
        public int finalGatherRays;

        public float lastUsedResolution;
        public bool lockAtlas;
        public int maxAtlasHeight;
        public int maxAtlasWidth;
        public int padding;
        public int quality;
        public float resolution;

        public Color skyLightColor;
        public float skyLightIntensity;

        public DaytimeSpan daytimeSpan;
    }

    #endregion
}

/// <summary>
/// Replaces each character outside the pattern's class with an underscore; for example, "Area 1.b"
/// becomes "Area_1_b".
/// </summary>
internal static class FRSStringEx {
    public static string FRSEXT_ToValidFileName(this string str) {
        return System.Text.RegularExpressions.Regex.Replace(str, @"[^a-zA-Z0-9-_]", "_");
    }
}
