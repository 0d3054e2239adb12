/*
 * Shows streaming statistics on the debug panel. Once a second it walks the resources streamer's
 * asset cache, counting loaded cubemaps, 2D textures, meshes and light probes, and in debug builds
 * it sums their runtime memory from the profiler. Every frame it rebuilds a text block from those
 * cached totals, plus live area and loading counts, and sends it to the panel. The remaining
 * methods toggle the streamer's texture and mesh loading debug flags, unload all assets and report
 * the loaded resource count after a level load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StreamingSystemStats : MonoBehaviour {
    /// <summary>
    /// Time when the next cache scan is due; starting at zero makes the first Update scan.
    /// </summary>
    float datUpdateTime = 0;
    /// <summary>
    /// Totals from the last scan, reset at the start of each scan so they never accumulate across
    /// seconds.
    /// </summary>
    int totalAssetsCount = 0, textureCount = 0, meshesCount = 0, cubeCount = 0, probesCount = 0;
    int totalMemory = 0, textureMemory = 0, meshMemory = 0, cubeMemory = 0, probesMemory = 0;
    /// <summary>
    /// Reused across frames instead of allocating a new builder on every Update.
    /// </summary>
    StringBuilder sb;

    void OnLevelWasLoaded(int level)
    {
        // Reports the level index and the number of loaded streamable resources.
        string str = string.Format("<b>Streaming Stats</b>: Level {0} loaded. Streamable resources count: {1}"
        , level, ResourcesStreamer.sharedStreamer.CurrentlyLoadedResources);
        if (ResourcesStreamer.sharedStreamer.CurrentlyLoadedResources != 0)
        {
            FGUIDebugPanel.CDebug(str, string.Empty);
        }
        else
        {
            FGUIDebugPanel.CDebug(str, string.Empty);
        }
    }

    void Start()
    {
        Debug.LogWarning("StreamingSystemStats is running, if this is not intended, remove this script immediately and report!", this.gameObject);
    }

    void Update()
    {
        if (Time.time >= datUpdateTime)
        {
            // Example: a scan at Time.time 3.2 schedules the next one for 4.2; the frames in
            // between only redraw the cached totals.
            datUpdateTime = Time.time + 1;
            totalAssetsCount = 0;
            textureCount = 0;
            meshesCount = 0;
            cubeCount = 0;
            probesCount = 0;

            totalMemory = 0;
            textureMemory = 0;
            meshMemory = 0;
            cubeMemory = 0;
            probesMemory = 0;

            UnityEngine.Object asset = null;
            int assetMem = 0;
            foreach(KeyValuePair<string, ResourcesStreamer.AssetRef> keyVal in ResourcesStreamer.sharedStreamer.GetAssetsCache())
            {
                // Entries that are not loaded are counted nowhere.
                if (keyVal.Value.IsLoaded)
                {
                    asset = keyVal.Value.LoadedAsset;
                    totalAssetsCount++;
                    // Every loaded asset counts toward the total, but only four types get their
                    // own count, so the per-type counts can sum to less than totalAssetsCount.
                    if (asset is Cubemap)
                    {
                        cubeCount++;
                        // Memory is measured only in debug builds; elsewhere every memory figure
                        // stays zero.
                        if (Debug.isDebugBuild)
                        {
                            assetMem = Profiler.GetRuntimeMemorySize(asset);
                            totalMemory += assetMem;
                            cubeMemory += assetMem;
                        }
                    }
                    else if (asset is Texture2D)
                    {
                        textureCount++;
                        if (Debug.isDebugBuild)
                        {
                            assetMem = Profiler.GetRuntimeMemorySize(asset);
                            totalMemory += assetMem;
                            textureMemory += assetMem;
                        }
                    }
                    else if (asset is Mesh)
                    {
                        meshesCount++;
                        if (Debug.isDebugBuild)
                        {
                            assetMem = Profiler.GetRuntimeMemorySize(asset);
                            totalMemory += assetMem;
                            meshMemory += assetMem;
                        }
                    }
                    else if (asset is LightProbes)
                    {
                        probesCount++;
                        if (Debug.isDebugBuild)
                        {
                            assetMem = Profiler.GetRuntimeMemorySize(asset);
                            totalMemory += assetMem;
                            probesMemory += assetMem;
                        }
                    }
                }
            }
        }

        if (sb == null)
        {
            sb = new StringBuilder(1024);
        }

        // Setting Length to zero clears the text but keeps the builder's capacity for the next
        // frame.
        sb.Length = 0;
        // Area counts and assets loading are read live every frame, unlike the cached totals
        // below.
        sb.AppendFormat("Active SAs: {0}\n", StreamingArea.ActiveStreamingAreasCount());
        sb.AppendFormat("Loaded SAs: {0}\n", StreamingArea.LoadedStreamingAreasCount());

        sb.AppendFormat("Assets Loading: {0}\n", ResourcesStreamer.sharedStreamer.AssetsLoading);
        sb.AppendFormat("Curr. loaded assets: {0}\n", totalAssetsCount);
        // Byte totals are turned into readable size strings before display.
        sb.AppendFormat("\tTot. mem: {0}\n", LorsaVexConnection.ByteSizeDesc(totalMemory));
        sb.AppendFormat("Loaded texture2D: {0}\n", textureCount);
        sb.AppendFormat("\tTexture mem: {0}\n", LorsaVexConnection.ByteSizeDesc(textureMemory));
        sb.AppendFormat("Loaded meshes: {0}\n", meshesCount);
        sb.AppendFormat("\tMesh mem: {0}\n", LorsaVexConnection.ByteSizeDesc(meshMemory));
        sb.AppendFormat("Loaded cubemaps: {0}\n", cubeCount);
        sb.AppendFormat("\tCube mem: {0}\n", LorsaVexConnection.ByteSizeDesc(cubeMemory));
        sb.AppendFormat("Loaded lightprobes: {0}\n", probesCount);
        sb.AppendFormat("\tProbes mem: {0}\n", LorsaVexConnection.ByteSizeDesc(probesMemory));
        // The panel entry is refreshed every frame, though most of its numbers change at most once
        // a second.
        FGUIDebugPanel.CDebug("Streaming", sb.ToString());
    }

    void EnableTextures()
    {
        // Each toggle sets a debug flag on the shared streamer and shows the flag's new value on
        // the panel.
        ResourcesStreamer.sharedStreamer.debugoptDisableTexturesLoading = false;
        FGUIDebugPanel.CDebug("Textures disabled:", ResourcesStreamer.sharedStreamer.debugoptDisableTexturesLoading.ToString());
    }

    void DisableTextures()
    {
        ResourcesStreamer.sharedStreamer.debugoptDisableTexturesLoading = true;
        FGUIDebugPanel.CDebug("Textures disabled:", ResourcesStreamer.sharedStreamer.debugoptDisableTexturesLoading.ToString());
    }

    void EnableMeshes()
    {
        ResourcesStreamer.sharedStreamer.debugoptDisableMeshesLoading = false;
        FGUIDebugPanel.CDebug("Meshes disabled:", ResourcesStreamer.sharedStreamer.debugoptDisableMeshesLoading.ToString());
    }

    void DisableMeshes()
    {
        ResourcesStreamer.sharedStreamer.debugoptDisableMeshesLoading = true;
        FGUIDebugPanel.CDebug("Meshes disabled:", ResourcesStreamer.sharedStreamer.debugoptDisableMeshesLoading.ToString());
    }

    void UnloadAll()
    {
        // Shows the count the streamer's unload-all call returns.
        int unloaded = ResourcesStreamer.sharedStreamer.UnloadAllAssetsIgnoringManagedReferences();
        FGUIDebugPanel.CDebug("UNLOADED:", unloaded.ToString());
    }
}
