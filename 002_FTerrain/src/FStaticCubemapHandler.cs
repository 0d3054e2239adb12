/*
 * Keeps cubemap textures on material copies in step with a cubemap streamer that is set in the
 * inspector or found by object name. OnEnable resolves the streamer, applies its current cubemap
 * and subscribes to onCubemapChanged, and OnDisable unsubscribes. Awake gives the advanced
 * renderers runtime copies of their shared materials, one copy per distinct shared material. Each
 * change, one frame later, sets the texture on the materialsToHandle copies and, for a main-area
 * streamer only, on the advanced copies, which it also assigns to their renderers.
 * ProcessAdvancedRenderersList and RemoveAdvancedRenderer edit the advanced list, matching entries
 * by renderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FStaticCubemapHandler : MonoBehaviour
{
    /// <summary>
    /// Used only when cubemapStreamer is unset at enable time; GameObject.Find searches active
    /// objects by name or path.
    /// </summary>
    public string streamerName;
    public FSACubemapStreamer cubemapStreamer;
    /// <summary>
    /// No method of this class creates runtimeMaterials, so ChangeCubemap reads them as given, and
    /// every entry needs a non-null array.
    /// </summary>
    public MaterialInfo[] materialsToHandle;
    /// <summary>
    /// Not processed; Start logs an error whenever any are set.
    /// </summary>
    public Renderer[] simpleRenderers;
    public MaterialInfoAdvanced[] advancedRenderers;

    /// <summary>
    /// Pairs each distinct shared material with its one runtime copy, so renderers sharing a
    /// material also share a copy.
    /// </summary>
    List<MatInstanceInfo> advancedRuntimeMaterials;

    [Serializable]
    public struct MaterialInfoAdvanced
    {
        public string cubemapProperty;
        public Material sharedMaterial;
        public Renderer renderer;

        [HideInInspector]
        public Material runtimeMaterial;

        /// <summary>
        /// Captures the renderer's current shared material; the copy is made later by
        /// ProcessAdvancedRenderers. ChangeCubemap always writes _Cube on advanced copies, whatever
        /// cubemapProperty holds.
        /// </summary>
        public MaterialInfoAdvanced(Renderer rnd)
        {
            this.renderer = rnd;
            this.sharedMaterial = rnd.sharedMaterial;
            this.runtimeMaterial = null;
            this.cubemapProperty = "_Cube";
        }
    }

    [Serializable]
    public struct MatInstanceInfo
    {
        public Material sharedMaterial;
        public Material runtimeMaterial;

        public MatInstanceInfo(Material sm, Material im)
        {
            sharedMaterial = sm;
            runtimeMaterial = im;
        }
    }

    [Serializable]
    public struct MaterialInfo
    {
        public string cubemapProperty;
        public Material[] sharedMaterials;
        public Material[] runtimeMaterials;
    }

    void OnEnable()
    {
        // If the streamer name is set and the cubamap streamer hasn't been assigned, try to find it from the name at runtime.
        if (cubemapStreamer == null && !string.IsNullOrEmpty(streamerName))
        {
            cubemapStreamer = GameObject.Find(streamerName).GetComponent<FSACubemapStreamer>();
        }

        if (cubemapStreamer != null)
        {
            RegisterToStreamer();
        }
    }

    void OnDisable()
    {
        if (cubemapStreamer != null)
        {
            DeregisterFromStreamer();
        }
    }

    void RegisterToStreamer()
    {
        // Applying before subscribing gives the copies the current cubemap at once; removing
        // before adding stops repeated enabling from subscribing twice.
        OnCubemapChanged(cubemapStreamer, cubemapStreamer.CurrentCubemap);
        cubemapStreamer.onCubemapChanged -= OnCubemapChanged;
        cubemapStreamer.onCubemapChanged += OnCubemapChanged;
    }

    void DeregisterFromStreamer()
    {
        cubemapStreamer.onCubemapChanged -= OnCubemapChanged;
    }

    void Awake()
    {
        if (advancedRenderers != null && advancedRenderers.Length > 0)
        {
            ProcessAdvancedRenderers();
        }
    }

    void Start()
    {
        if (simpleRenderers != null && simpleRenderers.Length > 0)
        {
            Debug.LogError("Static Cubemap Handler has simpleRenderers to process in Start(). Please, report.", this);
        }
    }

    /// <summary>
    /// Adds only renderers not already listed and not repeated within list; for example, existing
    /// [R1] plus list [R1, R2, R2] gives [R1, R2]. New entries get copies only when
    /// ProcessAdvancedRenderers next runs.
    /// </summary>
    public void ProcessAdvancedRenderersList(Renderer[] list)
    {
        List<MaterialInfoAdvanced> newRends = new List<MaterialInfoAdvanced>();
        List<MaterialInfoAdvanced> tmpAdvRnds;
        if (advancedRenderers != null)
        {
            tmpAdvRnds = advancedRenderers.ToList();
        }
        else
        {
            tmpAdvRnds = new List<MaterialInfoAdvanced>();
        }

        for (int i = 0; i < list.Length; i++)
        {
            if (CheckAdvancedRenderer(tmpAdvRnds, list[i]) == -1 && CheckAdvancedRenderer(newRends, list[i]) == -1)
            {
                MaterialInfoAdvanced mia = new MaterialInfoAdvanced(list[i]);
                newRends.Add(mia);
            }
        }

        tmpAdvRnds.AddRange(newRends);
        advancedRenderers = tmpAdvRnds.ToArray();
    }

    /// <summary>
    /// Removes the first entry for each given renderer and ignores renderers that are not listed;
    /// advancedRenderers must be non-null.
    /// </summary>
    public void RemoveAdvancedRenderer(Renderer[] list)
    {
        List<MaterialInfoAdvanced> tmpAdvRnds = advancedRenderers.ToList();

        for (int i = 0; i < list.Length; i++)
        {
            int rmIdx = CheckAdvancedRenderer(tmpAdvRnds, list[i]);
            if (rmIdx != -1)
            {
                tmpAdvRnds.RemoveAt(rmIdx);
            }
        }

        advancedRenderers = tmpAdvRnds.ToArray();
    }

    /// <summary>
    /// Rebuilds the copy table from scratch and rereads each renderer's shared material first;
    /// entries with a null renderer are skipped and keep their previous runtimeMaterial.
    /// </summary>
    void ProcessAdvancedRenderers()
    {
        advancedRuntimeMaterials = new List<MatInstanceInfo>();
        int j;
        for (int i = 0; i < advancedRenderers.Length; i++)
        {
            if (advancedRenderers[i].renderer != null)
            {
                advancedRenderers[i].sharedMaterial = advancedRenderers[i].renderer.sharedMaterial;
                j = CheckAdvancedMaterial(advancedRenderers[i].sharedMaterial);
                if (j == -1)
                {
                    // Example: renderers on materials M, M and N produce two copies, and the first
                    // two entries share M's copy.
                    MatInstanceInfo newMii = new MatInstanceInfo(advancedRenderers[i].sharedMaterial, new Material(advancedRenderers[i].sharedMaterial));
                    advancedRuntimeMaterials.Add(newMii);
                    advancedRenderers[i].runtimeMaterial = newMii.runtimeMaterial;
                }
                else
                {
                    advancedRenderers[i].runtimeMaterial = advancedRuntimeMaterials[j].runtimeMaterial;
                }
            }
        }
    }

    /// <summary>
    /// Returns the index of the first entry for rnd, or -1 when it is absent or the list is null.
    /// </summary>
    int CheckAdvancedRenderer(List<MaterialInfoAdvanced> inRnd, Renderer rnd)
    {
        if (inRnd != null)
        {
            for (int i = 0; i < inRnd.Count; i++)
            {
                if (inRnd[i].renderer == rnd)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    int CheckAdvancedMaterial(Material sharedMat)
    {
        if (advancedRuntimeMaterials == null || advancedRuntimeMaterials.Count == 0)
        {
            return -1;
        }

        for (int i = 0; i < advancedRuntimeMaterials.Count; i++)
        {
            if (advancedRuntimeMaterials[i].sharedMaterial == sharedMat)
            {
                return i;
            }
        }

        return -1;
    }

    void OnCubemapChanged(FSACubemapStreamer streamer, Cubemap newCubemap)
    {
        StartCoroutine(ChangeCubemap(streamer, newCubemap));
    }

    IEnumerator ChangeCubemap(FSACubemapStreamer streamer, Cubemap newCubemap)
    {
        // The textures are written one frame after the notification.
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

                int rtMatCount = materialsToHandle[i].runtimeMaterials.Length;
                for (int j = 0; j < rtMatCount; j++)
                {
                    cMat = materialsToHandle[i].runtimeMaterials[j];
                    if (cMat != null)
                    {
                        cMat.SetTexture(prop, newCubemap);
                    }
                }
            }
        }
        
        // For advanced material handlers
        if (streamer.streamingArea != null && streamer.streamingArea.isMainArea)
        {
            if (advancedRenderers != null && advancedRenderers.Length > 0)
            {
                for (int i = 0; i < advancedRenderers.Length; i++)
                {
                    if (advancedRenderers[i].runtimeMaterial != null)
                    {
                        advancedRenderers[i].runtimeMaterial.SetTexture("_Cube", newCubemap);
                        // This assignment is what puts the copy on the renderer, so until the
                        // first main-area change the renderer keeps its original shared material.
                        advancedRenderers[i].renderer.sharedMaterial = advancedRenderers[i].runtimeMaterial;
                    }
                }
            }
        }
    }
}
