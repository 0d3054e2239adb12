/*
 * Records a Renderer's lightmap index, tiling offset and shadow flags so they can be written back
 * later. streamedLightmapIndex stays -1 until SetSI supplies one, and AssignSI writes back only
 * when it is above -1.
 */
using UnityEngine;
using System;

#pragma warning disable 0108, 0219, 0162, 0164, 0168

[Serializable]
public class FLightmapObjectData
{
	public Renderer obj;
	/// <summary>
	/// Stored as a byte, so out-of-range indices wrap, e.g. -1 becomes 255.
	/// </summary>
	public byte lIndex;
	public int streamedLightmapIndex;
	public UnityEngine.Vector4 tileOffset;
	public byte type;
	public bool prevCastShadows;
	public bool prevReceiveShadows;
	
	/// <summary>
	/// The remembered shadow flags stay false here, and AssignSI writes them back exactly as they
	/// are.
	/// </summary>
	public FLightmapObjectData(Renderer r)
	{
		this.obj = r;
		this.streamedLightmapIndex = -1;
	}
	
	public FLightmapObjectData(Renderer r, byte t)
	{
		this.obj = r;
		this.type = t;
		this.prevCastShadows = this.obj.castShadows;
		this.prevReceiveShadows = this.obj.receiveShadows;
		this.streamedLightmapIndex = -1;
	}
	
	public virtual int GetLI()
	{
		// Returns 0 when the renderer is null or destroyed, through Unity's object-to-bool check.
		return (this.obj ? this.obj.lightmapIndex : 0);
	}
	
	public virtual void Set()
	{
		this.lIndex = (byte)obj.lightmapIndex;
		this.tileOffset = this.obj.lightmapTilingOffset;
	}
	
	public virtual void Set(int i)
	{
		this.lIndex = (byte)i;
		this.tileOffset = this.obj.lightmapTilingOffset;
	}
	
	public virtual void SetSI(int i)
	{
		this.streamedLightmapIndex = i;
		
		if ((bool)(this.obj))
		{
			this.tileOffset = this.obj.lightmapTilingOffset;
		}
	}
	
	public virtual void AssignSI()
	{
		// Applies only to a live renderer that SetSI gave an index of 0 or more.
		if (((bool)(this.obj) && this.streamedLightmapIndex > -1))
		{
			this.obj.lightmapIndex = this.streamedLightmapIndex;
			this.obj.lightmapTilingOffset = this.tileOffset;
			this.obj.castShadows = this.prevCastShadows;
			this.obj.receiveShadows = this.prevReceiveShadows;
		}
	}
}
