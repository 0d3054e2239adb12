/*
 * Vehicle variant of the color handler whose SetCubemap ignores a null texture, so flagged entries
 * keep their current cubemap.
 */
using UnityEngine;
using System.Collections.Generic;

public class FCustomColorHandlerVehicle : FCustomColorHandler 
{
	public List<Material> cubemapMaterials;
	public Color defaultColor;
	public override void Start () 
	{
		base.Start ();
	
		
	}
	
	public override void SetupMaterialAndRenderers()
	{
		base.SetupMaterialAndRenderers();
		
	}
	public override void SetCubemap(Texture cubeMap)
	{

		if(cubeMap==null)
		{
			return;
		}

		base.SetCubemap (cubeMap);
		
	}
	
	
}
