/*
 * Streams the cubemap for the current time of day from resources for a streaming area and tells
 * listeners which cubemap to use. Each DaytimeCubemap pairs a resource id and request with a
 * fallback cubemap and a daytime span, and the entry whose span holds FDaytime.TimeOfDay is the
 * one loaded while the others are released. The area's load calls run LoadCurrentDaytimeCubemaps,
 * which unloads the other entries, loads the matching one and raises onCubemapChanged, and the
 * unload call releases every entry and notifies again. CurrentCubemap returns the loaded cubemap
 * once a load finished and the matching entry's fallback otherwise. Daytime updates either reload
 * or just re-notify, depending on that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Streaming Area Cubemap streamer to change dynamically the cubemaps used by dynamic meshes.
/// </summary>
public class FSACubemapStreamer : StreamingAreaObjectBase
{
    /// <summary>
    /// Only a streamer with this set offers itself to its area in AreaSetup, which makes it the
    /// streamer handlers receive on area entry.
    /// </summary>
    public bool isMainAreaCubemapStreamer = false;
    /// <summary>
    /// Searched in order: the first non-null entry whose span holds the time of day is used, and
    /// entry 0 is taken when none matches.
    /// </summary>
    public List<DaytimeCubemap> daytimeCubemaps;

    // Runtime variables
    DaytimeCubemap loadedDtCube;

    /// <summary>
    /// Cached by CurrentCubemap and searched again only when its span no longer holds the time of
    /// day; a finished load points it at the loaded entry.
    /// </summary>
    DaytimeCubemap fallbackDtCube;

    /// <summary>
    /// Non-null while a daytime-triggered load runs, so OnDaytimeUpdate does not start a second
    /// one. LoadCurrentDaytimeCubemaps clears it when it ends, whichever path started it.
    /// </summary>
    IEnumerator loadProcess = null;

    /// <summary>
    /// isLoading and isUnloading guard the low-res load and unload coroutines against overlapping
    /// calls.
    /// </summary>
    bool isLoading = false;
    bool isUnloading = false;
    /// <summary>
    /// True only after a load set loadedDtCube; it decides whether CurrentCubemap returns the
    /// loaded or the fallback cubemap.
    /// </summary>
    bool isLoaded = false;

    // If this area has fallback cubemaps (due to lower cubemap quality or other) or should use the main area cubemap list 
    // and streamer.
    public bool hasFallbackCubemaps = true;

    /// <summary>
    /// Static, so the missing-daytime error is logged at most once across all streamers.
    /// </summary>
    static bool noDaytimeWarn = false;

    [Serializable]
    public sealed class DaytimeCubemap
    {
        public Cubemap runtimeCubemap = null;
        public string cubemapId = null;
        /// <summary>
        /// Passed by ref to ResourcesStreamer for loading and unloading, so the entry always holds
        /// the latest request state.
        /// </summary>
        public ResourcesStreamer.AssetRequest cubemapRequest = new ResourcesStreamer.AssetRequest();
        public Cubemap fallbackCubemap = null;
        public DaytimeSpan dayTime = DaytimeSpan.WholeDay;
    }

    /// <summary>
    /// Fired when the daytime change notification is received. Not when all the cubemaps have finished loading.
    /// </summary>
    public event System.Action<FSACubemapStreamer, Cubemap> onCubemapChanged;
    
    /// <summary>
    /// Example: before any load, with entries Night and Day and a daytime clock, the getter finds
    /// Day, caches it and returns its fallbackCubemap; with no matching entry it returns null.
    /// </summary>
    public Cubemap CurrentCubemap
    {
        get
        {
            if (isLoaded)
            {
                // runtimeCubemap can still be null here if the request was null or the loaded
                // asset was not a Cubemap.
                return loadedDtCube.runtimeCubemap;
            }
            else
            {
                if (fallbackDtCube == null || !fallbackDtCube.dayTime.TimeInRange(FDaytime.TimeOfDay))
                {
                    fallbackDtCube = daytimeCubemaps.Find(dtc => { return dtc != null && dtc.dayTime.TimeInRange(FDaytime.TimeOfDay); });
                }

                if (fallbackDtCube != null)
                {
                    return fallbackDtCube.fallbackCubemap;
                }

                return null;
            }
        }
    }

    void Awake()
    {
        // Removing before adding prevents a double subscription to the static event, which
        // OnDestroy removes again.
        FDaytime.onDaytimeUpdate -= OnDaytimeUpdate;
        FDaytime.onDaytimeUpdate += OnDaytimeUpdate;
    }

    void OnDestroy()
    {
        FDaytime.onDaytimeUpdate -= OnDaytimeUpdate;
        // Unlike UnloadAllCubemaps, this release sends no notification to listeners.
        UnloadAllCubemapsNow();
    }

    /// <summary>
    /// Re-running on the same streamer is accepted; a second main streamer in one area is refused
    /// with an error and the first one stays.
    /// </summary>
    public override void AreaSetup()
    {
        if (streamingArea != null && isMainAreaCubemapStreamer)
        {
            // Give the reference to the main area the main cubemap streamer
            if (streamingArea.cubemapStreamer == null || streamingArea.cubemapStreamer == this)
            {
                streamingArea.cubemapStreamer = this;
            }
            else
            {
                Debug.LogError("" + this + " AreaSetup() : area " + streamingArea.gameObject.name + " already has a cubemap streamer assigned.", this.gameObject);
            }
        }
    }

    void OnDaytimeUpdate()
    {
        // With a cubemap loaded, the new time may need a different entry, so it reloads; without
        // one, only the fallback choice can change, so listeners are just notified.
        if (isLoaded)
        {
            // loading cubemaps not yet finished.
            if (loadProcess != null)
            {
                Debug.LogError("OnDaytimeUpdate() called while loading cubemaps.");
            }
            else
            {
                loadProcess = LoadCurrentDaytimeCubemaps();
                StartCoroutine(loadProcess);
            }
        }
        else
        {
            // fallbackDtCube might have changed, so notify
            if (onCubemapChanged != null)
            {
                try
                {
                    // A throwing listener is logged instead of propagating, and listeners after it
                    // in the invocation list are not called.
                    onCubemapChanged(this, CurrentCubemap);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Loads from resources the non-fully loaded cubemaps for the current time of day.
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadCurrentDaytimeCubemaps()
    {
        // A null list does nothing apart from clearing loadProcess at the end.
        if (daytimeCubemaps != null)
        {
            DaytimeCubemap excludingCubemap = null;
            // If the loaded entry still covers the time of day, the whole body is skipped and no
            // notification is sent.
            if (loadedDtCube == null || !loadedDtCube.dayTime.TimeInRange(FDaytime.TimeOfDay))
            {
                // Cleared first so CurrentCubemap serves the fallback while the new cubemap loads.
                isLoaded = false;
                excludingCubemap = daytimeCubemaps.Find(dtc => { return dtc != null && dtc.dayTime.TimeInRange(FDaytime.TimeOfDay); });

                if (excludingCubemap == null)
                {
                    if (!noDaytimeWarn)
                    {
                        noDaytimeWarn = true;
                        Debug.LogError(string.Format("No cubemap for daytime {0}! (Please, report!)", FDaytime.TimeOfDay), this);
                    }
                    // Entry 0 is loaded when no span holds the current time.
                    excludingCubemap = daytimeCubemaps[0];
                }

                // Every other entry is released; loadedDtCube is dropped if it is one of them, and
                // runtimeCubemap is cleared only when the unload reports success.
                foreach (DaytimeCubemap tmpCube in daytimeCubemaps)
                {
                    if (tmpCube == null)
                    {
                        continue;
                    }

                    if (tmpCube != excludingCubemap)
                    {
                        if (loadedDtCube == tmpCube)
                        {
                            loadedDtCube = null;
                        }

                        if (tmpCube.runtimeCubemap != null)
                        {
                            if (ResourcesStreamer.UnloadAsset(ref tmpCube.cubemapRequest))
                            {
                                tmpCube.runtimeCubemap = null;
                            }
                        }
                    }
                }

                if (streamingArea != null)
                {
                    // The area counts this streamer as pending until the matching decrement below,
                    // which follows the load on every path.
                    streamingArea.IncrementObjectToLoadCounter();
                }

                if (excludingCubemap != null)
                {
                    // An entry whose cubemap is still held is reused without a new request.
                    if (excludingCubemap.runtimeCubemap == null)
                    {
                        ResourcesStreamer.AssetRequest loadRequest = excludingCubemap.cubemapRequest;
                        ResourcesStreamer.Load<Cubemap>(excludingCubemap.cubemapId, ref loadRequest);
                        excludingCubemap.cubemapRequest = loadRequest;

                        if (!loadRequest.IsNull)
                        {
                            // Polls once per frame until the request finishes; a null request
                            // skips this and leaves runtimeCubemap null.
                            while (loadRequest.IsLoading)
                            {
                                yield return null;
                            }

                            excludingCubemap.runtimeCubemap = loadRequest.LoadedAsset as Cubemap;
                        }
                    }

                    loadedDtCube = excludingCubemap;
                    isLoaded = true;

                    // Keeps CurrentCubemap on the same entry if the cubemaps are unloaded later.
                    fallbackDtCube = loadedDtCube;
                }

                if (streamingArea != null)
                {
                    streamingArea.DecrementObjectToLoadCounter();
                }

                // We've done our job, we notify the changes. Tiny changes while loading should be ok.
                if (onCubemapChanged != null)
                {
                    try
                    {
                        onCubemapChanged(this, CurrentCubemap);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        loadProcess = null;
    }

    /// <summary>
    /// Clears isLoaded before notifying, so listeners receive the fallback cubemap that
    /// CurrentCubemap now returns.
    /// </summary>
    IEnumerator UnloadAllCubemaps()
    {
        isLoaded = false;
        loadedDtCube = null;
        if (daytimeCubemaps != null)
        {
            foreach (DaytimeCubemap tmpCube in daytimeCubemaps)
            {
                if (tmpCube == null)
                {
                    continue;
                }

                if (ResourcesStreamer.UnloadAsset(ref tmpCube.cubemapRequest))
                {
                    tmpCube.runtimeCubemap = null;
                }
            }
        }

        if (onCubemapChanged != null)
        {
            try
            {
                onCubemapChanged(this, CurrentCubemap);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Finishes in one step; the iterator form lets UnloadLowResAsync drive it the same way as
        // a load.
        yield break;
    }

    void UnloadAllCubemapsNow()
    {
        isLoaded = false;
        loadedDtCube = null;
        if (daytimeCubemaps != null)
        {
            foreach (DaytimeCubemap tmpCube in daytimeCubemaps)
            {
                if (tmpCube == null)
                {
                    continue;
                }

                if (ResourcesStreamer.UnloadAsset(ref tmpCube.cubemapRequest))
                {
                    tmpCube.runtimeCubemap = null;
                }
            }
        }
    }

    /// <summary>
    /// The load iterator is driven by hand so isLoading is cleared only after its last step; a call
    /// during a load or an unload returns at once.
    /// </summary>
    public override IEnumerator LoadLowResAsync()
    {
        // In case of calling multiple times, we don't want to load it again, if we've received a load then unload. What would happen then?
        // current loading/unloading task has priority.
        if (isLoading || isUnloading)
        {
            yield break;
        }

        isLoading = true;
        IEnumerator ie = LoadCurrentDaytimeCubemaps();
        while (ie.MoveNext())
        {
            yield return ie.Current;
        }
        isLoading = false;
    }

    public override IEnumerator UnloadLowResAsync()
    {
        if (isUnloading)
        {
            yield break;
        }

        isUnloading = true;
        // Waits for a running load to finish so the unload happens after it rather than being
        // followed by it.
        while (isLoading)
        {
            yield return null;
        }

        IEnumerator ie = UnloadAllCubemaps();
        while (ie.MoveNext())
        {
            yield return ie.Current;
        }

        isUnloading = false;
    }

    /// <summary>
    /// Same as the low-res load; if the loaded entry still matches the time, nothing is reloaded.
    /// </summary>
    public override IEnumerator LoadHighResAsync()
    {
        IEnumerator ie = LoadLowResAsync();
        while (ie.MoveNext())
        {
            yield return ie.Current;
        }
    }

    /// <summary>
    /// Does nothing; cubemaps are released only by the low-res unload or on destroy.
    /// </summary>
    public override IEnumerator UnloadHighResAsync()
    {
        yield break;
    }
}
