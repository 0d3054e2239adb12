/*
 * Drives level-of-detail streaming for the cells of a FUnityTerrainRoot. OnEnable builds a LodGrid
 * sized to the root's grid and centered on this transform, with ActivateCell handling both
 * activation and update and DeactivateCell handling deactivation. A caller must iterate
 * UpdateCoroutine: it recenters the grid after the transform moves, passes the player position
 * (and optionally the view direction) from FGridStreamer, and steps lodGrid.Update, whose
 * callbacks reach FUnityTerrainCell.SetLOD through SetCellLOD. The static instance refers to the
 * most recently enabled streamer.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class FUnityTerrainGridStreamer : MonoBehaviour
{
	public static FUnityTerrainGridStreamer instance;
	public FUnityTerrainRoot terrainRoot;

	public Vector2 gridSize
	{
		get
		{
			return terrainRoot ? terrainRoot.completeTerrainSize : new Vector2 (0, 0);
		}
	}
	public Vector2 gridResolution
	{
		get
		{
			return terrainRoot ? new Vector2 (terrainRoot.cellGridWidth, terrainRoot.cellGridHeight) : new Vector2 (0, 0);
		}
	}

	/// <summary>
	/// Largest lodRadius entry, or 0 when the array is empty or has no positive entry; the LodGrid
	/// gets this single radius.
	/// </summary>
	public int maxLodRadius
	{
		get
		{
			int v = 0;
			for(int i = 0; i < lodRadius.Length; i++)
			{
				if(v < lodRadius[i])
				{
					v = lodRadius[i];
				}
			}
			return v;
		}
	}
	
	/// <summary>
	/// -1 when lodRadius is empty.
	/// </summary>
	public int MaxLODLevel { get { return lodRadius.Length - 1; } }
	
	/// <summary>
	/// Radius in cells for each LOD level; FindCellLodLevel takes the first level whose radius
	/// covers a distance, so order matters.
	/// </summary>
	public int[] lodRadius = {1};
	public bool lodDontUseViewDir = true; // needs view
	public int lodLoadBatchLength = 1;
	public int lodUnloadBatchLength = -1;
	public int lodViewDirCullCenterOffMult = 1;
	
	public int WidthInCells { get { return terrainRoot ? terrainRoot.cellGridWidth : 0; } }
	public int HeightInCells { get { return terrainRoot ? terrainRoot.cellGridHeight : 0; } }
	public int VirtualCellCount { get { return WidthInCells * HeightInCells; } }

	/// <summary>
	/// Root position minus half the grid size on x and z; needs terrainRoot to be set.
	/// </summary>
	public Vector3 BottomLeftCorner
	{
		get
		{
			Vector2 s = gridSize;
			Vector3 bl = terrainRoot.transform.position - (new Vector3(s.x, 0f, s.y) * 0.5f);
			return bl;
		}
	}
	
	public IEnumerator m_Update;

	private LodGrid lodGrid;
	private Transform cachedTransform;
	
	private bool m_IsLODProcessRunning = false;
	public bool IsLODProcessRunning	{ get { return m_IsLODProcessRunning; } }

	private bool m_AppQuit = false;
	
	/// <summary>
	/// Copies the inspector options into the LodGrid and forces a refresh on its next update; with
	/// lodDontUseViewDir the view direction is set to zero.
	/// </summary>
	public void ApplyLodGridOptions()
	{
		if(lodGrid != null)
		{
			lodGrid.setLoadBatchLength (lodLoadBatchLength);
			lodGrid.setUnloadBatchLength (lodUnloadBatchLength);
			lodGrid.setViewDirCullingCenterOffsetMultiplier (lodViewDirCullCenterOffMult);
			lodGrid.setLodRadius (maxLodRadius);

			if(lodDontUseViewDir)
			{
				lodGrid.SetViewDirection( new Vector3(0f, 0f, 0f) );
			}
			lodGrid.ForceRefreshAtNextUpdate ();
		}
	}

	/// <summary>
	/// Disables the component when there is no root or the root has no cells. The LodGrid is built
	/// only once, so later re-enables keep its state.
	/// </summary>
	protected void OnEnable()
	{
		if(terrainRoot == null)
		{
			terrainRoot = GetComponent <FUnityTerrainRoot> ();
		}
		
		if(terrainRoot == null)
		{
			Debug.LogError("Terrain Grid Streamer with no Terrain Root");
			enabled = false;
			return;
		}
		if(terrainRoot.cells == null || terrainRoot.cells.Length == 0)
		{
			Debug.LogWarning("Assigned Terrain Root has no cells.");
			enabled = false;
			return;
		}
		
		if(cachedTransform == null)
		{
			cachedTransform = GetComponent <Transform> ();
		}

		if(lodGrid == null)
		{
			Vector3 p = cachedTransform.position;
			lodGrid = new LodGrid ();
			lodGrid.setSize(terrainRoot.completeTerrainSize);
			lodGrid.setResolution (terrainRoot.cellGridWidth, terrainRoot.cellGridHeight);
			lodGrid.setCenter (new Vector2 (p.x, p.z));
			lodGrid.setLodRadius (maxLodRadius);
			lodGrid.setFrustumCullingMode (LodGrid.FrustumCullingMode.Disabled);
		
			lodGrid.setDelegates (
				new LodGrid.CellActivateDelegate(ActivateCell)
				,new LodGrid.CellUpdateDelegate(ActivateCell)
				,new LodGrid.CellDeactivateDelegate(DeactivateCell)
			    ,new LodGrid.LodStartDelegate(OnLodStart)
				,new LodGrid.LodFinishDelegate(OnLodFinish)
			    ,null
			    ,null
				);
			
			ApplyLodGridOptions();
		}
		
		// Removing before adding keeps a single subscription across repeated enables.
		GameController.onGeneralPositionOffsetUpdate -= OffsetGrid;
		GameController.onGeneralPositionOffsetUpdate += OffsetGrid;
		
		instance = this;
	}
 
	protected void OnDisable()
	{
		GameController.onGeneralPositionOffsetUpdate -= OffsetGrid;

		if(instance == this)
		{
			instance = null;
		}
	}
	
	public IEnumerator UpdateCoroutine ()
	{
		if(enabled)
		{

			// hasChanged is reset here, so each move recenters the grid once.
			if(cachedTransform.hasChanged)
			{
				cachedTransform.hasChanged = false;
				Vector3 pos = cachedTransform.position;
				lodGrid.setCenter (new Vector2 (pos.x, pos.z));
			}
			
			if(FGridStreamer.LodActive && terrainRoot.cells != null)
			{
				lodGrid.SetViewPosition (FGridStreamer.PlayerPosition);
				if (!lodDontUseViewDir)
				{
					lodGrid.SetViewDirection (FGridStreamer.ViewDirection);
				}

				IEnumerator cLODProcess = lodGrid.Update();
				while(cLODProcess.MoveNext())
					yield return cLODProcess.Current;
			}
		}

		yield break;
	}

	private IEnumerator OnLodStart(LodGrid aLodGrid)
	{
		m_IsLODProcessRunning = true;

		yield break;
	}

	private IEnumerator OnLodFinish(LodGrid aLodGrid)
	{
		m_IsLODProcessRunning = false;

		yield break;
	}
	
	/// <summary>
	/// Uses the larger of the two axis distances in cells: relative (2,-3) gives 3, which with
	/// lodRadius {1,3,6} selects level 1. A distance beyond every radius returns -1, which culls
	/// the cell.
	/// </summary>
	protected int FindCellLodLevel(int relativeX, int relativeY)
	{
		// square distance
		int distInCells = Mathf.Max(Mathf.Abs(relativeX), Mathf.Abs(relativeY));
		// distance from center !!! the center needs to be the center of the terrainRoot, too or ELSE!!!!
		
		int wantedLodLevel = -1;
		for(int j = 0; j < lodRadius.Length; j++)
		{
			if(distInCells <= lodRadius[j])
			{
				wantedLodLevel = j;
				break;
			}
		}

		return wantedLodLevel;
	}
	
	
	
	/// <summary>
	/// The level comes from this cell's offset from the current cell coordinates; the first call
	/// also marks the LOD process as running.
	/// </summary>
	protected IEnumerator ActivateCell(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2 localCellPos2D, Vector2i currentCellCoords)
	{
		if(!m_IsLODProcessRunning)
		{
			m_IsLODProcessRunning = true;
			if(Debug.isDebugBuild) Debug.Log(this + " <b>ActivateCell</b> frame: " + Time.frameCount);
		}
		int currLvl = FindCellLodLevel(_x - currentCellCoords.x, _y - currentCellCoords.y);
		IEnumerator ie = SetCellLOD(cellId, currLvl);
		while(ie.MoveNext()) yield return ie.Current;
		
		yield break;
	}
	
	protected IEnumerator DeactivateCell(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2 localCellPos2D, Vector2i currentCellCoords)
	{
		IEnumerator ie = SetCellLOD(cellId, -1);
		while(ie.MoveNext()) yield return ie.Current;

		yield break;
	}

	/// <summary>
	/// cellId indexes terrainRoot.cells directly; a null entry is skipped.
	/// </summary>
	protected IEnumerator SetCellLOD(int cellId, int lodLevel)
	{
		FUnityTerrainCell cell = terrainRoot.cells [cellId];
		if(cell != null)
		{
			IEnumerator ie = cell.SetLOD(lodLevel, false);
			while(ie.MoveNext()) yield return ie.Current;
		}

		yield break;
	}

	public int CountCellsToLoad()
	{
		int k = 0;
		
		if(lodGrid != null)
		{
			k = lodGrid.CountCellsToLoad();
		}
		
		return k;
	}

	public int CountCellsToUnload()
	{
		int k = 0;
		
		if(lodGrid != null)
		{
			k = lodGrid.CountCellsToUnload();
		}
		
		return k;
	}

	void OnApplicationQuit ()
	{
		m_AppQuit = true;
	}

	/// <summary>
	/// Skipped while the application quits; otherwise the grid's callbacks are removed before every
	/// cell is unloaded.
	/// </summary>
	void OnDestroy ()
	{
		if(!m_AppQuit)
		{
			if(lodGrid != null)
			{
				lodGrid.unsetDelegates();
			}
			
			UnloadAllNow ();
		}
	}

	/// <summary>
	/// Unloads every cell synchronously, then reinitializes the grid.
	/// </summary>
	public void UnloadAllNow()
	{
		FUnityTerrainCell[] cells = terrainRoot.cells;
		if(cells != null)
		{
			foreach(FUnityTerrainCell cell in cells)
			{
				if(cell)
				{
					UnloadCellNow(cell);
				}
			}
		}
		
		if(lodGrid != null)
		{
			lodGrid.reinitialize();
		}
	}
	
	private void UnloadCellNow(FUnityTerrainCell cell)
	{
		cell.UnloadAllNow ();
	}

	/// <summary>
	/// Shifts the transform by -offset when the world origin moves; the next UpdateCoroutine sees
	/// hasChanged and recenters the grid.
	/// </summary>
	public void OffsetGrid(Vector3 offset)
	{
		Vector3 p = cachedTransform.position;
		p -= offset;
		cachedTransform.position = p;
	}
}
