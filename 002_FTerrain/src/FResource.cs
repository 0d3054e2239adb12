/*
 * Wraps one asset under Unity's Resources folder with reference counting. Load and the async
 * loaders add a reference and cache the object in loaded, and Unload removes one. When the count
 * reaches zero, the cache is cleared and non-GameObject assets are released with
 * Resources.UnloadAsset. Async loads run as coroutines through FMonoTools.FStartCoroutine. While
 * one load is pending, readLock makes later requests only queue their callbacks, and AsyncLoaded
 * invokes all of them once the asset arrives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class FResource{
	
	public string resourceName;
	public string resourcePath;
	
	[NonSerialized]
	public UnityEngine.Object loaded;
	[NonSerialized]
	public Texture loadedTxt;
	public bool isGO;
	
	/// <summary>
	/// Number of outstanding users; Unload frees the asset only when this returns to zero.
	/// </summary>
	private int refCount = 0;
	
	[NonSerialized]
	private List<Action<UnityEngine.Object>> readDelegates;
	/// <summary>
	/// True while an async request is in flight, so later requests wait for it instead of starting
	/// their own.
	/// </summary>
	private bool readLock = false;
	
	/// <summary>
	/// Shared across all instances: async requests started and not yet finished or timed out.
	/// </summary>
	public static int m_ResourceRequestCount = 0;
	
	public FResource (){
	}
	
	/// <summary>
	/// Copies only the description fields, so the new instance starts with nothing loaded and a
	/// count of zero.
	/// </summary>
	public FResource(FResource or){
		this.resourceName = or.resourceName;
		this.resourcePath = or.resourcePath;
		this.isGO = or.isGO;
	}
	
	/// <summary>
	/// Adds a reference even when the asset is already cached, so every call needs a matching
	/// Unload.
	/// </summary>
	public UnityEngine.Object Load(string rootPath){
		refCount++;
		if(loaded == null){
			loaded = Resources.Load(rootPath + "/" + resourceName);
			if(loaded == null){
				Debug.LogError("FResource Load   ERROR !!! could not load resource.. path = " + rootPath + "/" + resourceName);
			}
			return loaded;
		}else{
			return loaded;
		}
	}
	
	public string ToString(){
		return "Resource " + resourceName + "\nLoaded " + (loaded != null) + "\nRefCount " + refCount;
	}
	public void Print(){
		Debug.Log(ToString());
	}
	
	/// <summary>
	/// The first callback starts the coroutine and the rest are only queued, so the whole list adds
	/// a single reference; a null or empty list starts nothing.
	/// </summary>
	public void LoadAsync(List<Action<UnityEngine.Object>> dels){
		if(readDelegates == null){
			readDelegates = new List<Action<UnityEngine.Object>>();
		}
		
		if(dels != null && dels.Count > 0){
			if(dels.Count>1){
				for(int i = 1; i < dels.Count; i++){
					readDelegates.Add(dels[i]);
				}
			}
			FMonoTools.FStartCoroutine(LoadAsync(dels[0], resourcePath));
		}
	}
	
	/// <summary>
	/// rootPath is used only when resourcePath is empty.
	/// </summary>
	public void LoadAsync(List<Action<UnityEngine.Object>> dels, string rootPath){
		if(string.IsNullOrEmpty(resourcePath)){
			resourcePath = rootPath;	
		}
		LoadAsync(dels);
	}
	
	public void LoadAsync(Action<UnityEngine.Object> del = null){
		FMonoTools.FStartCoroutine(LoadAsync(del, resourcePath));
	}
	
	/// <summary>
	/// Each call queues its callback and adds a reference before checking the cache, so callbacks
	/// from waiting callers are delivered by the first coroutine's AsyncLoaded.
	/// </summary>
	public IEnumerator LoadAsync(Action<UnityEngine.Object> del, string roothPath){
		if(readDelegates == null){
			readDelegates = new List<Action<UnityEngine.Object>>();
		}
		readDelegates.Add(del);
		refCount++;
		if(loaded == null){
			if(readLock){
				yield break;
			}
			readLock = true;
			
			m_ResourceRequestCount++;
			
			ResourceRequest request;
			
			request = Resources.LoadAsync(roothPath + "/" + resourceName);
			
			int cnt = 0;
			// Each yield waits one frame, so the request gets at most 1000 frames.
			while(!request.isDone && cnt<1000){
				cnt++;
				yield return null;
			}
			
			// On timeout, the queued callbacks receive null and the request counter is still
			// decremented.
			if(cnt>=1000){
					Debug.LogError("FResource LoadAsync ERRROR!!!!! ResourceLoading timeout !!!!" + resourceName);
					request = null;
					AsyncLoaded(null);
					m_ResourceRequestCount--;
					yield break;
				}
			
			m_ResourceRequestCount--;
			
			AsyncLoaded(request.asset);
		}else{
			AsyncLoaded(loaded);
		}
		
		yield break;
	}
	
	private void AsyncLoaded(UnityEngine.Object obj){
		//finally got the loaded object.. will see what to do
		if(obj != null){
			loaded = obj;
		}else{
			Debug.LogError("AsyncLoaded null object... Error !  resourceName = "+resourceName);
		}
		
		// refCount at zero means every holder unloaded during the load, so the count is set to 1
		// and Unload drops it back to 0, releasing the asset; the queued callbacks are not invoked
		// on this path.
		if(loaded != null && refCount <= 0){
			//someone destroyed him before; set the refCount to 0. he will be unloaded and readDelegates called to null objects.
			refCount = 1;
			readLock = false;
			Debug.Log("FResource  bastard Case on res " + resourceName);
			Unload();
		}else{
			// Each callback runs once with the loaded object and the queue is then discarded, so
			// the next load starts a fresh list.
			if(readDelegates != null){
				for(int i = 0; i < readDelegates.Count; i++){
					if(readDelegates[i] != null){
						readDelegates[i](obj);
					}
					readDelegates[i] = null;
				}
				readDelegates = null;
			}
			readLock = false;
		}
	}
	
	public UnityEngine.Object Load(){
		refCount++;
		if(loaded == null){
			loaded = Resources.Load(resourcePath + "/" + resourceName);
			if(loaded == null){
				Debug.LogError("FResource Load ERROR!!! could not load resource.path = " + resourcePath + "/" + resourceName);
			}
			return loaded;
		}else{
			return loaded;
		}
	}
	
	/// <summary>
	/// Bypasses the cache and the count, so the result is not released by Unload.
	/// </summary>
	public UnityEngine.Object LoadDirect(){
		return Resources.Load(resourcePath + "/" + resourceName);
	}
	
	/// <summary>
	/// The reference taken by Load is released right after cloning; if it was the only one, the
	/// cached prefab is cleared, but because it is a GameObject, UnloadAsset is not called on it.
	/// </summary>
	public UnityEngine.Object Instantiate(){
		UnityEngine.Object temp = Load();
		if(temp){
			temp = (UnityEngine.Object) GameObject.Instantiate(temp);
			Unload();
		}
		return temp;
	}
	
	/// <summary>
	/// With a zero count and nothing cached, the call does nothing; with a zero count and an object
	/// still cached, it logs, skips the decrement and still clears the cache below.
	/// </summary>
	public void Unload(){
		if(refCount == 0 && loaded == null){
			//already unloaded. There must have been more than a delegate ref on Load and he got unloaded when Loading was not finished...
			return;
		}else{
			if(refCount == 0 && loaded != null){
				Debug.LogError("FResource Unload, refCount == 0, BUT loaded is not null ERROR! " + resourceName);
			}else{
				refCount--;
			}
			if(loaded != null && refCount == 0){
				UnityEngine.Object tempToDestroy = loaded;
				loaded = null;
				// GameObjects are only dropped from the cache, because Resources.UnloadAsset
				// applies to non-GameObject assets.
				if(tempToDestroy as GameObject == null){
					//its a texture, material, whatever.. we can unload asset
					Resources.UnloadAsset(tempToDestroy);
					tempToDestroy = null;
				}
			}
		}
	}
}
