/*
 * A named, serializable array of FResource entries with lookups by name or by loaded object. Load
 * and LoadAsync forward to the matching entry and log an error for unknown names. Add and remove
 * rebuild the array through a list, and UnloadAll releases one reference of every entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class FResourceLibrary{
	
	public string libraryName;
	public FResource[] resources;
	
	public UnityEngine.Object Load(string name){
		FResource res = GetResource(name);
		if(res == null){
			// Unknown names return null after the error log.
			Debug.LogError("FResourceLibrary Load(" + name + ") AO ??? Ma che me stai a chiedere ?? Io sta resource nun la conosco !");
			return null;
		}else{
			return res.Load();
		}
	}
	
	public void LoadAsync(string name, System.Action<UnityEngine.Object> del){
		FResource res = GetResource(name);
		if(res == null){
			Debug.LogError("FResourceLibrary Load(" + name + ") AO ??? Ma che me stai a chiedere ?? Io sta resource nun la conosco !");
			return;
		}else{
			res.LoadAsync(del);
		}
	}
	
	public void Unload(string name){
		FResource res = GetResource(name);
		res.Unload();
	}
	
	public void Unload(UnityEngine.Object obj){
		FResource res = GetResource(obj);
		res.Unload();
	}
	
	/// <summary>
	/// Linear scan that returns the first entry whose name matches, skipping null slots.
	/// </summary>
	public FResource GetResource(string name){
		for(int i = 0; i < resources.Length; i++){
			if(resources[i] != null && resources[i].resourceName == name){
				return resources[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Matches on the cached object, so an entry that has not been loaded or has been released is
	/// not found.
	/// </summary>
	public FResource GetResource(UnityEngine.Object obj){
		for(int i = 0; i < resources.Length; i++){
			if(resources[i] != null && resources[i].loaded == obj){
				return resources[i];
			}
		}
		return null;
	}
	
	public void DebugAll(){
		for(int i = 0; i < resources.Length; i++){
			if(resources[i] != null){
				resources[i].Print();
			}else{
				Debug.Log("Resource " + i + " is null");
			}
		}
	}
	
	/// <summary>
	/// Entries already present by reference are skipped, so adding the same array twice leaves one
	/// copy of each.
	/// </summary>
	public void AddResources(FResource[] resToAdd){
        List<FResource> tempList = resources.ToList<FResource>();
		if(resToAdd != null){
			for(int i = 0; i < resToAdd.Length; i++){
				if(!tempList.Contains(resToAdd[i])){
					tempList.Add(resToAdd[i]);
				}
			}
		}
        resources = tempList.ToArray<FResource>();
	}

    public void RemoveResources(FResource[] resToRemove)
    {
        List<FResource> tempList = resources.ToList<FResource>();
        if (resToRemove != null)
        {
            for (int i = 0; i < resToRemove.Length; i++)
            {
                if (tempList.Contains(resToRemove[i]))
                {
                    tempList.Remove(resToRemove[i]);
                }
            }
        }
        resources = tempList.ToArray<FResource>();
    }
	
	/// <summary>
	/// Releases only one reference per entry, so an asset loaded several times stays loaded
	/// afterwards.
	/// </summary>
	public void UnloadAll(){
		for(int i=0;i< resources.Length;i++){
			resources[i].Unload();
		}
	}
}
