/*
 * Collects the materials used by this object's child renderers and pushes color, cubemap and
 * shader property changes to them through per-material info entries. FindMaterials fills
 * handledMaterials, adding one entry for each distinct shared material not already listed and
 * recording every renderer that uses it. SetupMaterialAndRenderers runs on Awake unless
 * dontSetUpOnAwake is set. It can make material copies, puts them on matching renderers and fills
 * handledRenderers. Each setter loops over handledMaterials and skips entries by their
 * changeColor, handleCubemap or CheckProperty result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FCustomColorHandler : MonoBehaviour
{
	public FCustomColorHandlerMaterialInfo[] handledMaterials;
	public bool instanceMaterials;
	Material[] instancedMaterials;
	/// <summary>
	/// Rebuilt from empty on each SetupMaterialAndRenderers call, and holds each claimed child
	/// renderer once.
	/// </summary>
	public List<Renderer> handledRenderers;
	public bool dontSetUpOnAwake;
	public string cubemapProperty="_Cube";
	
	
	
	public virtual void Awake()
	{
		// Setup is then left to an explicit SetupMaterialAndRenderers call.
		if(dontSetUpOnAwake)
		{
			return;
		}
		SetupMaterialAndRenderers();
	}
	
	public virtual void Start()
	{
		
		
		
	}
	void OnDestroy()
	{
		for (int i = 0; i < handledMaterials.Length; i++)
		{
			handledMaterials[i].ClearInstanceMaterial();
		}
	}

	
	public virtual void SetupMaterialAndRenderers()
	{
		// Without the includeInactive argument, renderers on inactive children are not returned,
		// so they are never matched or swapped.
		Renderer[] rend=GetComponentsInChildren<Renderer>();
		int i=0;
		int j=0;
		// Copies must exist before the loop below, which swaps them onto matching renderers. A copy
		// made by an earlier call is kept, since the renderers already show it.
		if(instanceMaterials)
		{
			for(i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].matInstance==null)
					handledMaterials[i].CreateMatInstance();
			}
		}
		handledRenderers=new List<Renderer>();
		
		for(i=0;i<rend.Length;i++)
		{
			for(j=0;j<handledMaterials.Length;j++)
			{
				// Matching is against each entry's original material or its copy. The Contains check
				// means only the first matching entry claims a renderer.
				if((rend[i].sharedMaterial==handledMaterials[j].material || rend[i].sharedMaterial==handledMaterials[j].GetMaterial()) && !handledRenderers.Contains(rend[i]))
				{
					if(instanceMaterials)
					{
						// The swap happens only in instance mode; otherwise the renderer is only
						// recorded.
						rend[i].sharedMaterial=handledMaterials[j].GetMaterial();
					}
					
					handledRenderers.Add(rend[i]);
					
		
				}
			}
		}
	}
	
	public virtual void FindMaterials()
	{
	
		Renderer[] rend=GetComponentsInChildren<Renderer>();
		// Existing entries are copied first and kept unchanged, so a repeat call only appends
		// materials not yet listed.
		List<FCustomColorHandlerMaterialInfo> infos=new List<FCustomColorHandlerMaterialInfo>();
		
		if(handledMaterials!=null)
		{
			for(int j=0;j<handledMaterials.Length;j++)
			{
				infos.Add(handledMaterials[j]);	
			}
		}
		for(int i=0;i<rend.Length;i++)
		{
			
			bool materialAlreadyAdded=false;
			
			for(int j=0;j<infos.Count;j++)
			{
				// infos grows during this loop, so later renderers sharing a material added
				// earlier in this pass are skipped. The test uses only each entry's original
				// material, not its copy.
				if(rend[i].sharedMaterial==infos[j].material )
				{
					materialAlreadyAdded=true;

				}
			}
			if(!materialAlreadyAdded && rend[i].sharedMaterial!=null)
			{
				// Example: renderers using A, A, B on an empty list give two entries, A with two
				// renderers and B with one.
				FCustomColorHandlerMaterialInfo newinfo=new FCustomColorHandlerMaterialInfo(rend[i].sharedMaterial);
				List<Renderer> rends=new List<Renderer>();
				
				
				// The scan starts at 0 and includes rend[i] itself, so rends always holds at least
				// one renderer.
				for(int k=0;k<rend.Length;k++)
				{
					if(rend[k].sharedMaterial==rend[i].sharedMaterial)
					{
						 rends.Add(rend[k]);
					}
				}
				if(rends.Count>0)
				{
					newinfo.renderers=rends.ToArray();
				}

				// Only materials whose shader has a _Cube property are flagged, which is what
				// SetCubemap checks.
				if(rend[i].sharedMaterial.HasProperty("_Cube"))
				{
					newinfo.handleCubemap=true;
					
				}
				infos.Add(newinfo);
				
			}
		}
		
		handledMaterials=infos.ToArray();
		
	
	}
	
	public virtual void ForceMaterial(Material mat)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].changeColor)
				{
					handledMaterials[i].SetTmpMaterial(mat);

				}
			}
		}
	}
	
	public virtual void RevertMaterial()
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].changeColor)
				{
					handledMaterials[i].RestoreMaterial();

				}
			}
		}
	}
	
	public virtual void SetColor(Color cl)
	{
		
		SetMainColor(cl);
	}
	/// <summary>
	/// Writes _Color only on entries with changeColor set, the same filter ForceMaterial and
	/// RevertMaterial use.
	/// </summary>
	public virtual void SetMainColor(Color cl)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].changeColor)
				{
					handledMaterials[i].SetColor("_Color", cl);
				}
			}
		}
	}
	public virtual void SetCubemap(Texture cubeMap)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].handleCubemap)
				{
					
					handledMaterials[i].SetTexture("_Cube", cubeMap);
				}
			}
		}
	}
	/// <summary>
	/// The named-property setters filter by CheckProperty instead of changeColor, so they also
	/// reach entries whose changeColor is off.
	/// </summary>
	public virtual void SetFloat(string propertyName,float vl)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].CheckProperty(propertyName))
				{
					handledMaterials[i].SetFloat(propertyName, vl);
				}
			}
		}
	}
	
	public virtual void SetInt(string propertyName,int vl)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].CheckProperty(propertyName))
				{
					handledMaterials[i].SetInt(propertyName, vl);
				}
			}
		}
	}
	
	public virtual void SetColor(string propertyName,Color vl)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].CheckProperty(propertyName))
				{
					handledMaterials[i].SetColor(propertyName, vl);
				
		
				}
			}
		}
	}
	public virtual void SetTexture(string propertyName,Texture vl)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].CheckProperty(propertyName))
				{
					handledMaterials[i].SetTexture(propertyName, vl);
					
					
				}
			}
		}
	}
	public virtual void SetVector(string propertyName,Vector4 vl)
	{
		if(handledMaterials!=null)
		{
			for(int i=0;i<handledMaterials.Length;i++)
			{
				if(handledMaterials[i].CheckProperty(propertyName))
				{
					handledMaterials[i].SetVector(propertyName, vl);
					
					
				}
			}
		}
	}
	
}
