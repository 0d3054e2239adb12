/*
 * Owns an FTerrain asset and drives its setup: it reads the elevation database's coordinate frame,
 * resets the terrain's cells, supplies pooled cell objects through FPoolManager and turns
 * world-space shifts into degree offsets. A static reference tracks the enabled controller, and
 * GetCellInstance builds the pool on the first miss. Offsets come in through GameController's
 * position-offset event, which is subscribed in OnEnable, and are scaled by the terrain's degrees
 * per world unit before the terrain is repositioned. The splatmap methods copy between one
 * full-size texture and the cells returned by SubCellsInRectAtMaxDepth2.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FTerrain
{
	public class FTerrainController : MonoBehaviour
	{
		//---------------------
		#region Configuration
		[Header("- Configuration")]
		[Header("Terrain Controller")]
		public PlanetDatabaseController m_DbController;
		public GameObject cellPrefab;
		#endregion

		//---------------------
		#region Run time
		[Header("- Runtime")]
		public FTerrain terrain;
		
		/// <summary>
		/// Holds -1 until CreateCellPool registers a prototype; DestroyPool passes it by reference
		/// to FPoolManager.
		/// </summary>
		public static int cellPrototypeId = -1;
		/// <summary>
		/// Backing field for actualTerrain; OnEnable sets it to this controller and OnDisable
		/// clears it.
		/// </summary>
		public static FTerrainController _actualTerrain = null;

		#endregion

		public PlanetDatabaseController dbController
		{
			get
			{
				if (m_DbController == null)
				{
					// The scene lookup runs only while the field is null; the result is cached for
					// later calls.
					m_DbController = (PlanetDatabaseController)Object.FindObjectOfType(typeof(PlanetDatabaseController));
				}
				return m_DbController;
			}
		}
		public static FTerrainController actualTerrain
		{
			set { _actualTerrain = value; }
			get
			{
				if (_actualTerrain == null)
				{
					// Falls back to a scene search when no enabled controller has registered
					// itself.
					_actualTerrain = (FTerrainController)Object.FindObjectOfType(typeof(FTerrainController));
				}
				return _actualTerrain;
			}
		}
		/// <summary>
		/// Builds a GameObject named "Terrain", adds a controller and gives it a new FTerrain
		/// instance that points back to that controller.
		/// </summary>
		public static FTerrainController Create()
		{
			FTerrainController result = null;
			GameObject go = new GameObject("Terrain");
			if (go)
			{
				result = go.AddComponent<FTerrainController>();
			
				if (result != null)
				{
					result.terrain = ScriptableObject.CreateInstance<FTerrain>();
					result.terrain.controller = result;	
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// On a miss it builds the pool on the first controller found in the scene and retries
		/// once, logging the pool length if the pool is still empty.
		/// </summary>
		public static PoolableCell GetCellInstance()
		{
			PoolableCell cell = (PoolableCell)(FPoolManager.GetInstance(cellPrototypeId));
			
			if (cell == null)
			{
				FTerrainController tc = (FTerrainController)(Object.FindObjectOfType(typeof(FTerrainController)));
				tc.CreateCellPool();
				
				cell = (PoolableCell)(FPoolManager.GetInstance(cellPrototypeId));
				if (cell == null)
				{
					int len = FPoolManager.GetPoolLength(cellPrototypeId);
					Debug.LogWarning("Cells pool is too short (length: " + len + ").");
				}
			}
			
			return cell;
		}

#region Update
		/// <summary>
		/// Base count that ComputeCellPoolLength adds to, so each CreateCellPool() call adds the
		/// LOD squares to the current value again.
		/// </summary>
		public int numberOfCellInstances = 500;
        public int randomSeed = 1338;
        public List<Texture2D> paintBrushes = new List<Texture2D>();
		public Transform m_SaRoot;
		public Vector2d offsetInDegrees;
    	public Transform saRoot
    	{
    		get {
    			if (m_SaRoot == null)
    			{
    				// Created on first access as an empty GameObject named after this one with a
    				// ".STREAMING.ROOT" suffix.
    				m_SaRoot = new GameObject(string.Format ("{0}.STREAMING.ROOT", gameObject.name)).GetComponent<Transform>();
    			}
    			return m_SaRoot;
    		}
    	}
		private void Awake()
        {
            // Seeding in Awake, before Start builds the terrain, makes the random sequence repeat
            // for a given randomSeed.
            Random.seed = randomSeed;
        }

        // Use this for initialization
		private void Start()
        {
            SetToStartState();
        }
#endregion
		
#region MonoBehaviors
		private void OnEnable()
		{
			// Removing before adding leaves a single subscription even if OnEnable runs twice.
			GameController.onGeneralPositionOffsetUpdate -= AddOffset;
			GameController.onGeneralPositionOffsetUpdate += AddOffset;
			actualTerrain = this;
		}

		private void OnDisable()
		{
			GameController.onGeneralPositionOffsetUpdate -= AddOffset;
			actualTerrain = null;
		}

		/// <summary>
		/// Converts a world delta on X/Z into degrees with ratio = extentsInDegrees / extents per
		/// axis and adds it to the current offset; e.g. extents 1000 spanning 2 degrees gives 0.002
		/// deg/unit, so a 100-unit shift adds 0.2 degrees. Both extents must be nonzero.
		/// </summary>
		public void AddOffset(Vector3 deltaOffset)
		{
			Vector2d finalDelta = new Vector2d(deltaOffset.x, deltaOffset.z); 
			Vector2d ratio = terrain.extentsInDegrees;
			Vector2d size = (Vector2d)terrain.extents;
			ratio.x /= size.x; 
			ratio.y /= size.y;
			finalDelta *= ratio;
			SetOffsetInDegrees(offsetInDegrees + finalDelta);
		}

		/// <summary>
		/// Same scaling as AddOffset, but the result replaces offsetInDegrees instead of adding to
		/// it.
		/// </summary>
		public void SetOffset(Vector3 deltaOffset)
		{
			Vector2d finalDelta = new Vector2d(deltaOffset.x, deltaOffset.z); 
			Vector2d ratio = terrain.extentsInDegrees;
			Vector2d size = (Vector2d)terrain.extents;
			ratio.x /= size.x; 
			ratio.y /= size.y;
			finalDelta *= ratio;

			SetOffsetInDegrees(finalDelta);
		}

		public void SetOffsetInDegrees(Vector2d degOffset)
		{
			offsetInDegrees = degOffset;
			terrain.AdjustPosition(offsetInDegrees);
		}

		public void ResetTerrain()
		{
			terrain.Reset();
			DestroyPool();
		}
#endregion

#region Setup
		/// <summary>
		/// The coordinate frame must come from the elevation database before the height range and
		/// position are computed. The pool is destroyed here so GetCellInstance rebuilds it on
		/// demand, and UpdateRecursively runs last, after the wanted statuses are set.
		/// </summary>
		public void SetToStartState()
		{
			terrain.controller = this;
			Database database = dbController[Database.Type.Elevation];
			terrain.SetWorldCoordinateFrame(database);
			terrain.CalculateHeightRange();
			terrain.AdjustPosition(offsetInDegrees);

			terrain.SetToStartState();
			DestroyPool();
			terrain.SetWantedStatus(Cell.Status.Off, true);
			terrain.SetWantedStatus(Cell.Status.On, false);
			terrain.UpdateRecursively();
		}

		/// <summary>
		/// For each LOD radius r it adds (2r+1)² cells, a square around the centre; the radius is
		/// truncated before doubling, so radii {1, 2.5} add 9 + 25 = 34.
		/// </summary>
		public void ComputeCellPoolLength()
		{	
			if ((terrain != null) && (terrain.setup != null))
			{	
				for( int d=0; d<terrain.setup.LODRadii.Length; d++ )
				{
					int s = (int)terrain.setup.LODRadii[d]*2+1;
					numberOfCellInstances += s*s;
				}
			}
		}
		
		public void CreateCellPool()
		{
			ComputeCellPoolLength();
			CreateCellPool(numberOfCellInstances);
		}

		/// <summary>
		/// Registers the prefab as a prototype under this transform, then allocates nInstances;
		/// numberOfCellInstances is updated only on success. Returns false if the prefab is
		/// unassigned or either step fails.
		/// </summary>
		public bool CreateCellPool(int nInstances)
		{
			bool result = false;
			if (cellPrefab == null)
			{
				Debug.LogError(this + " cellPrefab is not assigned!");
				return result;
			}
			cellPrototypeId = FPoolManager.CreatePrototype(cellPrefab, transform);

			if (cellPrototypeId != -1)
			{
				if (FPoolManager.CreatePool(cellPrototypeId, nInstances, transform))
				{
					numberOfCellInstances = nInstances;
					result = true;
					Debug.Log(this + " cell pool created.");
				}
				else
				{
					Debug.LogError(this + " cell pool failed to create.");
				}
			}
			else
			{
				Debug.LogError(this + " cell pool failed to create.");
			}
			return result;
		}

		public void DestroyPool()
		{
			FPoolManager.DestroyPrototypeAndItsPool(ref cellPrototypeId, true);
		}

		public void SetupTerrainWorldCoordinateFrame()
		{
			Database database = dbController[Database.Type.Elevation];
			terrain.SetWorldCoordinateFrame(database);
			terrain.AdjustPosition(offsetInDegrees);
		}

		/// <summary>
		/// The stream is open only around LoadElevationData, and the height range is recomputed
		/// after loading because it depends on the new data.
		/// </summary>
		public void LoadElevationDataFromDB()
		{
			Database database = dbController[Database.Type.Elevation];
			terrain.SetWorldCoordinateFrame(database);
			database.OpenStream();
			terrain.LoadElevationData(database);
			database.CloseStream();
			terrain.CalculateHeightRange();
			terrain.AdjustPosition(offsetInDegrees);
		}

		public void CreateElevationMeshes()
		{		
			terrain.CreateElevationMesh();
		}
		
		public void SetupStreamingSystem()
		{	
			terrain.SetupStreamingSystem();
		}
		
		public void SetupStreamingSystem(int wantedDepth)
		{	
			terrain.SetupStreamingSystem(wantedDepth);
		}
#endregion

		/// <summary>
		/// Each cell gets its slice of the full texture at the cell's UV rect inside the terrain
		/// rect. Afterwards the parent maps are rebuilt from their sub-cells and the cells are
		/// refreshed.
		/// </summary>
		public void SetTerrainCellsSplatmapFromFullSizeSplatmap(Texture2D fullSizeSplat)
		{
			Cell[] cells = null;
			int cellcount = 0;
			Rect trect = terrain.rect;

			terrain.SubCellsInRectAtMaxDepth2(ref cells, ref cellcount, trect);
			if (cells != null)
			{
				TextureMapWrapper tmw = new TextureMapWrapper(fullSizeSplat);
				foreach (Cell cell in cells)
				{
					if (cell != null)
					{
						Rect rect = Cell.UvRectFromSuperAndSubRect(trect, cell.rect);
						cell.LoadMapByType(Cell.kTerrainMapTypeSplat, false);
						cell.splatMap.SetDataFromMapSlice(tmw, rect);
					}
				}
				terrain.RecomputeMapsFromSubCellsRecursively(true);
				terrain.RefreshCellRecursively();
			}
		}
		
		public Texture2D ComputeTerrainFullSizeSplatmap()
		{
			TextureMapWrapper tmw = new TextureMapWrapper();
			// The output is fixed at 2048×2048, whatever the number of cells.
			tmw.resolution = new Vector2(2048, 2048);
			
			Cell[] cells = null;
			int cellcount = 0;
			Rect trect = terrain.rect;
			terrain.SubCellsInRectAtMaxDepth2(ref cells, ref cellcount, trect);
			if (cells != null)
			{
				foreach (Cell cell in cells)
				{
					if (cell != null)
					{
						Rect rect = Cell.UvRectFromSuperAndSubRect(trect, cell.rect);
						cell.LoadMapByType(Cell.kTerrainMapTypeSplat, false);
						// Each cell's splat map is written into the slice matching its UV rect
						// within the terrain rect.
						tmw.SetDataSliceFromMap(cell.splatMap, rect);
					}
				}
			}
			
			return tmw.data;
		}
	}
}
