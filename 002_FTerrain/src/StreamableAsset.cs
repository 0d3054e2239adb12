/*
 * Streams the heavy assets of a GameObject's components in and out at runtime. Each ComponentRef
 * in Components pairs mesh filter, renderer, collider, audio source and animation references with
 * serialized asset IDs, which are loaded through ResourcesStreamer, and with directly referenced
 * fallback assets that are used when a load produces no request. StreamableAsset runs its
 * ComponentRefs through coroutines, loading from index 0 up and unloading from the last index
 * down. Its isLoading and isUnloading flags make each coroutine wait while the other is running.
 * ComponentRef also offers a polled path: RequestLoadAssets starts requests under a retain count,
 * HandleLoadedAssets is called until it returns true, and RequestUnloadAssets releases on the last
 * matching call. UnloadNow releases everything synchronously, and destruction goes through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
[AddComponentMenu("Streaming/Streamable Asset")]
public class StreamableAsset : MonoBehaviour
{
    #region BAKER VARIABLES
    /// <summary>
    /// neverBake and dontBake are combined by BakeDisabled, so either one alone is enough to report
    /// baking as disabled.
    /// </summary>
    public bool neverBake = false;
    public bool dontBake = false;
    public bool dontStreamMeshFilters = false;
    public bool dontStreamRenderers = false;
    public bool handleCollidersActiveState = false;

    public int LODLevel = int.MaxValue;
    /// <summary>
    /// Order matters here: LoadAsync walks this list from index 0 upward, while UnloadAsync and
    /// UnloadNow walk it from the last index down, so components are released in the reverse of
    /// their load order.
    /// </summary>
    public List<ComponentRef> Components = new List<ComponentRef>();
    #endregion

    #region LOAD/UNLOAD VARIABLES
    /// <summary>
    /// isBaked gates every component path in this class. When it is false, LoadAsync, UnloadAsync,
    /// UnloadNow and OnMaterialChanged do no component work, and Initialize marks the asset as
    /// already loaded.
    /// </summary>
    public bool isBaked = false;
    /// <summary>
    /// Set true only after LoadAsync has finished every ComponentRef, or by Initialize when there
    /// is nothing to stream. UnloadAsync and UnloadNow set it back to false.
    /// </summary>
    public bool isLoaded = false;
    public StreamableLODGroup LODController;
    public GameObject cachedGameObject = null;
    public Transform cachedTransform = null;
    /// <summary>
    /// isLoading and isUnloading are raised by the coroutines for their whole run. If a coroutine
    /// is stopped partway through, its flag stays set, which is why UnloadNow calls
    /// ResetCoroutineFlags after StopAllCoroutines.
    /// </summary>
    protected bool isLoading = false;
    protected bool isUnloading = false;
    /// <summary>
    /// Set by OnStreamableAssetAppQuit when the application quits.
    /// </summary>
    protected bool m_AppQuit = false;
    public bool marked = false;
    #endregion

    #region MATERIAL FIX
    /// <summary>
    /// Passes a material swap to every ComponentRef, but only once the asset is baked and has
    /// components. Each ComponentRef then decides whether the change concerns its own renderer.
    /// </summary>
    public void OnMaterialChanged(FDynamicMatChangeInfo info)
    {
        if(info != null && HasComponents && isBaked)
        {
            foreach (ComponentRef compref in Components)
            {
                compref.OnMaterialChanged(info);
            }
        }
    }
    #endregion

    #region Utility data classes

    #region EXTERNAL REFERENCES
    /// <summary>
    /// Describes one streamed material. propNames, texturesID and texturesRequests are parallel by
    /// index: the texture with ID texturesID[i] is tracked by texturesRequests[i] and set on
    /// actualMat under the shader property propNames[i].
    /// </summary>
    [Serializable]
    public class MaterialProperties
    {
        /// <summary>
        /// The load and unload paths set and clear textures on this material. OnMaterialChanged can
        /// redirect it to a replacement material.
        /// </summary>
        public Material actualMat;
        public string[] propNames;
        public string[] texturesID;
        public ResourcesStreamer.AssetRequest[] texturesRequests;
        public MaterialProperties() { actualMat = null; propNames = null; texturesID = null; texturesRequests = null; }
        /// <summary>
        /// Sizes all three arrays to the same count and leaves actualMat null. For count 2, there
        /// are two property names, two IDs and two empty requests.
        /// </summary>
        public MaterialProperties(int count) : this() { propNames = new string[count]; texturesID = new string[count]; texturesRequests = new ResourcesStreamer.AssetRequest[count]; }
    }

    /// <summary>
    /// Holds asset IDs with a parallel request per ID. Only ids is serialized; requests is private
    /// and has no SerializeField, so Unity leaves it null after deserialization, and RequestLoad
    /// allocates it before use.
    /// </summary>
    [Serializable]
    public class IDArray
    {
        [SerializeField]
        string[] ids;
        ResourcesStreamer.AssetRequest[] requests;

        public IDArray() { ids = null; requests = null; }
        public IDArray(int count) : this() { ids = new string[count]; requests = new ResourcesStreamer.AssetRequest[count]; }
        public string this[int index] {
            // Reading past the end gives null instead of throwing. With Length 3, index 5 returns
            // null. The setter writes without any bounds check.
            get { return index < Length? ids[index] : null; }
            set { ids[index] = value; }
        }
        public ResourcesStreamer.AssetRequest GetRequest(int index)
        {
            // Mirrors the indexer: an index at or past Length returns a default request.
            return index < Length ? requests[index] : default(ResourcesStreamer.AssetRequest);
        }
        public void SetRequest(int index , ResourcesStreamer.AssetRequest value)
        {
            requests[index] = value;
        }
        /// <summary>
        /// Length is taken from ids alone, and requests is expected to match it. A null ids array
        /// reads as 0, so every loop in this class skips it.
        /// </summary>
        public int Length { get { return ids != null? ids.Length : 0; } }
        /// <summary>
        /// Appends each non-null ID to the caller's list in index order. Null slots are skipped,
        /// but empty strings are still added. The list must already exist.
        /// </summary>
        public void AllGUIDs(ref List<string> guidList)
        {
            int count = Length;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    string id = ids[i];
                    if (id != null)
                    {
                        guidList.Add(id);
                    }
                }
            }
        }
        /// <summary>
        /// Every slot, including one whose ID is null, is passed to ResourcesStreamer.Load. Each
        /// request is stored back into its own slot by ref, so RequestUnload can release it later.
        /// </summary>
        public void RequestLoad()
        {
            int count = Length;
            if (count > 0)
            {
                // The requests array is created lazily because it is not serialized; its length
                // matches ids so the indexes stay aligned.
                if (requests == null) { requests = new ResourcesStreamer.AssetRequest[count]; }
                for (int i = 0; i < count; i++)
                {
                    ResourcesStreamer.Load<UnityEngine.Object>(ids[i], ref requests[i]);
                }
            }
        }
        public void RequestUnload()
        {
            int count = Length;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // Slots whose request is null are skipped, so a slot that never produced a
                    // request is not released.
                    if (!requests[i].IsNull) { ResourcesStreamer.UnloadAsset(ref requests[i]); }
                }
            }
        }
    }
    #endregion



    /// <summary>
    /// Tracks one set of component references and the assets streamed into them. For each asset
    /// kind, an ID string is loaded through ResourcesStreamer. When Load leaves the request null,
    /// the serialized direct reference, if any, is assigned instead. Loading and unloading can go
    /// through coroutines (LoadAsync/UnloadAsync), through polling
    /// (RequestLoadAssets/HandleLoadedAssets/RequestUnloadAssets) or synchronously through Unload.
    /// All of them share the loaded and loadingAsync flags.
    /// </summary>
    [Serializable]
    public class ComponentRef
    {
        #region EDITOR NAME
        public string editor_Name;
        #endregion

        #region UTILITIES
        /// <summary>
        /// loadRetainCount counts RequestLoadAssets calls not yet matched by RequestUnloadAssets.
        /// loadingAsync is true from the start of a load until every asset has been applied. loaded
        /// is true once all assets are applied. unloadingAsync guards the release steps.
        /// </summary>
        int loadRetainCount = 0;
        bool loadingAsync = false;
        bool loaded = false;
        bool unloadingAsync = false;
        #endregion

        #region MESH FILTER MESH
        /// <summary>
        /// Each asset block below follows the same pattern: an ID that is streamed, a request that
        /// tracks the load, and a serialized direct reference that is used only when no request was
        /// produced.
        /// </summary>
        public MeshFilter meshFilter;
        [SerializeField]
        string meshFilterMeshID;
        ResourcesStreamer.AssetRequest meshFilterMeshRequest;
        [SerializeField]
        Mesh sharedMesh;
        #endregion

        #region COLLIDER DATA
        public Collider collider;
        [SerializeField]
        string physicMeshID;
        ResourcesStreamer.AssetRequest physicMeshRequest;
        [SerializeField]
        string physicMaterialID;
        ResourcesStreamer.AssetRequest physicMaterialRequest;
        [SerializeField]
        Mesh meshCollSharedMesh;
        /// <summary>
        /// When set, every unload path deactivates the collider's GameObject. It is activated again
        /// only after the collider's assets have been applied.
        /// </summary>
        [SerializeField]
        bool handleColliderActiveState;
        #endregion

        #region RENDERER DATA
        /// <summary>
        /// Material textures are streamed for any renderer. The skinned-mesh fields apply only when
        /// this renderer is a SkinnedMeshRenderer.
        /// </summary>
        public Renderer renderer;
        //CASE SHARED MATERIAL
        [SerializeField]
        MaterialProperties[] sharedMaterials;
        //CASE SKINNED MESH
        [SerializeField]
        string skinnedMeshID;
        ResourcesStreamer.AssetRequest skinnedMeshRequest;
        [SerializeField]
        Mesh sharedSkinnedMesh;
        #endregion

        #region AUDIO SOURCE DATA
        [SerializeField]
        AudioSource audioSource;
        [SerializeField]
        string clipID;
        ResourcesStreamer.AssetRequest clipRequest;
        [SerializeField]
        AudioClip sharedClip;
        #endregion

        #region ANIMATION DATA
        [SerializeField]
        Animation animator;
        [SerializeField]
        string animationClipID;
        ResourcesStreamer.AssetRequest animationClipRequest;
        [SerializeField]
        AnimationClip sharedAnimationClip;
        #endregion

        #region DEFERRED ACCESSORS
        /// <summary>
        /// released becomes true again only when every load request has been matched. For example,
        /// two RequestLoadAssets calls followed by one RequestUnloadAssets give a count of 1, so
        /// released is still false.
        /// </summary>
        public bool released { get { return loadRetainCount < 1; } }
        /// <summary>
        /// isLoadedOrIsLoading also reads true while a polled load is waiting for
        /// HandleLoadedAssets, because RequestLoadAssets sets loadingAsync.
        /// </summary>
        public bool isLoadedOrIsLoading { get { return loaded || loadingAsync; } }
        public bool isUnloading { get { return unloadingAsync; } }

        /// <summary>
        /// Each m_CanLoad accessor is true when there is either a streamed ID or a fallback asset.
        /// The renderer paths use m_CanLoadSkinnedMesh to skip skinned-mesh work entirely when
        /// there is neither.
        /// </summary>
        bool m_CanLoadMesh { get { return !string.IsNullOrEmpty(meshFilterMeshID) || sharedMesh != null; } }
        /// <summary>
        /// These casts return null when the component is a different subtype. Mesh-specific
        /// collider work is then skipped for other collider types, while the physics material still
        /// streams for every collider.
        /// </summary>
        MeshCollider m_MeshCollider { get { return collider as MeshCollider; } }
        TerrainCollider m_TerrainCollider { get { return collider as TerrainCollider; } }
        bool m_CanLoadCollMesh { get { return !string.IsNullOrEmpty(physicMeshID) || meshCollSharedMesh != null; } }
        SkinnedMeshRenderer m_SkinnedMeshRenderer { get { return renderer as SkinnedMeshRenderer; } }
        bool m_CanLoadSkinnedMesh { get { return !string.IsNullOrEmpty(skinnedMeshID) || sharedSkinnedMesh != null; } }
        bool m_CanLoadClip { get { return !string.IsNullOrEmpty(clipID) || sharedClip != null; } }
        bool m_CanLoadAnimationClip { get { return !string.IsNullOrEmpty(animationClipID) || sharedAnimationClip != null; } }
        #endregion

        #region RENDERER METHODS
        /// <summary>
        /// Points every slot whose actualMat is the original material at the new one, so later
        /// texture sets and clears land on the replacement. The change applies only when it targets
        /// this renderer. Null slots and slots with no material are left alone.
        /// </summary>
        public void OnMaterialChanged(FDynamicMatChangeInfo info)
        {
            if (info != null && renderer == info.renderer && sharedMaterials != null && sharedMaterials.Length > 0)
            {
                MaterialProperties matProp = null;
                for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                {
                    matProp = sharedMaterials[iSharedMat];
                    if (matProp != null && matProp.actualMat != null)
                    {
                        if (matProp.actualMat == info.originalMat)
                        {
                            matProp.actualMat = info.newMaterial;
                        }
                    }
                }
            }
        }
        #endregion

        #region COMPONENT METHODS
        /// <summary>
        /// Synchronous release used by UnloadNow. It has no reentrancy guard and never yields. The
        /// collider's GameObject is deactivated first when handleColliderActiveState is set. For
        /// each asset, a null request is skipped, and the component's reference is cleared only
        /// when UnloadAsset returns true. Fallback assets that were assigned directly remain on
        /// their components.
        /// </summary>
        public void Unload()
        {
            if (!meshFilterMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref meshFilterMeshRequest) && meshFilter)
            {
                meshFilter.sharedMesh = null;
            }
            //COLLIDERS
            if(collider && handleColliderActiveState) collider.gameObject.SetActive(false );
            if (!physicMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref physicMeshRequest))
            {
                MeshCollider mcoll = m_MeshCollider;
                if (mcoll) { mcoll.sharedMesh = null; }
            }
            if (!physicMaterialRequest.IsNull && ResourcesStreamer.UnloadAsset(ref physicMaterialRequest) && collider)
            {
                collider.sharedMaterial = null;
            }
            //RENDERER
            //MAT
            if (sharedMaterials != null && sharedMaterials.Length > 0)
            {
                MaterialProperties matProp = null;
                for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                {
                    matProp = sharedMaterials[iSharedMat];
                    if (matProp != null && matProp.texturesRequests != null)
                    {
                        for (int iTex = 0; iTex < matProp.texturesRequests.Length; iTex++)
                        {
                            if (!matProp.texturesRequests[iTex].IsNull && ResourcesStreamer.UnloadAsset(ref matProp.texturesRequests[iTex]) && matProp.actualMat)
                            {
                                // The texture property is cleared by the name stored at the same
                                // index as the released request.
                                matProp.actualMat.SetTexture(matProp.propNames[iTex], null);
                            }
                        }
                    }
                }
            }
            //SKINNED_MESH
            if (!skinnedMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref skinnedMeshRequest))
            {
                SkinnedMeshRenderer skinnedRend = m_SkinnedMeshRenderer;
                if (skinnedRend)
                {
                    skinnedRend.sharedMesh = null;
                }
            }
            //AUDIO_SOURCE
            if (!clipRequest.IsNull && ResourcesStreamer.UnloadAsset(ref clipRequest) && audioSource)
            {
                audioSource.clip = null;
            }

            if (!animationClipRequest.IsNull && ResourcesStreamer.UnloadAsset(ref animationClipRequest) && animator)
            {
                animator.clip = null;
            }

            // loaded is cleared here. The retain count is left as it is, and loadingAsync is
            // cleared only when no RequestLoadAssets call is outstanding.
            loaded = false;
            if (loadRetainCount < 1) { loadingAsync = false; }
        }
        /// <summary>
        /// Clears all five component references. This does not release any streamed assets; it only
        /// detaches the components.
        /// </summary>
        public void UnsetComponent()
        {
            meshFilter = null;
            renderer = null;
            collider = null;
            audioSource = null;
            animator = null;
        }
        /// <summary>
        /// Dispatches on runtime type, testing MeshFilter, Renderer, Collider and AudioSource in
        /// that order. Animation is set only through its typed overload. A null or unhandled
        /// component leaves every field unchanged.
        /// </summary>
        public void SetComponentGeneric(Component component)
        {
            if (component is MeshFilter)
            {
                SetComponent((MeshFilter)component);
            }
            else if (component is Renderer)
            {
                SetComponent((Renderer)component);
            }
            else if (component is Collider)
            {
                SetComponent((Collider)component);
            }
            else if (component is AudioSource)
            {
                SetComponent((AudioSource)component);
            }
        }
        public void SetComponent(MeshFilter meshfilt)
        {
            meshFilter = meshfilt;
        }
        public void SetComponent(Renderer rend)
        {
            renderer = rend;
        }
        public void SetComponent(Collider coll)
        {
            collider = coll;
        }
        public void SetComponent(AudioSource source)
        {
            audioSource = source;
        }
        public void SetComponent(Animation animation)
        {
            animator = animation;
        }
        /// <summary>
        /// Uses the same dispatch for comparison. For example, passing null fails every is test and
        /// returns false, as does an Animation.
        /// </summary>
        public bool ComponentEqualsGeneric(Component component)
        {
            if (component is MeshFilter)
            {
                return ComponentEquals((MeshFilter)component);
            }
            if (component is Renderer)
            {
                return ComponentEquals((Renderer)component);
            }
            if (component is Collider)
            {
                return ComponentEquals((Collider)component);
            }
            if (component is AudioSource)
            {
                return ComponentEquals((AudioSource)component);
            }
            return false;
        }
        public bool ComponentEquals(MeshFilter meshfilt)
        {
            return meshFilter == meshfilt;
        }
        public bool ComponentEquals(Renderer rend)
        {
            return renderer == rend;
        }
        public bool ComponentEquals(Collider coll)
        {
            return collider == coll;
        }
        public bool ComponentEquals(AudioSource source)
        {
            return audioSource == source;
        }
        public bool ComponentEquals(Animation animation)
        {
            return animator == animation;
        }
        /// <summary>
        /// Coroutine load. Each sub-loader's enumerator is driven here and its values are
        /// re-yielded, so a caller running this inside another coroutine waits on the same frames.
        /// Sub-loaders run in this order: collider, mesh filter, renderer, audio source, animation.
        /// If a load is already running or finished, this returns without yielding. Because
        /// RequestLoadAssets also sets loadingAsync, a polled load in progress blocks this path
        /// too.
        /// </summary>
        public IEnumerator LoadAsync()
        {
            if (!loadingAsync && !loaded)
            {
                loadingAsync = true;
                IEnumerator ie = null;
                if (collider)
                {
                    ie = LoadColliderAsync();
                    while (ie.MoveNext()) { yield return ie.Current; }
                }
                if (meshFilter) {
                    ie = LoadMeshFilterAsync();
                    while (ie.MoveNext()) { yield return ie.Current; }
                }
                if (renderer)
                {
                    ie = LoadRendererAsync();
                    while (ie.MoveNext()) { yield return ie.Current; }
                }
                if (audioSource)
                {
                    ie = LoadAudioSourceAsync();
                    while (ie.MoveNext()) { yield return ie.Current; }
                }
                if (animator)
                {
                    ie = LoadAnimatorAsync();
                    while (ie.MoveNext()) { yield return ie.Current; }
                }
                loaded = true;
                loadingAsync = false;
            }
            yield break;
        }
        IEnumerator LoadMeshFilterAsync()
        {
            if (meshFilter)
            {
                // The stored request is passed by ref and the result is written back to the field.
                // This lets the unload paths find the same request later.
                ResourcesStreamer.AssetRequest req = meshFilterMeshRequest;
                ResourcesStreamer.Load<Mesh>(meshFilterMeshID, ref req);
                meshFilterMeshRequest = req;
                if (!req.IsNull)
                {
                    // Waits one frame at a time until the streamer reports that the request has
                    // finished.
                    while (req.IsLoading)
                    {
                        yield return null;
                    }
                    // Checked again because the component may have been destroyed during the
                    // frames spent waiting; Unity's overloaded equality reports destroyed objects
                    // as null.
                    if (meshFilter != null)
                    {
                        meshFilter.sharedMesh = (Mesh)req.LoadedAsset;
                    }
                }
                else if (sharedMesh != null) { 
                    // Reached only when Load left the request null. In that case the serialized
                    // mesh is assigned directly and nothing is streamed.
                    meshFilter.sharedMesh = sharedMesh; 
                }
            }
            else { Debug.LogWarning("StreamableAsset:Componentref:meshFilter == null"); }
            yield break;
        }
        IEnumerator LoadRendererAsync()
        {
            Material sharedMat = null;
            Texture tex = null;
            if (sharedMaterials != null && sharedMaterials.Length > 0)
            {
                MaterialProperties matProp = null;
                for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                {
                    matProp = sharedMaterials[iSharedMat];
                    if (matProp != null)
                    {
                        sharedMat = matProp.actualMat;
                        if (sharedMat != null)
                        {
                            string texId = null;
                            // Allocated on first use with the same length as texturesID, so
                            // indexes stay parallel with propNames.
                            if (matProp.texturesRequests == null) { matProp.texturesRequests = new ResourcesStreamer.AssetRequest[matProp.texturesID.Length]; }
                            for (int iTex = 0; iTex < matProp.texturesID.Length; iTex++)
                            {
                                texId = matProp.texturesID[iTex];
                                if (!string.IsNullOrEmpty(texId))
                                {
                                    ResourcesStreamer.AssetRequest req = matProp.texturesRequests[iTex];
                                    ResourcesStreamer.Load<Texture>(texId, ref req);
                                    matProp.texturesRequests[iTex] = req;
                                    if (!req.IsNull)
                                    {
                                        // Textures load one after another: the next request is not
                                        // started until this one has finished.
                                        while (req.IsLoading)
                                        {
                                            yield return null;
                                        }
                                        tex = (Texture)req.LoadedAsset;
                                        // If the loaded asset is null, the material property keeps
                                        // whatever texture it already had.
                                        if (tex != null)
                                        {
                                            sharedMat.SetTexture(matProp.propNames[iTex], tex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (m_CanLoadSkinnedMesh)
            {
                SkinnedMeshRenderer skinnedRend = m_SkinnedMeshRenderer;
                if (skinnedRend != null)
                {
                    ResourcesStreamer.AssetRequest req = skinnedMeshRequest;
                    ResourcesStreamer.Load<Mesh>(skinnedMeshID, ref req);
                    skinnedMeshRequest = req;
                    if (!req.IsNull)
                    {
                        while (req.IsLoading)
                        {
                            yield return null;
                        }
                        if (skinnedRend != null)
                        {
                            skinnedRend.sharedMesh = (Mesh)req.LoadedAsset;
                        }
                    }
                    else if (sharedSkinnedMesh != null)
                    {
                        skinnedRend.sharedMesh = sharedSkinnedMesh;
                    }
                }
            }
            yield break;
        }
        /// <summary>
        /// The MeshCollider mesh streams only for mesh colliders. The physics material streams for
        /// any collider. The GameObject is reactivated after the material step, whether or not a
        /// material request was produced.
        /// </summary>
        IEnumerator LoadColliderAsync()
        {
            MeshCollider mcoll = m_MeshCollider;
            if (mcoll)
            {
                ResourcesStreamer.AssetRequest req = physicMeshRequest;
                ResourcesStreamer.Load<Mesh>(physicMeshID, ref req);
                physicMeshRequest = req;
                if (!req.IsNull)
                {
                    while (req.IsLoading)
                    {
                        yield return null;
                    }
                    if (mcoll)
                    {
                        mcoll.sharedMesh = (Mesh)req.LoadedAsset;
                    }
                }
                else if (meshCollSharedMesh)
                {
                    mcoll.sharedMesh = meshCollSharedMesh;
                }
            }
            if (collider)
            {
                ResourcesStreamer.AssetRequest req = physicMaterialRequest;
                ResourcesStreamer.Load<PhysicMaterial>(physicMaterialID, ref req);
                physicMaterialRequest = req;
                if (!req.IsNull)
                {
                    while (req.IsLoading)
                    {
                        yield return null;
                    }
                    if (collider != null)
                    {
                        collider.sharedMaterial = (PhysicMaterial)req.LoadedAsset;
                    }
                }
                // Activation comes last, so the collider is enabled only after its mesh and
                // material have been assigned.
                if(handleColliderActiveState && collider) collider.gameObject.SetActive(true);
            }
            else { Debug.LogWarning("StreamableAsset:Componentref:collider == null"); }
            yield break;
        }
        IEnumerator LoadAudioSourceAsync()
        {
            if (audioSource)
            {
                ResourcesStreamer.AssetRequest req = clipRequest;
                ResourcesStreamer.Load<AudioClip>(clipID, ref req);
                clipRequest = req;
                if (!req.IsNull)
                {
                    while (req.IsLoading)
                    {
                        yield return null;
                    }
                    if (audioSource != null)
                    {
                        audioSource.clip = (AudioClip)req.LoadedAsset;
                    }
                }
                else if (sharedClip != null)
                {
                    audioSource.clip = sharedClip;
                }
            }
            else { Debug.LogWarning("StreamableAsset:Componentref:audioSource == null"); }
            yield break;
        }
        IEnumerator LoadAnimatorAsync()
        {
            if (animator != null)
            {
                ResourcesStreamer.AssetRequest req = animationClipRequest;
                ResourcesStreamer.Load<AnimationClip>(animationClipID, ref req);
                animationClipRequest = req;
                if (!req.IsNull)
                {
                    while (req.IsLoading)
                    {
                        yield return null;
                    }
                    if (animator != null)
                    {
                        animator.clip = (AnimationClip)req.LoadedAsset;
                    }
                }
                else if (sharedAnimationClip != null)
                {
                    animator.clip = sharedAnimationClip;
                }
            }
            else { Debug.LogWarning("StreamableAsset:Componentref:animator == null"); }
            yield break;
        }
        /// <summary>
        /// Performs the same release steps as Unload, guarded by unloadingAsync. It contains no
        /// yield before yield break, so all of the work finishes on the first MoveNext. The retain
        /// count and loadingAsync are left unchanged.
        /// </summary>
        public IEnumerator UnloadAsync()
        {
            if (!unloadingAsync)
            {
                unloadingAsync = true;
                if (!meshFilterMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref meshFilterMeshRequest) && meshFilter)
                {
                    meshFilter.sharedMesh = null;
                }
                //COLLIDERS
                if(collider != null && handleColliderActiveState) collider.gameObject.SetActive(false);
                if (!physicMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref physicMeshRequest))
                {
                    MeshCollider mcoll = m_MeshCollider;
                    if (mcoll) { mcoll.sharedMesh = null; }
                }
                if (!physicMaterialRequest.IsNull && ResourcesStreamer.UnloadAsset(ref physicMaterialRequest) && collider)
                {
                    collider.sharedMaterial = null;
                }
                //RENDERER
                //MAT
                if (sharedMaterials != null && sharedMaterials.Length > 0)
                {
                    MaterialProperties matProp = null;
                    for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                    {
                        matProp = sharedMaterials[iSharedMat];
                        if (matProp != null && matProp.texturesRequests != null)
                        {
                            for (int iTex = 0; iTex < matProp.texturesRequests.Length; iTex++)
                            {
                                if (!matProp.texturesRequests[iTex].IsNull && ResourcesStreamer.UnloadAsset(ref matProp.texturesRequests[iTex]) && matProp.actualMat)
                                {
                                    matProp.actualMat.SetTexture(matProp.propNames[iTex], null);
                                }
                            }
                        }
                    }
                }
                //SKINNED_MESH
                if (!skinnedMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref skinnedMeshRequest))
                {
                    SkinnedMeshRenderer skinnedRend = m_SkinnedMeshRenderer;
                    if(skinnedRend)
                    {
                        skinnedRend.sharedMesh = null;
                    }
                }
                //AUDIO_SOURCE
                if (!clipRequest.IsNull && ResourcesStreamer.UnloadAsset(ref clipRequest) && audioSource)
                {
                    audioSource.clip = null;
                }

                if (!animationClipRequest.IsNull && ResourcesStreamer.UnloadAsset(ref animationClipRequest) && animator)
                {
                    animator.clip = null;
                }

                loaded = false;
                unloadingAsync = false;
            }
            yield break;
        }
        /// <summary>
        /// Polled load under a retain count. Only the call that raises the count from 0 to 1 issues
        /// requests; later calls only increment it. For example, three calls issue requests once
        /// and leave the count at 3.
        /// </summary>
        public void RequestLoadAssets()
        {
            ++loadRetainCount;
            if (loadRetainCount > 1) { return; }

            if (collider) { RequestColliderAssets(); }
            if (meshFilter) { RequestLoadMeshFilterMesh(); }
            if (renderer) { RequestLoadRendererMaterials(); }
            if (audioSource) { RequestLoadAudioSourceAssets(); }
            if (animator) { RequestLoadAnimatorAssets(); }
            // Set after the requests are issued, so the next HandleLoadedAssets call starts
            // polling them.
            loadingAsync = true;
        }
        void RequestLoadMeshFilterMesh()
        {
            if (meshFilter)
            {
                ResourcesStreamer.AssetRequest req = meshFilterMeshRequest;
                ResourcesStreamer.Load<Mesh>(meshFilterMeshID, ref req);
                meshFilterMeshRequest = req;
                // The mesh filter fallback is applied immediately at request time. The other asset
                // kinds apply their fallbacks later, inside their Handle methods.
                if (req.IsNull)
                {
                    if (sharedMesh) {
                        meshFilter.sharedMesh = sharedMesh;
                    }
                }
            }
        }
        /// <summary>
        /// Only starts texture and skinned-mesh requests. HandleLoadedRendererAssets applies the
        /// results once they have finished.
        /// </summary>
        void RequestLoadRendererMaterials()
        {
            //MAT
            if (sharedMaterials != null && sharedMaterials.Length > 0)
            {
                Material sharedMat = null;
                MaterialProperties matProp = null;
                for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                {
                    matProp = sharedMaterials[iSharedMat];
                    if (matProp != null) 
                    {
                        sharedMat = matProp.actualMat;
                        if (sharedMat != null)
                        {
                            string texId = null;
                            if (matProp.texturesRequests == null) { matProp.texturesRequests = new ResourcesStreamer.AssetRequest[matProp.texturesID.Length]; }
                            for (int iTex = 0; iTex < matProp.texturesID.Length; iTex++)
                            {
                                texId = matProp.texturesID[iTex];
                                if (!string.IsNullOrEmpty(texId))
                                {
                                    ResourcesStreamer.AssetRequest req = matProp.texturesRequests[iTex];
                                    ResourcesStreamer.Load<Texture>(texId, ref req);
                                    matProp.texturesRequests[iTex] = req;
                                }
                            }
                        }
                    }
                }
            }
            //SKINNED_MESH
            if (m_CanLoadSkinnedMesh)
            {
                SkinnedMeshRenderer skinnedRend = m_SkinnedMeshRenderer;
                if (skinnedRend)
                {
                    ResourcesStreamer.AssetRequest req = skinnedMeshRequest;
                    ResourcesStreamer.Load<Mesh>(skinnedMeshID, ref req);
                    skinnedMeshRequest = req;
                }
            }
        }
        void RequestColliderAssets()
        {
            MeshCollider mcoll = m_MeshCollider;
            if (mcoll)
            {
                ResourcesStreamer.AssetRequest req = physicMeshRequest;
                ResourcesStreamer.Load<Mesh>(physicMeshID, ref req);
                physicMeshRequest = req;
            }
            if (collider)
            {
                ResourcesStreamer.AssetRequest req = physicMaterialRequest;
                ResourcesStreamer.Load<PhysicMaterial>(physicMaterialID, ref req);
                physicMaterialRequest = req;
            }
        }
        void RequestLoadAudioSourceAssets()
        {
            if (audioSource)
            {
                ResourcesStreamer.AssetRequest req = clipRequest;
                ResourcesStreamer.Load<AudioClip>(clipID, ref req);
                clipRequest = req;
            }
        }
        void RequestLoadAnimatorAssets()
        {
            if (animator != null)
            {
                ResourcesStreamer.AssetRequest req = animationClipRequest;
                ResourcesStreamer.Load<AnimationClip>(animationClipID, ref req);
                animationClipRequest = req;
            }
        }
        /// <summary>
        /// Call this repeatedly after RequestLoadAssets. It returns true at once when already
        /// loaded, and false when nothing was requested. While loadingAsync is set, every handler
        /// applies whatever has finished. loaded becomes true only in the poll where all handlers
        /// report ready.
        /// </summary>
        public bool HandleLoadedAssets()
        {
            if (loaded)
            {
                return true;
            }
            if (loadingAsync)
            {
                bool isGoodToGo = true;
                if (collider)
                {
                    // The handler is called before isGoodToGo is read, so every handler runs in
                    // every poll. For example, if the collider is done but the mesh is still
                    // pending, the collider assets are applied, the mesh is left for later, and
                    // false is returned. The next poll assigns the collider assets again.
                    isGoodToGo = HandleLoadedColliderAssets() && isGoodToGo;
                }
                if (meshFilter)
                {
                    isGoodToGo = HandleLoadedMeshFilterAssets() && isGoodToGo;
                }
                if (renderer)
                {
                    isGoodToGo = HandleLoadedRendererAssets() && isGoodToGo;
                }
                if (audioSource)
                {
                    isGoodToGo = HandleLoadedAudioSourceAssets() && isGoodToGo;
                }
                if (animator)
                {
                    isGoodToGo = HandleLoadedAnimatorAssets() && isGoodToGo;
                }
                if (isGoodToGo)
                {
                    loadingAsync = false;
                    loaded = true;
                }
            }
            return loaded;
        }
        /// <summary>
        /// A null request counts as ready. Any fallback was already assigned in
        /// RequestLoadMeshFilterMesh.
        /// </summary>
        bool HandleLoadedMeshFilterAssets()
        {
            ResourcesStreamer.AssetRequest req = meshFilterMeshRequest;
            if (!req.IsNull)
            {
                if (!req.IsLoading)
                {
                    meshFilter.sharedMesh = (Mesh)req.LoadedAsset;
                }
                else { return false; }
            }
            return true;
        }
        bool HandleLoadedRendererAssets()
        {
            bool isGoodToGo = true;
            ResourcesStreamer.AssetRequest req;
            //MAT
            if (sharedMaterials != null && sharedMaterials.Length > 0)
            {
                Material sharedMat = null;
                Texture tex = null;
                MaterialProperties matProp = null;
                for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                {
                    matProp = sharedMaterials[iSharedMat];
                    if (matProp != null)
                    {
                        sharedMat = matProp.actualMat;
                        if (sharedMat != null && matProp.texturesRequests != null)
                        {
                            for (int iTex = 0; iTex < matProp.texturesRequests.Length; iTex++)
                            {
                                // Slots with empty IDs never received a request and are skipped.
                                // Any texture still loading marks the renderer as not ready.
                                if (!string.IsNullOrEmpty(matProp.texturesID[iTex]) && !matProp.texturesRequests[iTex].IsNull)
                                {
                                    if (!matProp.texturesRequests[iTex].IsLoading)
                                    {
                                        tex = (Texture)matProp.texturesRequests[iTex].LoadedAsset;
                                        if (tex != null)
                                        {
                                            sharedMat.SetTexture(matProp.propNames[iTex], tex);
                                        }
                                    }
                                    else { isGoodToGo = false; }
                                }
                            }
                        }
                    }
                }
            }
            //SKINNED_MESH
            if (isGoodToGo && m_CanLoadSkinnedMesh)
            {
                // Reached only after all textures have finished, so the skinned mesh is applied in
                // the same poll as the last texture or in a later one.
                req = skinnedMeshRequest;
                if (!req.IsNull)
                {
                    if (!req.IsLoading)
                    {
                        SkinnedMeshRenderer skinnedRend = m_SkinnedMeshRenderer;
                        if (skinnedRend)
                        {
                            skinnedRend.sharedMesh = (Mesh)req.LoadedAsset;
                        }
                    }
                    else { isGoodToGo = false; }
                }
                else if (sharedSkinnedMesh)
                {
                    m_SkinnedMeshRenderer.sharedMesh = sharedSkinnedMesh;
                }
            }
            return isGoodToGo;
        }
        bool HandleLoadedColliderAssets()
        {
            bool isGoodToGo = true;
            ResourcesStreamer.AssetRequest req;
            MeshCollider mcoll = m_MeshCollider;
            if (mcoll)
            {
                req = physicMeshRequest;
                if (!req.IsNull)
                {
                    if (!req.IsLoading)
                    {
                        mcoll.sharedMesh = (Mesh)req.LoadedAsset;
                    }
                    else { isGoodToGo = false; }
                }
                else if (meshCollSharedMesh)
                {
                    mcoll.sharedMesh = meshCollSharedMesh;
                }
            }
            if (collider)
            {
                req = physicMaterialRequest;
                if (!req.IsNull)
                {
                    if (!req.IsLoading)
                    {
                        collider.sharedMaterial = (PhysicMaterial)req.LoadedAsset;
                    }
                    else { isGoodToGo = false; }
                }
                // The GameObject is reactivated only once both the collider mesh and the physics
                // material have finished.
                if (isGoodToGo) { if (handleColliderActiveState) collider.gameObject.SetActive(true); }
            }
            return isGoodToGo;
        }
        /// <summary>
        /// A clip that is still loading holds back readiness. A null request falls back to the
        /// serialized clip. The animation handler below follows the same rules.
        /// </summary>
        bool HandleLoadedAudioSourceAssets()
        {
            bool isGoodToGo = true;
            ResourcesStreamer.AssetRequest req = clipRequest;
            if (!req.IsNull)
            {
                if (!req.IsLoading)
                {
                    audioSource.clip = (AudioClip)req.LoadedAsset;
                }
                else { isGoodToGo = false; }
            }
            else if (sharedClip)
            {
                audioSource.clip = sharedClip;
            }
            return isGoodToGo;
        }
        bool HandleLoadedAnimatorAssets()
        {
            bool isGoodToGo = true;
            ResourcesStreamer.AssetRequest req = animationClipRequest;
            if (!req.IsNull)
            {
                if (!req.IsLoading)
                {
                    animator.clip = (AnimationClip)req.LoadedAsset;
                }
                else { isGoodToGo = false; }
            }
            else if (sharedAnimationClip)
            {
                animator.clip = sharedAnimationClip;
            }
            return isGoodToGo;
        }
        /// <summary>
        /// Releases only on the call that brings the count to 0. For example, with a count of 2,
        /// the first call lowers it to 1 and returns, and the second releases the assets. Further
        /// calls at 0 are ignored. The flags are reset afterwards so the next RequestLoadAssets
        /// starts a fresh load.
        /// </summary>
        public void RequestUnloadAssets()
        {
            if (loadRetainCount < 1) { return; }
            --loadRetainCount;
            if (loadRetainCount > 0) { return; }

            unloadingAsync = true;
            RequestUnloadColliderAssets();
            RequestUnloadMeshFilterAssets();
            RequestUnloadRendererAssets();
            RequestUnloadAudioSourceAssets();
            RequestUnloadAnimatorAssets();
            unloadingAsync = false;
            loadingAsync = false;
            loaded = false;
        }
        /// <summary>
        /// Only releases the request. Unlike Unload, this path does not clear
        /// meshFilter.sharedMesh.
        /// </summary>
        void RequestUnloadMeshFilterAssets()
        {
            if (!meshFilterMeshRequest.IsNull)
            {
                ResourcesStreamer.UnloadAsset(ref meshFilterMeshRequest);
            }
        }
        void RequestUnloadRendererAssets()
        {
            //MAT
            if (sharedMaterials != null && sharedMaterials.Length > 0)
            {
                MaterialProperties matProp = null;
                for (int iSharedMat = 0; iSharedMat < sharedMaterials.Length; iSharedMat++)
                {
                    matProp = sharedMaterials[iSharedMat];
                    if (matProp != null && matProp.texturesRequests != null)
                    {
                        for (int iTex = 0; iTex < matProp.texturesRequests.Length; iTex++)
                        {
                            if (!matProp.texturesRequests[iTex].IsNull && ResourcesStreamer.UnloadAsset(ref matProp.texturesRequests[iTex]) && matProp.actualMat)
                            {
                                matProp.actualMat.SetTexture(matProp.propNames[iTex], null);
                            }
                        }
                    }
                }
            }
            //SKINNED_MESH
            if (!skinnedMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref skinnedMeshRequest))
            {
                SkinnedMeshRenderer skinnedRend = m_SkinnedMeshRenderer;
                if (skinnedRend)
                {
                    skinnedRend.sharedMesh = null;
                }
            }
        }
        /// <summary>
        /// The collider's GameObject is deactivated before its mesh and material are released,
        /// whether or not any request exists.
        /// </summary>
        void RequestUnloadColliderAssets()
        {
            if(handleColliderActiveState && collider) collider.gameObject.SetActive(false);
            if (!physicMeshRequest.IsNull && ResourcesStreamer.UnloadAsset(ref physicMeshRequest))
            {
                MeshCollider mcoll = m_MeshCollider;
                if (mcoll) { mcoll.sharedMesh = null; }
            }
            if (!physicMaterialRequest.IsNull && ResourcesStreamer.UnloadAsset(ref physicMaterialRequest) && collider)
            {
                collider.sharedMaterial = null;
            }
        }
        void RequestUnloadAudioSourceAssets()
        {
            if (!clipRequest.IsNull && ResourcesStreamer.UnloadAsset(ref clipRequest) && audioSource)
            {
                audioSource.clip = null;
            }
        }
        void RequestUnloadAnimatorAssets()
        {
            if (!animationClipRequest.IsNull && ResourcesStreamer.UnloadAsset(ref animationClipRequest) && animator)
            {
                animator.clip = null;
            }
        }
        #endregion
    }
    #endregion




    #region BAKER ACCESSORS
    /// <summary>
    /// True when either baking flag is set.
    /// </summary>
    public bool BakeDisabled
    {
        get { return dontBake || neverBake; }
    }
    #endregion

    #region LOAD/UNLOAD ACCESSORS
    /// <summary>
    /// HasComponents treats a null list and an empty list the same way, so both give false.
    /// </summary>
    public bool HasComponents
    {
        get { return Components != null && Components.Count > 0; }
    }
    public bool IsLoading
    {
        get { return isLoading; }
    }
    public bool IsUnloading
    {
        get { return isUnloading; }
    }
    #endregion

    #region LOAD / UNLOAD METHODS
    /// <summary>
    /// Stores the GameObject and Transform in public fields for other code to read without
    /// repeating the property lookups.
    /// </summary>
    protected void CacheReferences()
    {
        cachedGameObject = gameObject;
        cachedTransform = transform;
    }
    /// <summary>
    /// Initialize runs here only when no LODController is assigned. Otherwise, the flags and cached
    /// references keep their serialized values until Initialize is called.
    /// </summary>
    void Awake()
    {
        if (LODController == null) { Initialize(); }
    }
    public void Initialize() {
        // An asset with nothing to stream counts as loaded from the start. For example, if isBaked
        // is false, or the asset is baked but has an empty list, isLoaded becomes true and
        // LoadAsync will skip it.
        isLoaded = !isBaked || Components == null || Components.Count == 0;
        CacheReferences();
        ResetCoroutineFlags();
    }
    void OnDestroy()
    {
        OnStreamableAssetDestroy();
    }
    void OnApplicationQuit()
    {
        OnStreamableAssetAppQuit();
    }
    /// <summary>
    /// Virtual so subclasses can extend quit and destroy handling. The base versions only record
    /// the quit, or stop and release.
    /// </summary>
    protected virtual void OnStreamableAssetAppQuit()
    {
        m_AppQuit = true;
    }
    protected virtual void OnStreamableAssetDestroy()
    {
        // Coroutines are stopped first so no pending load can apply assets after UnloadNow has
        // released them.
        StopAllCoroutines();
        UnloadNow();
    }
    void ResetCoroutineFlags()
    {
        isLoading = false;
        isUnloading = false;
    }
    /// <summary>
    /// The coroutine runs on this MonoBehaviour, so StopAllCoroutines in UnloadNow or OnDestroy
    /// ends it, and a stopped run never calls DoneCallback.
    /// </summary>
    public Coroutine StartLoadAsync(Action<StreamableAsset> DoneCallback = null)
    {
        return StartCoroutine(LoadAsync(DoneCallback));
    }
    /// <summary>
    /// Loads once per loaded/unloaded cycle: the guard skips the work when the asset is already
    /// loaded, is loading, is not baked or has no components. DoneCallback is invoked whenever the
    /// coroutine reaches its end, including when the guard skipped the work.
    /// </summary>
    public IEnumerator LoadAsync(Action<StreamableAsset> DoneCallback = null)
    {
        if (isBaked && HasComponents && !isLoaded && !isLoading)
        {
            isLoading = true;
            // isLoading is raised before this wait, so an UnloadAsync that starts now waits for
            // this load instead of running alongside it.
            while (isUnloading)
            {
                yield return null;
            }
            IEnumerator ie = null;
            // Components load in index order, and each one finishes completely before the next
            // begins.
            for (int x = 0; x < Components.Count; x++)
            {
                ie = Components[x].LoadAsync();
                while (ie.MoveNext())
                {
                    yield return ie.Current;
                }
            }
            isLoaded = true;
            isLoading = false;
        }
        if (DoneCallback != null)
        {
            DoneCallback(this);
        }
        yield break;
    }
    public Coroutine StartUnloadAsync(Action<StreamableAsset> DoneCallback = null)
    {
        return StartCoroutine(UnloadAsync(DoneCallback));
    }
    public IEnumerator UnloadAsync(Action<StreamableAsset> DoneCallback = null)
    {
        // Does not check isLoaded up front. After any running load finishes, the loaded state
        // decides whether there is anything to release. If nothing is loaded, only the flag is
        // toggled and DoneCallback still runs.
        if (isBaked && HasComponents && !isUnloading)
        {
            isUnloading = true;
            while (isLoading)
            {
                yield return null;
            }
            if (isLoaded)
            {
                IEnumerator ie = null;
                // Components are released in reverse of their load order.
                for (int x = Components.Count - 1; x >= 0; x--)
                {
                    ie = Components[x].UnloadAsync();
                    while (ie.MoveNext())
                    {
                        yield return ie.Current;
                    }
                }
                isLoaded = false;
            }
            isUnloading = false;
        }
        if (DoneCallback != null)
        {
            DoneCallback(this);
        }
        yield break;
    }
    /// <summary>
    /// Synchronous full release. Running coroutines are stopped and both flags are cleared, so an
    /// interrupted load or unload cannot leave isLoading or isUnloading set. Every ComponentRef is
    /// then released with Unload, from the last index down. DoneCallbacks of the stopped coroutines
    /// are not invoked.
    /// </summary>
    public void UnloadNow()
    {
        if (isBaked && HasComponents)
        {
            StopAllCoroutines();
            ResetCoroutineFlags();
            isUnloading = true;
            for (int x = Components.Count - 1; x >= 0; x--)
            {
                Components[x].Unload();
            }
            isUnloading = false;
            isLoaded = false;
        }
    }
    #endregion
}
