using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Streamed LOD group, as baked: its renderers and colliders are pooled component instances
/// (rendInstances, collInstances) whose assets stream through componentStreamers. While the group
/// is active (Activate, from FMassSLODHandler or SLODGroupsLoader) it keeps its colliders and the
/// renderers of the LOD level chosen by camera distance loaded and enabled; the previous level
/// stays shown until the new one has loaded. Deactivate disables and unloads everything.
/// </summary>
public class SLODGroup_v2 : IStreamableImpl
{
	/// <summary>
	/// The renderers of one LOD level. components, streamers (into componentStreamers) and instances
	/// (into rendInstances) run in parallel; a negative index means none. Pooled slots get their
	/// renderer from the instance when loading and give it back when unloading.
	/// </summary>
	[Serializable]
	public class RendHandler
	{
		public Renderer[] components;
		public int[] streamers;
		public int[] instances;
		public bool componentsEnabled;
		/// <summary>
		/// 0 unloaded, 1 loading, 2 loaded.
		/// </summary>
		public byte state;

		public bool isLoaded { get { return state == 2; } }

		public void Update(bool wanted, StreamableAsset.ComponentRef[] componentStreamers, RendInstance[] rendInstances)
		{
			if (wanted && state == 0)
			{
				RequestLoad(componentStreamers, rendInstances);
				state = 1;
			}
			if (wanted && state == 1 && AllLoaded(componentStreamers))
				state = 2;
			if (!wanted && state != 0 && !componentsEnabled)
				Unload(componentStreamers, rendInstances);
		}

		void RequestLoad(StreamableAsset.ComponentRef[] componentStreamers, RendInstance[] rendInstances)
		{
			if (streamers == null || components == null) return;
			for (int i = 0; i < streamers.Length && i < components.Length; i++)
			{
				if (!components[i] && instances != null && i < instances.Length && instances[i] >= 0)
					components[i] = rendInstances[instances[i]].GetInstance() as Renderer;

				if (components[i] && streamers[i] >= 0 && componentStreamers[streamers[i]] != null)
				{
					componentStreamers[streamers[i]].SetComponent(components[i]);
					componentStreamers[streamers[i]].RequestLoadAssets();
				}
			}
		}

		bool AllLoaded(StreamableAsset.ComponentRef[] componentStreamers)
		{
			bool done = true;
			if (streamers == null || components == null) return done;
			for (int i = 0; i < streamers.Length && i < components.Length; i++)
			{
				if (components[i] && streamers[i] >= 0 && componentStreamers[streamers[i]] != null && !componentStreamers[streamers[i]].HandleLoadedAssets())
					done = false;
			}
			return done;
		}

		public void Unload(StreamableAsset.ComponentRef[] componentStreamers, RendInstance[] rendInstances)
		{
			if (streamers != null && components != null)
			{
				for (int i = 0; i < streamers.Length && i < components.Length; i++)
				{
					Renderer rend = components[i];
					if (!rend) continue;

					StreamableAsset.ComponentRef streamer = streamers[i] >= 0 ? componentStreamers[streamers[i]] : null;
					if (streamer != null)
					{
						streamer.RequestUnloadAssets();
						if (streamer.released) streamer.UnsetComponent();
					}
					if (instances != null && i < instances.Length && instances[i] >= 0)
					{
						rendInstances[instances[i]].ReleaseInstance(rend);
						components[i] = null;
					}
				}
			}
			state = 0;
		}

		public void OnMaterialChanged(StreamableAsset.ComponentRef[] componentStreamers, FDynamicMatChangeInfo info)
		{
			if (streamers == null) return;
			foreach (int s in streamers)
			{
				if (s >= 0 && componentStreamers[s] != null)
					componentStreamers[s].OnMaterialChanged(info);
			}
		}

		public void ToggleComponents(bool enable)
		{
			if (components != null)
			{
				foreach (Renderer rend in components)
				{
					if (rend && rend.enabled != enable) rend.enabled = enable;
				}
			}
			componentsEnabled = enable;
		}
	}

	[Serializable]
	public class LODLevel
	{
		/// <summary>
		/// The level is used while the camera is at most this far from the group's center.
		/// </summary>
		public float maxDistance;
		public RendHandler renderers = new RendHandler();
	}

	/// <summary>
	/// World position the group is streamed by.
	/// </summary>
	public Vector3 center;
	public LODLevel[] lods;
	public SLODCollHandler colliders = new SLODCollHandler();

	public StreamableAsset.ComponentRef[] componentStreamers;
	public RendInstance[] rendInstances;
	public CollInstance[] collInstances;

	private int currentLOD = -1;

	void Awake()
	{
		// Inactive until the grid (FMassSLODHandler) or the cell's SLODGroupsLoader activates it.
		enabled = false;
	}

	public void Activate()
	{
		enabled = true;
	}

	public void Deactivate()
	{
		enabled = false;
	}

	void OnDisable()
	{
		if (lods != null)
		{
			foreach (LODLevel lod in lods)
			{
				if (lod == null || lod.renderers == null) continue;
				lod.renderers.ToggleComponents(false);
				lod.renderers.Unload(componentStreamers, rendInstances);
			}
		}
		if (colliders != null)
		{
			colliders.DisableComponents();
			colliders.UnloadAssets(componentStreamers, collInstances);
			colliders.SetAsUnloaded();
		}
		currentLOD = -1;
	}

	/// <summary>
	/// First level whose maxDistance covers the camera distance, -1 (culled) beyond all; level 0
	/// without a camera.
	/// </summary>
	int FindLOD()
	{
		if (lods == null || lods.Length == 0)
			return -1;

		Camera cam = Camera.main;
		if (!cam)
			return 0;

		float dist = Vector3.Distance(cam.transform.position, center);
		for (int i = 0; i < lods.Length; i++)
		{
			if (lods[i] != null && dist <= lods[i].maxDistance)
				return i;
		}
		return -1;
	}

	void Update()
	{
		currentLOD = FindLOD();

		if (colliders != null)
		{
			colliders.wantedEnable = true;
			colliders.Update(this);
			if (colliders.isLoaded && !colliders.componentsEnabled)
				colliders.EnableComponents();
		}

		if (lods == null)
			return;

		RendHandler wanted = currentLOD >= 0 ? lods[currentLOD].renderers : null;
		bool wantedReady = wanted == null || wanted.isLoaded;
		for (int i = 0; i < lods.Length; i++)
		{
			RendHandler handler = lods[i] != null ? lods[i].renderers : null;
			if (handler == null) continue;

			if (handler != wanted && wantedReady && handler.componentsEnabled)
			{
				// Hidden only now, so the group never shows a gap while the new level loads.
				handler.ToggleComponents(false);
			}
			handler.Update(handler == wanted, componentStreamers, rendInstances);
			if (handler == wanted && handler.isLoaded && !handler.componentsEnabled)
				handler.ToggleComponents(true);
		}
	}

	/// <summary>
	/// The baked materials of one LOD level's renderers, or of all levels for -1.
	/// </summary>
	public List<Material> GetMaterialsPostBake(int lodLevel)
	{
		List<Material> result = new List<Material>();
		if (lods == null || rendInstances == null)
			return result;

		for (int i = 0; i < lods.Length; i++)
		{
			if ((lodLevel >= 0 && i != lodLevel) || lods[i] == null || lods[i].renderers == null || lods[i].renderers.instances == null)
				continue;

			foreach (int idx in lods[i].renderers.instances)
			{
				if (idx < 0 || idx >= rendInstances.Length || rendInstances[idx] == null || rendInstances[idx].actualMats == null)
					continue;

				foreach (Material mat in rendInstances[idx].actualMats)
				{
					if (mat != null && !result.Contains(mat))
						result.Add(mat);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Hands a material swap to every handler, so assets loaded later keep the swapped material.
	/// </summary>
	public override void OnMaterialChanged(FDynamicMatChangeInfo info)
	{
		if (componentStreamers == null)
			return;

		if (lods != null)
		{
			foreach (LODLevel lod in lods)
			{
				if (lod != null && lod.renderers != null)
					lod.renderers.OnMaterialChanged(componentStreamers, info);
			}
		}
		if (colliders != null)
			colliders.OnMaterialChanged(componentStreamers, info);
	}
}
