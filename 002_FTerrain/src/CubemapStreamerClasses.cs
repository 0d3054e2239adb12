/*
 * Swaps the shared materials on the listed child renderers for per-handler copies and keeps a
 * cubemap texture on those copies in step with an area's cubemap streamer. Awake finds each
 * renderer material in materialsToHandle, creates or reuses the matching runtime copy, sends a
 * MatChangeNotify message for each swap and writes the new list back to the renderer. On entering
 * an area the handler takes that area's streamer, applies its current cubemap and subscribes to
 * onCubemapChanged, and leaving the area or being destroyed unsubscribes. Each change runs a
 * coroutine that sets the texture on the runtime copies one frame later, while the GUI subclass
 * hands the cubemap to the scene GUI controller instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component that needs to be present next to the material or the renderer that needs Cubemap handling.
/// </summary>
public class FDynamicCubemapHandler : FSAListenerBase
{
    /// <summary>
    /// Set from the area in OnNewAreaEnter, which overwrites any inspector value, and used to
    /// unsubscribe on exit or destroy.
    /// </summary>
    public FSACubemapStreamer cubemapStreamer;
    /// <summary>
    /// Each entry groups shared materials with runtime copies at the same index; Awake sizes
    /// runtimeMaterials to match sharedMaterials and fills only the slots a renderer uses.
    /// </summary>
    public MaterialInfo[] materialsToHandle;
    public Renderer[] childRenderers;
    /// <summary>
    /// Each object receives one MatChangeNotify message per swapped material, so this array must be
    /// non-null whenever Awake swaps anything.
    /// </summary>
    public GameObject[] objectsToNotifyOnMatChange;

    /// <summary>
    /// An empty cubemapProperty makes ChangeCubemap fall back to _Cube.
    /// </summary>
    [System.Serializable]
    public struct MaterialInfo
    {
        public string cubemapProperty;
        public Material[] sharedMaterials;
        public Material[] runtimeMaterials;
    }

    /// <summary>
    /// Replacement happens once here. Two renderers using the same shared material get the same
    /// runtime copy, because a slot is filled only while it is null.
    /// </summary>
    public virtual void Awake()
    {
        if (childRenderers != null && childRenderers.Length > 0)
        {
            int max = childRenderers.Length;
            Renderer tmpRenderer = null;
            int tmpMatCount = 0;
            Material mat = null;
            // Negative coordinates mean not found; SharedMatCoords only overwrites them on a
            // match.
            Vector2i matId = -Vector2i.one;
            for (int i = 0; i < max; i++)
            {
                tmpRenderer = childRenderers[i];
                if (tmpRenderer == null)
                {
                    continue;
                }

                // The array is edited in place and assigned back at the end, so a renderer changes
                // only when at least one of its materials matched.
                Material[] rndMats = tmpRenderer.sharedMaterials;
                tmpMatCount = rndMats.Length;
                bool changeMatList = false;
                FDynamicMatChangeInfo dynMatch = null;
                List<FDynamicMatChangeInfo> dynMatches = new List<FDynamicMatChangeInfo>();
                for (int j = 0; j < tmpMatCount; j++)
                {
                    mat = rndMats[j];
                    if (mat == null)
                    {
                        continue;
                    }

                    // For example, a material found at materialsToHandle[1].sharedMaterials[2]
                    // gives matId (1, 2).
                    matId = SharedMatCoords(mat);
                    if (matId.x >= 0 && matId.y >= 0)
                    {
                        // If the runtime materials' array is of wrong size or unitialized, assign a material copy instead 
                        // of the original shared material.
                        int rtSize = materialsToHandle[matId.x].sharedMaterials.Length;
                        // Reallocating drops any copies already in the array, so a wrong-sized
                        // array gets fresh copies slot by slot as renderers reach them.
                        if (materialsToHandle[matId.x].runtimeMaterials == null || materialsToHandle[matId.x].runtimeMaterials.Length != rtSize)
                        {
                            materialsToHandle[matId.x].runtimeMaterials = new Material[rtSize];
                        }
                        
                        if (materialsToHandle[matId.x].runtimeMaterials[matId.y] == null)
                        {
                            materialsToHandle[matId.x].runtimeMaterials[matId.y] = new Material(materialsToHandle[matId.x].sharedMaterials[matId.y]);
                        }

                        dynMatch = new FDynamicMatChangeInfo ();
                        dynMatch.originalMat = materialsToHandle [matId.x].sharedMaterials [matId.y];
                        dynMatch.newMaterial = materialsToHandle [matId.x].runtimeMaterials [matId.y];
                        dynMatch.renderer = tmpRenderer;
                        dynMatches.Add(dynMatch);
                        rndMats[j] = materialsToHandle[matId.x].runtimeMaterials[matId.y];
                        changeMatList = true;
                    }
                    else if (mat.HasProperty("_Cube"))
                    {
                        // Unlisted materials that have a _Cube property keep their original shared
                        // material; the renderer is passed as log context to locate them.
                        Debug.LogWarning(string.Format("DynCH: Material '{0}' not found in materials to handle.", mat), tmpRenderer);
                    }
                }

                if (changeMatList)
                {
                    for (int k = 0; k < dynMatches.Count; k++)
                    {
                        // Listeners are told about every swap on this renderer before the renderer
                        // receives the new material list.
                        MatChangeNotify (dynMatches[k]);
                    }
                    tmpRenderer.sharedMaterials = rndMats;
                }
            }
        }
    }

    /// <summary>
    /// DontRequireReceiver lets objects without a MatChangeNotify method ignore the message; a null
    /// obj sends nothing.
    /// </summary>
    public void MatChangeNotify (FDynamicMatChangeInfo obj)
    {
        if (obj != null) {
            for (int i = 0; i < objectsToNotifyOnMatChange.Length; i++) 
            {
                objectsToNotifyOnMatChange [i].SendMessage ("MatChangeNotify", obj, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// First match wins: the lowest group index containing the material, and within it the index
    /// Array.IndexOf returns.
    /// </summary>
    Vector2i SharedMatCoords(Material search)
    {
        Vector2i coords = -Vector2i.one;
        if (search == null)
        {
            return coords;
        }

        if (materialsToHandle == null || materialsToHandle.Length == 0)
        {
            return coords;
        }

        int max = materialsToHandle.Length;
        int foundOne = 0;
        for (int i = 0; i < max; i++)
        {
            foundOne = Array.IndexOf(materialsToHandle[i].sharedMaterials, search);
            if (foundOne >= 0)
            {
                coords.x = i;
                coords.y = foundOne;
                break;
            }
        }

        return coords;
    }

    protected override void OnCurrentAreaExit()
    {
        base.OnCurrentAreaExit();

        if (cubemapStreamer != null)
        {
            DeregisterFromCubemapStreamer(cubemapStreamer);
        }
    }

    protected override void OnNewAreaEnter(StreamingArea area)
    {
        base.OnNewAreaEnter(area);
        
        // The new area's streamer replaces the stored one and may be null, in which case nothing
        // is registered.
        cubemapStreamer = area.cubemapStreamer;

        if (cubemapStreamer != null)
        {
            RegisterToCubemapStreamer(cubemapStreamer);
        }
    }

    /// <summary>
    /// Registers to the given cubemap streamer as a Cubmap Change listener, applying its current cubemap first.
    /// </summary>
    /// <param name="cubeStreamer">Cube streamer.</param>
    void RegisterToCubemapStreamer(FSACubemapStreamer cubeStreamer)
    {
        // Applying first gives the copies the current cubemap without waiting for an event;
        // removing before adding keeps a repeated registration from subscribing twice.
        OnCubemapChanged(cubeStreamer, cubeStreamer.CurrentCubemap);
        cubeStreamer.onCubemapChanged -= OnCubemapChanged;
        cubeStreamer.onCubemapChanged += OnCubemapChanged;
    }

    void DeregisterFromCubemapStreamer(FSACubemapStreamer cubeStreamer)
    {
        cubeStreamer.onCubemapChanged -= OnCubemapChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (cubemapStreamer != null)
        {
            DeregisterFromCubemapStreamer(cubemapStreamer);
        }
    }

    /// <summary>
    /// Virtual so a subclass can replace the handling; this version defers the material update to a
    /// coroutine.
    /// </summary>
    public virtual void OnCubemapChanged(FSACubemapStreamer streamer, Cubemap newCubemap)
    {
        StartCoroutine(ChangeCubemap(streamer, newCubemap));
    }

    IEnumerator ChangeCubemap(FSACubemapStreamer streamer, Cubemap newCubemap)
    {
        // The textures are written one frame after the change notification.
        yield return null;
        int count;
        if (materialsToHandle != null)
        {
            count = materialsToHandle.Length;
            Material cMat = null;
            string prop = null;
            for (int i = 0; i < count; i++)
            {
                prop = materialsToHandle[i].cubemapProperty;
                if (string.IsNullOrEmpty(prop))
                {
                    prop = "_Cube";
                }

                // Groups that matched no renderer in Awake keep whatever runtimeMaterials array
                // they were given. Null copies and copies without the property are skipped.
                int rtMatCount = materialsToHandle[i].runtimeMaterials.Length;
                for (int j = 0; j < rtMatCount; j++)
                {
                    cMat = materialsToHandle[i].runtimeMaterials[j];
                    if (cMat != null && cMat.HasProperty(prop))
                    {
                        cMat.SetTexture(prop, newCubemap);
                    }
                }
            }
        }
    }
}

// GUI
public class FDynamicCubemapHandlerGUI : FDynamicCubemapHandler
{
    /// <summary>
    /// Replaces the base behaviour entirely: no coroutine runs, the runtime copies are not updated,
    /// and the cubemap is forwarded only when a scene GUI controller exists.
    /// </summary>
    public override void OnCubemapChanged(FSACubemapStreamer streamer, Cubemap newCubemap)
    {
        if (GameController.sceneGUIController != null)
        {
            GameController.sceneGUIController.UpdateCubemap(newCubemap);
        }
    }
}
