/*
 * Collects scene renderers, filters them, and snapshots or resets their lightmap index and tiling
 * offset. AtlasInfo records one renderer's atlas placement so it can be reapplied later,
 * optionally shifted by a base slot index. The value 255 marks a renderer without a lightmap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FLightmappingUtils  
{
	/// <summary>
	/// A scale of 1,1 with offset 0,0 covers the whole lightmap, with no atlas sub-rectangle.
	/// </summary>
	static readonly Vector4 defTilingOffset = new Vector4(1f, 1f, 0f, 0f);

	[Serializable]
	// Atlasing class for storing and replicating lightmap atlasing info.
	public class AtlasInfo {
		public Renderer renderer;
		public int lightmapIndex;
		public Vector4 tilingOffset;

		public AtlasInfo()
		{
			renderer = null;
			lightmapIndex = 255;
			tilingOffset = Vector4.zero;
		}

		public AtlasInfo(Renderer aRenderer) : this()
		{
			if(aRenderer != null) {
				renderer = aRenderer;
				lightmapIndex = aRenderer.lightmapIndex;
				tilingOffset = aRenderer.lightmapTilingOffset;
			}
		}

		/// <summary>
		/// baseIndex shifts the recorded slot. For example, a recorded index 3 with baseIndex 25 is
		/// written as 28. With tileOffsetOnly set, the renderer keeps its current index and only
		/// the offset is restored.
		/// </summary>
		public void Apply(int baseIndex=0, bool tileOffsetOnly=false)
		{
			if(renderer != null) {
				if (!tileOffsetOnly)
				{
					renderer.lightmapIndex = lightmapIndex+baseIndex;
				}
				renderer.lightmapTilingOffset = tilingOffset;
			}
		}

	}

	/// <summary>
	/// Appends to the list without clearing it. Renderers that are null or have hide flags on their
	/// GameObject are then removed.
	/// </summary>
	public static void GetAllRenderersInScene(List<Renderer> renderList)
	{
		if(renderList == null) return;
		Renderer[] allRenderers = GameObject.FindObjectsOfType<Renderer>();
		renderList.AddRange(allRenderers);
		ExcludeInvalidRenderers(renderList);
	}

	// Excludes null renderers and renderers whose game object has hide flags set.
	public static void ExcludeInvalidRenderers(List<Renderer> renderList)
	{
		if(renderList == null) return;
		 	renderList.RemoveAll(x => 
			(x == null) ||
			(x.gameObject == null) ||
			(x.gameObject.hideFlags != 0)
			);
	}

	/// <summary>
	/// Mutates the caller's list by removing invalid renderers first. It then returns one AtlasInfo
	/// per remaining renderer, in list order, or null for a null list.
	/// </summary>
	public static List<AtlasInfo> GetAtlasInfo(List<Renderer> renderList)
	{
		if(renderList == null) return null;
		ExcludeInvalidRenderers(renderList);
		int count = renderList.Count;
		List<AtlasInfo> lstAtlasInfo = new List<AtlasInfo>(count);
		foreach(Renderer rend in renderList) {
			AtlasInfo aInfo = new AtlasInfo(rend);
			lstAtlasInfo.Add(aInfo);
		}
		return lstAtlasInfo;
	}

	/// <summary>
	/// Keeps renderers with lightmapIndex from 0 to 254. For example, -1 and 255 are removed and
	/// 254 is kept.
	/// </summary>
	public static void LightmappedOnly(List<Renderer> renderList)
	{
		if(renderList == null) return;
		renderList.RemoveAll(x =>
			(x == null) ||
			(x.lightmapIndex < 0) ||
			!(x.lightmapIndex < 255)
			);
	}

	public static void ClearLightmapData(List<Renderer> renderList)
	{
		if(renderList == null) return;
		foreach(Renderer rend in renderList) {
			ClearLightmapData(rend);
		}
	}

	/// <summary>
	/// Marks the renderer as unmapped and restores the full-lightmap tiling offset.
	/// </summary>
	public static void ClearLightmapData(Renderer rend)
	{
		if(rend == null) return;
		rend.lightmapIndex = 255;
		rend.lightmapTilingOffset = defTilingOffset;
	}
}
