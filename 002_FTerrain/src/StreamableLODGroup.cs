/*
 * Streams the detail levels of one object by distance. Each frame it turns the camera distance
 * into a screen-relative height and picks a LOD index. It loads that LOD's StreamableAssets
 * through a single loader iterator, swaps which LOD's renderers or asset GameObjects are active,
 * and later unloads unused LODs through a single unloader iterator. The LODs array is treated as
 * ending with a culled entry at CulledLODIndex, and SetupAssets stamps each asset with its group
 * and LOD index, which MyLOD.Level reads back. LODUpdate does nothing until LoadLowResAsync or
 * LoadHighResAsync move the group past Unloaded, and the assets' marked flag keeps the current and
 * target LOD's assets from being hidden or unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FExtensions;

/// <summary>
/// Update, and with it loader stepping and LOD selection, only runs while this component is
/// enabled, which PostProcessSetup and the visibility callbacks switch on and off.
/// </summary>
[AddComponentMenu("Streaming/Streamable LOD Group")]

public class StreamableLODGroup : MonoBehaviour
{
	/// <summary>
	/// The order matters: LoadLowResAsync and LoadHighResAsync compare states with &lt;, so
	/// Unloaded &lt; Preloaded &lt; Loaded must hold.
	/// </summary>
	public enum State
	{
		Unloaded = 0,
		Preloaded,
        Loaded
	}
	
	//attach a streaming area which 
	public StreamingArea streamingArea = null;

	/// <summary>
	/// LOD index threshold for collider streaming when overrideColliderLoading is set. LoadLOD
	/// activates and loads the collider for LOD indices up to and including this value and unloads
	/// it above it. With 3, switching to LOD 2 loads it and switching to LOD 4 unloads it when
	/// allowed.
	/// </summary>
	public int loadColliderLODSoil = 3;

	//collider store seperate so that it might collides before mesh load
	public StreamableAsset LODCollider = null;
	public bool streamColliders = false;

	//else refer to the main super level lod group to manage the detail levels
	public bool isAutonomous = false;
	
	//When an individual autonomous LOD Group will not initially load high res lod automatically
    public bool doNotAutoLoadWhenAutonomous = false;
	
	//to stream worst lods instead of the culled lod
	public bool streamWorstLODs = false;

	//to manually control when the colliders will get loaded/unloaded
    public bool overrideColliderLoading = false;

    /// <summary>
    /// Serializable counterpart of Unity's LOD that also carries one level's streamable assets and
    /// runtime load state. Several entries can share a Level, and the group's by-level setters
    /// update all of them together.
    /// </summary>
    [System.Serializable]
    public class MyLOD
    {
		/// <summary>
		/// Loading and Unloading are held for the whole run of the LoadLOD and UnloadLOD iterators.
		/// </summary>
		public enum State
		{
			Unloaded = 0,
			Loading,
			Loaded,
			Unloading
		}

        //same as normal LOD

        public float screenRelativeTransitionHeight = 0.0f;

		//pass to scale which size will the object will get
		public float scaleInLightmap = 1.0f;

        public bool oneToOneScaleInLightmap = false;
        //same as normal LOD
        public Renderer[] renderers = null;

		/// <summary>
		/// The first asset decides Level, so the order of this array matters.
		/// </summary>
		public StreamableAsset[] assets = null;
		
		public State state = State.Unloaded;

		/// <summary>
		/// True while this LOD's assets are shown. LODUpdate hides an active LOD before it may be
		/// unloaded.
		/// </summary>
		public bool assetsActive = false;
        /// <summary>
        /// Unscaled time after which a hidden LOD may be unloaded. DisableLODAssets sets it 0.25 s
        /// ahead, and since it is not serialized it starts at 0 after load.
        /// </summary>
        [System.NonSerialized]
		public float unloadTime = 0.0f;
		
        /// <summary>
        /// The other constructors chain into this one, so every field starts in the unloaded
        /// default state.
        /// </summary>
        public MyLOD()
		{
			this.screenRelativeTransitionHeight = 0.0f;
			this.renderers = null;
			this.assets = null;
            this.scaleInLightmap = 1.0f;
            this.oneToOneScaleInLightmap = false;
			this.state = State.Unloaded;
			this.assetsActive = false;
			this.unloadTime = 0.0f;
		}

		/// <summary>
		/// Update has an empty body, so this constructor only copies the height and renderers.
		/// </summary>
		public MyLOD(Transform slodTransform, LOD aLOD) : this()
		{
			this.screenRelativeTransitionHeight = aLOD.screenRelativeTransitionHeight;
			this.renderers = aLOD.renderers;
			this.Update(slodTransform);
		}

		public MyLOD(float screenRelativeHeight) : this()
		{
			this.screenRelativeTransitionHeight = screenRelativeHeight;
		}

		public MyLOD(Transform slodTransform, float screenRelativeHeight, Renderer[] renderlist) : this()
		{
			this.screenRelativeTransitionHeight = screenRelativeHeight;
			this.renderers = renderlist;
			this.Update(slodTransform);
		}

		/// <summary>
		/// Builds one entry per Unity LOD in the same order. It does not append the culled entry
		/// that SetLODs adds.
		/// </summary>
		public static MyLOD[] Convert(Transform slodTransform, LOD[] lods)
		{
			MyLOD[] newLODs = new MyLOD[lods.Length];
			for(int cLOD = 0; cLOD < lods.Length; cLOD++)
			{
				newLODs[cLOD] = new MyLOD(slodTransform, lods[cLOD]);
			}
			return newLODs;
		}

		/// <summary>
		/// The reverse conversion keeps only height and renderers; assets and states are dropped.
		/// </summary>
		public static LOD[] Convert(MyLOD[] lods)
		{
			LOD[] newLODs = new LOD[lods.Length];
			for(int cLOD = 0; cLOD < lods.Length; cLOD++)
			{
				newLODs[cLOD] = new LOD(lods[cLOD].screenRelativeTransitionHeight, lods[cLOD].renderers);
			}
			return newLODs;
		}

		/// <summary>
		/// Returns a fresh entry each call, with threshold 0 and no assets or renderers. Its
		/// threshold is never tested, because LODUpdate's threshold loop stops before the culled
		/// index.
		/// </summary>
		public static MyLOD CulledLOD
		{
			get
			{
				return new MyLOD(0.0f);
			}
		}
		
		/// <summary>
		/// Reads the LODLevel that SetupAssets wrote into the first asset. Later LODs overwrite
		/// earlier ones, so this is the highest LOD index listing that asset, and two LODs starting
		/// with the same asset share a Level. Without a first asset the result is int.MaxValue, as
		/// for the appended culled entry.
		/// </summary>
		public int Level
		{
			get
			{
                if(this.assets != null && this.assets.Length > 0 && this.assets[0] != null)
                {
                    return this.assets[0].LODLevel;
                }
                else
                {
                   return int.MaxValue;
                }
            }
		}

		public bool isLoading
		{
			get
			{
				return this.state == State.Loading;
			}
		}

		public bool isLoaded
		{
			get
			{
				return this.state == State.Loaded;
			}
		}

		public bool isUnloading
		{
			get
			{
				return this.state == State.Unloading;
			}
		}


		public void Update(Transform slodTransform)
        {
        }

		public void ToggleRenderers(bool enable)
		{
			if(enable)
			{
				this.EnableRenderers();
			}
			else
			{
				this.DisableRenderers();
			}
		}

		public void EnableRenderers()
		{
			if(this.renderers != null)
			{
				foreach(Renderer renderer in this.renderers)
				{
					if(renderer != null && !renderer.enabled)
					{
						renderer.enabled = true;
					}
				}
			}
		}

		public void DisableRenderers()
		{
			if(this.renderers != null)
			{
				foreach(Renderer renderer in this.renderers)
				{
					if(renderer != null && renderer.enabled)
					{
						renderer.enabled = false;
					}
				}
			}
		}

        /// <summary>
        /// The runtime variants go through cachedGameObject and are the ones LODUpdate uses.
        /// </summary>
        public void ToggleAssetsLODRuntime(bool enable)
        {
            if (enable)
            {
                this.EnableAssetsLODRuntime();
            }
            else
            {
                this.DisableAssetsLODRuntime();
            }
        }

        public void EnableAssetsLODRuntime()
        {
            if (this.assets != null)
            {
                foreach (StreamableAsset sa in this.assets)
                {
                    if (sa != null && !sa.cachedGameObject.activeSelf)
                    {
                        sa.cachedGameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Skips marked assets, so an asset that the current or target LOD also uses stays active
        /// while another LOD holding it is hidden.
        /// </summary>
        public void DisableAssetsLODRuntime()
        {
            if (this.assets != null)
            {
                foreach (StreamableAsset sa in this.assets)
                {
                    if (sa != null && !sa.marked && sa.cachedGameObject.activeSelf)
                    {
                        sa.cachedGameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only baked assets count: null or unbaked entries are treated as ready. A LOD with no
        /// assets reports true, which lets a switch to the culled entry happen at once.
        /// </summary>
        public bool AreAllAssetsLoadedLODRuntime()
        {
            bool result = true;
            if (this.assets != null)
            {
                foreach (StreamableAsset sa in this.assets)
                {
                    if (sa == null)
                        continue;

                    //major part of checking if asset had the lightmap and it is loaded
                    if (sa.isBaked && !sa.isLoaded)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Unlike the runtime variants, these use gameObject and ignore marked; PostProcessSetup
		/// uses them to set the starting state.
		/// </summary>
		public void ToggleAssets(bool enable)
		{
			if(enable)
			{
				this.EnableAssets();
			}
			else
			{
				this.DisableAssets();
			}
		}

		public void EnableAssets()
		{
			if(this.assets != null)
			{
				foreach(StreamableAsset sa in this.assets)
				{
					if(sa != null && !sa.gameObject.activeSelf)
					{
						sa.gameObject.SetActive(true);
					}
				}
			}
		}

		public void DisableAssets()
		{
			if(this.assets != null)
			{
				foreach(StreamableAsset sa in this.assets)
				{
					if(sa != null && sa.gameObject.activeSelf)
					{
						sa.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Compares by reference and returns false when the list is null or empty.
		/// </summary>
		public bool CheckRenderer(MeshRenderer rnd)
		{
			if(this.renderers != null && this.renderers.Length > 0)
			{
				for(int cRenderer = 0; cRenderer < this.renderers.Length; cRenderer++)
				{
                    if(this.renderers[cRenderer] == rnd)
                        return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Appends only renderers not already in result, so calling it for every LOD yields each
		/// renderer once. The Contains check makes each insert linear in the list size.
		/// </summary>
		public void GetRenderers(List<Renderer> result)
		{
			if(this.renderers != null && this.renderers.Length > 0)
			{
				Renderer rend = null;
				for(int cRenderer = 0; cRenderer < this.renderers.Length; cRenderer++)
				{
					rend = this.renderers[cRenderer];
					if(rend != null && !result.Contains(rend))
					{
						result.Add(rend);
					}
				}
			}
		}

		/// <summary>
		/// Collects the distinct sharedMaterial values of non-null renderers and expects the
		/// renderers array itself to be set.
		/// </summary>
		public List<Material> GatherMaterials()
		{
			List<Material> mats = new List<Material>();
			for (int cRenderer = 0; cRenderer < this.renderers.Length; cRenderer++)
			{
				if ( this.renderers[cRenderer] != null )
				{
					Material sharedMaterial = this.renderers[cRenderer].sharedMaterial;
					if (!mats.Contains(sharedMaterial))
					{
						mats.Add(sharedMaterial);
					}
				}
			}
			return mats;
		}
	};
	
	//distance based lod level change 

	public StreamableLODGroup.MyLOD[] LODs = null;
	/// <summary>
	/// Index into LODs of the LOD currently shown, possibly the culled index. It stays -1 until
	/// PostProcessSetup or LODUpdate sets it.
	/// </summary>
	public int currentLODIndex = -1;
	/// <summary>
	/// A negative value makes LODUpdate fall back to the worst or culled LOD.
	/// </summary>
	public int currentLODLevel = -1;
	/// <summary>
	/// Last computed size divided by view height, before lodBias is applied.
	/// </summary>
	public float currentScreenRelativeTransitionHeight = 0.0f;

	/// <summary>
	/// Copy of QualitySettings.maximumLODLevel taken in Awake. LOD indices below it are never
	/// chosen, and assets stamped below it are never streamed.
	/// </summary>
	private int maxLodLevel = int.MaxValue;

	/// <summary>
	/// Local offset of the point that distances are measured from; it is also the centre of the
	/// dummy mesh.
	/// </summary>
	public Vector3 localReferencePoint = Vector3.zero;
	
	/// <summary>
	/// Compared against the view height: size 2 at a view height of 10 gives 0.2.
	/// </summary>
	public float size = 0.0f; //local

	/// <summary>
	/// Raised with the previous and new index whenever LODUpdate changes currentLODIndex.
	/// </summary>
	public event System.Action<int, int> onLODChanged;

	/// <summary>
	/// Copy of QualitySettings.lodBias taken in Awake. It multiplies the relative height before the
	/// threshold test, so a larger bias keeps finer LODs at greater distance.
	/// </summary>
	private float lodBias = 0.0f;

	/// <summary>
	/// World position of the reference point, refreshed only when the transform reports hasChanged.
	/// </summary>
	private Vector3 LODCenter = Vector3.zero;
	/// <summary>
	/// Viewport probes at the top and bottom centre of the screen; only their z is rewritten each
	/// update.
	/// </summary>
	private Vector3 LODTop = Vector3.zero;
	private Vector3 LODBot = Vector3.zero;

	private Transform cachedTransform = null;
	/// <summary>
	/// World-space height of the view at the object's distance, from the last update.
	/// </summary>
	private float camPlaneHeight = 0.0f;
	
	//flag exclusively has for lod group used in editor
	public bool updatingLodInEditor = false;

	public bool lightmapScaleUnlocked = false;
	
	/// <summary>
	/// Streaming state of the whole group; LODUpdate returns early while it is Unloaded.
	/// </summary>
	private State state = State.Unloaded;
	/// <summary>
	/// Ensures the streaming area counter is decremented only once per LoadHighResAsync call.
	/// </summary>
	private bool reportedToArea = false;
	
    /// <summary>
    /// Single in-flight load iterator, stepped once per Update. LODUpdate starts a new one only
    /// while this is null.
    /// </summary>
    private IEnumerator loader = null;
    /// <summary>
    /// Single in-flight unload iterator, shared by LOD unloads and collider unloads.
    /// </summary>
    private IEnumerator unloader = null;

    //To test if we can safely leave this game object enabled
    public Renderer dummyRend = null;
    /// <summary>
    /// Created by SetupDummyRenderer. OnDestroy destroys it only when it carries DontSave.
    /// </summary>
    private Mesh dumyMesh = null;
    /// <summary>
    /// Set by OnBecameVisible and cleared by OnBecameInvisible. While false, LODUpdate forces the
    /// culled LOD.
    /// </summary>
    private bool visible = false;

    /// <summary>
    /// Index of the trailing culled entry, which equals the count of real LODs. It is -1 when LODs
    /// is null.
    /// </summary>
    public int CulledLODIndex
	{
		get
		{
			if(this.LODs != null)
			{
				return this.LODs.Length - 1;
			}
			return -1;
		}
	}

	/// <summary>
	/// Last real LOD: -2 when LODs is null, and -1 when only the culled entry exists.
	/// </summary>
	public int WorstLODIndex
	{
		get
		{
			return this.CulledLODIndex - 1;
		}
	}

    private void Reset()
    {
        
    }

	/// <summary>
	/// The order matters: InitializeLODAlgo reads cachedTransform, and SetupAssets must stamp
	/// levels before any LOD logic reads them. A group whose entries, culled one included, hold no
	/// renderer deactivates its GameObject.
	/// </summary>
	private void Awake()
	{
		this.CacheReferences();
		this.InitializeLODAlgo();
		this.SetupAssets();
	    if (!CheckLods())
	    {
	        gameObject.SetActive(false);
	    }
	}

	private void Start()
	{
	    // A non-autonomous group without a streaming area turns itself autonomous and runs
	    // PostProcessSetup itself.
	    if (!this.isAutonomous && this.streamingArea == null)
	    {
			this.isAutonomous = true;
			this.PostProcessSetup();
	    }

		//By default on start an autonomous LOD Group being setup start streaming the high lods if auto load when autonomous is enabled
		//Otherwise it has to be flagged(manually) after the setup of scene that they should load the high res lods via LODUpdate

		if (this.isAutonomous && !this.doNotAutoLoadWhenAutonomous)
		{
			// This is not started as a Unity coroutine. Update steps it, so it only advances while
			// the component is enabled.
			this.loader = this.LoadHighResAsync();
		}
	}

	private void CacheReferences()
	{
		this.cachedTransform = this.transform;
	}

	/// <summary>
	/// Claims the collider and every real LOD's assets for this group and writes each asset's LOD
	/// index. Assets owned by another group are logged and left untouched. SetLODs and
	/// PostProcessSetup call this again, which is why an asset already owned by this group is
	/// accepted.
	/// </summary>
	public void SetupAssets()
	{
		//Setup LOD collider
		if ( this.LODCollider != null )
		{
			//Check that it's not already assigned to another StreamableLODGroup
			if ( this.LODCollider.LODController == null || this.LODCollider.LODController == this )
			{
				this.LODCollider.LODController = this;
			}
			else
			{
				Debug.LogError( string.Format( "'{0}' LOD Collider is already assigned to LOD Group '{1}'", this.gameObject.GetHierarchyPath(), this.LODCollider.LODController.gameObject.GetHierarchyPath() ), this.gameObject);
			}
		}

		int culledLODIndex = (this.CulledLODIndex);
		// Needs at least one real LOD besides the culled entry.
		if(culledLODIndex > 0)
		{

			int worstLODIndex = (culledLODIndex - 1);

			for(int cLOD = 0; cLOD < (culledLODIndex); cLOD++)
			{
				if(this.LODs[cLOD] != null)
				{
					StreamableAsset[] assets = this.LODs[cLOD].assets;
					if(assets != null && assets.Length > 0)
					{
						for(int cAsset = 0; cAsset < assets.Length; cAsset++)
						{
							if ( assets[ cAsset ] == null )
								continue;

							//Check that it's not already assigned to another StreamableLODGroup
							if ( assets[ cAsset ].LODController != null && assets[ cAsset ].LODController != this )
							{
								Debug.LogError( string.Format( "'{0}' LOD #{1} is already assigned to LOD Group '{2}'", this.gameObject.GetHierarchyPath(), cLOD, assets[ cAsset ].LODController.gameObject.GetHierarchyPath() ), this.gameObject );
							}
							else
							{
								// When an asset appears in several LODs, the last index written
								// wins, which is what MyLOD.Level later reports.
								assets[ cAsset ].LODController = this;
								assets[cAsset].LODLevel = cLOD;
							}
						}
					}
				}
			}
		}
		else
		{
			Debug.LogError(this+" has no LODs (Did you convert unity's LOD Group to a streamable LOD group?)");
		}
    }

    /// <summary>
    /// Returns true as soon as any entry, the culled one included, has a renderer.
    /// </summary>
    public bool CheckLods()
    {
	    if (this.LODs != null)
	    {
	        for (var i = 0; i < this.LODs.Length; i++)
	        {
	            if (this.LODs[i].renderers != null && this.LODs[i].renderers.Length >= 1)
	            {
	                return true;
	            }
	        }
	    }

	    return false;
    }

    /// <summary>
    /// Puts the group in its resting state. The worst real LOD becomes current and is shown, or
    /// left unloaded under streamWorstLODs, and every LOD of another level is hidden and marked
    /// Unloaded. The collider then gets rigidbodies and its initial activeness. This also decides
    /// whether Update runs from the start.
    /// </summary>
    public void PostProcessSetup()
	{
		this.SetupAssets();
		this.enabled = (this.isAutonomous && !this.doNotAutoLoadWhenAutonomous);//auto load can never be enabled if the mode is not autonmous

		//By default the last LOD should be set active for safety
		this.currentLODIndex = (this.CulledLODIndex - 1);
		//cache the level that lod is set as current
        if (this.currentLODIndex >= 0)
        {
            MyLOD LOD = this.LODs[currentLODIndex];
            this.currentLODLevel = LOD.Level;
            // Under streamWorstLODs the worst LOD counts as streamable, so it starts hidden and
            // unloaded instead of resident.
            bool assetsActive = !this.streamWorstLODs;

            //Toggle the lod rendred/or assets due to the runmode
            if (this.isAutonomous)
                LOD.ToggleRenderers(assetsActive);
            else
                LOD.ToggleAssets(assetsActive);

            LOD.assetsActive = assetsActive;
            LOD.state = (this.streamWorstLODs) ? MyLOD.State.Unloaded : MyLOD.State.Loaded;
            
            //Make other lods correspond to the current lod rule
            for (int cLOD = 0; cLOD < this.CulledLODIndex; cLOD++)
            {
                //its totally possible for multiple lods with same dist to same level
                if (this.LODs[cLOD].Level != this.currentLODLevel)
                {
                    // Same split as above: autonomous groups switch renderers, other groups switch
                    // asset GameObjects.
                    if (this.isAutonomous)
                        this.LODs[cLOD].DisableRenderers();
                    else
                        this.LODs[cLOD].DisableAssets();

                    this.LODs[cLOD].assetsActive = false;
                    this.LODs[cLOD].state = MyLOD.State.Unloaded;
                }
                else
                {
                    LOD.assetsActive = assetsActive;
                    LOD.state = (this.streamWorstLODs) ? MyLOD.State.Unloaded : MyLOD.State.Loaded;
                }
            }

            //Setup colliders
            if (this.LODCollider != null)
            {
                //Fill in missing rigidbodies
                this.PostProcessLODCollider();

                //Setup the activeness of colliders first
                this.LODCollider.gameObject.SetActive(this.LODCollider.dontBake || this.isAutonomous);
            }
        }
	}

	/// <summary>
	/// Makes sure the collider hierarchy has rigidbodies. With none below and none above, one dummy
	/// body goes on the collider root and the per-collider pass is skipped. If some body exists
	/// below, each child collider not on the root that finds no body on itself or a parent gets its
	/// own.
	/// </summary>
	private void PostProcessLODCollider()
	{
		if(this.LODCollider)
		{
		    bool bFoundColliderRigidbody = true;
		    if (this.LODCollider.gameObject.GetComponentsInChildren<Rigidbody>(true).Length <= 0)
		    {
                Rigidbody body;
                if (this.LODCollider.gameObject.GetComponentsInParent<Rigidbody>(true).Length <= 0)
                {
                    body = this.LODCollider.gameObject.AddComponent<Rigidbody>();
                    SetupRigidbodyAsDummy(body);
                }

                bFoundColliderRigidbody = false;
            }

		    if (bFoundColliderRigidbody)
		    {
		        Transform parentTransform = this.LODCollider.gameObject.GetComponent<Transform>();
                foreach(Collider collider in this.LODCollider.gameObject.GetComponentsInChildren<Collider>( true ) )
                {
                    if( collider && collider.GetComponent<Transform>() != parentTransform )
                    {
                        Rigidbody body = collider.GetComponent<Rigidbody>();
                        if( !body )
                            body = collider.GetComponentInParent<Rigidbody>();

                        if( !body )
                        {                            
                            body = collider.gameObject.AddComponent<Rigidbody>();
                            SetupRigidbodyAsDummy( body );
                        }
                    }
                }
            }
		}
	}

	/// <summary>
	/// Configures a body that physics never moves: kinematic, with no gravity and no interpolation.
	/// </summary>
	private static void SetupRigidbodyAsDummy(Rigidbody body)
	{
		if(body)
		{
			body.isKinematic = true;
			body.useGravity = false;
			body.collisionDetectionMode = CollisionDetectionMode.Discrete;
			body.interpolation = RigidbodyInterpolation.None;
		}
	}
	
	/// <summary>
	/// Gives the group its own renderer with no materials and no shadows. Its mesh has only corner
	/// vertices, so it has bounds but no triangles. It is left disabled; LoadLowResAsync and
	/// LoadHighResAsync enable it and UnloadLowResAsync disables it.
	/// </summary>
	public void SetupDummyRenderer()
	{
		if(this.dummyRend == null)
		{
			this.dummyRend = this.gameObject.AddComponent<MeshRenderer>();
		}

		this.dummyRend.castShadows = false;
		this.dummyRend.receiveShadows = false;

		this.dummyRend.sharedMaterials = new Material[0];

		MeshFilter mf = this.GetComponent<MeshFilter>();
		if(mf == null)
		{
			mf = this.gameObject.AddComponent<MeshFilter>();
		}
		        
        if (!this.dumyMesh)
        {
            this.dumyMesh = new Mesh();
        }

        // During play the mesh is flagged DontSave, which is also the condition OnDestroy checks
        // before destroying it.
        if (Application.isPlaying)
            this.dumyMesh.hideFlags = HideFlags.DontSave;

        // Half the square's diagonal, scaled by 10. Size 4 gives 4 × 1.414 × 0.5 × 10 ≈ 28.3, a
        // cube about 56.6 units wide around localReferencePoint.
        float diag = this.size * Mathf.Sqrt( 2.0f ) * 0.5f;
		diag *= 10.0f;
		this.dumyMesh.vertices = new Vector3[]
		{
			this.localReferencePoint + new Vector3( diag, diag, diag ),
			this.localReferencePoint + new Vector3( diag, diag, -diag ),
			this.localReferencePoint + new Vector3( -diag, diag, diag ),
			this.localReferencePoint + new Vector3( -diag, diag, -diag ),
			this.localReferencePoint + new Vector3( -diag, -diag, -diag ),
			this.localReferencePoint + new Vector3( -diag, -diag, diag ),
			this.localReferencePoint + new Vector3( diag, -diag, -diag ),
			this.localReferencePoint + new Vector3( diag, -diag, diag )
		};

		mf.sharedMesh = this.dumyMesh;
		// Bounds are recalculated because the vertices were just replaced.
		mf.sharedMesh.RecalculateBounds();

		this.dummyRend.enabled = false;
	}

	/// <summary>
	/// Resets the selection to none and snapshots the quality settings, so later changes to
	/// maximumLODLevel or lodBias are not picked up by this instance.
	/// </summary>
	private void InitializeLODAlgo()
	{
		this.currentLODIndex = -1;
		this.currentLODLevel = -1;
		this.currentScreenRelativeTransitionHeight = 0.0f;

		this.maxLodLevel = QualitySettings.maximumLODLevel;
		this.lodBias = QualitySettings.lodBias;

		// Only z of the two probes changes later; x 0.5 with y 1 and y 0 place them at the top and
		// bottom centre of the viewport.
		this.LODCenter = this.cachedTransform.position + this.localReferencePoint;
		this.LODTop = new Vector3(0.5f, 1.0f, 0.0f);
		this.LODBot = new Vector3(0.5f, 0.0f, 0.0f);
	}

	//Called from a renderer being visible
	//to enable the streaming algo
	private void OnBecameVisible()
	{
		// Enabling the component resumes Update, which steps the iterators and runs LODUpdate.
		this.visible = true;
		this.enabled = true;
	}

	//if neccesary because we have no active renderer we will enable the update method explicitly for lod update
	private void OnBecameInvisible()
	{
		// Update stops once the component is disabled, so one last LODUpdate runs here. With
		// visible cleared, it selects the culled LOD.
		this.visible = false;
		if(this.enabled)
		{
			this.enabled = false;
			this.LODUpdateCurrentCameraOnly();
		}
	}

	/// <summary>
	/// Each iterator advances one step before the LOD choice, so a load that completes this frame
	/// is already seen by LODUpdate.
	/// </summary>
	private void Update()
	{
		if(this.loader != null)
		{
			if(!this.loader.MoveNext())
			{
				this.loader = null;
			}
		}		

		if(this.unloader != null)
		{
			if(!this.unloader.MoveNext())
			{
				this.unloader = null;
			}
		}		

		this.LODUpdate();
	}
	
	/// <summary>
	/// Runs only when the chosen camera is the one Unity reports as currently rendering, and does
	/// nothing otherwise.
	/// </summary>
	private void LODUpdateCurrentCameraOnly()
	{
		Camera cam = GameController.actualGameCamera;
		if(cam == null)
		{
			cam = Camera.current;
		}

		if(cam != null && cam == Camera.current)
		{
			this.LODUpdate(cam);
		}
	}

	/// <summary>
	/// Prefers the game camera, then Camera.main; with neither available, nothing happens.
	/// </summary>
	public void LODUpdate()
	{
		Camera referencecamera = GameController.actualGameCamera;

		if(referencecamera == null)
		{
			referencecamera = Camera.main;
		}
		
		if(referencecamera != null)
		{
			this.LODUpdate(referencecamera);
		}		
	}
	
	/// <summary>
	/// Picks a LOD from screen-relative size, then marks the current and target assets and starts
	/// loading the target or switches to it once loaded. It falls back to the worst or culled LOD
	/// if none is current, hides and later unloads LODs of other levels, drops the collider when
	/// culled, and swaps renderers. It expects at least one real LOD plus the culled entry.
	/// </summary>
	public void LODUpdate(Camera referenceCamera)
	{

		if(this.state == State.Unloaded)
		{
			return;
		}
		
		int cLODCount = this.CulledLODIndex;
		int cWorstLODIndex = Mathf.Max(0, (cLODCount - 1));
		int cWorstLODLevel = this.LODs[cWorstLODIndex].Level;

		//detect LOD
		//Mesh-less detection algorithm
		MyLOD nextLOD = null;

		int prevLODIndex = this.currentLODIndex;

		int maximumLOD = this.maxLodLevel;
		int cLOD = cLODCount;

		int lodLevel = int.MaxValue;
		// An invisible group gets maximumLOD equal to the culled index, which skips the distance
		// test and forces the culled LOD below.
		if ( !this.visible )
		{
		    maximumLOD = cLODCount;
		}

		bool ignorePrevious = false;
		
		// The test is also skipped when the quality cap is at or beyond the culled index.
		if ( cLODCount > 0 && maximumLOD < cLODCount )
		{
			Transform t = referenceCamera.transform;
			{
				float relativeHeight = 1.0f;
				//recalc center and bound if dynamic
				if (this.cachedTransform.hasChanged)
				{
					this.cachedTransform.hasChanged = false;//flag back to acknowledge
					this.LODCenter = this.cachedTransform.position + this.localReferencePoint;
				}

				//Normal LOD calcs
				Vector3 diff = new Vector3(t.position.x - this.LODCenter.x, t.position.y - this.LODCenter.y, t.position.z - this.LODCenter.z);

				// Distance from the reference point minus the near plane, used as the viewport
				// depth for both probes.
				float dist = diff.magnitude - referenceCamera.nearClipPlane;
				{
					this.LODTop.z = dist;
					this.LODBot.z = dist;
				}

				// For a perspective camera this is the full world height of the view at that
				// depth, so relativeHeight = size / height, e.g. 2 / 10 = 0.2.
				float halfHeight = Vector3.Distance(referenceCamera.ViewportToWorldPoint(this.LODTop), referenceCamera.ViewportToWorldPoint(this.LODBot));
				
				this.camPlaneHeight = halfHeight;
				relativeHeight = this.size / this.camPlaneHeight;
				
				this.currentScreenRelativeTransitionHeight = relativeHeight;

				float v = (relativeHeight * this.lodBias);

				// The first LOD whose threshold the biased height exceeds wins. With v = 0.2 and
				// thresholds 0.5, 0.15, 0.05 the result is index 1; if none is exceeded, cLOD
				// stays at the culled index.
				for (int i = 0; i < cLODCount; i++)
				{
					if (v > this.LODs[i].screenRelativeTransitionHeight)
					{
						cLOD = i;
						break;
					}
				}
			}
		}

		// Clamps to the quality cap: with maximumLODLevel 1, a computed index 0 becomes 1.
		if ( cLOD < maximumLOD)
		{
			cLOD = maximumLOD;
		}

		// Never goes past the culled entry.
		if(cLOD > cLODCount)
			cLOD = cLODCount;
	
		nextLOD = this.LODs[cLOD];
		lodLevel = nextLOD.Level;
		
		// Unmarks every other LOD first and marks current and target afterwards, so an asset
		// shared with an unmarked LOD still ends up marked.
		for(int cDistLOD = 0; cDistLOD < cLODCount; cDistLOD++)
		{
			if(cDistLOD == (this.currentLODIndex) || cDistLOD == cLOD)
			{
				continue;
			}
			
			MarkAssets(this.LODs[cDistLOD], false);
		}

		if(this.currentLODIndex >= 0)
		{
			MarkAssets(this.LODs[this.currentLODIndex], true);
		}

		MarkAssets(nextLOD, true);

		if(cLOD != this.currentLODIndex)
		{
		    // While the target is not loaded, the current LOD stays on screen. Loading starts only
		    // when the target is fully Unloaded and no other load runs; otherwise the switch is
		    // retried on later frames.
		    if (cLOD != cLODCount && !nextLOD.isLoaded)
			{
				if ( nextLOD.state == MyLOD.State.Unloaded && this.loader == null )
				{
					// Only one loader runs at a time; other LODs wait for later frames.
					this.loader = this.LoadLOD(nextLOD, cLOD);
				}
			}
			else
			{
				// A loaded target, or an entry with no assets like the appended culled one,
				// becomes current only once every baked asset is in. The first such switch after
				// LoadHighResAsync reports to the streaming area.
				if ( EnableLODAssetsIfAllLoaded(nextLOD) )
                {
                    if (!this.reportedToArea && this.streamingArea != null)
                    {
                        this.reportedToArea = true;
                        this.streamingArea.DecrementObjectToLoadCounter();
                    }

                    this.currentLODIndex = cLOD;
                    this.currentLODLevel = lodLevel;

                    // After a switch to a real LOD the cleanup pass is skipped this frame; after a
                    // switch to culled it runs at once.
                    ignorePrevious = (cLOD != cLODCount);
                }
			}
		}

		// No level has been chosen yet, so the worst real LOD, or the culled entry under
		// streamWorstLODs, becomes current.
		if(this.currentLODLevel < 0)
		{
			if(!this.streamWorstLODs)
			{
				this.currentLODIndex = cWorstLODIndex;
				this.currentLODLevel = cWorstLODLevel;
				nextLOD = this.LODs[this.currentLODIndex];
				this.EnableLODAssetsIfAllLoaded(nextLOD);
			}
			else
			{
				this.currentLODIndex = (cLODCount);
				nextLOD = this.LODs[this.currentLODIndex];
				this.currentLODLevel = nextLOD.Level;
				this.EnableLODAssetsIfAllLoaded(nextLOD);
			}
		}


		// Cleans up LODs whose level is neither current nor target. An active one is hidden first
		// and given a 0.25 s grace time. On a later update, once that time has passed and no
		// unload runs, a loaded one is unloaded. The worst level stays resident unless
		// streamWorstLODs is set.
		if(!ignorePrevious)
		{
			for(int cEllOD = 0; cEllOD < cLODCount; cEllOD++)
			{
				nextLOD = this.LODs[cEllOD];
				if(nextLOD.Level != this.currentLODLevel )
				{
					if(nextLOD.Level != lodLevel)
					{
						if(nextLOD.assetsActive)
						{
							DisableLODAssets(nextLOD);
						}
						else if(nextLOD.state == MyLOD.State.Loaded)
                        {
                            if (nextLOD.Level != cWorstLODLevel || streamWorstLODs)
                            {
                                if (Time.unscaledTime >= nextLOD.unloadTime)
                                {
                                    if (nextLOD.assets != null && this.unloader == null)
                                    {
                                        this.unloader = this.UnloadLOD(nextLOD);
                                    }
                                }
                            }
						}
					}
				}
			}
		}


		// At the culled index the collider is deactivated, and it is unloaded when the unloader is
		// free.
		if(cLOD == cLODCount)
		{
			if((this.LODCollider != null))
			{
                //as soon as it's LOD has become worst or equal worst then collider will be disabled or unloaded
                if (this.unloader == null && CanAssetBeUnloaded(this.LODCollider))
                {
					this.unloader = this.LODCollider.UnloadAsync();
                }

                if (this.LODCollider.cachedGameObject.activeSelf)
			    {
			        this.LODCollider.cachedGameObject.SetActive(false);
			    }
            }
		}
        
        // Renderers follow currentLODIndex, not cLOD, so the old LOD stays visible while a load is
        // pending.
        if (prevLODIndex != this.currentLODIndex)
		{
			//Previous LOD gameobject state change
			if(prevLODIndex >= 0)
			{
				MyLOD prevLOD = this.LODs[prevLODIndex];
                prevLOD.DisableRenderers();
            }

			//New LOD game object state change
			if(this.currentLODIndex >= 0)
			{
				MyLOD newLOD = this.LODs[this.currentLODIndex];

				newLOD.EnableRenderers();
				
			}

			if ( onLODChanged != null )
			{
				onLODChanged( prevLODIndex, currentLODIndex );
			}
		}		
	}

	/// <summary>
	/// Sets the flag that DisableAssetsLODRuntime and UnloadLOD respect; null entries are skipped.
	/// </summary>
	private void MarkAssets(MyLOD LOD, bool mark)
	{
		if(LOD.assets != null)
		{
			int cAssetLength = LOD.assets.Length;
			StreamableAsset sa = null;
			for(int cAsset = 0; cAsset < cAssetLength; cAsset++)
			{
				sa = LOD.assets[cAsset];
				if(sa == null)
				{
					continue;
				}

				sa.marked = mark;
			}
		}
	}

	/// <summary>
	/// Activates a non-autonomous LOD's assets only when all baked ones are loaded, and records the
	/// result in assetsActive for every LOD of that level. Autonomous groups rely on renderers
	/// instead, which LODUpdate switches.
	/// </summary>
	private bool EnableLODAssetsIfAllLoaded(MyLOD LOD)
	{
		bool assetsLoaded = LOD.AreAllAssetsLoadedLODRuntime();

		if((assetsLoaded) && (!this.isAutonomous))
        {
            LOD.EnableAssetsLODRuntime();
		}
        SetLODsActiveByLevel(LOD.Level, assetsLoaded);
		return assetsLoaded;
	}

	/// <summary>
	/// Hides unmarked assets, flags the level inactive, and sets the earliest unload 0.25 s ahead
	/// in unscaled time, so timeScale does not stretch the delay.
	/// </summary>
	private void DisableLODAssets(MyLOD LOD)
	{
		if(!this.isAutonomous)
		{
			LOD.DisableAssetsLODRuntime();
		}

		SetLODsActiveByLevel(LOD.Level, false);

	    SetLODsUnloadTimeByLevel(LOD.Level, (Time.unscaledTime + 0.25f) );
	}

	//Helps to keep co routine states in a field variable
	private IEnumerator LoadLOD(MyLOD LOD, int cLODIndex)
	{

	   	if (this.overrideColliderLoading && (this.LODCollider != null))
		{
			// Collider activeness is set before any asset load begins, so it applies while the
			// meshes are still loading.
			this.LODCollider.cachedGameObject.SetActive(cLODIndex <= this.loadColliderLODSoil);
		}

		if(LOD.state == MyLOD.State.Unloaded)
		{
			if(LOD.assets != null && LOD.assets.Length > 0)
			{
				this.SetLODsStateByLevel(LOD.Level, MyLOD.State.Loading);
				IEnumerator ie = null;
				for(int cAsset = 0, lasset = LOD.assets.Length; cAsset < lasset; cAsset++)
				{
					StreamableAsset asset = LOD.assets[cAsset];
					if(this.CanAssetBeLoaded(asset))
					{
						ie = asset.LoadAsync();
						while(ie.MoveNext())
						{
							yield return ie.Current;
						}
					}
				}
			}

			this.SetLODsStateByLevel(LOD.Level, MyLOD.State.Loaded);
		}

		if(this.overrideColliderLoading)
		{
		    if (cLODIndex <= this.loadColliderLODSoil)
		    {
		        if (CanAssetBeLoaded(this.LODCollider))
		        {
		            // The wall-clock span includes the frames spent yielding, so the 40 ms log
		            // reports total duration, not per-frame cost.
		            System.DateTime beginTime = System.DateTime.UtcNow;
		            var ie = this.LODCollider.LoadAsync();
		            while (ie.MoveNext())
		            {
		                yield return ie.Current;
		            }

		            double msec = ( System.DateTime.UtcNow - beginTime ).TotalMilliseconds;
		            if( msec > 40 )
		                Debug.Log( "StreamableLodGroup ColliderLoading took " + msec + " ms for Collider " + gameObject.name );
		        }
		    }
		    else
		    {
		        if (CanAssetBeUnloaded(this.LODCollider))
		        {
		            var ie = this.LODCollider.UnloadAsync();
		            while (ie.MoveNext())
		            {
		                yield return ie.Current;
		            }
		        }
		    }
		}
	}

	//Helps to keep co routine states in a field variable
	private IEnumerator UnloadLOD(MyLOD LOD)
	{
		// Only a Loaded LOD is unloaded. The level is flagged Unloading, and assets still marked
		// by the current or target LOD are kept.
		if(LOD.state == MyLOD.State.Loaded)
		{
			if(LOD.assets != null)
			{
				this.SetLODsStateByLevel(LOD.Level, MyLOD.State.Unloading);
				for(int cAsset = 0; cAsset < LOD.assets.Length; cAsset++)
				{
					StreamableAsset asset = LOD.assets[cAsset];
					if(this.CanAssetBeUnloaded(asset) && !asset.marked)
					{
						IEnumerator ie = asset.UnloadAsync();
						while(ie.MoveNext())
						{
							yield return ie.Current;
						}
					}
				}
			}
			
			this.SetLODsStateByLevel(LOD.Level, MyLOD.State.Unloaded);
		}
	}

	/// <summary>
	/// These three setters update every real LOD sharing the given Level, keeping entries that
	/// share a first asset in step.
	/// </summary>
	private void SetLODsUnloadTimeByLevel(int level, float unloadTime)
	{
		for(int LOD = 0, LODCount = this.CulledLODIndex; LOD < LODCount; LOD++)
		{
            if (LODs[LOD].Level == level)
            {
                LODs[LOD].unloadTime = unloadTime;
            }
		}
	}

    /// <summary>
    /// Not exactly the way to disable asset due to lod change, this is just lod runtime
    /// </summary>
    private void SetLODsActiveByLevel(int level, bool assetsActive)
	{
		for(int LOD = 0, LODCount = this.CulledLODIndex; LOD < LODCount; LOD++)
		{
			if(LODs[LOD].Level == level)
			{
				LODs[LOD].assetsActive = assetsActive;
			}
		}
	}

	private void SetLODsStateByLevel(int level, MyLOD.State state)
	{
		for(int LOD = 0, LODCount = this.CulledLODIndex; LOD < LODCount; LOD++)
		{
			if(LODs[LOD].Level == level)
			{
				LODs[LOD].state = state;
			}
		}
	}

    //Very very rudimentary
    public void SetLODs(MyLOD[] newLODs)
	{
		// Appends the culled entry that CulledLODIndex relies on and re-stamps the assets.
		// PostProcessSetup is not run here, so currentLODIndex keeps its old value.
		List<MyLOD> lods = new List<MyLOD>(newLODs);
		lods.Add(MyLOD.CulledLOD);
		this.LODs = lods.ToArray();
		lods.Clear();
		this.SetupAssets();
	}
	
	//Used by AutonomousLOD only to load the low resolution versions of the objects : 1
    public IEnumerator LoadLowResAsync()
	{
		// Only the first call from Unloaded does anything, and it requires dummyRend to be
		// assigned.
		if(this.state < State.Preloaded)
		{
			this.state = State.Preloaded;

            if (!this.overrideColliderLoading)
            {
                IEnumerator ie = this.LoadColliderIfNot();
                while (ie.MoveNext())
                {
                    yield return ie.Current;
                }
            }

            this.dummyRend.enabled = true;
			yield break;
		}

		yield break;
	}
	
	//Used by AutonomousLOD only to load the high resolution versions of the objects : 4
    public IEnumerator LoadHighResAsync()
	{
		// Moves from Unloaded or Preloaded to Loaded, which lets LODUpdate work. The area counter
		// goes up here and down in LODUpdate after the first successful switch, with
		// reportedToArea keeping that decrement to one.
		if(this.state < State.Loaded)
		{
			this.state = State.Loaded;

			if(this.streamingArea != null)
			{
			    this.reportedToArea = false;
				this.streamingArea.IncrementObjectToLoadCounter();
			}

            if (!this.overrideColliderLoading)
            {
            	IEnumerator ie = this.LoadColliderIfNot();
            	while(ie.MoveNext())
            	{
            		yield return ie.Current;
            	}
            }

            this.dummyRend.enabled = true;

			yield break;
		}

		yield break;
	}

	/// <summary>
	/// Loads the collider when allowed and activates it either way.
	/// </summary>
	private IEnumerator LoadColliderIfNot()
	{
        if (this.LODCollider != null)
        {
            if (CanAssetBeLoaded(this.LODCollider))
            {
                IEnumerator ie = this.LODCollider.LoadAsync();
                while (ie.MoveNext())
                {
                    yield return ie.Current;
                }
            }

            this.LODCollider.cachedGameObject.SetActive(true);
        }
		yield break;
	}
    
	//Used by AutonomousLOD only to unload the high resolution versions of the objects : 2
    public IEnumerator UnloadHighResAsync()
	{
        // Only changes state; no assets are released, and LODUpdate keeps running because
        // Preloaded is not Unloaded.
        if (this.state == State.Loaded)
		{
			this.state = State.Preloaded;
			yield break;
		}

		yield break;
       
	}
	
	//Used by AutonomousLOD only  to force unload the objects : 3
    public IEnumerator UnloadLowResAsync()
	{
		// Takes the group down to its resting LOD. State becomes Unloaded first, so LODUpdate
		// returns early meanwhile. The worst or culled LOD then becomes current, and every other
		// level is hidden and unloaded inline without the unloader field, followed by the
		// collider.
		IEnumerator ie = null;

	    ie = this.UnloadHighResAsync();
		while(ie.MoveNext())
		{
			yield return ie.Current;
		}

		this.state = State.Unloaded;

        this.dummyRend.enabled = false;

		this.currentLODIndex = this.streamWorstLODs ? this.CulledLODIndex : this.WorstLODIndex;
		if(this.currentLODIndex >= 0)
		{
			var LOD = this.LODs[this.currentLODIndex];
			this.currentLODLevel = LOD.Level;
			this.EnableLODAssetsIfAllLoaded(LOD);
			if(this.isAutonomous)
			{
				LOD.EnableRenderers();
			}
			
		
			for(int cLOD = 0; cLOD < this.CulledLODIndex; cLOD++)
			{
				if( this.LODs[cLOD].Level != this.currentLODLevel )
				{
					LOD = this.LODs[cLOD];
					this.DisableLODAssets(LOD);
					if(this.isAutonomous)
					{
						LOD.DisableRenderers();
					}

                    // UnloadLOD checks for Loaded itself, so LODs already unloaded pass through
                    // without yielding.
                    ie = this.UnloadLOD(LOD);
                    while (ie.MoveNext())
                    {
                        yield return ie.Current;
                    }
				}
			}
		}
		
		//Unload collider as well
		if(this.LODCollider != null)
		{
            if (CanAssetBeUnloaded(this.LODCollider))
            {
                ie = this.LODCollider.UnloadAsync();
                while(ie.MoveNext())
                {
                    yield return ie.Current;
                }
            }

            this.LODCollider.cachedGameObject.SetActive(false);
        }

	}

	/// <summary>
	/// With maximumLODLevel 1, an asset stamped LODLevel 0 is never loaded. Null, unbaked, loaded
	/// and loading assets are rejected too.
	/// </summary>
	private bool CanAssetBeLoaded(StreamableAsset anAsset)
	{
		return anAsset != null && this.maxLodLevel <= anAsset.LODLevel && !anAsset.isLoaded && !anAsset.IsLoading && anAsset.isBaked;
	}

	private bool CanAssetBeUnloaded(StreamableAsset anAsset)
	{
		// The unload check requires a baked, loaded asset at or above the quality cap that is not
		// already unloading.
		return anAsset != null && this.maxLodLevel <= anAsset.LODLevel && anAsset.isLoaded && !anAsset.IsUnloading && anAsset.isBaked;
    }

	/// <summary>
	/// The bulk helpers cover only real LODs below CulledLODIndex and ignore states, marked flags
	/// and assetsActive.
	/// </summary>
	public void EnableAllRenderers()
	{
		if(this.LODs != null)
		{
			for(int cLOD = 0; cLOD < this.CulledLODIndex; cLOD++)
			{
				this.LODs[cLOD].EnableRenderers();
			}
		}
	}

	public void DisableAllRenderers()
	{
		if(this.LODs != null)
		{
			for(int cLOD = 0; cLOD < this.CulledLODIndex; cLOD++)
			{
				this.LODs[cLOD].DisableRenderers();
			}
		}
	}

	public void DisableAllLODs()
	{
		if(this.LODs != null)
		{
			for(int cLOD = 0; cLOD < this.CulledLODIndex; cLOD++)
			{
				if(this.LODs[cLOD].assets != null)
				{
					for(int cAsset = 0; cAsset < this.LODs[cLOD].assets.Length; cAsset++)
					{
						if(this.LODs[cLOD].assets[cAsset] != null)
						{
							this.LODs[cLOD].assets[cAsset].gameObject.SetActive(false);
						}
					}
				}
			}
		}
	}
	
	public void EnableAllLODs()
	{
		if(this.LODs != null)
		{
			for(int cLOD = 0; cLOD < this.CulledLODIndex; cLOD++)
			{
				if(this.LODs[cLOD].assets != null)
				{
					for(int cAsset = 0; cAsset < this.LODs[cLOD].assets.Length; cAsset++)
					{
						if(this.LODs[cLOD].assets[cAsset] != null)
						{
							this.LODs[cLOD].assets[cAsset].gameObject.SetActive(true);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Indices outside the real LODs, the culled index included, are ignored.
	/// </summary>
	public void EnableLODs(int[] lodIndices)
	{
		if(lodIndices != null && this.LODs != null)
		{
			for(int cLODIndex = 0; cLODIndex < lodIndices.Length; cLODIndex++)
			{
				int LODIndex = lodIndices[cLODIndex];
				if(LODIndex >= 0 && LODIndex < this.CulledLODIndex)
				{
					if(this.LODs[LODIndex].assets != null)
					{
						for(int cAsset = 0; cAsset < this.LODs[LODIndex].assets.Length; cAsset++)
						{
							if(this.LODs[LODIndex].assets[cAsset] != null)
							{
								this.LODs[LODIndex].assets[cAsset].gameObject.SetActive(true);
							}
						}
					}
				}
			}
		}
	}

	public void DisableLODs(int[] lodIndices)
	{
		if(lodIndices != null && this.LODs != null)
		{
			for(int cLODIndex = 0; cLODIndex < lodIndices.Length; cLODIndex++)
			{
				int LODIndex = lodIndices[cLODIndex];
				if(LODIndex >= 0 && LODIndex < this.CulledLODIndex)
				{
					if(this.LODs[LODIndex].assets != null)
					{
						for(int cAsset = 0; cAsset < this.LODs[LODIndex].assets.Length; cAsset++)
						{
							if(this.LODs[LODIndex].assets[cAsset] != null)
							{
								this.LODs[LODIndex].assets[cAsset].gameObject.SetActive(false);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Applies the shadow flags to non-null renderers of the listed real LODs; invalid indices are
	/// skipped.
	/// </summary>
	public void SetLODShadowSettings(int[] lodIndices, bool cast, bool receive)
	{
		if(lodIndices != null && this.LODs != null)
		{
			for(int cLODIndex = 0; cLODIndex < lodIndices.Length; cLODIndex++)
			{
				int LODIndex = lodIndices[cLODIndex];
				if(LODIndex >= 0 && LODIndex < this.CulledLODIndex)
				{
					if(this.LODs[LODIndex].renderers != null)
					{
						for(int cRenderer = 0; cRenderer < this.LODs[LODIndex].renderers.Length; cRenderer++)
						{
							if(this.LODs[LODIndex].renderers[cRenderer] != null)
							{
								this.LODs[LODIndex].renderers[cRenderer].castShadows = cast;
								this.LODs[LODIndex].renderers[cRenderer].receiveShadows = receive;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Includes the culled entry and returns each renderer once.
	/// </summary>
	public void GetRenderers(List<Renderer> result)
	{
		if(this.LODs != null)
		{
			for(int cLOD = 0; cLOD < this.LODs.Length; cLOD++)
			{
				this.LODs[cLOD].GetRenderers(result);
			}
		}
	}

	/// <summary>
	/// Destroys the dummy mesh only when it was flagged DontSave during play.
	/// </summary>
	private void OnDestroy()
	{
		StopAllCoroutines();
		if(this.dumyMesh && (this.dumyMesh.hideFlags & HideFlags.DontSave) != (HideFlags) 0)
		{
			DestroyImmediate(this.dumyMesh);
		}
	}
}
