#define FIND_SLODGROUPS

using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Reflection Probe/Realtime/Cubemap Handler")]
public class RealtimeCubemapHandler : MonoBehaviour
{
	private const string cubeProp = "_Cube";

	[Tooltip( "If set and valid will be used instead of searching for a valid renderer to work on." )]
	public RealtimeCubemapRenderer rendererPreferenceOverride = null;
	[Tooltip( "The material filters to decide which materials should not be set (Ex: asset reflection cubemaps should not be replaced)" )]
	public MaterialFilter[] excludeFilters = null;
	[Tooltip( "Discovery should be executed automatically if true - the materials need to be exposed in the inspector (i.e. serialized message)")]
	public bool findMaterialsOnAwake = false;
	[Tooltip( "The materials which use realtime cubemap (will be set to null (commonly) and set to realtime rendered texture if it exists)")]
	public Material[] materials = null;

	public string preferredRendererID = string.Empty;

	private RealtimeCubemapRenderer bestRenderer = null;
	
	private RenderTexture currentRenderTexture = null;

	public void GetMaterialsFromChildrenRenderers(bool clearOldMaterials) 
	{
		GetMaterialsFromChildrenRenderers(excludeFilters, clearOldMaterials);
	}

	public void GetMaterialsFromChildrenRenderers(MaterialFilter[] excludeFilters, bool clearOldMaterials) 
	{
		GetMaterialsFromRenderers(GetComponentsInChildren<Renderer>(), excludeFilters, clearOldMaterials);
	}

	public void GetMaterialsFromRenderers(Renderer[] childRend, MaterialFilter[] excludeFilters, bool clearOldMaterials) 
	{
		List<Material> newMaterials = new List<Material>();

		for( int r = 0; r < childRend.Length; ++r )
		{
			Renderer rend = childRend[r];

			if( !rend )
				continue;

			Material[] mats = rend.sharedMaterials;

			for( int i = 0; i < mats.Length; ++i )
			{
				Material mat = mats[i];

				if( mat && mat.HasProperty(cubeProp) )
				{
					mat.SetTexture(cubeProp, null);

					if( !newMaterials.Contains(mat) )
						newMaterials.Add(mat);
				}
			}
		}

		SetMaterials(newMaterials, excludeFilters, clearOldMaterials);
	}

#if FIND_SLODGROUPS
	public void GetMaterialsFromChildrenSLODGroups(bool clearOldMaterials) 
	{
		GetMaterialsFromChildrenSLODGroups(excludeFilters, clearOldMaterials);
	}

	public void GetMaterialsFromChildrenSLODGroups(MaterialFilter[] excludeFilters, bool clearOldMaterials) 
	{
		GetMaterialsFromSLODGroups(GetComponentsInChildren<SLODGroup_v2>(), excludeFilters, clearOldMaterials);
	}

	public void GetMaterialsFromSLODGroups(SLODGroup_v2[] components, MaterialFilter[] excludeFilters, bool clearOldMaterials) 
	{
		List<Material> newMaterials = new List<Material>();

		for( int r = 0; r < components.Length; ++r )
		{
			SLODGroup_v2 sGroup = components[r];

			if( !sGroup )
				continue;

			List<Material> mats = sGroup.GetMaterialsPostBake(-1);

			for( int i = 0, l = mats.Count; i < l; ++i )
			{
				Material mat = mats[i];

				if( mat && mat.HasProperty(cubeProp) )
				{
					mat.SetTexture(cubeProp, null);

					if( !newMaterials.Contains(mat) )
						newMaterials.Add(mat);
				}
			}
		}

		SetMaterials(newMaterials, excludeFilters, clearOldMaterials);
	}
#endif

	public void SetMaterials(List<Material> newMaterials, MaterialFilter[] excludeFilters, bool clearOldMaterials) 
	{
		if( newMaterials != null && newMaterials.Count > 0 ) 
		{
			newMaterials.RemoveAll(x => x == null);

			if( excludeFilters != null && excludeFilters.Length > 0 ) 
			{
				newMaterials.RemoveAll(x => Array.FindIndex(excludeFilters, f => f.Match(x)) >= 0);
			}

			if( !clearOldMaterials && materials != null ) 
			{
				newMaterials.RemoveAll(x => Array.IndexOf(materials, x) >= 0);
				int l = materials.Length;
				Array.Resize(ref materials, l + newMaterials.Count);
				newMaterials.CopyTo(materials, l);
			} 
			else 
			{
				materials = newMaterials.ToArray();
			}
		}
	}

	protected void OnEnable() 
	{
		if( findMaterialsOnAwake ) 
		{
			// This should not be true, as materials should be found at editor only
			if( materials == null || materials.Length == 0 ) 
			{
				findMaterialsOnAwake = false;
				GetMaterialsFromChildrenRenderers(false);
			}
		}

		FindBestRenderer();

		RealtimeCubemapRenderer.onRendererRegistered -= OnRendererRegistered;
		RealtimeCubemapRenderer.onRendererRegistered += OnRendererRegistered;

		RealtimeCubemapRenderer.onRendererDeregistered -= OnRendererDeregistered;
		RealtimeCubemapRenderer.onRendererDeregistered += OnRendererDeregistered;

		RealtimeCubemapRenderer.onRendererRenderTextureChanged -= OnRendererRenderTextureChanged;
		RealtimeCubemapRenderer.onRendererRenderTextureChanged += OnRendererRenderTextureChanged;
	}

	protected void OnDisable() 
	{
		RealtimeCubemapRenderer.onRendererRegistered -= OnRendererRegistered;
		RealtimeCubemapRenderer.onRendererDeregistered -= OnRendererDeregistered;
		RealtimeCubemapRenderer.onRendererRenderTextureChanged -= OnRendererRenderTextureChanged;

		SetBestRenderer(null);
	}
	
	private void OnRendererRegistered(RealtimeCubemapRenderer rtRend) 
	{
		if( rtRend != bestRenderer )
			FindBestRenderer();
	}

	private void OnRendererDeregistered(RealtimeCubemapRenderer rtRend) 
	{
		if( rtRend == bestRenderer )
			FindBestRenderer();
	}
	
	private void OnRendererRenderTextureChanged(RealtimeCubemapRenderer rtRend) 
	{
		if( rtRend == bestRenderer )
			SetBestRenderer(rtRend);
	}

	public void FindBestRenderer() 
	{
		SetBestRenderer(GetPreferredRenderer());
	}

	private void SetBestRenderer(RealtimeCubemapRenderer rtRender) 
	{
		bestRenderer = rtRender;

		RenderTexture newRenderTexture = null;

		if( bestRenderer )
		{
			newRenderTexture = bestRenderer.renderTexture;
		}

		if( newRenderTexture != null && currentRenderTexture != newRenderTexture && materials != null && materials.Length > 0 ) 
		{
			for( int i = 0; i < materials.Length; ++i ) 
			{
				Material mat = materials[i];

				if( mat ) 
				{
					mat.SetTexture(cubeProp, newRenderTexture);
				}
			}
		}

		currentRenderTexture = newRenderTexture;
	}

	public RealtimeCubemapRenderer GetPreferredRenderer() 
	{
		RealtimeCubemapRenderer bestRenderer = rendererPreferenceOverride;

		if( bestRenderer == null || !bestRenderer.canRender) 
		{
			bestRenderer = RealtimeCubemapRenderer.GetBestInstance(preferredRendererID);
		}
		
		return bestRenderer;
	}
	
	[System.Serializable]
	public class MaterialFilter 
	{
		public bool disabled = false;

		public string nameContainsString = null;
		public string nameDoesNotContainString = null;

		public bool Match(Material mat)
		{
			if( disabled )
				return false;

			bool match = true;
			bool filterSet = false;

			if( match && !string.IsNullOrEmpty(nameContainsString) ) 
			{
				string name = mat.name;
				match = match && name.Contains(nameContainsString);
				filterSet = true;
			}
			
			if( match && !string.IsNullOrEmpty(nameDoesNotContainString) ) 
			{
				string name = mat.name;
				match = match && ! name.Contains(nameDoesNotContainString);
				filterSet = true;
			}

			return filterSet && match;
		}
	}
}
