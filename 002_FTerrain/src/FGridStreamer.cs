/*
 * Streams a rectangular grid of cells around a shared viewer position, loading cells near the
 * viewer and unloading the rest through a LodGrid. Static state is shared by every instance: the
 * viewer pose, the LOD lock and the list of registered streamers sorted by importance.
 * SetPlayerPosition is what marks LOD processing as wanted. OnEnable checks the cell list, builds
 * the LodGrid once and gives it this class's callbacks. ActivateCell and DeactivateCell map a grid
 * cell and its LOD level onto cell list entries and load or unload them according to the chosen
 * Mode.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object=UnityEngine.Object;

public class FGridStreamer : MonoBehaviour
{
	/// <summary>
	/// Sort key for the static streamer list; lower values come first.
	/// </summary>
	public int importance;
	public bool autonomousUpdate;
	public enum UpdateType
	{
		Custom,
		Camera,
		None
	}
	public enum Mode
	{
		StreamAssets,
		StreamLODGroups,
		SetActiveState
	}

	/// <summary>
	/// Effective flag read by the update loops; it is copied from the pending flag below only while
	/// LODLock is off.
	/// </summary>
	private static bool m_LodActive = false;
	/// <summary>
	/// Pending flag, set by every SetPlayerPosition call even while LODLock holds the effective
	/// flag back.
	/// </summary>
	private static bool w_m_LodActive = false;
	public static bool LodActive
	{
		get { return m_LodActive; }
	}

	private static Vector3 m_PlayerPosition;
	public static Vector3 PlayerPosition
	{
		get { return m_PlayerPosition; }
	}

	private static Vector3 m_ViewDirection;
	public static Vector3 ViewDirection
	{
		get { return m_ViewDirection; }
	}

	/// <summary>
	/// Hides the inherited Object.name; GetStreamer matches against this field, not the
	/// GameObject's name.
	/// </summary>
	public string name = "GridStreamer";
	public FGridStreamer.Mode mode = FGridStreamer.Mode.StreamLODGroups;
	public Vector2 gridSize = new Vector2(1.0f, 1.0f);
	public Vector2 gridResolution = new Vector2(1.0f, 1.0f);
	/// <summary>
	/// Radius in cells per LOD level. FindCellLodLevel takes the first entry that covers a cell, so
	/// a level is reached only when every earlier radius is smaller than the cell's distance.
	/// </summary>
	public int[] lodRadius = new int[]{1};
	public int lodLoadBatchLength = 1;
	public int lodUnloadBatchLength = -1;
	public int lodViewDirCullCenterOffMult = 1;
	
	/// <summary>
	/// While true, SetPlayerPosition records the pose but does not switch LOD processing on; it
	/// starts out locked.
	/// </summary>
	public static bool LODLock = true;


	public static FGridStreamer.UpdateType updateType = UpdateType.Camera;
	public static List<FGridStreamer> streamers;

    /// <summary>
    /// Linear search; returns the first registered streamer whose name field equals str, or null
    /// when none matches or nothing has registered yet.
    /// </summary>
    public static FGridStreamer GetStreamer(string str)
	{
		if (streamers == null) { return null; }
		for (int i = 0; i < streamers.Count; i++)
		{
			if (streamers[i].name == str) { return streamers[i]; }
		}
		return null;
	}

	#region STREAMER REGISTRY

	private static Comparison<FGridStreamer> m_StreamerSorter;
	/// <summary>
	/// Orders by ascending importance and moves null entries to the end, which includes destroyed
	/// components because Unity's == treats them as null.
	/// </summary>
	private static int StreamerSorter(FGridStreamer lhs, FGridStreamer rhs)
	{
		if (lhs == rhs) { return 0; }
		if (lhs == null) { return 1; }
		if (rhs == null) { return -1; }
		return lhs.importance.CompareTo(rhs.importance);
	}
	
	/// <summary>
	/// Duplicates are ignored; each new entry re-sorts the whole list, so list order follows
	/// importance.
	/// </summary>
	public static void RegisterStreamer(FGridStreamer str)
	{
		if (streamers == null) { streamers = new List<FGridStreamer>(); }
		if (streamers.Contains(str) == false)
		{
			streamers.Add(str);
			if (m_StreamerSorter == null) { m_StreamerSorter = StreamerSorter; }
			streamers.Sort(m_StreamerSorter);
		}
	}
	
	public static void DeRegisterStreamer(FGridStreamer gridStreamer)
	{
		if (streamers == null) { return; }
		streamers.Remove(gridStreamer);
	}

	#endregion

	/// <summary>
	/// Unlocking applies at once whatever the last SetPlayerPosition or StopLODing left pending;
	/// locking again keeps the current effective state.
	/// </summary>
	public static void ToggleLODLock(bool st)
	{
		LODLock = st;
		if (LODLock == false)
		{
			m_LodActive = w_m_LodActive;
		}
	}

	public static void SetPlayerPosition(Vector3 worldPosition)
	{
		SetPlayerPosition(worldPosition, new Vector3(0.0f,0.0f,0.0f));
	}

	/// <summary>
	/// The stored pose is read by every streamer's update pass; processing is marked as wanted and
	/// takes effect at once only when LODLock is off.
	/// </summary>
	public static void SetPlayerPosition(Vector3 worldPosition, Vector3 viewDirection)
	{
		m_PlayerPosition = worldPosition;
		m_ViewDirection = viewDirection;
		w_m_LodActive = true;
		if (LODLock == false)
		{
			m_LodActive = w_m_LodActive;
		}
	}

	/// <summary>
	/// Clears both flags, so a later unlock does not restart processing until SetPlayerPosition
	/// runs again.
	/// </summary>
	public static void StopLODing()
	{
		m_LodActive = false;
		w_m_LodActive = false;
	}
	
	/// <summary>
	/// Largest radius across all levels, e.g. {1, 3, 2} gives 3; 0 for an empty array. This is the
	/// radius handed to the LodGrid.
	/// </summary>
	public int maxLodRadius
	{
		get
		{
			int max = 0;
			for(int i = 0; i < lodRadius.Length; i++)
			{
				if(max < lodRadius[i])
				{
					max = lodRadius[i];
				}
			}
			return max;
		}
	}
	
	/// <summary>
	/// Highest valid level index; -1 when lodRadius is empty.
	/// </summary>
	public int MaxLODLevel
	{
		get { return lodRadius.Length - 1; }
	}
	
	/// <summary>
	/// The cast truncates a fractional resolution, e.g. 4.7 gives 4.
	/// </summary>
	public int WidthInCells
	{
		get { return (int)gridResolution.x; }
	}
	
	public int HeightInCells
	{
		get { return (int)gridResolution.y; }
	}

	/// <summary>
	/// Cells per LOD level; level entries in the cell list are addressed as cellId +
	/// VirtualCellCount * level.
	/// </summary>
	public int VirtualCellCount
	{
		get { return WidthInCells * HeightInCells; }
	}

	public FGridCellList cells;
	private LodGrid lodGrid;
	private Transform cachedTransform;
	protected bool m_IsLODProcessRunning = false;
	public bool IsLODProcessRunning { get { return m_IsLODProcessRunning; } }
	
	/// <summary>
	/// Does nothing before OnEnable has created the LodGrid. With lodDontUseViewDir set, the zero
	/// direction pushed here stays, because the update loops skip setting a direction.
	/// </summary>
	public void ApplyLodGridOptions()
	{
		if (lodGrid != null)
		{
			lodGrid.setLoadBatchLength(lodLoadBatchLength);
			lodGrid.setUnloadBatchLength(lodUnloadBatchLength);
			lodGrid.setViewDirCullingCenterOffsetMultiplier(lodViewDirCullCenterOffMult);
			lodGrid.setLodRadius(maxLodRadius);
			if (lodDontUseViewDir)
			{
				lodGrid.SetViewDirection(new Vector3(0.0f, 0.0f, 0.0f));
			}
			lodGrid.ForceRefreshAtNextUpdate();
		}
	}

	public Vector2i GetCellCoordsFromWorldPosition(Vector3 position)
	{
		if (!cachedTransform) { cachedTransform = GetComponent<Transform>(); }
		Vector3 bottomLeftCorner = BottomLeftCorner;
		Vector3 localPos = position - bottomLeftCorner;
		int gridWidth = (int)gridResolution.x;
		int gridHeight = (int)gridResolution.y;
		// Maps 0..gridSize onto 0..resolution and floors. With width 4 and size 100, x=50 gives
		// floor(2.0)=2; results are clamped to the grid.
		int currX = Mathf.FloorToInt(gridWidth * (localPos.x / gridSize.x));
		int currY = Mathf.FloorToInt(gridHeight * (localPos.z / gridSize.y));
		currX = currX < 0 ? 0 : (currX >= gridWidth ? gridWidth-1 : currX);
		currY = currY < 0 ? 0 : (currY >= gridHeight ? gridHeight-1 : currY);
		return new Vector2i(currX, currY);
	}

	/// <summary>
	/// For a 100 x 60 grid with the transform at (10, 0, 10), the corner is (-40, 0, -20); the
	/// transform's y is kept.
	/// </summary>
	public Vector3 BottomLeftCorner
	{
		get
		{
			if (!cachedTransform) { cachedTransform = GetComponent<Transform>(); }
			Vector3 bottomLeftCorner = cachedTransform.position - new Vector3(gridSize.x, 0, gridSize.y) * 0.5f;
			return bottomLeftCorner;
		}
	}

	/// <summary>
	/// Writes only the local array, so lodLevel must be a valid index. FindCellLodLevel sees the
	/// change at once; the LodGrid's own radius changes only when ApplyLodGridOptions runs.
	/// </summary>
	public void SetLodRadius(int radiusInCells, int lodLevel = 0)
	{
		lodRadius[lodLevel] = radiusInCells;
	}

	/// <summary>
	/// Converts a distance into a level-0 radius using the larger cell side. For size 1000 x 1000
	/// at resolution 10 x 20 the cells are 100 x 50, so 260 becomes round(2.6) = 3.
	/// </summary>
	public void SetViewDistance(float distance)
	{
		Vector2 cellSize = new Vector2(0,0);
		cellSize.x = gridSize.x / gridResolution.x;
		cellSize.y = gridSize.y / gridResolution.y;
		float maxResize = Mathf.Max(cellSize.x, cellSize.y);
		int radius = Mathf.RoundToInt(distance / maxResize);
		SetLodRadius(radius, 0);
	}
	
	/// <summary>
	/// A missing controller makes the component update itself. A wrong cell count disables it
	/// before it subscribes or registers. The LodGrid is built only once and is kept across disable
	/// and enable cycles.
	/// </summary>
	protected void OnEnable()
	{
		if (FGridStreamerController.instance == null && autonomousUpdate == false)
		{
			Debug.LogError("FGridStreamer: no FGridStreamerController found. WHO IS GONNA UPDATE ME?");
			autonomousUpdate = true;
		}

		if (cells == null || cells.Length != VirtualCellCount)
		{
			Debug.LogWarning("Grid Streamer with wrong number of cells, disabling.", this.gameObject);
			this.enabled = false;
			return;
		}
		if (cachedTransform == null)
		{
			cachedTransform = GetComponent<Transform>();
		}
		
		if (lodGrid == null)
		{
			Vector3 pos = cachedTransform.position;
			lodGrid = new LodGrid();
			lodGrid.setSize(gridSize);
			lodGrid.setResolution(gridResolution);
			lodGrid.setCenter(new Vector2(pos.x, pos.z));
			lodGrid.setLodRadius(maxLodRadius);
			lodGrid.setFrustumCullingMode(LodGrid.FrustumCullingMode.Disabled);
			// ActivateCell fills both of the first two delegate slots.
			lodGrid.setDelegates(ActivateCell, ActivateCell, DeactivateCell, OnLodStart, OnLodFinish,OnCellWillEnable, OnCellWillDisable);
			ApplyLodGridOptions();
		}
		// Removing before adding keeps a single subscription across repeated enables.
		GameController.onGeneralPositionOffsetUpdate -= OffsetGrid;
		GameController.onGeneralPositionOffsetUpdate += OffsetGrid;
		RegisterStreamer(this);
		if (autonomousUpdate)
		{
			m_UpdateCoroutine = StartCoroutine(UpdateCoroutine_Autonomous());
		}
	}
	/// <summary>
	/// Undoes OnEnable's subscription and registration and stops the self-update coroutine; no
	/// cells are unloaded here.
	/// </summary>
	protected void OnDisable()
	{
		GameController.onGeneralPositionOffsetUpdate -= OffsetGrid;
		DeRegisterStreamer(this);
		if (m_UpdateCoroutine != null)
		{
			StopCoroutine(m_UpdateCoroutine);
			m_UpdateCoroutine = null;
		}
	}

	public IEnumerator m_Update;
	
	/// <summary>
	/// Runs a single pass and then ends, so its caller must start it again for each tick.
	/// </summary>
	public IEnumerator UpdateCoroutine()
	{
		if (this.enabled)
		{
			// hasChanged is cleared here, so the grid is recentred only after the transform has
			// moved, e.g. through OffsetGrid.
			if (cachedTransform.hasChanged)
			{
				cachedTransform.hasChanged = false;
				Vector3 pos = cachedTransform.position;
				lodGrid.setCenter(new Vector2(pos.x, pos.z));
			}

			if (m_LodActive && cells != null)
			{
				lodGrid.SetViewPosition(m_PlayerPosition);
				if (!lodDontUseViewDir)
				{
					lodGrid.SetViewDirection(m_ViewDirection);
				}
				var cLODProcess = lodGrid.Update();
				// Forwarding each yielded value makes the outer runner wait on whatever the
				// LodGrid update yields.
				while (cLODProcess.MoveNext()) { yield return cLODProcess.Current; }
			}
		}
	}

	private Coroutine m_UpdateCoroutine = null;
	
	public IEnumerator UpdateCoroutine_Autonomous()
	{
		// The trailing yield null leaves at least one frame between passes.
		while (this.enabled)
		{
			if (cachedTransform.hasChanged)
			{
				cachedTransform.hasChanged = false;
				Vector3 pos = cachedTransform.position;
				lodGrid.setCenter(new Vector2(pos.x, pos.z));
			}

			if (m_LodActive && cells != null)
			{
				lodGrid.SetViewPosition(m_PlayerPosition);
				if (!lodDontUseViewDir)
				{
					lodGrid.SetViewDirection(m_ViewDirection);
				}
				var cLODProcess = lodGrid.Update();
				while (cLODProcess.MoveNext()) { yield return cLODProcess.Current; }
			}

			yield return null;
		}
	}

	/// <summary>
	/// Both callbacks only set the running flag and finish at once; ActivateCell also raises the
	/// flag itself.
	/// </summary>
	protected IEnumerator OnLodStart(LodGrid aLodGrid)
	{
		m_IsLODProcessRunning = true;
		yield break;
	}
	
	protected IEnumerator OnLodFinish(LodGrid aLodGrid)
	{
		m_IsLODProcessRunning = false;
		yield break;
	}

	public bool lodDontUseViewDir = false;

	/// <summary>
	/// Uses the larger axis offset. Offset (2, -1) gives r = 2; with lodRadius {1, 3}, level 0
	/// fails and level 1 is returned. r = 4 exceeds both radii, so the result is -1.
	/// </summary>
	protected int FindCellLodLevel(int x, int y)
	{
		int r = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
		int lvl = -1;
		for(int i = 0; i < lodRadius.Length; i++)
		{
			if(r <= lodRadius[i])
			{
				lvl = i;
				break;
			}
		}
		return lvl;
	}

	/// <summary>
	/// Enables the patch manager on the entry for the cell's level and disables it on every other
	/// level; level -1 disables all of them.
	/// </summary>
	protected void OnCellWillEnable(LodGrid aLodGrid, int cellId,
									int _x, int _y, Vector2i currentCellCoords)
	{
		int lvl = FindCellLodLevel(_x - currentCellCoords.x,
								   _y - currentCellCoords.y);
		int vcount = VirtualCellCount;
		int levels = lodRadius.Length;
		
		if(lvl >= 0)
		{
			PrepareCellToBeEnabled(cellId + vcount * lvl);
		}
		
		for(int i = 0; i < levels; i++)
		{
			if(lvl != i)
			{
				PrepareCellToBeDisabled(cellId + vcount * i);
			}
		}
	}

	protected void OnCellWillDisable(LodGrid aLodGrid, int cellId,
									 int _x, int _y, Vector2i currentCellCoords)
	{
		int vcount = VirtualCellCount;
		int levels = lodRadius.Length;
		
		for(int i = 0; i < levels; i++)
		{
			PrepareCellToBeDisabled(cellId + vcount*i);
		}
	}


	/// <summary>
	/// A cell with a streamer is used only while that streamer is loaded and not unloading; a cell
	/// without one uses its own GameObject. The manager is switched only when its state differs.
	/// </summary>
	protected void PrepareCellToBeEnabled(int cellId)
	{
		var cell = cells[cellId];
		if (cell != null)
		{
			GameObject root = cell.gameObject;
			var gostreamer = cell.streamer;
			if (gostreamer != null)
			{
				if (!gostreamer.m_isUnloading && gostreamer.m_isLoaded)
				{
					root = gostreamer.m_Root;
				}
				else
				{
					root = null;
				}
			}
			if (root)
			{
				FPoolInstancePatchManager manager = (FPoolInstancePatchManager) root.GetComponent(typeof(FPoolInstancePatchManager));
				if (manager && !manager.enabled) { manager.enabled = true; }
			}
		}
	}
	/// <summary>
	/// Same root rules as PrepareCellToBeEnabled, switching the manager off.
	/// </summary>
	protected void PrepareCellToBeDisabled(int cellId)
	{
		var cell = cells[cellId];
		if (cell != null)
		{
			GameObject root = cell.gameObject;
			var gostreamer = cell.streamer;
			if (gostreamer != null)
			{
				if (!gostreamer.m_isUnloading && gostreamer.m_isLoaded)
				{
					root = gostreamer.m_Root;
				}
				else
				{
					root = null;
				}
			}
			if (root)
			{
				FPoolInstancePatchManager manager = (FPoolInstancePatchManager) root.GetComponent(typeof(FPoolInstancePatchManager));
				if (manager && manager.enabled) { manager.enabled = false; }
			}
		}
	}

	/// <summary>
	/// Loads the current level's entry before unloading the others, so the wanted level is in place
	/// first; with no level in range, every level is unloaded.
	/// </summary>
	protected IEnumerator ActivateCell(LodGrid aLodGrid, int cellId,
									   int _x, int _y, Vector2 localCellPos2D,
									   Vector2i currentCellCoords)
	{
		if (m_IsLODProcessRunning == false) { m_IsLODProcessRunning = true; }
		int currLvl = FindCellLodLevel(_x - currentCellCoords.x,
									   _y - currentCellCoords.y);
		int vcount = VirtualCellCount;
		int levels = lodRadius.Length;
		
		if (currLvl >= 0)
		{
			IEnumerator ie = LoadCell(cellId + vcount*currLvl);
			while(ie.MoveNext()){ yield return ie.Current; }
		}
		
		for (int lvl = 0; lvl < levels; lvl++)
		{
			if (currLvl != lvl)
			{
				IEnumerator ie = UnloadCell(cellId + vcount*lvl);
				while(ie.MoveNext()){ yield return ie.Current; }
			}
		}
	}

	protected IEnumerator DeactivateCell(LodGrid aLodGrid, int cellId,
										 int _x, int _y, Vector2 localCellPos2D,
										 Vector2i currentCellCoords)
	{
		int vcount = VirtualCellCount;
		int levels = lodRadius.Length;
		for(int lvl = 0; lvl < levels; lvl++)
		{
			IEnumerator ie = UnloadCell(cellId + vcount*lvl);
			while(ie.MoveNext()){ yield return ie.Current; }
		}
	}

	/// <summary>
	/// A streamer is loaded only when it is neither loaded nor loading, and its root then replaces
	/// the cell's GameObject. An already loaded or loading streamer leaves root null, so no mode
	/// step runs for it.
	/// </summary>
	protected IEnumerator LoadCell(int cellId)
	{
		FGridCell cell = cells[cellId];
		if (cell != null)
		{
			GameObject root = cell.gameObject;
			CGameObjectStreamer gostreamer = cell.streamer;
			if (gostreamer != null)
			{
				if (gostreamer.m_isLoaded == false && gostreamer.m_isLoading == false)
				{
					IEnumerator ie = gostreamer.LoadAsync(true);
					while(ie.MoveNext()){ yield return ie.Current; }
					root = gostreamer.m_Root;
					cell.gameObject = root;
				}
				else
				{
					root = null;
				}
			}
			if (root)
			{
				if (mode == FGridStreamer.Mode.StreamLODGroups)
				{
					SLODGroupsLoader loader = (SLODGroupsLoader) root.GetComponent(typeof(SLODGroupsLoader));
					if (loader != null)
					{
						IEnumerator ie = loader.ActivateSLODs();
						while (ie.MoveNext()) { yield return ie.Current; }
					}
					else
					{ Debug.LogError("FGridStreamer: expected SLODGroupsLoader was not on root holder", root); }
				}
				else if (mode == FGridStreamer.Mode.StreamAssets)
				{
					StreamableAsset sa = (StreamableAsset) root.GetComponent(typeof(StreamableAsset));
					// A missing or unbaked StreamableAsset logs an error and is skipped.
					if (sa != null && sa.isBaked)
					{
						IEnumerator ie = sa.LoadAsync(null);
						while (ie.MoveNext()) { yield return ie.Current; }
					}
					else
					{ Debug.LogError("FGridStreamer: expected StreamableAsset was not on root holder", root); }
				}
				else if (mode == FGridStreamer.Mode.SetActiveState)
				{
					root.SetActive(true);
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Accepts a streamer that is still loading. The mode-specific deactivation runs first, and the
	/// streamer unload runs after it.
	/// </summary>
	protected IEnumerator UnloadCell(int cellId)
	{
		var cell = cells[cellId];
		if (cell != null)
		{
			GameObject root = cell.gameObject;
			CGameObjectStreamer gostreamer = cell.streamer;
			if (gostreamer != null)
			{
				if (gostreamer.m_isUnloading == false &&
				    (gostreamer.m_isLoaded == true || gostreamer.m_isLoading == true))
				{
					root = gostreamer.m_Root;
				}
				else
				{
					root = null;
				}
			}
			if (root)
			{
				if (mode == FGridStreamer.Mode.StreamLODGroups)
				{
					SLODGroupsLoader loader = (SLODGroupsLoader) root.GetComponent(typeof(SLODGroupsLoader));
					if (loader != null)
					{
						IEnumerator ie = loader.DeactiveSLODs();
						while (ie.MoveNext()) { yield return ie.Current; }
					}
				}
				else if (mode == FGridStreamer.Mode.StreamAssets)
				{
					StreamableAsset sa = (StreamableAsset) root.GetComponent(typeof(StreamableAsset));
					if (sa != null && sa.isBaked)
					{
						IEnumerator ie = sa.UnloadAsync(null);
						while (ie.MoveNext()) { yield return ie.Current; }
					}
				}
				else if (mode == FGridStreamer.Mode.SetActiveState)
				{
					root.SetActive(false);
					yield return null;
				}
			}
			// The flags are read again because the deactivation above may have yielded.
			if (gostreamer != null && gostreamer.m_isUnloading == false &&
				(gostreamer.m_isLoaded == true || gostreamer.m_isLoading == true))
			{
				IEnumerator ie = gostreamer.UnloadAsync();
				while (ie.MoveNext()) { yield return ie.Current; }
			}
		}
	}

	/// <summary>
	/// Both counts are 0 until OnEnable has created the LodGrid.
	/// </summary>
	public int CountCellsToLoad()
	{
		int result = 0;
		if (lodGrid != null) { result = lodGrid.CountCellsToLoad(); }
		return result;
	}
	
	public int CountCellsToUnload()
	{
		int result = 0;
		if (lodGrid != null) { result = lodGrid.CountCellsToUnload(); }
		return result;
	}

	/// <summary>
	/// Set on quit so OnDestroy skips unloading during shutdown.
	/// </summary>
	private bool m_AppQuit = false;
	private void OnApplicationQuit()
	{
		m_AppQuit = true;
	}

	private void OnDestroy()
	{
		if (m_AppQuit == false)
		{
			// Delegates are detached before unloading, so the grid stops calling into this
			// component.
			if (lodGrid != null) { lodGrid.unsetDelegates(); }
			UnloadAllNow();
		}
	}

	/// <summary>
	/// The terrain streamer instance is unloaded first; self-updating streamers are skipped unless
	/// autonomousToo is true.
	/// </summary>
	public static void UnloadAllStreamersNow(bool autonomousToo = false)
	{
		var sts = FUnityTerrainGridStreamer.instance;
		if (sts != null) { sts.UnloadAllNow(); }
		if (streamers != null)
		{
			for (int i = 0; i < streamers.Count; i++)
			{
				if (streamers[i].autonomousUpdate == false || autonomousToo == true)
				{
					streamers[i].UnloadAllNow();
				}
			}
		}
	}

	/// <summary>
	/// Walks every index, across all levels, and skips null ones; the LodGrid is reinitialized
	/// afterwards.
	/// </summary>
	public void UnloadAllNow()
	{
		if (cells != null)
		{
			foreach (var cell in cells)
			{
				if (cell != null)
				{
					UnloadCellNow(cell);
				}
			}
		}
		if (lodGrid != null) { lodGrid.reinitialize(); }
	}

	/// <summary>
	/// A cell without a streamer has its GameObject destroyed outright.
	/// </summary>
	private void UnloadCellNow(FGridCell cell)
	{
		CGameObjectStreamer gostreamer = cell.streamer;
		if (gostreamer != null) { gostreamer.UnloadNow(); }
		else if (cell.gameObject) { DestroyImmediate(cell.gameObject); }
	}
	
	/// <summary>
	/// Moves the grid opposite to the global offset. Writing the position sets
	/// Transform.hasChanged, so the next update pass recentres the LodGrid.
	/// </summary>
	public void OffsetGrid(Vector3 offset)
	{
		Vector3 pos = cachedTransform.position;
		pos -= offset;
		cachedTransform.position = pos;
	}
}
