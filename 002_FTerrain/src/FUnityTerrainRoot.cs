/*
 * Keeps a grid of terrain cells and sends coordinate lookups and height edits to the cell that
 * covers them. The coordinate lookup turns the input into a fraction of the area using
 * bottomLeftCorner and size. The height setter instead centres a world position on
 * completeTerrainSize. Both build a row-major cell id from cellGridWidth and cellGridHeight, so
 * the grid fields and cells must be set before either is called.
 */
using UnityEngine;


  public class FUnityTerrainRoot : MonoBehaviour 
	{
		public Vector2 completeTerrainSize;
		public Vector2d center;
		public Vector2d extents;
		
		
		public Vector2d size;
		public Vector2d bottomLeftCorner;
		public Vector3 completeTerrainStartPosition;
		
		public int cellGridWidth;
		public int cellGridHeight;
		
		public FUnityTerrainCell[] cells;

	public  FTerrainRuntimeLODSettings[] runtimeLodSettings;  

		/// <summary>
		/// Pushes runtime settings into each cell in turn, skipping null entries.
		/// </summary>
		public void ApplyLodSettings()
		{
			if(cells != null)
			{
				for(int i=0; i< cells.Length; i++)
				{
					
					if(cells[i] != null)
					{
						cells[i].ApplyRuntimeTerrainSettings();
					}
					
				}
			}
		}
		
		public Vector3 LocalWorldPositionAtCoords(Vector2d inCoords)
		{
			Vector2d uvPos =  new Vector2d(0,0);
			
			
			// Out-of-bounds coordinates are only logged here; the lookup still runs and the range
			// check below catches any resulting bad column or index.
			if(inCoords.x> bottomLeftCorner.x + size.x || inCoords.x < bottomLeftCorner.x)
			{
				Debug.LogError("TerrainRoot ,LocalWorldPositionAtCoords > out of cell bounds " + inCoords.ToString() + " bottomLeft " + bottomLeftCorner.ToString());
			}
			
			if(inCoords.y > bottomLeftCorner.y + size.y || inCoords.y < bottomLeftCorner.y)
			{
				Debug.LogError ("TerrainRoot , LocalWorldPositionAtCoords > out of cell bounds " + inCoords.ToString() + " bottomLeft " + bottomLeftCorner.ToString());
			}
			
			// Example: with bottomLeftCorner (0,0), size (100,100) and a 4x4 grid, coords (30,80)
			// give uv (0.3,0.8), column 1, row 3, so cellId is 1+3*4=13.
			uvPos.x = ((inCoords.x - bottomLeftCorner.x) / size.x);
			uvPos.y = ((inCoords.y - bottomLeftCorner.y) / size.y);
			
			
			
			int cellIdX = Mathf.FloorToInt((float) ( ( float) cellGridWidth * uvPos.x));
			int cellId = Mathf.FloorToInt( (float) cellIdX + (float) (Mathf.FloorToInt( (float) ( ( float)cellGridHeight * uvPos.y)) * cellGridWidth));
			
			// Rejected ids log and return Vector3.zero, so a zero result can also mean no cell was
			// found.
			if(cellIdX < 0 || cellIdX >= cellGridWidth || cellId > cells.Length -1 || cellId < 0)
			{
				Debug.LogError ("Will GO OUT OF RANGE; uvPos " + uvPos + " cellId " + cellId);
				return Vector3.zero;
			}
			
			FUnityTerrainCell cell = cells[cellId];
			
			
			Vector3 worldPosition = cell.LocalWorldPositionAtCoords(inCoords);
			
			return worldPosition;
		}

		public void SetHeightAtPosition(Vector3 pos)
		{
			
			
			Vector3 fromStartP = pos;
			// Treats the local origin as the terrain centre: with completeTerrainSize (200,200), x
			// of -100 becomes 0 and x of 100 becomes 200.
			fromStartP.x += completeTerrainSize.x / 2f;
			fromStartP.z += completeTerrainSize.y / 2f;
			
			
			Vector2 uvPos  = Vector2.zero;
			
			uvPos.x = fromStartP.x / ( completeTerrainSize.x);
			// The z axis of the position maps to the grid's row axis.
			uvPos.y = fromStartP.z / ( completeTerrainSize.y);
			
			
			int cellIdX =  Mathf.FloorToInt((float) uvPos.x * cellGridWidth);
			
			int cellIdY = Mathf.FloorToInt((float) uvPos.y * cellGridHeight);
			
			// Same row-major index as the coords lookup. A column outside the grid would wrap into
			// a neighbouring row, so it is rejected along with ids outside the array.
			int cellId =  Mathf.FloorToInt((float) (cellIdX + cellIdY * cellGridWidth));
			
			if(cellIdX >= 0 && cellIdX < cellGridWidth && cellId >= 0 && cellId < cells.Length)
				cells[cellId].SetHeight(pos);
			else
				Debug.LogError ("FUnityTerrainRoot SetheightAtPosition on cell found, id would have been " + cellId);
		}
	}
