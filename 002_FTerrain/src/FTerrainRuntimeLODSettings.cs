using UnityEngine;

/// <summary>
/// Runtime Unity Terrain settings for one LOD level of a FUnityTerrainRoot, applied to a cell's
/// terrain when it is set to that level.
/// </summary>
[System.Serializable]
public class FTerrainRuntimeLODSettings
{
	public float detailObjectDistance = 80f;
	public float detailObjectDensity = 1f;
	public bool castShadows = true;

	public void ApplyToTerrain(Terrain terrain)
	{
		if (terrain == null)
			return;

		terrain.detailObjectDistance = detailObjectDistance;
		terrain.detailObjectDensity = detailObjectDensity;
		terrain.castShadows = castShadows;
	}
}
