using UnityEngine;

/// <summary>
/// details data but flat, for easy access and editing
/// </summary>
[System.Serializable]
public struct FDetailPrototype{
	/// <summary>
	/// Int value of DetailMapIndex, used for comparissons
	/// </summary>
	/// <value>The detail map index.</value>
	public int DetailMapIndex{get{
			// Compares the enum through its underlying int value.
			return (int)detailMapIndex;
		}
	}
	public TerrainCell.DetailMaps.Index detailMapIndex;
	public Mesh mesh;
	public Material material;
	/// <summary>
	/// The relative amount of maximum x instances to those of other details in its detail map.
	/// </summary>
	public float relativeDensity;
  /// <summary>
  /// The base unit height, width, depth = 1m.
  /// Specifies the size multipliers for Details
  /// </summary>
	public Vector3 relativeScale;
	//scale range
	public Vector2 uniformScaleRange;
	//density and scale
	public float densityScaleFactor;
	/// <summary>
	/// How many instances can spawn during runtime(per cell instance). This will make a local(per cell) fill up with Instances.
	/// </summary>
	public int runtimePerCellMaxInstances;
	/// <summary>
	/// The healthy value from 0 to 1, where 1 is always healthy, and 0 will completely revert to aborted, lesser values are somewhat in between.
	/// </summary>
	public float healthyPercentage;
	/// <summary>
	/// Presumably blended by healthyPercentage elsewhere; both must be set or they default to
	/// transparent black.
	/// </summary>
	public Color unhealthyColor;
	public Color healthyColor;
}

/// <summary>
/// Detail instance. Must be put in a Terrain Cell Graphics
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PoolableDetail : FPoolableBehaviour
{
	/// <summary>
	/// Public so the references can be set in the inspector, but CacheReferences overwrites them
	/// from the object's own components.
	/// </summary>
	public MeshFilter cachedMeshFilter;
	public MeshRenderer cachedMeshRenderer;
	protected override void CacheReferences()
	{
		base.CacheReferences();
		cachedMeshFilter=cachedGameObject.GetComponent<MeshFilter>();
		cachedMeshRenderer=cachedGameObject.GetComponent<MeshRenderer>();		
	}
}
