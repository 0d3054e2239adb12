/*
 * Records which material a renderer had and which replaced it, and provides a vehicle cubemap
 * handler that passes cubemap changes to a color handler on the same GameObject when there is one.
 * When that color handler is assigned or found in Awake, the base Awake is skipped and new
 * cubemaps go to its SetCubemap; otherwise the base handler behaviour runs.
 */
using UnityEngine;
using System;

[Serializable]
public class FDynamicMatChangeInfo
{
	public Material originalMat;
	public Material newMaterial;
	public Renderer renderer;
	
	public FDynamicMatChangeInfo()
	{
		this.renderer	= null;
		this.originalMat= null;
		this.newMaterial=null;
	}
	
	public FDynamicMatChangeInfo(Renderer rend, Material original, Material newMat)
	: this()
	{
		this.renderer	= rend;
		this.originalMat= original;
		this.newMaterial= newMat;
	}
}

public class FDynamicCubemHandlerVehicle : FDynamicCubemapHandler
{
	public FCustomColorHandlerVehicle colorHandler;
	
	public FDynamicCubemHandlerVehicle() {}
	
	public override void Awake ()
	{
		if(colorHandler == null) colorHandler = gameObject.GetComponent<FCustomColorHandlerVehicle>();
		// Returning here means the base Awake never runs for this object, so any setup done there
		// is skipped while a color handler exists.
		if(colorHandler != null) return; //DynamicCubem success. Stop here, leave the color handler work with the cubemaps

		base.Awake ();
	}
	
	public override void OnCubemapChanged (FSACubemapStreamer streamer, Cubemap newCubemap)
	{
		if(colorHandler != null) colorHandler.SetCubemap(newCubemap);
		else base.OnCubemapChanged (streamer, newCubemap);
	}
}
