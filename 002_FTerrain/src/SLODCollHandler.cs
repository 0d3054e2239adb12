using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives one group of colliders through states 0 to 4. components, streamers and instances are
/// parallel per slot, and components and instances must be at least as long as streamers.
/// </summary>
[System.Serializable]
public class SLODCollHandler {
	public Collider[] components;
	public int[] streamers;
	public int[] instances;
	public bool wantedEnable;
	public bool componentsEnabled;
	public byte state; // 0 -> unloaded, 1 -> loading, 2 -> loaded (not enabled), 3 -> loaded (and enabled), 4 -> unloading
	[ReadOnlyField]
	public bool isBaked; // do not remove this plz, to be able to lock bakes.
	private float unloadTime;

	public bool isLoaded			{ get { return state == 2 || state == 3 || state == 4; } } // every state but loading or unloaded
	public bool isLoading			{ get { return state == 1; } }
	public bool isLoadedAndEnabled	{ get { return state == 3; } }

	/// <summary>
	/// A negative index means the slot has no streamer, so null is returned and callers skip it.
	/// </summary>
	private static StreamableAsset.ComponentRef GetStreamer (StreamableAsset.ComponentRef[] componentStreamers, int index) {
		return index >= 0 ? componentStreamers[index] : null;
	}
	private static CollInstance GetInstance (CollInstance[] componentInstances, int index) {
		return index >= 0 ? componentInstances[index] : null;
	}

	//=== public methods =============================================

	// This gets called by the parent streamer as part of the loop for every handler
	// in order to handle assets loading
	// "slod" is passed as a parameter, not the most elegant way to handle this, but we only need the collider streamers, so...
	internal void Update (SLODGroup_v2 slod) {
		switch (state) {
			case 0: // unloaded
				if (wantedEnable) {
					RequestAssetsLoad(slod.componentStreamers, slod.collInstances); // loading started, streamer will hold the engine handle(s)
					state = 1;
					// Falls through in the same frame so loading progress is checked right away.
					goto case 1;
				}
				break;
			case 1: // loading
				if (!wantedEnable) { // require unloading, mark it as unloading but for the next frame or a bit later
					// Unloading waits one second of unscaled time, so pausing with timeScale does
					// not hold it back. If enabling is wanted again within that second, case 4
					// reverts instead of unloading.
					unloadTime = Time.unscaledTime + 1f;
					state = 4;
					goto case 4;
				}
				if (HandleAllLoadedAssets(slod.componentStreamers)) { // if all assets has been loaded
					state = 2; // state is now loaded, and we'll try enabling the object on the next state case
					goto case 2;
				}
				break;
			case 2: // loaded
				if (!wantedEnable) { // require unloading, mark it as unloading but for the next frame or a bit later
					unloadTime = Time.unscaledTime + 1f;
					state = 4;
					goto case 4;
				}
				// componentsEnabled is only changed by EnableComponents or DisableComponents,
				// which may run while assets are still loading.
				if (componentsEnabled) { // status might have changed during the loading proccess...
					state = 3;
				}
				break;
			case 3: // loaded and enabled
				if (!componentsEnabled) { // enabling condition has changed during the same frame, let's disable it
					state = 2;
					goto case 2;
				}
				break;
			case 4: // unloading - this is the only state that can be cancelled.
				if (wantedEnable) { // revert to loading if necessary
					state = 1;
					goto case 1;
				} else if (componentsEnabled) { // revert to loaded/enabled if necessary
					state = 3;
					goto case 3;
				} else if (Time.unscaledTime >= unloadTime) { // effective unloading
					RequestAssetsUnload(slod.componentStreamers, slod.collInstances); // request unloading
					state = 0; // unloaded state
					// but goto case 0, in which the wantedLoad is double checked, hence reloading the object if necessary.
					goto case 0;
				}
				break;
		}
	}

	// this will mark the cached asset handle to be loaded, but the actual loading
	// will happen on the next frame.
	private void RequestAssetsLoad (StreamableAsset.ComponentRef[] componentStreamers, CollInstance[] componentInstances) {
		if (streamers != null && streamers.Length > 0) {
			for (int i=0; i<streamers.Length; i++) {
				var component = components[i];
				// When the slot is empty or its collider was destroyed, it takes one from the
				// pool. If the pooled object is not a Collider, the cast yields null and the slot
				// stays empty.
				if (!component) {
					var inst = GetInstance(componentInstances, instances[i]);
					if (inst != null) {
						component = inst.GetInstance() as Collider;
						components[i] = component;
					}
				}

				if (component) {
					var streamer = GetStreamer(componentStreamers, streamers[i]);
					if (streamer != null) {
						streamer.SetComponent(component);
						streamer.RequestLoadAssets();
					}
				}
			}
		}
	}

	// this handles the material setting, and returns a flag to dictate if the
	// load has ended or not (if all components have been set and loaded).
	private bool HandleAllLoadedAssets (StreamableAsset.ComponentRef[] componentStreamers) {
		// Empty slots and slots without a streamer count as done. With no streamers at all,
		// loading completes at once.
		bool complete = true;

		if (streamers != null && streamers.Length > 0) {
			for (int i=0; i<streamers.Length; i++) {
				if (components[i] != null) {
					var streamer = GetStreamer(componentStreamers, streamers[i]);
					if (streamer != null && !streamer.HandleLoadedAssets()) {
						complete = false;
					}
				}
			}
		}

		return complete;
	}

	public void UnloadAssets (StreamableAsset.ComponentRef[] componentStreamers, CollInstance[] componentInstances) {
		// This requests the unload and marks the handler as unloaded.
		if (state != 0) {
			RequestAssetsUnload(componentStreamers, componentInstances);
			state = 0;
		}
	}

	// actual unloading, in which the two handles are released
	private void RequestAssetsUnload (StreamableAsset.ComponentRef[] componentStreamers, CollInstance[] componentInstances) {
		if (streamers != null && streamers.Length > 0) {
			for (int i=0; i<streamers.Length; i++) {
				var component = components[i];
				if (component) {
					var streamer = GetStreamer(componentStreamers, streamers[i]);
					if (streamer != null) {
						streamer.RequestUnloadAssets();
						// The component is detached only once the streamer reports its assets
						// released.
						if (streamer.released) {
							streamer.UnsetComponent();
						}
					}

					var inst = GetInstance(componentInstances, instances[i]);
					// Only pooled colliders go back to the pool and clear their slot. Colliders
					// that are not pooled stay in place.
					if (inst != null) {
						inst.ReleaseInstance(component);
						components[i] = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// This forces the loaded-and-enabled state without requesting any assets.
	/// </summary>
	public void SetAsLoaded () {
		wantedEnable = true;
		state = 3;
		EnableComponents();
	}

	public void SetAsUnloaded () {
		wantedEnable = false;
		state = 0;
		DisableComponents();
	}

	public void ToggleComponents (bool enable) {
		if (enable) {
			EnableComponents();
		} else {
			DisableComponents();
		}
	}

	public void EnableComponents () {
		if (components != null) {
			for (int j=0; j!=components.Length; ++j) {
				var coll = components[j];
				// The rigidbody is touched only when this collider actually changes, so
				// already-enabled colliders leave it alone.
				if (coll && !coll.enabled) {
					coll.enabled = true;
					var rb = coll.attachedRigidbody;
					if (rb && !rb.detectCollisions) {
						rb.detectCollisions = true;
					}
				}
			}
		}
		// The flag is set even when components is null, so Update's state checks follow it.
		componentsEnabled = true;
	}

	public void DisableComponents () {
		if (components != null) {
			for (int j=0; j!=components.Length; ++j) {
				var coll = components[j];
				if (coll && coll.enabled) {
					coll.enabled = false;
					var rb = coll.attachedRigidbody;
					if (rb && rb.detectCollisions) {
						rb.detectCollisions = false;
					}
				}
			}
		}
		componentsEnabled = false;
	}

	public bool HasCollider (Collider coll) {
		if (components != null && components.Length > 0) {
			for (int i=0; i!=components.Length; ++i) {
				if (components[i] == coll) {
					return true;
				}
			}
		}
		return false;
	}
	
	public void GetColliders (List<Collider> result) {
		if (components != null && components.Length > 0) {
			for (int i=0; i!=components.Length; ++i) {
				var coll = components[i];
				// Contains keeps a collider shared by several handlers from being added twice.
				if (coll && !result.Contains(coll)) {
					result.Add(coll);
				}
			}
		}
	}

	public List<PhysicMaterial> GatherMaterials () {
		var list = new List<PhysicMaterial>();
		if (components != null) {
			for (int i=0; i!=components.Length; ++i) {
				if (components[i] != null) {
					var mat = components[i].sharedMaterial;
					if (!list.Contains(mat)) {
						list.Add(mat);
					}
				}
			}
		}
		return list;
	}

	public void Setup () {
	}

	//=== events messaging ==========================

	public void OnMaterialChanged (StreamableAsset.ComponentRef[] componentStreamers, FDynamicMatChangeInfo info) {
		if (streamers != null && streamers.Length > 0) {
			for (int i=0; i<streamers.Length; i++) {
				var streamer = GetStreamer(componentStreamers, streamers[i]);
				if (streamer != null) {
					streamer.OnMaterialChanged(info);
				}
			}
		}
	}

	//=== utils ============================================

	// Checks if the passed Component is found in the componentStreamers contained Component's
	private static int FindStreamerIndex (StreamableAsset.ComponentRef[] componentStreamers, Collider component) {
		for (int i=0; i<componentStreamers.Length; i++) {
			var item = componentStreamers[i];
			if (item != null && item.collider == component) {
				return i;
			}
		}
		return -1;
	}

	// Checks if the passed Component is found in the componentInstances contained Component's
	private static int FindInstanceIndex (CollInstance[] componentInstances, Collider component) {
		for (int i=0; i<componentInstances.Length; i++) {
			var item = componentInstances[i];
			if (item != null && item.collider == component) {
				return i;
			}
		}
		return -1;
	}

	public static implicit operator bool (SLODCollHandler self) {
		// False only for a null reference.
		return !(self == null);
	}

}
