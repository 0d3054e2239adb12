/*
 * Unity component that exposes an FResourceLibrary to the scene and registers it in a static list
 * searchable by library name. In Awake, unless notStaticLibrary is set, the library also becomes
 * GeneralResourceLibrary, so the last such component to wake wins. OnDestroy clears that static
 * only if it still points to this library, deregisters the library and releases one reference of
 * each resource. In debug builds it logs the resources loaded before and still loaded after.
 */
using UnityEngine;
using System.Collections.Generic;

public class FResourceLibraryMono : MonoBehaviour {
	
	public FResourceLibrary library;
	
	public static FResourceLibrary GeneralResourceLibrary;
	
	public static List<FResourceLibrary> resourceLibraries;
	
	/// <summary>
	/// Returns the first registered library whose libraryName equals the requested name, or null
	/// when none is registered.
	/// </summary>
	public static FResourceLibrary GetLibraryByName(string wantedLibraryName){
		if(resourceLibraries != null){
			for(int i = 0; i < resourceLibraries.Count; i++){
				if(resourceLibraries[i] != null && wantedLibraryName.Equals(resourceLibraries[i].libraryName)){
					return resourceLibraries[i];
				}
			}
		}
		return null;
	}

    public bool notStaticLibrary;
    /// <summary>
    /// Cached in Awake so the destroy log can name the library.
    /// </summary>
    private string libName;
	
	public static void RegisterResourceLibrary(FResourceLibrary lb){
		if(lb == null){
			return;
		}
		if(resourceLibraries == null){
			resourceLibraries = new List<FResourceLibrary>();
		}
		if(resourceLibraries != null || !resourceLibraries.Contains(lb)){
			resourceLibraries.Add(lb);
		}
	}
	
	/// <summary>
	/// Null libraries and libraries that are not registered are ignored.
	/// </summary>
	public static void DeRegisterResourceLibrary(FResourceLibrary lb){
		if(lb == null){
			return;
		}
		if(resourceLibraries != null){
			if(resourceLibraries.Contains(lb)){
				resourceLibraries.Remove(lb);
			}
		}
	}
	
	public void OnLevelWasLoaded(){
		if(Debug.isDebugBuild){
			Debug.Log("FResourceLibraryMono   OnLevelWasLoaded " + libName + " library != null = " + !(library==null));
		}
	}

	public void Awake(){
        // Only libraries not marked notStaticLibrary replace the general library.
        if(library!=null && !notStaticLibrary){
            GeneralResourceLibrary = library;
        }
		RegisterResourceLibrary(library);
		libName = library.libraryName;
	}
	
	public UnityEngine.Object Load(string name){
		return library.Load(name);
	}
	public void Unload(string name){
		library.Unload(name);
	}
	public void Unload(UnityEngine.Object obj){
		library.Unload(obj);
	}
	public void DebugAll(){
		library.DebugAll();
	}
	
	private void OnDestroy(){
		if(Debug.isDebugBuild){
			Debug.Log("FResourceLibraryMono   OnDestroy " + libName + " library != null = " + !(library==null));
		}
		//RESET STATIC LIBRARY if Needed!!
        if (GeneralResourceLibrary == library)
        {
            GeneralResourceLibrary = null;
        }
		DeRegisterResourceLibrary(library);
		
		if(Debug.isDebugBuild && library != null && library.resources!=null){
			for(int i = 0; i < library.resources.Length; i++){
				if(library.resources[i].loaded && Debug.isDebugBuild){
					Debug.Log("FResourceLIbrary Mono OnDestroy() activeRes " + library.resources[i].resourceName);
				}
			}
		}
		// One Unload per resource; entries with more references remain loaded and are reported by
		// the following debug loop.
		UnloadAllResources();
		
		if(Debug.isDebugBuild && library != null && library.resources!=null){
			for(int i = 0; i < library.resources.Length; i++){
				if(library.resources[i].loaded != null){
					Debug.Log("[ERROR] FResourceLIbrary Mono OnDestroy() stillActive RES " + library.resources[i].resourceName);
				}
			}
		}
	}
	
	public void UnloadAllResources(){
		library.UnloadAll();
	}
	
	public FResource GetResource(string name){
		return library.GetResource(name);
	}
}
