/*
 * Samples memory use from Update. When findObjects is set, it scans loaded objects of the type
 * that getObjectType picks and wraps each one in a ProfiledObject to size it. It then sums and
 * optionally sorts them into profiledObjects and tracks count and size changes between scans. When
 * findObjects is off, the previous list is filtered by name instead. On every frame it also
 * samples the profiler heap (when enabled) and the managed heap into AnimationCurves. Several
 * booleans are one-shot commands that Update clears after acting, and the last* fields carry the
 * previous sample so that deltas compare consecutive readings.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.IO;

public class EditorMemoryProfiler : MonoBehaviour
{
	/// <summary>
	/// When set, Start marks this GameObject with DontDestroyOnLoad so that profiling continues
	/// across scene loads.
	/// </summary>
	public bool persistent = false;
	
	/// <summary>
	/// Used only while findObjects is off: each profiled entry whose object name fails this
	/// case-insensitive pattern is set to null in profiledObjects, and the default pattern matches
	/// every name.
	/// </summary>
	public string objectRegExpSearch = ".*";
	/// <summary>
	/// With a non-null trackedObject, getObjectType searches for the tracked object's own type
	/// instead of using objectType.
	/// </summary>
	public bool trackObject = false;
	public UnityEngine.Object trackedObject = null;
	/// <summary>
	/// The match is by name, so any found object that shares the tracked object's name also turns
	/// findObjects off and pauses the editor through Debug.Break.
	/// </summary>
	public bool breakOnFindTracked = false;
	
	/// <summary>
	/// getObjectType maps each value to a Unity type; meshFilters and meshFilter both map to
	/// MeshFilter, and unityEngineObject falls through to UnityEngine.Object.
	/// </summary>
	public enum objectTypes
	{
		unityEngineObject,
		gameObjects,
		components,
		monoBehaviours,
        CCText,
		textures,
		meshes,
		meshFilters,
		materials,
		shaders,
		audioClips,
		colliders,
		rigidBodies,
		fixedJoint,
		camera,
		font,
		joint,
		lensFlare,
		light,
		meshRenderer,
		meshFilter,
		projector,
		renderer,
		textMesh,
		transform
	}
	
	public objectTypes objectType;
	
	public bool sortBySize = false;	
	public bool queryResources = false;
	public bool includeAssets = false;
	public bool findObjects = false;
	public bool gCCollect = false;
	public bool waitForPendingFinalizers = false;
	public bool unloadUnusedAssets = false;
	/// <summary>
	/// One-shot flags: the next scan unloads or destroys every found object except this component
	/// and its GameObject, then clears the flag; destroy takes precedence when both are set.
	/// </summary>
	public bool unloadFoundAssets = false;
	public bool destroyFoundObjects = false;
	public int objectsToProfile = 0;
	
	private int lastTotalObjectCount = 0;
	public int totalObjectCount = 0;
	public AnimationCurve totalObjectCountCurve = null;
	private float totalObjectCountCurveTime = 0;
	
	public int totalSize = 0;
	public AnimationCurve totalSizeCurve = null;
	private float totalSizeCurveTime = 0;
	public double totalSizeKB = 0f;
	public double totalSizeMB = 0f;
	
	/// <summary>
	/// While set, each scan compares its count and size with the previous scan; while cleared, each
	/// scan resets the running totals.
	/// </summary>
	public bool findLeaks = false;
	public int objectsCountDelta = 0;
	public int allocatedObjectsCount = 0;
	/// <summary>
	/// Negative deltas accumulate here, so leakedObjectsCount is the net change: counts 100, 120
	/// and 110 give 20 allocated, -10 deallocated and 10 leaked.
	/// </summary>
	public int deallocatedObjectsCount = 0;
	public int leakedObjectsCount = 0;
	private int lastObjectTotalSize = 0;
	public double objectAllocationDelta;
	public double totalObjectAllocation;
	public double totalObjectDeallocation;
	public double leakedObjectMemory;
	
	public int gcCollectionGen = 0;
	public bool countCollection = false;
	public int collectionCount;
	
	private int totalHeapSize = 0;
	public AnimationCurve totalHeapSizeCurve = null;
	private float totalHeapSizeCurveTime = 0f;
	private int lastHeapSize;
	/// <summary>
	/// While set, each heapSizeDelta is added to the growth or shrink total, and leakedHeapMemory
	/// is their sum in KB.
	/// </summary>
	public bool findHeapLeaks = false;
	public double heapSizeDelta;
	public double totalHeapAllocation;
	public double totalHeapDeallocation;
	public double leakedHeapMemory;
	public double applicationHeapSizeMB;
	private int editorHeapSizeMB;
	
	/// <summary>
	/// Works the same way as findHeapLeaks but with GC.GetTotalMemory; leakedRuntimeMemory is in MB
	/// and falls to zero while this is cleared.
	/// </summary>
	public bool findRuntimeLeaks = false;
	private long runtimeMemory;
	public AnimationCurve runtimeMemoryCurve = null;
	private float runtimeMemoryCurveTime = 0f;
	public double runtimeMemoryMB;
	private double lastRuntimeMemory;
	public double runtimeMemoryDelta;
	public double totalRuntimeAllocation;
	public double totalRuntimeDeallocation;
	public double leakedRuntimeMemory;
	/// <summary>
	/// In play mode, every frame instantiates a copy of this prefab and then destroys it to measure
	/// managed-heap growth; this takes precedence over componentToAdd.
	/// </summary>
	public GameObject gameObjectToSpawn = null;
	/// <summary>
	/// The prefab path stores the raw byte difference, while the componentToAdd path divides it by
	/// 1024.
	/// </summary>
	public int spawnedObjectSizeKB = 0;
	public string componentToAdd = string.Empty;
	
	[Serializable]
	public class ProfiledObject
	{
		public string name = null;
		public int size = 0;
		public string modulePath = null;
		public int moduleSize = 0;
		public UnityEngine.Object reference = null;
		public int GCGeneration = -1;
		public string objectType = null;
		public string baseType = null;
		public bool isByRef = false;
		public bool isClass = false;
		public bool isArray = false;
		
		/// <summary>
		/// A null or destroyed reference fails Unity's bool test and leaves every field at its
		/// default, including GCGeneration -1. The size falls back in steps: first the profiler's
		/// runtime size, then Marshal.SizeOf with any exception treated as 0. Only when both give 0
		/// are the defining assembly's path and file length stored, and size stays 0.
		/// </summary>
		public ProfiledObject(UnityEngine.Object refObj)
		{
			this.reference = refObj;
			if (this.reference)
			{
				Type refType = this.reference.GetType();
				this.objectType = refType.ToString();
				this.baseType = refType.BaseType.ToString();
				this.isByRef = refType.IsByRef;
				this.isClass = refType.IsClass;
				this.isArray = refType.IsArray;
				this.size =  (int) Profiler.GetRuntimeMemorySize(this.reference);
				if(this.size == 0)
				{
					try { this.size = Marshal.SizeOf(this.reference); } catch { this.size = 0; }
					if(this.size == 0)
					{
						this.modulePath = refType.Assembly.Location;
						if(this.modulePath != null)
						{
							this.moduleSize = (int)(new FileInfo(this.modulePath)).Length;
						}
					}
				}
				this.GCGeneration = GC.GetGeneration(this.reference);
			}
		}
	}
	
    public ProfiledObject[] profiledObjects;
    private UnityEngine.Object[] objectsFound;
    private int i;
    
	private System.Type getObjectType()
    {
		if(this.trackObject && this.trackedObject != null)
		{
			return this.trackedObject.GetType();
		}
		else
		{
			switch(this.objectType)
			{
				case objectTypes.gameObjects    : return typeof(GameObject);
				case objectTypes.components     : return typeof(Component);	
				case objectTypes.monoBehaviours : return typeof(MonoBehaviour);
					
                // custom
                case objectTypes.CCText         : return typeof(CCText);
					
				case objectTypes.textures       : return typeof(Texture);
				case objectTypes.meshes         : return typeof(Mesh);
				case objectTypes.meshFilters    : return typeof(MeshFilter);
				case objectTypes.materials      : return typeof(Material);
				case objectTypes.shaders        : return typeof(Shader);
				case objectTypes.audioClips     : return typeof(AudioClip);
				case objectTypes.colliders      : return typeof(Collider);
				case objectTypes.rigidBodies    : return typeof(Rigidbody);
				case objectTypes.fixedJoint     : return typeof(FixedJoint);
				case objectTypes.camera         : return typeof(Camera);
				case objectTypes.font           : return typeof(Font);
				case objectTypes.joint          : return typeof(Joint);
				case objectTypes.lensFlare      : return typeof(LensFlare);
				case objectTypes.light          : return typeof(Light);
				case objectTypes.meshRenderer   : return typeof(MeshRenderer);
				case objectTypes.meshFilter     : return typeof(MeshFilter);
				case objectTypes.projector      : return typeof(Projector);
				case objectTypes.renderer       : return typeof(Renderer);
				case objectTypes.textMesh       : return typeof(TextMesh);
				case objectTypes.transform      : return typeof(Transform);
                
				case objectTypes.unityEngineObject: 
				default							: return typeof(UnityEngine.Object);
			}	
		}
    }	

	void Start()
	{
		if(persistent)
		{
			DontDestroyOnLoad(base.gameObject);
		}
	}
	
	void Update ()
    {
    	// This runs on every frame regardless of findObjects and is cleared at once, so it acts
    	// once per request.
    	if(this.unloadUnusedAssets)
		{
			Resources.UnloadUnusedAssets();
			this.unloadUnusedAssets = false;
		}
		
		if(this.countCollection)
		{
			this.collectionCount = System.GC.CollectionCount(this.gcCollectionGen);
		}
		
		// Destruction stays possible only in play mode with the ordinary scene search;
		// FindObjectsOfTypeAll results, which include assets, are never destroyed.
		this.destroyFoundObjects &= Application.isPlaying & !this.queryResources;
		if(this.findObjects)
		{   
			// Collecting first lets objects that were already freed drop out of the search results
			// and counts.
			if(this.gCCollect)
			{
				System.GC.Collect();
				if(waitForPendingFinalizers)
				System.GC.WaitForPendingFinalizers();
			}
            
    		if(this.queryResources)
			{
				this.objectsFound = Resources.FindObjectsOfTypeAll(this.getObjectType());
			}
			else if(this.includeAssets)
			{
				#pragma warning disable 618
				this.objectsFound = UnityEngine.Object.FindObjectsOfTypeIncludingAssets(this.getObjectType());
				#pragma warning restore 618
			}
			else
			{
				this.objectsFound = UnityEngine.Object.FindObjectsOfType(this.getObjectType());
			}
			
			// The previous values must be saved before totalObjectCount and totalSize are
			// overwritten below.
			if(findLeaks)
			{
				lastTotalObjectCount = totalObjectCount;
				lastObjectTotalSize = totalSize;
			}
			totalObjectCount = objectsFound.Length;
			if(this.totalObjectCountCurve != null)
			{
				// Past 250 keys, the loop removes keys and moves the time origin to now, which
				// bounds the curve's size.
				this.totalObjectCountCurve.AddKey(new Keyframe(Time.time - this.totalObjectCountCurveTime, (float)this.totalObjectCount));
				if(this.totalObjectCountCurve.length > 250)
				{
					for(int k = 0; k < this.totalObjectCountCurve.length; k++)
					{
						this.totalObjectCountCurve.RemoveKey(k);
					}
					this.totalObjectCountCurveTime = Time.time;
				}
			}
			else
			{
				// The frame that creates the curve records no key.
				this.totalObjectCountCurve = new AnimationCurve();
				this.totalObjectCountCurveTime = Time.time;
			}
			if(findLeaks)
			{
				objectsCountDelta = totalObjectCount - lastTotalObjectCount;
				if(objectsCountDelta != 0) { 
					if(objectsCountDelta > 0) { allocatedObjectsCount += objectsCountDelta; 
					} else { deallocatedObjectsCount += objectsCountDelta;		}
				}
				leakedObjectsCount = allocatedObjectsCount + deallocatedObjectsCount;
			}
			else
			{
				lastTotalObjectCount = 0;
				objectsCountDelta = 0;
				allocatedObjectsCount = 0;
				deallocatedObjectsCount = 0;
			}
						
			totalSize = 0;
			// Indices line up with objectsFound; slots for destroyed or unloaded objects are
			// skipped by continue and stay null.
			ProfiledObject[] tempProfiledObjects = new ProfiledObject[totalObjectCount];
			
			for(i = 0; i < this.totalObjectCount; i++)
			{
				// This component and its GameObject are never destroyed or unloaded, but they are
				// still profiled below.
				if(this.objectsFound[i] != this && this.objectsFound[i] != this.gameObject)
				{
					try
					{
						if(this.destroyFoundObjects)
						{
							Destroy(objectsFound[i]);
							continue;
						}
						else if(this.unloadFoundAssets)
						{
							Resources.UnloadAsset(objectsFound[i]);
							continue;
						}
						else if(this.breakOnFindTracked && this.trackObject)
						{
							if(this.trackedObject.name == this.objectsFound[i].name)
							{
								this.findObjects = false;
								
								Debug.Break();
							}
						}
					}
					finally
					{
					}
				}
				
				tempProfiledObjects[i] = new ProfiledObject(objectsFound[i]);
				this.totalSize += tempProfiledObjects[i].size;
			}
			
			if(this.totalSizeCurve != null)
			{
				this.totalSizeCurve.AddKey(new Keyframe(Time.time - this.totalSizeCurveTime, (float)this.totalSize));
				if(this.totalSizeCurve.length > 250)
				{
					for(int k = 0; k < this.totalSizeCurve.length; k++)
					{
						this.totalSizeCurve.RemoveKey(k);
					}
					this.totalSizeCurveTime = Time.time;
				}
			}
			else
			{
				this.totalSizeCurve = new AnimationCurve();
				this.totalSizeCurveTime = Time.time;
			}
			// A scan that totals zero bytes resets the size totals in the same way as having
			// findLeaks off.
			if(findLeaks && totalSize > 0)
			{
				objectAllocationDelta = totalSize - lastObjectTotalSize;
				if(objectAllocationDelta != 0) {
					if(objectAllocationDelta > 0) { totalObjectAllocation += objectAllocationDelta;
					} else { totalObjectDeallocation += objectAllocationDelta; }
					leakedObjectMemory = (totalObjectAllocation + totalObjectDeallocation)/1024;
				}
			}
			else
			{
				lastObjectTotalSize = 0;
				objectAllocationDelta = 0;
				totalObjectAllocation = 0;
				totalObjectDeallocation = 0;
			}
			totalSizeKB = (double)((double)totalSize/1024);
			totalSizeMB = totalSizeKB/1024;
			
			if(this.destroyFoundObjects)
			{
				this.destroyFoundObjects = false;
			}
			if(this.unloadFoundAssets)
			{
				this.unloadFoundAssets = false;
			}
			
			// Sorts descending by size with null slots last, so sizes 100, null and 300 become
			// 300, 100 and null; this runs before truncation, so a limit keeps the largest
			// objects.
			if(this.sortBySize && tempProfiledObjects != null && tempProfiledObjects.Length > 0)
			{
				System.Array.Sort(tempProfiledObjects,
						delegate(ProfiledObject obj1, ProfiledObject obj2)
						{
							if(obj2 == obj1)
							{
								return 0;
							}
							else if(obj1 == null)
							{
								return 1;
							}
							else if(obj2 == null)
							{
								return -1;
							}
							else
							{
								return obj2.size.CompareTo(obj1.size);
							}
						}
				);
			}
			
			// A limit of 5 with 3 objects found copies 3; a limit of zero or less copies all of
			// them.
			int maxObjectsToProfile = this.objectsToProfile > 0 ? Mathf.Min(this.objectsToProfile, totalObjectCount) : totalObjectCount;
			this.profiledObjects = new ProfiledObject[maxObjectsToProfile];
			for(i = 0; i < maxObjectsToProfile; i++)
			{
				this.profiledObjects[i] = tempProfiledObjects[i];
			}
		}
		else
		{
			// Without a new scan, entries from the previous list whose names fail
			// objectRegExpSearch are nulled, and they stay null until the next scan.
			for(i = 0; i < this.profiledObjects.Length; i++)
			{
				if(this.profiledObjects[i] != null && this.profiledObjects[i].reference != null && (! Regex.Match(this.profiledObjects[i].reference.name, this.objectRegExpSearch, RegexOptions.IgnoreCase).Success))
				{
					this.profiledObjects[i] = null;
					continue;
				}
			}
		}
		
#region Heap
		if(Profiler.enabled)
		{
			// The old value is saved before the new one is read; heapSizeDelta is computed on
			// every frame with the profiler enabled, but it is only summed while findHeapLeaks is
			// set.
			lastHeapSize = totalHeapSize;
			totalHeapSize = (int)Profiler.usedHeapSize;
			if(this.totalHeapSizeCurve != null)
			{
				this.totalHeapSizeCurve.AddKey(new Keyframe(Time.time - this.totalHeapSizeCurveTime, (float)this.totalHeapSize));
				if(this.totalHeapSizeCurve.length > 250)
				{
					for(int k = 0; k < this.totalHeapSizeCurve.length; k++)
					{
						this.totalHeapSizeCurve.RemoveKey(k);
					}
					this.totalHeapSizeCurveTime = Time.time;
				}
			}
			else
			{
				this.totalHeapSizeCurve = new AnimationCurve();
				this.totalHeapSizeCurveTime = Time.time;
			}
			heapSizeDelta = totalHeapSize - lastHeapSize;
			if(findHeapLeaks)
			{
				if(heapSizeDelta >= 0) { totalHeapAllocation += heapSizeDelta;
				} else { totalHeapDeallocation += heapSizeDelta; }
				leakedHeapMemory = (totalHeapAllocation + totalHeapDeallocation)/1024;
			}
			else
			{
				totalHeapAllocation = 0;
				totalHeapDeallocation = 0;
			}
		}
		if(Application.isPlaying)
		{
			if(Profiler.enabled)
			{
				applicationHeapSizeMB = (double)totalHeapSize/1048576;
				applicationHeapSizeMB -= editorHeapSizeMB;
			}
			GameObject spawnObj=null;
			if(this.gameObjectToSpawn != null)
			{
				try
				{
					runtimeMemory = System.GC.GetTotalMemory(false);
					spawnObj = (GameObject)Instantiate(this.gameObjectToSpawn);
					this.spawnedObjectSizeKB = (int)(System.GC.GetTotalMemory(false) - runtimeMemory);
					if(this.spawnedObjectSizeKB == 0)
					{
						this.spawnedObjectSizeKB = Marshal.SizeOf(spawnObj);
					}
				}
				catch
				{
				}
			}
			else if(this.componentToAdd.Length > 0)
			{
				try
				{
					spawnObj = new GameObject();
					runtimeMemory = System.GC.GetTotalMemory(false);
					Component c = spawnObj.AddComponent(this.componentToAdd);
					// Start is sent by hand so that allocations made in it fall inside the
					// measured window.
					c.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
					this.spawnedObjectSizeKB = (int)(System.GC.GetTotalMemory(false) - runtimeMemory)/1024;
				}
				catch
				{
				}
			}
			// The spawned object is destroyed in the same frame, so each frame measures a fresh
			// copy.
			if(spawnObj != null)
			{
				Destroy(spawnObj);
			}
		}
		
		runtimeMemory = System.GC.GetTotalMemory(false);
		if(this.runtimeMemoryCurve != null)
		{
			this.runtimeMemoryCurve.AddKey(new Keyframe(Time.time - this.runtimeMemoryCurveTime, (float)((float)runtimeMemory/(float)(1024f * 1024f))));
		}
		else
		{
			this.runtimeMemoryCurve = new AnimationCurve();
			this.runtimeMemoryCurveTime = Time.time;
		}
		runtimeMemoryMB = (double)runtimeMemory/1048576;
		runtimeMemoryDelta = runtimeMemory - lastRuntimeMemory;
		if(findRuntimeLeaks)
		{
			if(runtimeMemoryDelta >= 0) { totalRuntimeAllocation += runtimeMemoryDelta;
			} else { totalRuntimeDeallocation += runtimeMemoryDelta; }
		}
		else
		{
			totalRuntimeAllocation = 0;
			totalRuntimeDeallocation = 0;
		}
		leakedRuntimeMemory = (double)(((double)totalRuntimeAllocation + (double)totalRuntimeDeallocation)/1048576);
		
		// Stored for the next frame's delta; on the first frame the previous value is 0, so a 20
		// MB managed heap is counted as 20 MB of allocation.
		lastRuntimeMemory = runtimeMemory;
#endregion
	}
	
	public void OnDestroy()
	{
		Debug.Log("leakedObjectMemory == " + leakedObjectMemory + " KB");
		Debug.Log ("leakedHeapMemory == " + leakedHeapMemory + " KB");
		Debug.Log ("leakedRuntimeMemory == " + leakedRuntimeMemory + " MB");
	}

}
