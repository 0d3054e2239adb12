/*
 * Keeps one shared pool registry that clones GameObject prototypes into arrays of
 * FPoolableBehaviour instances and hands them out by index. Static entry points go through
 * hasManager, which finds or builds the single manager on demand, then forward to private methods.
 * Those methods work on parallel arrays indexed by prototype id: prototypes, instances, p2i,
 * poolFlags and poolChoosenCount. A caller creates a prototype, then a pool for it, then takes
 * instances with GetInstance or by UIID and returns them with ReleaseInstance, which keeps the
 * per-prototype chosen count in step. Pool deletion can wait until that count reaches zero, and
 * Update finishes delayed enables and disables under per-frame caps.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Single-instance component: Awake keeps the first one as m_sharedManager and destroys any later
/// copy, so every static call reaches one set of arrays.
/// </summary>
public class FPoolManager : MonoBehaviour
{
	/// <summary>
	/// The registered manager; null until Awake registers one, and null again after Deref.
	/// </summary>
	protected static FPoolManager m_sharedManager;
	/// <summary>
	/// Set during Deinitialize so hasManager stops finding or creating a manager while teardown
	/// runs; Initialize clears it.
	/// </summary>
	private static bool s_destroying;

	/// Max number of prototypes
	[Header("Pool Manager")]
	public int maxPrototypes=0x100;
	public bool hideDisabledInstancesInHierarchy = true;
	/// <summary>
	/// When true, createPool only sizes the array, and Internal_FindInactiveInstance builds each
	/// empty slot the first time a lookup reaches it.
	/// </summary>
	public bool createInstancesOnDemand = false;
	/// <summary>
	/// This cap and the one below limit how many delayed disables and enables Update finishes per
	/// frame, counted across all prototypes together; zero or less means no cap.
	/// </summary>
	public int maxInstanceToDisablePerFrame = 16;
	public int maxInstanceToEnablePerFrame = 16;
	/// <summary>
	/// createInstance runs a generation-0 collection each time this many instances have already
	/// been created; with 128 that happens while the 129th, 257th and so on are built.
	/// </summary>
	public int gcCollectEveryNInstances = 0x80;

	/// <summary>
	/// Only read in debug builds: each prototype adds its descendants to totalObjectsCreated, and
	/// each instance adds itself plus its descendants.
	/// </summary>
	public bool debugCountTotalObjectsCreated = false;

	// Invalid ids
	public const int INVALID_PROTOTYPE_ID = -1;
	public const int INVALID_INSTANCE_ID = -1;

	// Flags
	private const int kPoolFlagsDeleteMark = 1;
	private const int kPoolFlagsDelayed    = 2; // will process delayed functions for some of its instances

	// Constants
	private const float kGrowFactor = 1.5f;

	// Universal instance id
	public struct UIID
	{
		/// <summary>
		/// Locates one instance as instances[prototypeId][instanceId].
		/// </summary>
		public int prototypeId, instanceId;

		public UIID(int aPrototypeId, int aInstanceId) { prototypeId = aPrototypeId; instanceId = aInstanceId; }
		public static UIID Invalid { get { return new UIID(INVALID_PROTOTYPE_ID, INVALID_INSTANCE_ID); } }

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			// Boxed UIIDs are compared field by field through operator ==.
			if (obj is UIID) return ((UIID)obj)==this;
			return false;
		}
		
		public override int GetHashCode()
		{
			// XOR of both ids, so (1,2) and (2,1) share a hash; Equals still tells them apart.
			return prototypeId.GetHashCode() ^ instanceId.GetHashCode();
		}
		
		#region operators
		public static bool operator == (UIID a, UIID b)
		{
			return a.prototypeId==b.prototypeId && a.instanceId==b.instanceId;
		}
		
		public static bool operator != (UIID a, UIID b)
		{
			return !(a==b);
		}
		
		public static implicit operator bool(UIID a)
		{
			// True unless both fields equal -1; a pair such as (-1, 3) still converts to true.
			return (a!=Invalid);
		}
		#endregion
	}

	// PROTECTED

	protected int freePrototypeID;

	// List of pooled prototypes
	// prototypeID -> prototypeGO
	protected GameObject[] prototypes;

	// PooledInstances
	// prototypeID -> [instanceID] -> instanceGO

	protected FPoolableBehaviour[][] instances;

	// prototypeId to the id of the next available instance to choose
	protected int[] p2i; 

	// List of flags
	// prototypeID -> flags
	protected int[] poolFlags; 

	// Number of chosen instances
	protected short[] poolChoosenCount; 
	
	/// <summary>
	/// createdInstancesCount also drives the periodic collection in createInstance.
	/// </summary>
	protected int createdPrototypesCount;
	protected int createdInstancesCount;
	protected int totalObjectsCreated;

	/// <summary>
	/// Set by destroyAllPrototypesAndPools so a lookup on a missing pool logs a warning rather than
	/// an error; creating any prototype clears it again.
	/// </summary>
	protected bool destroyedPttAndPools;

	private static bool hasManager
	{
		get
		{
			// A manager is looked up or built only when none is registered and teardown is not
			// running.
			if (!m_sharedManager && !s_destroying)
			{
				var handler = UnityEngine.Object.FindObjectOfType<FPoolManager>();
				if (!handler)
				{
					Debug.Log("Creating Pool Manager on-the-fly");
					// When the scene has no manager, a new GameObject carrying
					// HighlanderGameObject and this component is created.
					GameObject pm = new GameObject("__PoolManager(DeleteMe)", typeof(HighlanderGameObject), typeof(FPoolManager));
					handler = pm.GetComponent<FPoolManager>();
				}
				// Awake is called directly so registration is finished before the getter returns;
				// if the handler already registered itself, Awake finds m_sharedManager equal to
				// it and does nothing.
				if (handler) handler.Awake();
			}
			return m_sharedManager;
		}
	}
	
	public static int MaxPrototypes
	{
		// Returns 0 when no manager can be obtained.
		get { return hasManager ? m_sharedManager.maxPrototypes : 0; }
	}

	// /////////////////////////////////////////////////////////////////////////////////////

	#region frame_methods

	protected void Awake()
	{
		// Initialize runs before the assignment, so the arrays exist by the time any other code
		// sees the manager.
		if (m_sharedManager==null)
		{
			Initialize();
			m_sharedManager = this;
		}
		else
		if (m_sharedManager.GetInstanceID()!=GetInstanceID())
		{
			// A second manager component removes its whole GameObject, not just itself.
			Debug.LogWarning("<b>Deleting extra PoolManager.</b>");
			CustomDestroyObject(gameObject);
		}
	}

	protected void Initialize() 
	{
		s_destroying		= false;
		freePrototypeID		= 0;
		// Every per-prototype array has length maxPrototypes, and all range checks below compare
		// ids against that field.
		prototypes			= new GameObject[maxPrototypes];
		instances			= new FPoolableBehaviour[maxPrototypes][];
		p2i					= new int[maxPrototypes];
		poolFlags			= new int[maxPrototypes];
		poolChoosenCount 	= new short[maxPrototypes];

		// Removing before adding keeps a single subscription even if Initialize runs more than
		// once.
		MainController.onWillLoadScene -= onWillLoadScene;
		MainController.onWillLoadScene += onWillLoadScene;
	}

	protected void Deinitialize() 
	{
		s_destroying = true;

		MainController.onWillLoadScene -= onWillLoadScene;

		// Deref only drops references; GameObjects already spawned are not destroyed here.
		Deref();
	}
	
	protected void OnDestroy()
	{
		// Since the ResourceManager handles the scene childs
		// we must ensure Deinitialize() will be called only once
		if (m_sharedManager==this) 
			Deinitialize();
	}

	private bool m_AppQuit = false;
	protected void OnApplicationQuit()
	{
		// Makes CustomDestroyObject switch to DestroyImmediate while the application quits.
		m_AppQuit = true;
	}

	private void onWillLoadScene()
	{
		// Each scene load clears every prototype and pool, so ids handed out earlier no longer
		// point at anything.
		destroyAllPrototypesAndPools();
	}

	#endregion

	// /////////////////////////////////////////////////////////////////////////////////////
	#region PROTOTYPE

	public static int CreatePrototype(string resource, Transform root=null) 	
	{ 
		// Like every public static entry point, this returns the invalid value when no manager can
		// be obtained.
		return hasManager ? m_sharedManager.createPrototype(resource, root) : INVALID_PROTOTYPE_ID;
	}
	private int createPrototype(string resource, Transform root) 
	{ 
		// Default component types: Transform as the pooled component and the base
		// FPoolableBehaviour.
		return createPrototype<Transform, FPoolableBehaviour>(resource, root); 
    }

	public static int CreatePrototype<TPooledCompo, TPoolableBehaviour>(string resource, Transform root=null) 	
		where TPooledCompo: Component
		where TPoolableBehaviour: FPoolableBehaviour
	{ 
		return hasManager ? m_sharedManager.createPrototype<TPooledCompo, TPoolableBehaviour>(resource, root) : INVALID_PROTOTYPE_ID;
	}
	private int createPrototype<TPooledCompo, TPoolableBehaviour>(string resource, Transform root) 
		where TPooledCompo: Component
		where TPoolableBehaviour: FPoolableBehaviour
	{ 
		// A null or empty path returns -1 without throwing, while a path that loads nothing or
		// loads a non-GameObject throws.
		if (string.IsNullOrEmpty(resource))
		{
			return INVALID_PROTOTYPE_ID;
		}

		GameObject resourceGO = Resources.Load(resource) as GameObject;
		if (resourceGO==null) throw new ArgumentException("The resource you want to pool is not a GameObject res "+resource);
		return createPrototype<TPooledCompo, TPoolableBehaviour>(resourceGO, root);
	}

	public static int CreatePrototype(GameObject prototype, Transform root=null) 
	{ 
		return hasManager ? m_sharedManager.createPrototype(prototype, root) : INVALID_PROTOTYPE_ID;
	}
	private int createPrototype(GameObject prototype, Transform root) 
	{ 
		return createPrototype<Transform, FPoolableBehaviour>(prototype, root); 
	}

	public static int CreatePrototype<TPooledCompo, TPoolableBehaviour>(GameObject prototype, Transform root=null) 
		where TPooledCompo: Component
		where TPoolableBehaviour : FPoolableBehaviour
	{ 
		return hasManager ? m_sharedManager.createPrototype<TPooledCompo, TPoolableBehaviour>(prototype, root) : INVALID_PROTOTYPE_ID;
	}
	private int createPrototype<TPooledCompo, TPoolableBehaviour>(GameObject prototype, Transform root) 
		where TPooledCompo: Component
		where TPoolableBehaviour: FPoolableBehaviour
	{ 
		int prototypeId = -1;
		if (prototype == null) throw new ArgumentException("The resource you want to pool is null");

		// On each failed slot search the prototypes array is grown by kGrowFactor and the search
		// repeats; the second failure logs an error and leaves prototypeId at -1.
		for (int numTries_onFail=2;;) 
		{
			prototypeId = findFreePrototypeSlot();
			if (prototypeId!=-1)
			{
				break;
			}
			
			// -- Resize
			Array.Resize(ref prototypes, Mathf.RoundToInt(prototypes.Length*kGrowFactor));

			numTries_onFail--;
			if (numTries_onFail <= 0)
			{
				Debug.LogError("<b>PoolManager: max number of prototypes reached.</b>");
			}
			else continue;
			break;
		}

		if (prototypeId != -1)
		{
			// The registry keeps and disables its own clone, so the asset or scene object passed
			// in is not changed.
			prototype = Instantiate(prototype);
			createdPrototypesCount++;
			
			if (Debug.isDebugBuild && debugCountTotalObjectsCreated)
			{
				totalObjectsCreated += GetChildCountRecursively(prototype.GetComponent<Transform>());
			}
			
			// Disable the prototype at first
			if (prototype.activeSelf)
				prototype.SetActive(false);
			
			// Force add poolable component
			TPoolableBehaviour pooledComp = prototype.GetComponent<TPoolableBehaviour>();
			// An existing TPoolableBehaviour on the clone is reused, otherwise one is added; its
			// pooledComponent defaults to the TPooledCompo found on the clone's root.
			if (pooledComp==null)
				pooledComp = prototype.AddComponent<TPoolableBehaviour>();
			if (!pooledComp.pooledComponent)
				pooledComp.pooledComponent = prototype.GetComponent<TPooledCompo>();

			// Filling the slot makes findFreePrototypeSlot skip it from now on; p2i and poolFlags
			// are reset because the slot may have held an earlier prototype.
			prototypes[prototypeId] = prototype;
			p2i[prototypeId]		= 0;
			poolFlags[prototypeId]	= 0;
			
			// Now the setup
			pooledComp.PoolSetup(prototypeId, -1, root);
			// PoolSetup has just marked the clone as a prototype with instance id -1.
			destroyedPttAndPools = false;
		}

		return prototypeId;
	}

	private static int GetChildCountRecursively(Transform root)
	{
		// Counts descendants only, not the root: a root with two children that each have one child
		// gives 4.
		int childCount = root.childCount;
		int result = childCount;
		
		for (int i = 0; i<childCount; ++i)
		{
			Transform child = root.GetChild(i);
			result += GetChildCountRecursively(child);
		}

		return result;
	}

	// Free the slot

	private int findFreePrototypeSlot()
	{
		int freeNdx = -1;
		// The scan starts at freePrototypeID and wraps around, so every slot is checked once.
		// On a hit the cursor moves forward by one from its old value, not to the slot after
		// the hit. Example: with cursor 2 and slot 5 the first free one, 5 is returned and the
		// cursor becomes 3.
		for (int n=0; n<maxPrototypes; n++)
		{
			int i = (freePrototypeID+n) % maxPrototypes;
			// Another free position ??
			if (prototypes[i]==null)
			{
				freeNdx = i;
				freePrototypeID = (freePrototypeID+1) % maxPrototypes;
				break;
			}
		}
		return freeNdx;
	}

    private void CustomDestroyObject(UnityEngine.Object obj)
    {
        // In play mode Destroy removes the object at the end of the frame; in the editor or after
        // OnApplicationQuit, DestroyImmediate removes it at once.
        if (Application.isPlaying && !m_AppQuit)
        {
            UnityEngine.Object.Destroy(obj);
        }
        else UnityEngine.Object.DestroyImmediate(obj);
    }


	/// <summary>
	/// Destroys all prototypes and pools
	/// </summary>
	public static void DestroyAllPrototypesAndPools()
	{
		if (hasManager) m_sharedManager.destroyAllPrototypesAndPools();
	}
	private void destroyAllPrototypesAndPools()
	{
		Debug.Log("FPoolManager::DestroyAllPrototypesAndPools()");
		// Every slot is visited with immediate destruction; an empty slot just has its cursor set
		// to -1 and its flags and chosen count reset.
		for (int prototypeId = 0; prototypeId < maxPrototypes; prototypeId++)
		{
			// A copy is passed because the ref call sets its argument to -1; passing the loop
			// counter would reset it each time and the loop would never end.
			int pId = prototypeId;
            destroyPrototypeAndItsPool(ref pId, true);
        }
		destroyedPttAndPools = true;
		// Runs after all clones are gone so assets they referenced can be unloaded.
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Destroys a prototype prefabricated and its pool
	/// </summary>
	/// <param name="prototypeId">Prototype identifier.</param>
	/// <param name="immediate"><p>True: destroys now. False: will destroy in the next frame.</p></param>
    public static void DestroyPrototypeAndItsPool(ref int prototypeId, bool immediate = true)
    {
        if (hasManager)
        {
			m_sharedManager.destroyPrototypeAndItsPool(ref prototypeId, immediate);
        }
        else
        {
            // The caller's id is invalidated even when no manager exists.
            prototypeId = INVALID_PROTOTYPE_ID;
        }
    }
    private void destroyPrototypeAndItsPool(ref int prototypeId, bool immediate)
    {
        int tmp = prototypeId;
        if (tmp != INVALID_PROTOTYPE_ID)
        {
            // The caller's variable becomes -1 before destruction, so it cannot be reused for a
            // slot that may later hold another prototype.
            prototypeId = INVALID_PROTOTYPE_ID;
            destroyPool(tmp, immediate);
        }
    }

	// CreatePool

	public static int CreatePool(string resource, int nInstances, Transform root=null) 				
	{ 
		return hasManager ? m_sharedManager.createPool(resource, nInstances, root) : INVALID_PROTOTYPE_ID;
	}
	private int createPool(string resource, int nInstances, Transform root)
	{
		// If the pool cannot be built, the prototype is removed again and the ref call turns
		// prototypeId into -1, which is what the caller receives.
		int prototypeId = createPrototype(resource, root);
		if (prototypeId>=0)
		{
			if (!createPool(prototypeId, nInstances, root))
			{
				destroyPrototypeAndItsPool(ref prototypeId, true);
			}
		}
		return prototypeId;
	}

	public static int CreatePool(GameObject prototype, int nInstances, Transform root=null) 
	{ 
		return hasManager ? m_sharedManager.createPool(prototype, nInstances, root) : INVALID_PROTOTYPE_ID;
	}
	private int createPool(GameObject prototype, int nInstances, Transform root)
	{
		int prototypeId = createPrototype(prototype, root);
		if (prototypeId>=0)
		{
			if (!createPool(prototypeId, nInstances, root))
			{
				destroyPrototypeAndItsPool(ref prototypeId, true);
			}
		}
		return prototypeId;
	}

	public static bool CreatePool(int prototypeId, int nInstances, Transform root=null)
	{ 
		return hasManager ? m_sharedManager.createPool(prototypeId, nInstances, root) : false;
	}
	private bool createPool(int prototypeId, int nInstances, Transform root)
	{ 
		// Validate prototypeId
		if (prototypeId < 0 || prototypeId >= maxPrototypes || instances==null) 
		{
			Debug.LogError(string.Format("PoolManager: CreatePool(prototypeId:{0}, nInstances:{1}): invalid parameters", prototypeId, nInstances));
			return false;
		}
		if (nInstances < 0)
		{
			Debug.LogError(string.Format("PoolManager: CreatePool(prototypeId:{0}, nInstances:{1}): invalid number of nInstances, must be >= 0", prototypeId, nInstances));
			return false;
		}

		GameObject prototype = prototypes[prototypeId];
		if (prototype==null)
		{
			Debug.LogError(string.Format("PoolManager: CreatePool(prototypeId:{0}, nInstances:{1}): prototype == null, did you create it?", prototypeId, nInstances));
			return false;
		}

		// firstInstanceID and finalSize bound the slots to fill, and doCollect brackets bulk
		// creation with generation-0 collections.
		int firstInstanceID = 0;
		int finalSize = nInstances;
		bool seekingPool = false;
		bool doCollect = true;
		if (instances[prototypeId]==null)
		{
			#region create_pool
			instances[prototypeId] = new FPoolableBehaviour[nInstances];			
			#endregion
		}
		else
		{
			#region grow_pool
			firstInstanceID = instances[prototypeId].Length;
			if (firstInstanceID < nInstances)
			{
				// A smaller pool grows by nInstances more, not up to nInstances: a pool of 4 asked
				// for 10 becomes 14 slots, and slots 4 to 13 are filled.
				finalSize = firstInstanceID + nInstances;
				Array.Resize(ref instances[prototypeId], finalSize);
			}
			else
			{
				// Pool is big enough: refill its empty slots
				firstInstanceID = 0;
				// When the pool already has at least nInstances slots, only slots 0 to
				// nInstances-1 are scanned and any null ones rebuilt, with no resize and no
				// collections.
				seekingPool = true;
				doCollect = false;
			}
			#endregion
		}

		var pool = instances[prototypeId];
		// With on-demand creation the new slots stay null here and are built later by a lookup.
		if (!createInstancesOnDemand)
		{
			#region createInstances
			if (doCollect)
				GC.Collect(0);
			for (int instanceId = firstInstanceID; instanceId < finalSize; instanceId++)
			{
				FPoolableBehaviour instance = pool[instanceId];
				if (instance==null)
				{
					if (seekingPool) 
					{
						// The refill message is logged at most once per call.
						Debug.Log("<b>PoolManager: refilling empty pool!</b> (Harmless)");
						seekingPool = false;
					}
					// Each instance gets its slot index as its instance id, so pool[i] holds the
					// instance whose id is i.
					instance = createInstance(prototype, prototypeId, instanceId, root); 
					pool[instanceId] = instance;
				}
			}
		
			if (doCollect)
				GC.Collect(0);
			#endregion
		}

		return true;
	}

	private FPoolableBehaviour createInstance(GameObject prototype, int prototypeId, int instanceId, Transform root, bool gcCollect=true)
	{
		FPoolableBehaviour instance = null;
		GameObject instanceGO = Instantiate(prototype) as GameObject;
		if (instanceGO!=null)
		{
			// The clone is deactivated before setup, so it starts inside the pool and not live in
			// the scene.
			instanceGO.SetActive(false);
			
			// Add poolable component and setup it
			instance = instanceGO.GetComponent<FPoolableBehaviour>();
			if (instance == null) instance = instanceGO.AddComponent<FPoolableBehaviour>();
			instance.PoolSetup(prototypeId, instanceId, root);
			
			// Let's see if we should take action
			if (gcCollect && createdInstancesCount > 0 && (createdInstancesCount % gcCollectEveryNInstances)==0)
			{
				GC.Collect(0);
			}
			
			createdInstancesCount++;
			
			if (Debug.isDebugBuild && debugCountTotalObjectsCreated)
			{
				// An instance counts itself plus all its descendants.
				totalObjectsCreated++; totalObjectsCreated += GetChildCountRecursively(instance.thisTransform);
			}
		}

		return instance;
	}

	public static int GetPoolLength(int prototypeId)
	{
		return hasManager ? m_sharedManager.getPoolLength(prototypeId) : 0;
	}
	private int getPoolLength(int prototypeId)
	{
		// Returns the slot count, empty slots included, or 0 for an invalid id or a prototype with
		// no pool.
		int size = 0;
		
		// **** Validate prototypeId
		if (prototypeId < 0 || prototypeId >= maxPrototypes || instances==null) 
		{ }
		else
		{
			var pool = instances[prototypeId];
			if (pool != null)
			{
				size = pool.Length;
				pool = null;
			}
		}
		return size;
	}

	public static void IteratePool(int prototypeId, Action<FPoolableBehaviour> itemDelegate)
	{
		if (hasManager) m_sharedManager.iteratePool(prototypeId, itemDelegate);
	}
	private void iteratePool(int prototypeId, Action<FPoolableBehaviour> itemDelegate)
	{
		// **** Validate prototypeId
		if (prototypeId < 0 || prototypeId >= maxPrototypes || instances==null) 
		{ }
		else
		{
			var pool = instances[prototypeId];
			if (pool != null)
			{
				int sender_i = 0;
				// The delegate sees every slot in order, including null and chosen ones.
				for (int numInstances = pool.Length; sender_i < numInstances; sender_i++)
				{
					itemDelegate(pool[sender_i]);
				}
			}
		}
	}

	// Destroy

	public static void DestroyPool(int prototypeId, bool immediate=false) 	{ if (hasManager) m_sharedManager.destroyPool(prototypeId, immediate); }
	private void destroyPool(int prototypeId, bool immediate)
	{
		// **** Validate prototypeId
		if (prototypeId < 0 || prototypeId >= maxPrototypes || instances==null) 
			return;

		// Outside play mode destruction is immediate whatever the argument says.
		if (immediate || !Application.isPlaying)
		{
			RealDestroyPoolAndPrototype(prototypeId);
		}
		else
		{
			int flags = poolFlags[prototypeId];
			// Deferred path: the pool is marked for deletion and removed now if no instance is
			// chosen; otherwise releaseInstance removes it when the last chosen instance comes
			// back.
			flags |= kPoolFlagsDeleteMark;
			poolFlags[prototypeId] = flags;
			
			DestroyPrototypeAndPoolIfReleased(prototypeId);
		}
	}

	#endregion

	#region INSTANCES management

	/// <summary>
	/// Event: signals that an instance has been activated
	/// </summary>
	/// <param name="instance">Instance.</param>
	public static void OnInstanceEnabled(FPoolableBehaviour instance)
	{
		if (hasManager) m_sharedManager.onInstanceEnabled(instance);
	}
	private void onInstanceEnabled(FPoolableBehaviour instance)
	{
		if (instance == null) return;
	}

	/// <summary>
	/// Event: signals that an instance has been deactivated
	/// </summary>
	/// <param name="instance">Instance.</param>
	public static void OnInstanceDisabled(FPoolableBehaviour instance)
	{
		if (hasManager) m_sharedManager.onInstanceDisabled(instance);
	}
	private void onInstanceDisabled(FPoolableBehaviour instance)
	{
		if (instance == null || instances==null) return;
	}

	/// <summary>
	/// Event: signals that an instance will be deactivated next frame.
	/// 
	/// This is called from FPoolableBehaviour.PoolDisableDelayed().
	/// </summary>
	/// <param name="instance">Instance.</param>
	public static void HandleInstanceDelayedDisable(FPoolableBehaviour instance)
	{
		if (hasManager) m_sharedManager.handleInstanceDelayedDisable(instance);
	}
	private void handleInstanceDelayedDisable(FPoolableBehaviour instance)
	{
		if (instance && instances != null)
		{
			// Throws unless the instance's delayedDisable is already set.
			if (!instance.delayedDisable)
				throw new System.InvalidOperationException("FPoolManager: do not call this function directly. Use FPoolableBehaviour::PoolDisableDelayed()");
			
			int prototypeId = instance.PoolGetPrototypeId();
			if (prototypeId >= 0 && prototypeId < maxPrototypes)
			{
				// The flag makes Update scan this prototype's pool on the following frames.
				int flags = poolFlags[prototypeId];
				flags |= kPoolFlagsDelayed;
				poolFlags[prototypeId] = flags;
			}
		}
	}

	/// <summary>
	/// Event: signals that an instance will be activated next frame.
	/// 
	/// This is called from FPoolableBehaviour.PoolEnableDelayed().
	/// </summary>
	/// <param name="instance">Instance.</param>
	public static void HandleInstanceDelayedEnable(FPoolableBehaviour instance)
	{
		if (hasManager) m_sharedManager.handleInstanceDelayedEnable(instance);
	}
	private void handleInstanceDelayedEnable(FPoolableBehaviour instance)
	{
		if (instance && instances != null)
		{
			// Throws unless the instance's delayedEnable is already set.
			if (!instance.delayedEnable)
				throw new System.InvalidOperationException("FPoolManager: do not call this function directly. Use FPoolableBehaviour::PoolEnableDelayed()");
			
			int prototypeId = instance.PoolGetPrototypeId();
			if (prototypeId >= 0 && prototypeId < maxPrototypes)
			{
				// Same pool flag as for delayed disables; Update handles both kinds in one scan.
				int flags = poolFlags[prototypeId];
				flags |= kPoolFlagsDelayed;
				poolFlags[prototypeId] = flags;
			}
		}
	}

	// Each frame we perform delayed maintenance on every
	// prototype's instances if they need it
	protected void Update()
	{
		// **** Validate prototypeId
		if (instances != null)
		{
			FPoolableBehaviour instance;
			
			// Both counters are shared by all prototypes within one frame, so the caps limit total
			// work, not work per pool.
			int finishedDisableCnt = 0;
			int finishedEnableCnt = 0;

			for (int prototypeId = 0; prototypeId < maxPrototypes; prototypeId++)
			{
				// if poolInitialized
				int flags = poolFlags[prototypeId];
				// Only pools flagged by a delayed request are scanned.
				if (0 != (flags & kPoolFlagsDelayed))
				{
					// Processing delayed not finished
					var pool = instances[prototypeId];
					if (pool != null)
					{
						bool stop = false;
						bool keepChecking = false;
						for (int instanceId = 0; instanceId < pool.Length; instanceId++)
						{
							instance = pool[instanceId];
							if (instance)
							{
								// put || any other cases for delayed things here
								if (instance.delayedEnable)
								{
									keepChecking = true;
									instance.Internal_FinishPoolEnable();
                                    finishedEnableCnt++;

                                    // Reaching a cap sets stop, which ends this pool's scan and
                                    // skips all later prototypes until the next frame;
                                    // keepChecking is already true, so the flag stays.
                                    if (maxInstanceToEnablePerFrame>0 && finishedEnableCnt >= maxInstanceToEnablePerFrame)
                                    {
                                        // Don't let it go unchecked. Unchecked bool employed 
                                        // to flag for future checking
                                        stop = true;
                                        break;
                                    }
								}
								else if (instance.delayedDisable)
								{
									keepChecking = true;
									instance.Internal_FinishPoolDisable(); 
                                    finishedDisableCnt++;

                                    if (maxInstanceToDisablePerFrame>0 && finishedDisableCnt >= maxInstanceToDisablePerFrame)
                                    {
                                        // Don't let it go unchecked. Unchecked bool employed 
                                        // to flag for future checking
                                        stop = true;
                                        break;
                                    }
								}
							}
						}

                        // The flag is cleared only by a pass that finds no delayed instance, so a
                        // pool stays flagged for one extra frame after its last delayed call
                        // completes.
                        if (!keepChecking)
                        {
                            // Done processing the delayed calls
                            // remove the delayed flag
                            flags &= ~kPoolFlagsDelayed;
                            poolFlags[prototypeId] = flags;
                        }

						if (stop) break;
					}
                    else // nothing to do!
                    {
						// Done processing the delayed calls
						// remove the delayed flag
						flags &= ~kPoolFlagsDelayed;
						// A flagged prototype with no pool simply loses its flag.
						poolFlags[prototypeId] = flags;
                    }
				}
			}
		}

	}

	// has dependance on poolChoosenCount
	// requirement: [prototypeId] !=null
	private void DestroyPrototypeAndPoolIfReleased(int prototypeId)
	{
		// Reached from destroyPool and from releaseInstance; the delete mark is cleared before the
		// real destroy.
		if (IsPoolReleased(prototypeId))
		{
			int flags = poolFlags[prototypeId];
			flags &= ~kPoolFlagsDeleteMark;
			poolFlags[prototypeId] = flags;
			
			RealDestroyPoolAndPrototype(prototypeId);
		}
	}

	//
	private void RealDestroyPoolAndPrototype(int prototypeId)
	{
		GameObject prototype = prototypes[prototypeId];
		// The cursor becomes -1, and below the flags and chosen count return to 0, leaving the
		// slot ready for findFreePrototypeSlot.
		p2i[prototypeId] = -1;
		// Only an object with a negative instance ID is destroyed, which Unity gives to objects
		// created at runtime such as the clone from createPrototype; the slot is cleared either
		// way.
		if (prototype!=null && prototype.GetInstanceID() < 0)
		{
			CustomDestroyObject(prototype);
		}
		prototypes[prototypeId] = null;

		FPoolableBehaviour[] pool = instances[prototypeId];
		if (pool != null)
		{
			FPoolableBehaviour instance = null;
			for (int i = 0; i < pool.Length; i++)
			{
				instance = pool[i];
				if (instance!=null)
				{
					// The slot is emptied before PoolDisable, so the instance is already out of
					// the array while it is disabled and destroyed.
					pool[i] = null;
					instance.PoolDisable();

					CustomDestroyObject(instance.cachedGameObject);
					instance = null;
				}
			}
			pool = null;
		}
		
		instances[prototypeId] = null;
		poolFlags[prototypeId] = 0;

		// clear the selected list
		// CAREFUL: must ensure that all non-released instances are still pointed by iPool
		poolChoosenCount[prototypeId] = 0;
	}

	// requirement: [prototypeId] !=null
	private bool IsPoolReleased(int prototypeId)
	{
		// v1
		return (poolChoosenCount[prototypeId] <= 0);
	}

	private bool IsPoolReleased_v0(int prototypeId)
	{
		var pool = instances[prototypeId];
		bool released = false;
		if (pool != null)
		{
			released = true;
			FPoolableBehaviour instance = null;
			for (int i = 0; i < pool.Length; i++)
			{
				instance = pool[i];
				if (instance!=null)
				{
					if (instance.poolChoosen || instance.poolEnabled)
					{
						released = false; break;
					}
				}
			}
		}
		return released;
	}

	#endregion

	// /////////////////////////////////////////////////////////////////////////////////////
	#region INSTANCES

	// GetPrototype

	public static TComponent GetPrototype<TComponent>(int prototypeId) 	where TComponent : Component 
	{ 
		return (hasManager ? m_sharedManager.getPrototype<TComponent>(prototypeId) : null);
	}
	private TComponent getPrototype<TComponent>(int prototypeId)  	where TComponent : Component 
	{
		GameObject prototype = getPrototype(prototypeId);
		if (prototype != null)
		{
			// The component is looked up on the prototype clone's root only.
			return prototype.GetComponent<TComponent>();
		}
		return null;
	}
	
	public static GameObject GetPrototype(int prototypeId) 				
	{ 
		return (hasManager ? m_sharedManager.getPrototype(prototypeId) : null);
	}
	private GameObject getPrototype(int prototypeId)
	{
		// Out-of-range ids and a torn-down manager give null.
		if (prototypeId >= 0 && prototypeId < maxPrototypes && prototypes!=null)
		{
			return prototypes[prototypeId];
		}
		return null;
	}

	public static FPoolableBehaviour GetInstance(int prototypeId) 	
	{ 
		return (hasManager ? m_sharedManager.getInstance(prototypeId) : null);			
	}
	private FPoolableBehaviour getInstance(int prototypeId)			
	{ 
		// Marks the found instance chosen, so it counts against the pool until ReleaseInstance.
		return Internal_FindInactiveInstance(prototypeId, false);
	}

	/// <summary>
	/// Gets the instance and does not signal the choose procedure.
	/// 
	/// <p>Can be considered an "Editor mode" method.</p>
	/// </summary>
	/// <param name="prototypeId">Prototype identifier.</param>
	public static FPoolableBehaviour PeekInstance(int prototypeId) 	
	{ 
		return (hasManager ? m_sharedManager.peekInstance(prototypeId) : null);			
	}
	private FPoolableBehaviour peekInstance(int prototypeId)			
	{ 
		// The instance is not marked chosen, but the cursor still moves: two peeks in a row return
		// different free instances when the pool has two.
		return Internal_FindInactiveInstance(prototypeId, true); 
	}

	// --
	private FPoolableBehaviour Internal_FindInactiveInstance(int prototypeId, bool peekOnly)
	{
		if (prototypeId >= 0 && prototypeId < maxPrototypes && instances!=null)
		{
			var pool = instances[prototypeId];
			if (pool != null)
			{
				// Mainloop Cached Stack Variables
				int	numIterations = pool.Length;
				// A pool whose chosen count has reached its length is full, so nothing is scanned
				// and null is returned.
				if (numIterations > 0 && poolChoosenCount[prototypeId] < numIterations)
				{
					int startId = p2i[prototypeId];

					FPoolableBehaviour	ires	= null;
					
					// Scans from the cursor to the end; if nothing is free and the scan did not
					// start at 0, the cursor is reset and the search runs once more from 0.
					// Example: length 4, cursor 2, slots 2 and 3 chosen, slot 0 free: the first
					// pass fails, the second returns slot 0 and sets the cursor to 1.
					for (int sender_i=startId, jpool=pool.Length; sender_i < jpool; sender_i++)
					{
						ires = pool[sender_i];
						if (createInstancesOnDemand)
						if (ires==null)
						{
							// On-demand slots are built here with no root and without the periodic
							// collection.
							ires = createInstance(prototypes[prototypeId], prototypeId, sender_i, null, false);
							pool[sender_i] = ires;
						}

						if (ires==null)
						{
							Debug.LogWarning("PoolManager: iPool[i] == null did you destroy the pooled instance?");
						}
						else
						if ( !ires.poolChoosen )
						{				
							// The cursor moves past the hit and wraps to 0 after the last slot.
							p2i[prototypeId] = (sender_i+1) % numIterations;
							// Call choose signal
							if (!peekOnly) Internal_ChooseProcedure(prototypeId, ires);

							return ires;
						}
					}
					
					if (startId > 0)
					{
						p2i[prototypeId] = 0;
						return Internal_FindInactiveInstance(prototypeId, peekOnly);
					}
				}
			}
			else if (!peekOnly)
			{
				// With no pool, peek calls stay silent while normal calls log a warning after a
				// full teardown and an error otherwise.
				if (destroyedPttAndPools)
				{
					Debug.LogWarning("PoolManager:Internal_FindInactiveInstance(): prototypes and pools have just been destroyed.");
				}
				else
					Debug.LogError("PoolManager:Internal_FindInactiveInstance(): iPool == null, did you create the pool?");
			}
		}
		return null;
	}

	// Flags the instance as being choosen through arrays
	private void Internal_ChooseProcedure(int prototypeId, FPoolableBehaviour instance)
	{
		// The count goes up only when the instance changes from unchosen to chosen.
		if (!instance.poolChoosen)
		{
			instance.poolChoosen = true;
			poolChoosenCount[prototypeId] ++;
		}
		else
		{
			Debug.LogError("[ERROR] FPoolManager: instance "+instance.PoolGetInstanceId()+" of prototype "+prototypeId+" was already choosen.");
		}
	}
	
	// Releases an instance
	public static void ReleaseInstance(FPoolableBehaviour instance) { if (hasManager) m_sharedManager.releaseInstance(instance); }
	private void releaseInstance(FPoolableBehaviour instance)
	{
		// **** Validate instance
		if (instance==null || instances==null) 
		{ }
		else
		if (instance.poolChoosen)
		{ 
			instance.poolChoosen = false;
			
			int prototypeId = instance.PoolGetPrototypeId();
			if (prototypeId >= 0 && prototypeId < maxPrototypes && instances != null)
			{
				// Decrements the same counter that IsPoolReleased reads.
				poolChoosenCount[prototypeId] --;
				
				// Destroy everything if the flag is on and the choosen count has reached 0
				int flags = poolFlags[prototypeId];
				// A pool marked by a deferred DestroyPool is destroyed here once the count reaches
				// 0.
				if ((flags & kPoolFlagsDeleteMark) > 0)
				{
					DestroyPrototypeAndPoolIfReleased(prototypeId);
				}
			}
		}
		else
		{
			// Releasing an instance that is not chosen logs an error and leaves the count
			// unchanged.
			Debug.LogError("[ERROR] FPoolManager: instance "+instance.PoolGetInstanceId()+" of prototype "+instance.PoolGetPrototypeId()+" was already released.");
		}
	}
	#endregion

	// /////////////////////////////////////////////////////////////////////////////////////
	#region UIID requests

	public static UIID GetInstanceUIID(int prototypeId) 
	{ 
		return hasManager ? m_sharedManager.getInstanceUIID(prototypeId) : UIID.Invalid; 
	}
	private UIID getInstanceUIID(int prototypeId)
	{
		return Internal_GetInstanceUIID(prototypeId);
	}
	
	// --
	private UIID Internal_GetInstanceUIID(int prototypeId)
	{
		UIID uiid = UIID.Invalid;

		// Uses peek mode, so the instance is not marked chosen though the cursor advances; a later
		// GetInstanceByUIID with this id is what marks it chosen.
		FPoolableBehaviour instance = Internal_FindInactiveInstance(prototypeId, true);
		if (instance!=null) uiid = instance.PoolGetUIID();
		
		return uiid;
	}

	public static FPoolableBehaviour GetInstanceByUIID(UIID uuid) 
	{ 
		return (hasManager ? m_sharedManager.getInstanceByUIID(uuid) : null);			
	}
	private FPoolableBehaviour getInstanceByUIID(UIID uuid)
	{
		// Call choose signal
		return Internal_GetInstanceByUIID(uuid.prototypeId, uuid.instanceId, false);
	}

	/// <summary>
	/// Gets the instance and does not signal the choose procedure.
	/// 
	/// <p>Can be considered an "Editor mode" method.</p>
	/// </summary>
	/// <param name="uuid">Uuid.</param>
	public static FPoolableBehaviour PeekInstanceByUIID(UIID uuid) 	
	{ 
		return (hasManager ? m_sharedManager.peekInstanceByUIID(uuid) : null);			
	}
	private FPoolableBehaviour peekInstanceByUIID(UIID uuid)
	{
		return Internal_GetInstanceByUIID(uuid.prototypeId, uuid.instanceId, true);
	}

	private FPoolableBehaviour Internal_GetInstanceByUIID(int prototypeId, int instanceId, bool peekOnly)
	{
		FPoolableBehaviour instance;
		
		if (prototypeId >= 0 && prototypeId < maxPrototypes && instances != null)
		{
			var pool = instances[prototypeId];
			if (pool != null)
			{
				int	numIterations = pool.Length;
				if (numIterations > 0 && instanceId >= 0 && instanceId < numIterations)
				{
					instance = pool[instanceId];
					if (instance != null) 
					{
						// Choosing an already chosen instance only logs an error in
						// Internal_ChooseProcedure, and the instance is still returned; an empty
						// slot returns null without a log.
						if (!peekOnly) Internal_ChooseProcedure(prototypeId, instance);
					}

					return instance;
				}
				else Debug.LogError("PoolManager: invalid instanceID");
			}
			else Debug.LogError("PoolManager: [ERROR] iPool == null");
		}
		else Debug.LogError("PoolManager: [ERROR] prototypeId >= 0 && prototypeId < maxPrototypes && instances != null");
		
		return null;
	}
	#endregion


	// /////////////////////////////////////////////////////////////////////////////////////
	#region RECYCLE

	// Recycle

	/// <summary>
	/// Tries gets an instance or it recycles the farthest instance
	/// </summary>
	/// <returns>The or recycle.</returns>
	/// <param name="prototypeId">Prototype identifier.</param>
	/// <param name="worldCellCoords">World cell coordinates.</param>
	/// <param name="worldCenterCoords">World center coordinates.</param>
	public static FPoolableBehaviour GetOrRecycleFarthest(int prototypeId, Vector2i worldCenterCoords, Vector2i worldCellCoords, out bool tryiedToRecycle) 	
	{ 
		tryiedToRecycle = false;
		return hasManager ? m_sharedManager.getOrRecycleFarthest(prototypeId, worldCenterCoords, worldCellCoords, out tryiedToRecycle) : null;
	}
	private FPoolableBehaviour getOrRecycleFarthest(int prototypeId, Vector2i worldCenterCoords, Vector2i worldCellCoords, out bool tryiedToRecycle)
	{
		tryiedToRecycle = false;
		if (prototypeId >= 0 && prototypeId < maxPrototypes && instances != null)
		{
			var pool = instances[prototypeId];
			if (pool != null)
			{
				// Mainloop Cached Stack Variables
				int	numIterations = pool.Length;
				if ( numIterations > 0 )
				{
					// While any instance is unchosen, the normal search is used and
					// tryiedToRecycle stays false.
					if ( poolChoosenCount[prototypeId] < numIterations )
					{
						// Since there are inactive ones, search for them and reuse
						return Internal_FindInactiveInstance(prototypeId, false);
					}
					else
					{
						FPoolableBehaviour	poolItem;
						FPoolableBehaviour	toRecycle = null;
						// RECYCLE PROCEDURE
						// We receive world coordinates as an int:int (we avoid the use of floats here
						// for safety reasons; they are not always perfect)
						int worldCenterX = worldCenterCoords.x;
						int worldCenterZ = worldCenterCoords.y;
						{
							int manhattanDstDelta;
							Vector2i instance_worldCoords;
							
							// The requested cell's own Manhattan distance is the starting maximum,
							// so only a chosen instance strictly farther from the center can be
							// recycled. Example: center (0,0) and cell (3,1) give 4; an instance
							// at (5,0) scores 5 and is picked, one at (2,2) scores 4 and is not.
							int max_manhattanDstDelta = Mathf.Abs(worldCellCoords.x - worldCenterX) + 
								Mathf.Abs(worldCellCoords.y - worldCenterZ);
							
							for (int i = 0; i<numIterations; ++i)
							{
								poolItem = pool[i];
								// Only chosen instances are candidates, measured by their
								// recycleCoords.
								if (poolItem != null && poolItem.poolChoosen)
								{
									instance_worldCoords = poolItem.recycleCoords;
									manhattanDstDelta = Mathf.Abs(instance_worldCoords.x - worldCenterX) + 
										Mathf.Abs(instance_worldCoords.y - worldCenterZ);
									
									if (manhattanDstDelta > max_manhattanDstDelta)
									{
										max_manhattanDstDelta 	= manhattanDstDelta;
										toRecycle 				= poolItem;
									}
								}
							}
						}
						
						if (toRecycle != null)
						{
							// The recycled instance stays chosen, so poolChoosenCount does not
							// change.
							Internal_RecycleProcedure(prototypeId, toRecycle);
						}
						// Set whenever the pool was full, even when no instance was far enough and
						// null is returned.
						tryiedToRecycle = true;
						
						return toRecycle;
					}
				}
			}
		}
		
		return null;
	}

	private void Internal_RecycleProcedure(int prototypeId, FPoolableBehaviour instance)
	{
		instance.Internal_OnPoolRecycle();
	}

	#endregion

	// /////////////////////////////////////////////////////////////////////////////////////
	
	#region Instantiate wrapper

	public static FPoolableBehaviour InstantiateObject(int prototypeId, Vector3 position, Quaternion rotation, Transform parent=null)
	{ 
		return hasManager ? m_sharedManager.instantiateObject(prototypeId, position, rotation, parent) : null;
	}
	private FPoolableBehaviour instantiateObject(int prototypeId, Vector3 position, Quaternion rotation, Transform parent)
	{
		// The instance is chosen first and then enabled; only whether parent is non-null reaches
		// PoolEnable, with null as the last argument.
		var instance = getInstance(prototypeId);
		if (instance != null)
		{
			instance.PoolEnable(position, rotation, parent!=null, null);
		}
		return instance;
	}
	#endregion

	// //////////////////////////////////////////////////////////////////////////
	// ALL destructor calls should first lead to this state
	private void Deref()
	{
		int i = 0;
		int j = 0;
		if (instances != null)
		{
			i = 0;
			for (; i < instances.Length; i++)
			{
				if (instances[i] != null)
				{
					j = 0;
					for (; j < instances[i].Length; j++)
					{
						if (instances[i][j] != null)
						{
							// Only references are cleared; the GameObjects they pointed to are
							// left as they are.
							instances[i][j] = null;
						}
					}
					instances[i] = null;
				}
			}
			instances = null;
		}

		if (prototypes != null)
		{
			i = 0;
			for (; i < prototypes.Length; i++)
			{
				prototypes[i] = null;
			}
			prototypes = null;
		}

		// poolFlags and poolChoosenCount keep their arrays; only instances, prototypes and p2i
		// become null.
		p2i = null;

		// Clearing the registration lets a later Awake register a new manager.
		if (m_sharedManager == this) m_sharedManager = null;
	}
}
