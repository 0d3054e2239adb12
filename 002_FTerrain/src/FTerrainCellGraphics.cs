/*
 * Links a graphics object back to its TerrainCell.
 */
using UnityEngine;

public class FTerrainCellGraphics:MonoBehaviour
{
	public TerrainCell connectedTerrainCell;
}
