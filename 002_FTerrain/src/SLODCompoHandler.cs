/*
 * Drives loading and unloading of one group's components through a small state machine that Update
 * advances. The streamers and instances fields hold indices into arrays owned by the caller, where
 * -1 means none. On load, missing components are fetched from their ComponentInstance and bound to
 * streamers that request assets. The group becomes LOADED once every streamer reports its assets
 * are handled, and ENABLED while componentsEnabled is set. Dropping wantedEnable delays the unload
 * by one second of unscaled time, and the unload then releases the pooled instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SLODCompoHandler<TCompo, TInstance>
where TCompo : Behaviour
where TInstance : ComponentInstance, new()
{
	/// <summary>
	/// Parallel to streamers and instances by index; the loops below read all three with the
	/// streamers length.
	/// </summary>
	public TCompo[] 	components;				//nullable
	public int[] 		streamers;				//linking to StreamableAsset.componentStreamers
	public int[] 		instances;				//linking to StreamableAsset.componentInstances
	public bool 		wantedEnable;
	public bool 		componentsEnabled;
	public byte 		state;					//0=UNLOADED, 1=LOADING, 2=LOADED, 3=ENABLED, 4=UNLOADING
	[ReadOnlyField]
	public 	bool 		isBaked;
	/// <summary>
	/// Earliest unscaled time at which a pending unload may run.
	/// </summary>
	private float 		unloadTime = 0f;		//prevent unload immediate reload quick loops
	
	//===Cache properties===//
	public bool isLoaded			{ get { return state == 2 || state == 3 || state == 4; }}
	public bool isLoading			{ get { return state == 1; }}
	public bool isLoadedAndEnabled	{ get { return state == 3; }}
	
	private static StreamableAsset.ComponentRef GetStreamer(StreamableAsset.ComponentRef[] componentStreamers, int index)
	{
		// A negative index means no linked entry and gives null.
		return index >= 0 ? componentStreamers[index] : null;
	}
	
	private static TInstance GetInstance(TInstance[] componentInstances, int index)
	{
		return index >= 0 ? componentInstances[index] : null;
	}

	/****************************************/
	internal void Update(SLODGroup_v2 slod, StreamableAsset.ComponentRef[] componentStreamers, TInstance[] componentInstance)
	{
		//---State machine---//
		switch(state)
		{
			// goto case chains transitions within one call: with wantedEnable and
			// componentsEnabled both true and all assets ready, an UNLOADED group goes 0, 1, 2, 3
			// in a single Update.
			case 0:	//UNLOADED
				if(wantedEnable)
				{
					RequestAssetsLoad(componentStreamers, componentInstance);
					state = 1;
					goto case 1;
				}
				break;
			case 1: //LOADING
				if(!wantedEnable) //wait, the user changed its mind while unit is loading...
				{
					// Unloading waits one second: at unscaled time 10.0 the unload runs at 11.0 at
					// the earliest, and if wantedEnable returns before then, case 4 goes back to
					// LOADING without unloading.
					unloadTime = Time.unscaledTime + 1f;
					state = 4;
					goto case 4;
				}
				// The group stays in LOADING until every linked streamer reports that its assets
				// are handled.
				if(HandleAllLoadedAssets(componentStreamers)) 
				{
					state = 2;
					goto case 2;
				}
				break;
			case 2: //LOADED
				if(!wantedEnable) //wait, the user changed its mind while unit is loaded...
				{
					unloadTime = Time.unscaledTime + 1f;
					state = 4;
					goto case 4;
				}
				if(componentsEnabled)
				{
					state = 3;
					goto case 3;
				}
				break;
			case 3: //ENABLED
				if(!componentsEnabled)
				{
					state = 2;
					goto case 2;
				}
				break;
			case 4: //UNLOADING
				if(wantedEnable) //kinda "inserted" state 5: cancel 4(unload)
				{
					state = 1;
					goto case 1;
				}
				// Enabled components also cancel the unload, even while wantedEnable is false.
				if(componentsEnabled)//kinda "inserted" state 6: cancel 4(unload)
				{
					state = 3;
					goto case 3;
				}
				if(Time.unscaledTime >= unloadTime)
				{
					// After the unload the group falls through to case 0, which immediately starts
					// loading again if wantedEnable is set.
					RequestAssetsUnload(componentStreamers, componentInstance);
					state = 0;
					goto case 0;
				}
				break;
		}
	}
	
	private void RequestAssetsLoad(StreamableAsset.ComponentRef[] componentStreamers, TInstance[] componentInstances)
	{
		if(streamers != null && streamers.Length > 0)
		for(int i = 0; i < streamers.Length; i++)
		{
			TCompo component = components[i];
			if(!component)
			{
				var instance = GetInstance(componentInstances, instances[i]);
				if(instance != null)
				{
					// The cast gives null if the pooled component is not a TCompo, and then the
					// slot gets no streamer.
					component = instance.GetInstance() as TCompo;
					components[i] = component;
				}
			}
			
			if(component)
			{
				StreamableAsset.ComponentRef streamer = GetStreamer(componentStreamers, streamers[i]);
				if(streamer != null)
				{
					// The streamer is bound to the component before it requests its assets.
					streamer.SetComponentGeneric(component);
					streamer.RequestLoadAssets();
				}
			}
		}
	}
	
	//return true if all loaded
	private bool HandleAllLoadedAssets(StreamableAsset.ComponentRef[] componentStreamers)
	{
		bool result = true;
		if(streamers != null && streamers.Length > 0)
		for(int i = 0; i < streamers.Length; i++)
		{
			// Empty slots do not hold back the LOADED state.
			if(components[i] != null)
			{
				StreamableAsset.ComponentRef streamer = GetStreamer(componentStreamers, streamers[i]);
				if(streamer != null)
				{
					//let all load before changing state
					if(!streamer.HandleLoadedAssets()) result = false; 
				}
			}
		}
		
		return result;
	}
	
	public void UnloadAssets(StreamableAsset.ComponentRef[] componentStreamers, TInstance[] componentInstances)
	{
		// Unloads at once, without the one-second delay used by Update.
		if(this.state != 0)
		{
			RequestAssetsUnload(componentStreamers, componentInstances);
			this.state = 0;
		}
	}
		
	private void RequestAssetsUnload(StreamableAsset.ComponentRef[] componentStreamers, TInstance[] componentInstances)
	{
		if(streamers != null && streamers.Length > 0)
		for(int i = 0; i < streamers.Length; i++)
		{
			TCompo component = components[i];

			if(component) //Important: 'component' is nullable, but we need an unassigned streamer to have component==null
			{
				StreamableAsset.ComponentRef streamer = GetStreamer(componentStreamers, streamers[i]);
				if(streamer != null)
				{
					streamer.RequestUnloadAssets();
					
					// The streamer is detached only when it reports itself released after the
					// unload request.
					if(streamer.released)
					{
						streamer.UnsetComponent(); 
					}
				}
			
				TInstance instance = GetInstance(componentInstances, instances[i]);
				if(instance != null) 
				{
					// Returns the component to its pool and empties the slot, so the next load
					// fetches it again; components with no linked instance stay in place.
					instance.ReleaseInstance(component);
					components[i] = null;
				}
			}
		}
	}
	
	/************************************/
	
	public void SetAsLoaded()
	{
		this.wantedEnable = true;
		// Marks the group enabled without requesting any assets.
		this.state = 3;
		EnableComponents();
	}
	
	public void SetAsUnloaded()
	{
		this.wantedEnable = false;
		this.state = 0;
		DisableComponents();
	}
	
	/***********************************/
	
	public void ToggleComponents(bool enable)
	{
		if(enable) EnableComponents();
		else DisableComponents();
	}
	
	public void EnableComponents()
	{
		if(this.components != null)
		foreach(var comp in components)
		{
			if(comp && !comp.enabled) comp.enabled = true;
		}
		// The flag is set even when components is null, and Update reads it to move between LOADED
		// and ENABLED.
		this.componentsEnabled = true;
	}
	
	public void DisableComponents()
	{
		if(this.components != null)
		foreach(var comp in components)
		{
			if(comp && comp.enabled) comp.enabled = false;
		}
		this.componentsEnabled = false;
	}
	
	/***********************************/
	
	public bool HasComponent(TCompo coll)
	{
		if(components != null && components.Length > 0)
		{
			for(int i = 0; i < components.Length; i++)
			{
				if(components[i] == coll) return true;
			}
		}
		return false;
	}
	
	public void GetComponents(List<TCompo> result)
	{
		if(components != null && components.Length > 0)
		{
			foreach(TCompo compo in components)
			{
				// Skips nulls and components already in the list, so several handlers can fill one
				// list without duplicates.
				if(compo != null && !result.Contains(compo))
				result.Add(compo);
			}
		}
	}

	public void Setup()
	{
	}
	
	//preserve custom material against LOD material update
	public void OnMaterialChanged(StreamableAsset.ComponentRef[] componentStreamers, FDynamicMatChangeInfo info)
	{
		if(this.streamers != null && this.streamers.Length > 0)
		{
			for(int i = 0; i < this.streamers.Length; i++)
			{
				StreamableAsset.ComponentRef streamer = GetStreamer(componentStreamers, this.streamers[i]);
				if(streamer != null)
				{
					// Every linked streamer receives the change record, whether or not its
					// component slot is filled.
					streamer.OnMaterialChanged(info);
				}
			}
		}
	}
	
	/***************************/
	
	private static int FindStreamerIndex(StreamableAsset.ComponentRef[] componentStreamers, TCompo component)
	{
		for(int i=0; i<componentStreamers.Length; i++) 
		{
			var streamer = componentStreamers[i];
			// Matches on the streamer's collider field for any component type.
			if(streamer != null && streamer.collider == component) return i;
		}
		return -1;
	}
	
	private static int FindInstanceIndex(TInstance[] componentInstances, TCompo component)
	{
		for(int i=0; i<componentInstances.Length; i++) 
		{
			var instance = componentInstances[i];
			if(instance != null && instance.GetComponentDirect() == component) return i;
		}
		return -1;
	}
	
	public static implicit operator bool(SLODCompoHandler<TCompo, TInstance> self)
	{
  		// Any non-null handler converts to true, so callers can write if(handler).
  		return self != null;
	}

}
