using UnityEngine;
using System;

/// <summary>
/// One entry of the scene's layer mask table (SceneControllerGame.layerMasks): the mask used for a
/// FLayerMaskType. The table is global; GetMask reads it.
/// </summary>
[Serializable]
public class FLayerMask
{
	public FLayerMaskType type;
	public LayerMask mask;

	static readonly int kTypeCount = Enum.GetValues(typeof(FLayerMaskType)).Length;
	static LayerMask[] masks = new LayerMask[kTypeCount];

	/// <summary>
	/// Replaces the global table with the given entries; types not listed get an empty mask.
	/// </summary>
	public static void SetLayerMasks(FLayerMask[] layerMasks)
	{
		masks = new LayerMask[kTypeCount];
		for( int i = 0; i < layerMasks.Length; i++ )
			if( layerMasks[i] != null && layerMasks[i].type != FLayerMaskType.None )
				masks[(int)layerMasks[i].type] = layerMasks[i].mask;
	}

	/// <summary>
	/// The mask set for this type; empty (no layer) for None or a type never set.
	/// </summary>
	public static LayerMask GetMask(FLayerMaskType type)
	{
		if( type == FLayerMaskType.None || (int)type >= masks.Length )
			return 0;
		return masks[(int)type];
	}
}
