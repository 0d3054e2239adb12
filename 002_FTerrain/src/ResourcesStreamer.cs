using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class ResourcesStreamer : MonoBehaviour
{
	public const string AssetsLibraryName = "AssetsLibrary";
	public const string DotBundleExt = ".unity3d";
	
	static		ResourcesStreamer					m_sharedStreamer	= null;
	
	Dictionary<string, AssetRef>					AssetsCache;

	[Serializable]
	public struct Config
	{
		public bool InterleaveLoadAndUnload; // asset loading and unloading in the same frame alternatively
		public float LoadCycleDelay;
		public float UnloadCycleDelay;
		public int MaxConcurrentLoadingAssets; // 10
		public int MaxWWWRequestsPerCycle; // 10
		public int MaxBundleLoadsPerCycle; // 10
		public int MaxMainAssetLoadsPerCycle; // 10
		public int MaxBigAssetUnloadPerCycle; // 1
		public int MaxMediumAssetUnloadPerCycle; // 2
		public int MaxSmallAssetUnloadPerCycle; // 5
		public int UnloadQueueCapacity; // 128 (initial capacity)
		public int LoadQueueCapacity; // 128
		public float AssetUnloadTtl; // 0.5 seconds is the minimum time that an asset is allowed to live.
		public ThreadPriority backgroundLoadingPriority;
		public bool PurgeAssetsCache;
		public bool LoadBundlesInEditor;
		
		public static Config Default()
		{
			return new Config { MaxConcurrentLoadingAssets = 10, MaxWWWRequestsPerCycle = 10, MaxBundleLoadsPerCycle = 10, MaxMainAssetLoadsPerCycle = 10, MaxBigAssetUnloadPerCycle = 1, MaxMediumAssetUnloadPerCycle = 2, MaxSmallAssetUnloadPerCycle = 5, UnloadQueueCapacity = 128, LoadQueueCapacity = 128, AssetUnloadTtl = 0.5f, PurgeAssetsCache = true };
		}
	}

	public Config config = Config.Default();

    public class BundleUnloadInfo
    {
        public AssetBundle Bundle = null;
        public int Ttl = 0;

        public BundleUnloadInfo() { }
        public BundleUnloadInfo(AssetBundle bundle, int ttl) : this() { Bundle = bundle; Ttl = ttl; }
    }


	public bool debugoptDisableLoading = false;
	public bool debugoptDisableUnloading = false;
	public bool debugoptDisableTexturesLoading = false;
	public bool debugoptDisableMeshesLoading = false;

	bool loadInterleave = true;
	public int AssetsInLoadQueue = 0;
	public int AssetsLoading = 0;
	public int CurrentlyLoadedResources = 0;
	public int TotalLoadedResources = 0;
	public int AssetsInUnloadQueues = 0;
	public int TotalReclaimedAssets = 0;
	public int TotalAssetsDumpedWhileLoading = 0;
	public int TotalEarlyDumpedAssets = 0;
	
	Queue<AssetRef>			UnloadQueueBig;
	Queue<AssetRef>			UnloadQueueMedium;
	Queue<AssetRef>			UnloadQueueSmall;
	Queue<AssetRef>			LoadQueue;
	
	AssetRef[]				LoadBatch = null;
	int						LoadBatchCount = 0;
	
	ulong FrameCount = 0;
	ulong LoadCycleCount = 0;
	ulong UnloadCycleCount = 0;
	float nextLoadCycleTime = 0.0f;
	float nextUnloadCycleTime = 0.0f;
	
	static string m_StreamingAssetsPath = null;

	System.Action				onWillLoadSceneDelegate = null;
	
	public static ResourcesStreamer sharedStreamer
	{
		get
		{
			if (!m_sharedStreamer && !bAppQuit)
			{
				m_sharedStreamer = GameObject.FindObjectOfType<ResourcesStreamer>();
				if (!m_sharedStreamer)
				{
					Debug.LogError("Streaming: sharedStreamer had to be created on-the-fly. Please, report.");

					GameObject sharedStreamerGameObj = new GameObject("_StreamingSystem(On-The-Fly)", typeof(ResourcesStreamer), typeof(HighlanderGameObject));

					if (!m_sharedStreamer) // if not already invoked by AddComponent
					{
						ResourcesStreamer streamer = sharedStreamerGameObj.GetComponent<ResourcesStreamer>();
						streamer.Awake();

						Debug.LogWarning("Streaming: had to wake up ResourcesSteamer manually.");

						if (!m_sharedStreamer){
							throw new NullReferenceException("[BUG] Streaming: something went terribly wrong with the singleton!");
						}
					}
				}
			}

			return m_sharedStreamer;
		}
	}

    public Dictionary<string, AssetRef> GetAssetsCache() {
        return AssetsCache;
    }

	public static string StreamingAssetsPath {
		get {
			if (m_StreamingAssetsPath == null){
				m_StreamingAssetsPath = Application.streamingAssetsPath;
				m_StreamingAssetsPath = m_StreamingAssetsPath.Replace("/main.", "/patch."); // Fix patching URL
			}

			return m_StreamingAssetsPath;
		}
		
		set {
			m_StreamingAssetsPath = value;
		}
	}

	public static string BundleURL(string bundleFileName)
	{					
		string url = BundlePath(bundleFileName);
		if (url.IndexOf(':') < 0)
			url = string.Format("file:///{0}", url);
		
		return url;
	}
	
	public static string BundlePath(string bundleFileName)
	{
		return string.Format("{0}/{1}{2}", StreamingAssetsPath, bundleFileName, DotBundleExt);
	}

    public static void UnloadBundleCustom(ref AssetBundle bundleRef, bool unloadAllAssets)
    {
        AssetBundle bundle = bundleRef; bundleRef = null;

        if (bundle){
            bundle.Unload(unloadAllAssets);
            Resources.UnloadAsset(bundle);
            bundle = null;
        }
    }

    public static void Load<TAssetType>(string ID, ref AssetRequest assetRequest)
        where TAssetType : UnityEngine.Object
    {
        if (!assetRequest.IsNull) {
            Debug.LogError("Streaming: cannot override an assetRequest that is already filled.");
            return;
        }

        if (String.IsNullOrEmpty(ID)) {
            return;
        }

        if (bAppQuit) {
            return;
        }

        AssetRef asset = AssetRef.CachedOrNew(ID);
        asset.Retain();

        assetRequest = new AssetRequest(asset);
    }

    public static bool UnloadAsset(ref AssetRequest assetRequest)
    {
        if (!assetRequest.IsNull && !bAppQuit) {

            AssetRef assetRef = assetRequest.assetRef;
            assetRequest = new AssetRequest(null);
            assetRef.Release();

            return assetRef.Forgotten;
        }

        return false;
    }

    public struct AssetRequest
    {
        internal AssetRef assetRef;

        internal AssetRequest(AssetRef asset)
        {
            assetRef = asset;
        }

        public bool IsLoading
        {
            get { return assetRef != null ? assetRef.IsLoading : false; }
        }

        public UnityEngine.Object LoadedAsset
        {
            get { return assetRef != null ? assetRef.LoadedAsset : null; }
        }

        internal string CacheID
        {
            get { return assetRef != null ? assetRef.CacheID : null; }
        }

        public bool IsNull
        {
            get { return assetRef == null; }
        }
    }


	public sealed class AssetRef
	{
		internal const int kLoadStateUnloaded = 0;
		internal const int kLoadStateUnused1 = 1;
		internal const int kLoadStateWaitBundleLoad = 2;
		internal const int kLoadStateIntegrateMainAsset = 3;
		internal const int kLoadStateLoaded = 4;
		
		AssetBundle Bundle = null;
		public UnityEngine.Object LoadedAsset = null;
		
		internal		float						Ttl = 0.0f;
		internal		bool						pendingUnloadQueueRemap = false;
		internal		bool						inUnloadQueue = false;
		
		int					retainCount = 0;
		string				cacheId = null;
		internal 	bool				m_IsLoading = false;
		bool				m_IsLoaded = false;
		int					m_OwnerLevel = -1;

		string				m_cachedBundlePath = null;
		string				m_cachedBundleUrl = null;
		
		internal int m_LoadState;
		float debugStartLoadTimeForLevel2;
		WWW m_www;
		
		
		internal AssetRef()
		{
			LoadedAsset = null;
			pendingUnloadQueueRemap = false;
			inUnloadQueue = false;
			retainCount = 0;
			cacheId = null;
			m_cachedBundlePath = null;
			m_cachedBundleUrl = null;
			m_IsLoading = false;
			m_IsLoaded = false;
			m_OwnerLevel = -1;
		}
		
		internal AssetRef(string id) : this()
		{
			this.Cache(id);
		}
		
		public bool IsLoading
		{
			get {
				return m_IsLoading;
			}
		}
		
		public bool IsLoaded
		{
			get {
				return m_IsLoaded;
			}
		}
		
		public bool HasAsset
		{
			get { 
				return m_IsLoaded && LoadedAsset != null;
			}
		}
		
		public bool Forgotten {
			get {
				return retainCount < 1;
			}
		}
		
		public int RetainCount {
			get {
				return retainCount;
			}
		}
		
		public bool IsCached {
			get {
				return cacheId != null;
			}
		}
		
		public string CacheID {
			get {
				return cacheId;
			}
		}
		
		public bool CanLoad
		{
			get {
				return !string.IsNullOrEmpty(cacheId);
			}
		}
		
		public int OwnerLevel {
			get {
				return m_OwnerLevel;
			}
		}
		
		public bool BelongsToLoadedLevel {
			get {
				return m_OwnerLevel == Application.loadedLevel;
			}
		}
		
		private string cachedBundlePath {
			get {
				if (m_cachedBundlePath == null){
					m_cachedBundlePath = BundlePath(cacheId);
				}
				
				return m_cachedBundlePath;
			}
		}
		
		private string cachedBundleUrl {
			get {
				if (m_cachedBundleUrl == null){
					m_cachedBundleUrl = BundleURL(cacheId);
				}
				
				return m_cachedBundleUrl;
			}
		}
		
		internal void Retain()
		{
			++retainCount;

			if (retainCount == 1){
				if (CanLoad && !IsLoaded && !IsLoading){
					m_IsLoading = true;
					
					sharedStreamer.LoadQueue.Enqueue(this);
					sharedStreamer.AssetsInLoadQueue++;
				}
			}
		}
		
		internal void Release()
		{
			if (!Forgotten){
				--retainCount;
				
				if (Forgotten){

					if (IsLoading || IsLoaded){
						if (IsLoading && (m_LoadState == kLoadStateUnloaded)){
							// asset has not even been requested yet
							sharedStreamer.TotalEarlyDumpedAssets++;
						} else if (!inUnloadQueue) {
							Ttl = Time.unscaledTime + sharedStreamer.config.AssetUnloadTtl;
							InsertInUnloadQueue(GetUnloadQueue());
						}
					}
				}
				
			} else {
				Debug.LogWarning(string.Format("Streaming: Asset has been over-released!\n{0}", StackTraceUtility.ExtractStackTrace()));
			}
		}
		
		internal void InsertInUnloadQueue(Queue<AssetRef> unloadQueue)
		{
			if (!inUnloadQueue){
				inUnloadQueue = true;
				this.pendingUnloadQueueRemap = !HasAsset;
				
				unloadQueue.Enqueue(this);
				sharedStreamer.AssetsInUnloadQueues++;

				if (IsLoading)
					sharedStreamer.TotalAssetsDumpedWhileLoading++;
				
			} else if (!IsLoading) {
				Debug.LogError("Streaming: Asset is already in an unload queue!");
			}
		}
		
		internal void RemovedFromUnloadQueue()
		{
			inUnloadQueue = false;
			sharedStreamer.AssetsInUnloadQueues--;
		}
		
		internal void Cache(string id)
		{
			if (!IsCached){
				cacheId = id;
				m_cachedBundlePath = null;
				m_cachedBundleUrl = null;
				m_OwnerLevel = Application.loadedLevel;
				sharedStreamer.AssetsCache[cacheId] = this;
			} else {
				Debug.LogError("Streaming: Trying to cache already cached asset.");
			}
		}
		
		internal bool Purge()
		{
			bool purged = false;
			
			if (IsCached){
				if (!IsLoaded && !IsLoading && !HasAsset){
					if (Forgotten){
						
						sharedStreamer.AssetsCache.Remove(cacheId);
						cacheId = null;
						m_cachedBundlePath = null;
						m_cachedBundleUrl = null;
						
						purged = true;
					} else {
						Debug.LogError(string.Format("Streaming: Asset cannot be purged at this time. retainCount: {0}\n{1}", RetainCount, StackTraceUtility.ExtractStackTrace()));
					}
				} else {
					Debug.LogError(string.Format("Streaming: Trying to purge a valid asset. cached: {0} retainCount: {1} isLoaded: {2} isLoading: {3} HasAsset: {4}\n{5}",
					                             IsCached, RetainCount, IsLoaded, IsLoading, HasAsset, StackTraceUtility.ExtractStackTrace()));
				}
			} else {
				Debug.LogError("Streaming: AssetRef:Purge() -> !IsCached");
			}
			
			return purged;
		}
		
		internal static AssetRef CachedOrNull(string id)
		{
			AssetRef value = null;
			
			if (!String.IsNullOrEmpty(id)){
				sharedStreamer.AssetsCache.TryGetValue(id, out value);
			}
			
			return value;
		}
		
		internal static AssetRef CachedOrNew(string id)
		{
			AssetRef value = null;
			
			if (!String.IsNullOrEmpty(id)){
				sharedStreamer.AssetsCache.TryGetValue(id, out value);
				
				if (value == null){
					value = new AssetRef(id);
				}
			}
			
			return value;
		}
		
		internal void UpdateLoading()
		{
			ResourcesStreamer ShStreamer = sharedStreamer;
			
			switch (m_LoadState)
			{
			// 0:kLoadStateUnloaded
			case kLoadStateUnloaded:
				if (LoadedAsset){
					throw new InvalidOperationException("ResourcesStreamer:AssetRef.LoadAsync() IsLoaded == false && LoadedResource != null - This MUST NOT happen");
				}
				
				LoadedAsset = null; // make sure it is null.
				
				if (Bundle == null){
					++ShStreamer.AssetsLoading;
					
					debugStartLoadTimeForLevel2 = Time.unscaledTime;
					m_LoadState = kLoadStateWaitBundleLoad;
					
					GetWWW(ShStreamer.config.backgroundLoadingPriority); // starts WWW
					
					if (!YieldableTaskManager.AddTask(0, m_www, null, "WWW Load")) {
						Debug.LogError("Streaming: could not add task to task manager. " + cacheId);
						ShStreamer.StartCoroutine(LoadWWW());
					}
				
				} else {
					m_LoadState = kLoadStateIntegrateMainAsset;
				}

				break;

			///////////

			case kLoadStateUnused1: // nothing
				break;
				
			// 2:kLoadStateWaitBundleLoad
			case kLoadStateWaitBundleLoad:
				
				if (m_www != null)
				{
					if (!m_www.isDone){
						if (Time.unscaledTime - debugStartLoadTimeForLevel2 < 20.0f) {
							break;
						} else {
							#if UNITY_EDITOR					
							if (Application.isPlaying)
							#endif
								Debug.LogWarning("Streaming: resource loading is taking way too much time. Aborting.");
						}
					}
					
					WWW tmpWWW = m_www;
					m_www = null;
					
					if (tmpWWW.error == null && tmpWWW.isDone) 
					{
						AssetBundle assetBundle = tmpWWW.assetBundle;
						tmpWWW.Dispose();
						
						if (assetBundle) 
						{
							Bundle = assetBundle;
						} else {
							Debug.LogError("Streaming: could not www.assetBundle.");
						}
					} else {
						Bundle = null;
						Debug.LogError("WWW error: " + tmpWWW.error + " isDone: " + tmpWWW.isDone + " url: " + tmpWWW.url);
						tmpWWW.Dispose();
					}
					
					tmpWWW = null;
				}

				m_LoadState = kLoadStateIntegrateMainAsset; // continue as normal
				break;

			///////////

			// 3:kLoadStateIntegrateMainAsset
			case kLoadStateIntegrateMainAsset:
				
				UnityEngine.Object mainObject = null;

				if (Bundle)
				{					
					mainObject = Bundle.mainAsset;
					
					if (FResource.m_ResourceRequestCount > 0 && !LodGrid.fastLoading)
					{
						if (Debug.isDebugBuild)
							Debug.Log("Streaming: bundle cannot be unloaded(false) now because FResources is loading.");
					} else {
						AssetBundle tmpBundle = Bundle; Bundle = null;
						ResourcesStreamer.UnloadBundleCustom(ref tmpBundle, false);
					}
				}

				if (mainObject){
					LoadedAsset = mainObject;
				}
				
				m_IsLoading = false;
				m_IsLoaded = true;

				// :::::::::::::::::::::::::::::::::::::::::
				// Estrazione avvenuta con successo        
				// L'asset principale del bundle è caricato
				// :::::::::::::::::::::::::::::::::::::::::

				m_LoadState = kLoadStateLoaded; // Task ended successfully
				
				// Update stats of sharedStreamer class
				++ShStreamer.CurrentlyLoadedResources;
				--ShStreamer.AssetsLoading;
				++ShStreamer.TotalLoadedResources;
				
				break;
				
			// 4:kLoadStateLoaded
			case kLoadStateLoaded:
				break;
				
			// invalid state!		
			default:
				throw new InvalidOperationException("Streaming: invalid m_LoadState "+m_LoadState);
		
			}
		
		}
		
		// ========== WWW MANAGEMENT =================
		private WWW GetWWW(ThreadPriority loadingPriority)
		{
			ThreadPriority applicationLoadingPriority = Application.backgroundLoadingPriority;
			
			if (applicationLoadingPriority != loadingPriority){
				Application.backgroundLoadingPriority = loadingPriority;
			}
			
			if (m_www != null){
				Debug.LogError("--------- Streaming [LEAK] WWW class leaked!");
				m_www.Dispose();
				m_www = null;
			}
			
			m_www = new WWW(cachedBundleUrl);
			
			m_www.threadPriority = loadingPriority;
					
			return m_www;
		}
		
		private IEnumerator LoadWWW()
		{								
			yield return m_www;
		}
		
		
		
		internal bool Unload()
		{
			bool unloaded = false;
			
			if (this.Forgotten){
				unloaded = Internal_Unload();
			}
			
			return unloaded;
		}
		
		internal void ForceRelease()
		{
			retainCount = 1;
			Release();
		}
		
		private bool Internal_Unload()
		{
			if (!Forgotten){
				Debug.LogError(string.Format("Streaming: Trying to unload an asset that is not forgotten '{0}'", cacheId));
				return false;
			}

			if (IsLoaded){
				
				if (Bundle) {

					if (FResource.m_ResourceRequestCount > 0) {
						if ((Time.unscaledTime - this.Ttl) > 2) {
							if (Debug.isDebugBuild)
								Debug.LogError("Streaming: AOOO ma quanto ce mette FResource?? Io scarico comunque!");
						} else {
							return false;	
						}
					}

					AssetBundle tmpBundle = Bundle; Bundle = null;
					ResourcesStreamer.UnloadBundleCustom(ref tmpBundle, true);
				}

				if (HasAsset) {
					UnityEngine.Object tmpObj = LoadedAsset;
					LoadedAsset = null; // Dereference the asset from here.
										
					Resources.UnloadAsset(tmpObj);
				}

				m_LoadState = kLoadStateUnloaded;
				m_IsLoaded = false;
				
				// Update stats of sharedStreamer class
				--ResourcesStreamer.sharedStreamer.CurrentlyLoadedResources;

			} else if (IsLoading) {
				Debug.LogError(string.Format("Streaming: trying to unload an asset that isLoading! {0}\n{1}", cacheId, StackTraceUtility.ExtractStackTrace()));
				return false;
			}
			 
			return true;
		}
		
		internal void ForceUnload()
		{
			retainCount = 0;

			if (m_www != null){
				m_www.Dispose();
				m_www = null;
			}
			
			if (Bundle) {
				AssetBundle tmpBundle = Bundle; Bundle = null;
				ResourcesStreamer.UnloadBundleCustom(ref tmpBundle, true);
			}

			if (HasAsset){
				UnityEngine.Object tmpObj = LoadedAsset;
				LoadedAsset = null;

				Resources.UnloadAsset(tmpObj);
			}
			
			m_LoadState = kLoadStateUnloaded;
			m_IsLoading = false;
			
			if (m_IsLoaded){
				m_IsLoaded = false;
				--ResourcesStreamer.sharedStreamer.CurrentlyLoadedResources;
			}
		}
		
		internal Queue<AssetRef> GetUnloadQueue()
		{
			if (HasAsset == false) {
				
				if (IsLoading)
					return sharedStreamer.UnloadQueueBig;
				else
					return sharedStreamer.UnloadQueueSmall;

			} else {

				int size = 0;
				
				if (LoadedAsset is Texture) {
					Texture tex = (Texture)LoadedAsset;
					size = tex.width;
					
					if (tex is Cubemap) {
						size *= 6; // sides
					}
					
					if (size >= 512)
						return sharedStreamer.UnloadQueueBig;
					else if (size >= 256)
						return sharedStreamer.UnloadQueueMedium;
					else
						return sharedStreamer.UnloadQueueSmall;
					
				} else if (LoadedAsset is Mesh) {
					Mesh mesh = (Mesh)LoadedAsset;
					size = mesh.vertexCount;
					
					if (size >= 2000)
						return sharedStreamer.UnloadQueueBig;
					else if (size >= 500)
						return sharedStreamer.UnloadQueueMedium;
					else
						return sharedStreamer.UnloadQueueSmall;

				} else if (LoadedAsset is LightProbes) {
					LightProbes probes = (LightProbes)LoadedAsset;
					size = probes.count;
					
					if (size >= 2000)
						return sharedStreamer.UnloadQueueBig;
					else if (size >= 500)
						return sharedStreamer.UnloadQueueMedium;
					else
						return sharedStreamer.UnloadQueueSmall;

				} else if (LoadedAsset is TerrainData) {
					return sharedStreamer.UnloadQueueBig;
					
				} else if (LoadedAsset is AnimationClip) {

					AnimationClip clip = (AnimationClip)LoadedAsset;
					size = (int)clip.length;
					
					if (size >= 10)
						return sharedStreamer.UnloadQueueBig;
					else if (size >= 3)
						return sharedStreamer.UnloadQueueMedium;
					else
						return sharedStreamer.UnloadQueueSmall;
					
				} else {

					return sharedStreamer.UnloadQueueMedium;

				}
			}
		}
	} // AssetRef

	static bool bAppQuit = false;

	void Awake()
	{
		bAppQuit = false;

		if (m_sharedStreamer == null)
		{
			m_sharedStreamer = this;

			AssetsCache = new Dictionary<string, AssetRef>(512);
			

			AssetsInLoadQueue = 0;
			AssetsLoading = 0;
			CurrentlyLoadedResources = 0;
			TotalLoadedResources = 0;
			AssetsInUnloadQueues = 0;
			TotalReclaimedAssets = 0;
			TotalAssetsDumpedWhileLoading = 0;
			TotalEarlyDumpedAssets = 0;
			
			UnloadQueueBig = new Queue<AssetRef>(config.UnloadQueueCapacity);
			UnloadQueueMedium = new Queue<AssetRef>(config.UnloadQueueCapacity);
			UnloadQueueSmall = new Queue<AssetRef>(config.UnloadQueueCapacity);
			LoadQueue = new Queue<AssetRef>(config.LoadQueueCapacity);
			
			LoadBatch = null;
			LoadBatchCount = 0;
			
			FrameCount = 0;

			onWillLoadSceneDelegate = new Action(this.OnWillLoadScene);

			MainController.onWillLoadScene -= onWillLoadSceneDelegate;
			MainController.onWillLoadScene += onWillLoadSceneDelegate;
			
		} else {
			Debug.LogError("Streaming: there too many resources streamer in scene.", sharedStreamer.gameObject);
			GameObject.Destroy(this.gameObject);
		}
	}

	void OnDestroy()
	{
		if (m_sharedStreamer == this){
			bAppQuit = true;
			
			m_sharedStreamer = null;
			
			if (LoadQueue.Count > 0){
				LoadQueue.Clear();
				LoadQueue = null;
			}
			
			if (UnloadQueueSmall.Count > 0){
				UnloadQueueSmall.Clear();
				UnloadQueueSmall = null;
			}
			
			if (UnloadQueueMedium.Count > 0){
				UnloadQueueMedium.Clear();
				UnloadQueueMedium = null;
			}
			
			if (UnloadQueueBig.Count > 0){
				UnloadQueueBig.Clear();
				UnloadQueueBig = null;
			}
			
			if (AssetsCache.Count > 0){
				AssetsCache.Clear();
				AssetsCache = null;
			}

			MainController.onWillLoadScene -= onWillLoadSceneDelegate;
			onWillLoadSceneDelegate = null;
		}
	}

	void OnApplicationQuit()
	{
		bAppQuit = true;
	}



	void OnWillLoadScene()
	{
		UnloadAllAssetsIgnoringManagedReferences();
	}

	public int UnloadAllAssetsIgnoringManagedReferences()
	{
		Debug.Log("Streaming: UnloadAllAssetsIgnoringManagedReferences()");
		int unloaded = 0;

		Dictionary<string, AssetRef>.ValueCollection assetsValueCollection = AssetsCache.Values;
    
		if (assetsValueCollection.Count > 0)
		{

			GC.Collect(0);

			AssetRef[] assets = new AssetRef[assetsValueCollection.Count];
			assetsValueCollection.CopyTo(assets, 0);

			foreach (ResourcesStreamer.AssetRef asset in assets)
			{
				
				if (asset.IsLoaded || asset.IsLoading)
				{
					if (Debug.isDebugBuild)
						Debug.Log(string.Format("Streaming: Unloading asset now {0} retainCount: {1}", asset.LoadedAsset, asset.RetainCount));

					asset.ForceUnload();
					++unloaded;
				}
			}

			assets = null;

			GC.Collect(0);
		}
		
		return unloaded;
	}


	void OnLevelWasLoaded(int level)
	{
		FrameCount = 0;
		LoadCycleCount = 0;
		UnloadCycleCount = 0;
		
		List<AssetRef> toBePurged = null;
		int AssetsNotForgotten = 0;
		

		if (AssetsCache == null) {
			return;
		}



		foreach(KeyValuePair<string, AssetRef> pair in AssetsCache)
		{
			AssetRef refAsset = pair.Value;

			if (!refAsset.BelongsToLoadedLevel && !refAsset.IsLoading && !refAsset.Forgotten && refAsset.IsLoaded) {
				AssetsNotForgotten++;
				refAsset.ForceRelease();
			}

			if (config.PurgeAssetsCache && !refAsset.BelongsToLoadedLevel && !refAsset.IsLoading && !refAsset.IsLoaded && refAsset.Forgotten)
			{
				if (toBePurged == null)
					toBePurged = new List<AssetRef>(AssetsCache.Count);
				
				toBePurged.Add(refAsset);
			}

		}

		if (Debug.isDebugBuild && AssetsNotForgotten > 0) {
			Debug.Log(string.Format("Streaming: Some assets where not forgotten: {0}\n", AssetsNotForgotten));
		}

		if (toBePurged != null){
			int toBePurgedCount = toBePurged.Count;
			int successfullyPurgedCount = 0; // may be maintained for debugging purpose
			
			if (toBePurgedCount > 0){
				for (int x = 0; x < toBePurgedCount; ++x){
					AssetRef refAsset = toBePurged[x];
					if (refAsset.Purge()) {
						++successfullyPurgedCount;
					}
				}
				
				if (toBePurgedCount != successfullyPurgedCount) {
					if (Debug.isDebugBuild)
						Debug.Log(string.Format("Streaming: tried to purge {0} asset(s) from cache. Actually purged: {1}", toBePurgedCount, successfullyPurgedCount));
				}
				
				m_sharedStreamer = null;
				Resources.UnloadUnusedAssets();
			}
		}
	}

	void Update()
	{
		++FrameCount;
		
		if (config.InterleaveLoadAndUnload)
		{
			if (loadInterleave)
			{
				if (ProcessLoadingWithCycles() <= 0){
					ProcessUnloadingWithCycles();
				}
				
			} else {
				if (ProcessUnloadingWithCycles() <= 0){
					ProcessLoadingWithCycles();
				}
			}
			
			loadInterleave = !loadInterleave;
			
		} else {
			
			ProcessLoadingWithCycles();
			ProcessUnloadingWithCycles();
		}
	}
	
	int ProcessLoadingWithCycles()
	{
		int processed = 0;
		
		float cycleTime = config.LoadCycleDelay;
		float timeNow = Time.unscaledTime;
		
		if (timeNow >= nextLoadCycleTime){
			nextLoadCycleTime = timeNow + cycleTime;
			processed = ProcessLoading();
		}
		
		return processed;
	}
	
	long ProcessUnloadingWithCycles()
	{
		float cycleTime = config.UnloadCycleDelay;
		float timeNow = Time.unscaledTime;
		long processed = 0;
		
		if (timeNow >= nextUnloadCycleTime){
			nextUnloadCycleTime = timeNow + cycleTime;
			processed = ProcessUnloading();
		}
		
		return processed;
	}
	
	int ProcessLoading()
	{
		++LoadCycleCount;
		
		int codaTermineLavoro = 0;
		
		if (LoadQueue != null && LoadQueue.Count > 0)
		{
			int loadBatchLength = config.MaxConcurrentLoadingAssets;

			//
			// Initialize the batch
			// 
			
			if (LoadBatch == null){
				LoadBatch = new AssetRef[loadBatchLength];
			}
			
			if (LoadBatchCount < 0){
				LoadBatchCount = 0;
			}
			
			if (LoadBatchCount == 0 && LoadBatch.Length != loadBatchLength){
				LoadBatch = new AssetRef[loadBatchLength];
			}
			
			loadBatchLength = LoadBatch.Length;
			
			//
			// Integrate in LoadBatch some pending asset
			//
			
			if (LoadBatchCount < loadBatchLength)
			{
				int insertionIndex = CompressLoadBatch(LoadBatch, loadBatchLength);
				int i = insertionIndex;
				
				while(LoadBatchCount < loadBatchLength)
				{
					if (LoadQueue.Count > 0)
					{
						if (LoadBatch[i] == null){
							AssetRef asset = LoadQueue.Dequeue(); sharedStreamer.AssetsInLoadQueue--;
							
							if (asset != null && asset.IsLoading)
							{
								LoadBatch[i] = asset; ++i; ++LoadBatchCount;
							}
						} else {
							++i;
						}
						
					} else {
						break;
					}
				}
			}
		}
		
		//
		// Process LoadBatch
		//
		
		if (LoadBatch != null && LoadBatchCount > 0)
		{
			codaTermineLavoro += ProcessLoadBatch(LoadBatch);
			LoadBatchCount -= codaTermineLavoro;

			if (LoadBatchCount < 0){
				if (UnityEngine.Debug.isDebugBuild) {
					UnityEngine.Debug.LogError("[ERROR] Streaming: LoadBatchCount < 0");
				}
				LoadBatchCount = 0;
			}
		}
		
		return codaTermineLavoro;
	}
	
	private static int CompressLoadBatch(AssetRef[] loadBatch, int len)
	{
		int index = 0;
		
		for(int i = 0; i < len; ++i)
		{
			if (loadBatch[i] != null){
				loadBatch[index++] = loadBatch[i];
			}
		}
		
		int ret = index;
		
		while(index < len){
			loadBatch[index++] = null;
		}
		
		return ret;
	}
	
	
	int ProcessLoadBatch(AssetRef[] loadBatch)
	{
		/////////////////// LOAD BATCH
		AssetRef asset;
		
		int batchLength = loadBatch.Length;
		int loaded = 0;
		int state;
		
		int MaxLoadingLeft = config.MaxWWWRequestsPerCycle;
		int MaxBundleUnpackingLeft = config.MaxBundleLoadsPerCycle;
		int MaxMainAssetLoadingLeft = config.MaxMainAssetLoadsPerCycle;
		
		for (int x = 0; x < batchLength; ++x)
		{	
			asset = loadBatch[x];
			if (asset == null) continue;

			state = asset.m_LoadState;
	
			if (asset.inUnloadQueue || !asset.IsLoading || asset.Forgotten){
				// asset has been requested but it was not.
				if (state == AssetRef.kLoadStateUnloaded){
					
					if (asset.IsLoading)
						asset.m_IsLoading = false;

					loadBatch[x] = null; ++loaded;
					continue;
				}
			}

			switch (state)
			{
			case AssetRef.kLoadStateUnloaded: // request
				if (MaxLoadingLeft > 0) {
					asset.UpdateLoading();
					if (asset.m_LoadState != state) --MaxLoadingLeft;
				}
				break;
			case AssetRef.kLoadStateWaitBundleLoad:  // www
				if (MaxBundleUnpackingLeft > 0) {
					asset.UpdateLoading();
					if (asset.m_LoadState != state) --MaxBundleUnpackingLeft;
				}
				break;
			case AssetRef.kLoadStateIntegrateMainAsset:	
				if (MaxMainAssetLoadingLeft > 0) {
					asset.UpdateLoading();
					if (asset.m_LoadState != state) --MaxMainAssetLoadingLeft;
				}
				break;
			default:
				asset.UpdateLoading();
				break;
			}
			
			if (asset.IsLoaded || !asset.IsLoading){
				// Processing finished
				loadBatch[x] = null; ++loaded;
			}
		}

		return loaded;
	}
	
	long ProcessUnloading()
	{
		++UnloadCycleCount;
		
		long processed = 0;
		
		processed += ProcessUnloadQueue(UnloadQueueBig, config.MaxBigAssetUnloadPerCycle, 0);
		processed += ProcessUnloadQueue(UnloadQueueMedium, config.MaxMediumAssetUnloadPerCycle, 1);
		processed += ProcessUnloadQueue(UnloadQueueSmall, config.MaxSmallAssetUnloadPerCycle, 2);
		
		return processed;
	}
	
	long ProcessUnloadQueue(Queue<AssetRef> unloadQueue, int maxAssetUnloadPerFrame, int queueId)
	{
		if (unloadQueue == null)
			return 0;

		long processed = 0;
		
		if (unloadQueue.Count > 0){
			
			AssetRef refAsset = null;
			int unloadCount = Mathf.Min(maxAssetUnloadPerFrame, unloadQueue.Count);
			
			for (int i = 0; i < unloadCount; ++i)
			{
				
				refAsset = unloadQueue.Dequeue();
				refAsset.RemovedFromUnloadQueue();
				
				if (refAsset.IsLoading && refAsset.Forgotten) {
					
					refAsset.InsertInUnloadQueue(unloadQueue);
					continue;

				} else if (!refAsset.Forgotten) {
					++TotalReclaimedAssets;
					
					--i;
					unloadCount = Mathf.Min(maxAssetUnloadPerFrame, unloadQueue.Count);
					continue;
				
				} else if (!refAsset.IsLoaded) {
					--i;
					unloadCount = Mathf.Min(maxAssetUnloadPerFrame, unloadQueue.Count);
					continue;
				}
				
				if (refAsset.pendingUnloadQueueRemap && refAsset.HasAsset)
				{ // verify if this is the correct queue due to the late integrate asset bundle main asset.
					
					refAsset.pendingUnloadQueueRemap = false;
					
					Queue<AssetRef> rQ = (Queue<AssetRef>)(refAsset.GetUnloadQueue());
					
					if (rQ != unloadQueue)
					{
						refAsset.InsertInUnloadQueue(rQ);
						
						--i;
						unloadCount = Mathf.Min(maxAssetUnloadPerFrame, unloadQueue.Count);
						continue;
					}
				}
				
				if (Time.unscaledTime < refAsset.Ttl || !refAsset.Unload()) {
					refAsset.InsertInUnloadQueue(unloadQueue);
				} else {
					++processed;
				}
			}
		}
		
		return processed;
	}
}
