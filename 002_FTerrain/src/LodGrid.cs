using UnityEngine;
using System.Collections;

/// <summary>
/// Streaming grid laid over a rectangle centred on a world XZ point. The cells within lodRadius
/// (Chebyshev distance, in cells) of the cell the viewer stands in are enabled through the
/// delegates, the others disabled. Update() runs one pass as a coroutine: cells left behind are
/// disabled first, then the wanted cells are enabled nearest first, each batch followed by a frame.
/// Cell ids are row-major from the bottom row (Virtual2DGrid).
/// </summary>
public class LodGrid : Virtual2DGrid
{
	/// <summary>
	/// Only Disabled is used; cells are then culled by the view direction alone.
	/// </summary>
	public enum FrustumCullingMode
	{
		Disabled
	}

	public delegate IEnumerator CellActivateDelegate(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2 localCellPos2D, Vector2i currentCellCoords);
	public delegate IEnumerator CellUpdateDelegate(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2 localCellPos2D, Vector2i currentCellCoords);
	public delegate IEnumerator CellDeactivateDelegate(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2 localCellPos2D, Vector2i currentCellCoords);
	public delegate IEnumerator LodStartDelegate(LodGrid aLodGrid);
	public delegate IEnumerator LodFinishDelegate(LodGrid aLodGrid);
	public delegate void CellWillEnableDelegate(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2i currentCellCoords);
	public delegate void CellWillDisableDelegate(LodGrid aLodGrid, int cellId, int _x, int _y, Vector2i currentCellCoords);

	/// <summary>
	/// While set (scenario loading), passes run their batches back to back without waiting a frame.
	/// </summary>
	public static bool fastLoading = false;

	private Vector2 center;
	private int lodRadius;
	private Vector3 viewPosition;
	private Vector3 viewDirection;
	private FrustumCullingMode frustumCullingMode = FrustumCullingMode.Disabled;
	private int viewDirCullingCenterOffsetMultiplier = 1;
	private int loadBatchLength = -1;
	private int unloadBatchLength = -1;

	private CellActivateDelegate onCellActivate;
	private CellUpdateDelegate onCellUpdate;
	private CellDeactivateDelegate onCellDeactivate;
	private LodStartDelegate onLodStart;
	private LodFinishDelegate onLodFinish;
	private CellWillEnableDelegate onCellWillEnable;
	private CellWillDisableDelegate onCellWillDisable;

	// Per cell: enabled through the delegates, the viewer cell it was last enabled/updated for,
	// and a pending RefreshCell.
	private bool[] cellEnabled = new bool[0];
	private Vector2i[] cellViewCoords = new Vector2i[0];
	private bool[] cellRefresh = new bool[0];
	private bool[] cellWanted = new bool[0];
	private bool forceRefresh = true;
	// Bumped by reinitialize, unsetDelegates and resolution changes; a running pass then stops.
	private int generation;

	public LodGrid()
	{
		AllocateCells();
	}

	public static LodGrid newWithSizeResolutionCenterAndLodRadius(Vector2 aSize, Vector2 aResolution, Vector2 aCenter, int aLodRadius)
	{
		LodGrid grid = new LodGrid();
		grid.setSize(aSize);
		grid.setResolution(aResolution);
		grid.setCenter(aCenter);
		grid.setLodRadius(aLodRadius);
		return grid;
	}

	#region SETUP

	public override void setResolution(Vector2 aResolution)
	{
		base.setResolution(aResolution);
		AllocateCells();
	}

	public override void setResolution(int X, int Y)
	{
		base.setResolution(X, Y);
		AllocateCells();
	}

	private void AllocateCells()
	{
		int count = Mathf.Max(0, iResX) * Mathf.Max(0, iResY);
		if (cellEnabled != null && cellEnabled.Length == count)
			return;
		cellEnabled = new bool[count];
		cellViewCoords = new Vector2i[count];
		cellRefresh = new bool[count];
		cellWanted = new bool[count];
		generation++;
		forceRefresh = true;
	}

	/// <summary>
	/// World XZ position of the grid's centre.
	/// </summary>
	public void setCenter(Vector2 aCenter)
	{
		center = aCenter;
	}

	public void setLodRadius(int radiusInCells)
	{
		lodRadius = radiusInCells;
	}

	public void SetViewPosition(Vector3 worldPosition)
	{
		viewPosition = worldPosition;
	}

	/// <summary>
	/// A zero direction (on XZ) turns view direction culling off.
	/// </summary>
	public void SetViewDirection(Vector3 direction)
	{
		viewDirection = direction;
	}

	public void setFrustumCullingMode(FrustumCullingMode mode)
	{
		frustumCullingMode = mode;
	}

	/// <summary>
	/// View direction culling keeps the cells in front of a point this many cells behind the
	/// viewer, so the viewer's own cell and those just behind it stay enabled.
	/// </summary>
	public void setViewDirCullingCenterOffsetMultiplier(int multiplier)
	{
		viewDirCullingCenterOffsetMultiplier = multiplier;
	}

	/// <summary>
	/// Cells enabled (or updated) per frame; zero or less enables them all in one go.
	/// </summary>
	public void setLoadBatchLength(int length)
	{
		loadBatchLength = length;
	}

	/// <summary>
	/// Cells disabled per frame; zero or less disables them all in one go.
	/// </summary>
	public void setUnloadBatchLength(int length)
	{
		unloadBatchLength = length;
	}

	public void setDelegates(CellActivateDelegate activate, CellUpdateDelegate update, CellDeactivateDelegate deactivate,
		LodStartDelegate lodStart, LodFinishDelegate lodFinish, CellWillEnableDelegate willEnable, CellWillDisableDelegate willDisable)
	{
		onCellActivate = activate;
		onCellUpdate = update;
		onCellDeactivate = deactivate;
		onLodStart = lodStart;
		onLodFinish = lodFinish;
		onCellWillEnable = willEnable;
		onCellWillDisable = willDisable;
	}

	public void unsetDelegates()
	{
		setDelegates(null, null, null, null, null, null, null);
		generation++;
	}

	/// <summary>
	/// Forgets which cells are enabled (their owner has unloaded them), so the next Update enables
	/// the wanted ones again.
	/// </summary>
	public void reinitialize()
	{
		System.Array.Clear(cellEnabled, 0, cellEnabled.Length);
		System.Array.Clear(cellRefresh, 0, cellRefresh.Length);
		generation++;
		forceRefresh = true;
	}

	/// <summary>
	/// The next Update calls the update delegate on every enabled cell, even if the viewer did not
	/// change cell (options such as the LOD radii changed).
	/// </summary>
	public void ForceRefreshAtNextUpdate()
	{
		forceRefresh = true;
	}

	/// <summary>
	/// The next Update runs the cell's update delegate (its activate delegate when there is none)
	/// again, if the cell is enabled.
	/// </summary>
	public void RefreshCell(int cellId)
	{
		if (cellId >= 0 && cellId < cellRefresh.Length)
			cellRefresh[cellId] = true;
	}

	#endregion

	#region QUERIES

	/// <summary>
	/// The cell the viewer stands in; outside the grid it lies outside 0..resolution-1.
	/// </summary>
	private Vector2i ViewCellCoordinates()
	{
		Vector2 cellSize = subGridSize();
		float localX = viewPosition.x - (center.x - extX);
		float localY = viewPosition.z - (center.y - extY);
		return new Vector2i(
			cellSize.x > 0f ? Mathf.FloorToInt(localX / cellSize.x) : 0,
			cellSize.y > 0f ? Mathf.FloorToInt(localY / cellSize.y) : 0);
	}

	private bool IsCellWanted(int x, int y, Vector2i viewCell, Vector2 viewDir2D, Vector2 cellSize, float cullBias)
	{
		int dx = x - viewCell.x, dy = y - viewCell.y;
		if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) > lodRadius)
			return false;
		if (viewDir2D == Vector2.zero)
			return true;
		return dx * cellSize.x * viewDir2D.x + dy * cellSize.y * viewDir2D.y >= -cullBias;
	}

	/// <summary>
	/// Fills wanted (one entry per cell) for the current view and returns the viewer's cell.
	/// </summary>
	private Vector2i ComputeWantedCells(bool[] wanted)
	{
		Vector2i viewCell = ViewCellCoordinates();
		Vector2 cellSize = subGridSize();
		Vector2 viewDir2D = new Vector2(viewDirection.x, viewDirection.z);
		viewDir2D = viewDir2D.sqrMagnitude > 0f ? viewDir2D.normalized : Vector2.zero;
		float cullBias = viewDirCullingCenterOffsetMultiplier * Mathf.Max(cellSize.x, cellSize.y);
		for (int y = 0; y < iResY; y++)
			for (int x = 0; x < iResX; x++)
				wanted[y * iResX + x] = IsCellWanted(x, y, viewCell, viewDir2D, cellSize, cullBias);
		return viewCell;
	}

	/// <summary>
	/// Cells the next Update would enable (load) or disable (!load) for the current view.
	/// </summary>
	private int CountPendingCells(bool load)
	{
		bool[] wanted = new bool[cellEnabled.Length];
		ComputeWantedCells(wanted);
		int n = 0;
		for (int i = 0; i < wanted.Length; i++)
			if (wanted[i] == load && cellEnabled[i] != load) n++;
		return n;
	}

	public int CountCellsToLoad()
	{
		return CountPendingCells(true);
	}

	public int CountCellsToUnload()
	{
		return CountPendingCells(false);
	}

	#endregion

	#region UPDATE

	private bool NeedsUpdate(int cellId, Vector2i viewCell, bool force)
	{
		if (cellRefresh[cellId])
			return onCellUpdate != null || onCellActivate != null;
		return onCellUpdate != null && (force || cellViewCoords[cellId] != viewCell);
	}

	/// <summary>
	/// One streaming pass for the current view. OnLodStart and OnLodFinish bracket a pass only when
	/// it has cells to disable, enable or update.
	/// </summary>
	public IEnumerator Update()
	{
		int pass = generation;
		Vector2i viewCell = ComputeWantedCells(cellWanted);
		bool force = forceRefresh;
		forceRefresh = false;

		int count = cellWanted.Length;
		int toUnload = 0, toLoad = 0;
		for (int i = 0; i < count; i++)
		{
			if (cellEnabled[i] && !cellWanted[i]) toUnload++;
			else if (cellWanted[i] && (!cellEnabled[i] || NeedsUpdate(i, viewCell, force))) toLoad++;
		}
		if (toUnload == 0 && toLoad == 0)
			yield break;

		IEnumerator ie;
		if (onLodStart != null)
		{
			ie = onLodStart(this);
			while (ie.MoveNext()) yield return ie.Current;
		}

		for (int i = 0; i < count; i++)
		{
			int x = i % iResX, y = i / iResX;
			if (cellEnabled[i] && !cellWanted[i])
			{
				if (onCellWillDisable != null) onCellWillDisable(this, i, x, y, viewCell);
			}
			else if (cellWanted[i] && (!cellEnabled[i] || NeedsUpdate(i, viewCell, force)))
			{
				if (onCellWillEnable != null) onCellWillEnable(this, i, x, y, viewCell);
			}
		}

		// Cells left behind go first, so what they hold is freed before new cells claim it.
		int batch = 0;
		for (int i = 0; i < count && pass == generation; i++)
		{
			if (!cellEnabled[i] || cellWanted[i])
				continue;

			int x = i % iResX, y = i / iResX;
			cellEnabled[i] = false;
			cellRefresh[i] = false;
			if (onCellDeactivate != null)
			{
				ie = onCellDeactivate(this, i, x, y, centerOfSubGridAtCoordinates(x, y), viewCell);
				while (ie.MoveNext()) yield return ie.Current;
			}
			if (unloadBatchLength > 0 && ++batch >= unloadBatchLength)
			{
				batch = 0;
				if (!fastLoading) yield return null;
			}
		}

		// Wanted cells in rings around the viewer's cell, nearest first.
		batch = 0;
		int side = 2 * Mathf.Max(0, lodRadius) + 1;
		DalbedexGridWalker walker = new DalbedexGridWalker(new Vector2i(side, side));
		while (pass == generation && walker.MoveNext())
		{
			int x = viewCell.x + walker.Current.x, y = viewCell.y + walker.Current.y;
			if (x < 0 || y < 0 || x >= iResX || y >= iResY)
				continue;

			int i = y * iResX + x;
			if (!cellWanted[i])
				continue;

			IEnumerator job = null;
			if (!cellEnabled[i])
			{
				if (onCellActivate != null)
					job = onCellActivate(this, i, x, y, centerOfSubGridAtCoordinates(x, y), viewCell);
			}
			else if (NeedsUpdate(i, viewCell, force))
			{
				job = onCellUpdate != null
					? onCellUpdate(this, i, x, y, centerOfSubGridAtCoordinates(x, y), viewCell)
					: onCellActivate(this, i, x, y, centerOfSubGridAtCoordinates(x, y), viewCell);
			}
			else
				continue;

			cellEnabled[i] = true;
			cellRefresh[i] = false;
			cellViewCoords[i] = viewCell;
			if (job != null)
			{
				while (job.MoveNext()) yield return job.Current;
			}
			if (loadBatchLength > 0 && ++batch >= loadBatchLength)
			{
				batch = 0;
				if (!fastLoading) yield return null;
			}
		}

		if (onLodFinish != null)
		{
			ie = onLodFinish(this);
			while (ie.MoveNext()) yield return ie.Current;
		}
	}

	#endregion
}
