/*
 * Turns large numbers of items on and off around a moving point, which by default is the active
 * camera position. Items are sorted by X and Z into pooled cells, held in a flat array over a
 * large index grid centered on cell (0,0). A smaller work grid follows the point, and an optional
 * field-of-view rect narrows it further. Each Update refreshes the FOV and recenters the work
 * grid. It then disables a budgeted batch of items from cells queued in the disable buffer, and
 * walks outward from the work grid center enabling a budgeted batch per priority. Subclasses
 * supply item position and the enable, disable and enabled-check calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class FMassObjectHandler<TObject> : MonoBehaviour where TObject:class
{
	/// <summary>
	/// Set only at the very end of Init and cleared at the end of Deinit; ShouldUpdate returns it,
	/// so Update does nothing until setup has finished.
	/// </summary>
	private bool		m_Init = false;
	private Transform	_transform;

	/// <summary>
	/// Budgets indexed by priority, 0 to Cell.kPriorityCount - 1: the most items RefreshCells
	/// enables, and ProcessDisableBuffer disables, for that priority on each call. Reset sets every
	/// entry to 1.
	/// </summary>
	public int[]		perPriorityLoadSize;
	public int[]		perPriorityUnloadSize;

	[Header("Debug")]
	public int		objectsInGrid;
	public int		maxObjectsInGrid;
	public int		allocatedCells;
	public int		maxAllocatedCells;
	public int		cellsInDisableBuffer;
	public int		maxCellsInDisableBuffer;
	public int		unloadBufferSizePerc;
	public int		maxCellItemCount;
	
	[Header("Grid")]
	public Vector2		cellSizeInUnits			= Vector2.one * 200f;
	/// <summary>
	/// Sizes are in world units on X and Z. Init makes the work grid no larger than the index grid,
	/// rounds both to an odd whole number of cells, and writes the rounded size back.
	/// </summary>
	public Vector2		workGridSizeInUnits		= Vector2.one * 10000f;
	public Vector2		indexGridSizeInUnits	= Vector2.one * 62020f;

	[Header("Memory")]
	public int  		estimatedObjectsPerCell = 128;
	public int			cellPoolPreAllocSize	= 1024;
	public int			unloadBufferCapacity	= 1024;

	[Header("Tuning")]
	public bool			frustumCulling			= true;
	/// <summary>
	/// Extra cells added on every side of the FOV bounds, so cells at the edge of view stay loaded.
	/// </summary>
	public Vector2i		fovBoundsBiasInCells	= Vector2i.one * 2;

	private FClassPool<Cell> cellPool;
	/// <summary>
	/// Row-major array with one slot per index grid cell, addressed through CELL_ID; a slot stays
	/// null until an item is inserted there and goes back to null when its cell empties.
	/// </summary>
	protected Cell[] cellIndex;
	protected iRect worldIndexGridRect;

	/// <summary>
	/// Raised only through SetDirty; RefreshCells returns at once while it is false.
	/// </summary>
	protected bool		m_RefreshCells			= false;
	private bool		m_workGridCenterEverSet = false;
	protected iRect		worldWorkGridRect;

	/// <summary>
	/// Both walkers are sized to the work grid and yield cell offsets around its center;
	/// CheckCellsAgainstFOVRect uses this one and RefreshCells the other.
	/// </summary>
	private DalbedexGridWalker		generalEnumerator;
	private DalbedexGridWalker 		_refreshEnumerator;

	/// <summary>
	/// Cells waiting for their enabled items to be disabled in batches. Finished entries are set to
	/// null rather than removed, and the list is cleared only once ProcessDisableBuffer finds every
	/// slot empty.
	/// </summary>
	private List<Cell>	disableBuffer;

	//PRIVATE

	
	protected void InsertInDisableBuffer(Cell cell)
	{	if(	cell != null && !cell.inDisableBuffer && cell.totalItemsEnabled > 0 )
		{	cell.inDisableBuffer = true;
			// Reached only for a non-null cell that is not already queued and still has enabled
			// items, so a cell sits in the buffer at most once until ProcessDisableBuffer lets it
			// go.
			disableBuffer.Add(cell);
			
			cellsInDisableBuffer += 1;
			maxCellsInDisableBuffer = Mathf.Max(cellsInDisableBuffer, maxCellsInDisableBuffer);
		}
	}

	/// <summary>
	/// Unity calls this when the component is added or reset in the editor; it gives both budgets
	/// one slot per priority, each set to 1.
	/// </summary>
	protected void Reset()
	{	perPriorityLoadSize	= new int[Cell.kPriorityCount];
		perPriorityUnloadSize = new int[Cell.kPriorityCount];

		for( int i = 0; i < Cell.kPriorityCount; i++ )
		{	perPriorityLoadSize[i] = 1;
			perPriorityUnloadSize[i] = 1;
		}
	}

	protected virtual void CacheReferences()
	{
		_transform = GetComponent<Transform>();
	}
	
	protected virtual void Initialize()
	{
	}

	/// <summary>
	/// Converts a size in units to a whole cell count per axis, truncating, then raises even counts
	/// by one so the rect has a single middle cell when centered on (0,0). The size is written back
	/// as the exact cell multiple: 62020 units with 200-unit cells gives 310 cells, raised to 311,
	/// and a size of 62200.
	/// </summary>
	protected static iRect InitGridRect(ref Vector2 sizeInUnits, Vector2 cellSizeInUnits)
	{
		Vector2i cellCount = new Vector2i((int)(sizeInUnits.x / cellSizeInUnits.x), (int)(sizeInUnits.y / cellSizeInUnits.y));
		if( cellCount.x % 2 == 0 ) cellCount.x++;
		if( cellCount.y % 2 == 0 ) cellCount.y++;

		sizeInUnits = Vector2.Scale((Vector2)cellCount, cellSizeInUnits);
		return new iRect(0, 0, cellCount.x, cellCount.y) {
			center = new Vector2i(0, 0)
		};
	}

	// Must be called when both worldCoords and worldGridPos are centered in (0,0)
	// worldGridPos is expected to be the GridRect position, not center
	protected static int CELL_ID(Vector2i worldCoords, Vector2i worldGridPos, int gridWidth)
	{
		// Shifts coordinates to be relative to the grid corner, then indexes row-major: with grid
		// position (-2,-2) and width 5, cell (1,0) becomes (3,2) and id 2*5+3 = 13. No bounds
		// check is made, so callers test the grid's Contains first.
		worldCoords -= worldGridPos;
		return (worldCoords.y * gridWidth + worldCoords.x);
	}

	private void InitDebug()
	{
		objectsInGrid = 0;
		maxObjectsInGrid = 0;
		allocatedCells = 0;
		maxAllocatedCells = 0;
		cellsInDisableBuffer = 0;
		maxCellsInDisableBuffer = 0;
		unloadBufferSizePerc = 0;
		maxCellItemCount = 0;
	}

	/// <summary>
	/// Swaps values per axis where needed so the work grid never exceeds the index grid; a work
	/// size of 80000 against an index size of 62020 on X leaves work 62020 and index 80000.
	/// </summary>
	private void ClampGrids()
	{	float x1 = Mathf.Min(workGridSizeInUnits.x, indexGridSizeInUnits.x),
		y1 = Mathf.Min(workGridSizeInUnits.y, indexGridSizeInUnits.y),	
		x2 = Mathf.Max(workGridSizeInUnits.x, indexGridSizeInUnits.x),
		y2 = Mathf.Max(workGridSizeInUnits.y, indexGridSizeInUnits.y);
		workGridSizeInUnits.x = x1;
		workGridSizeInUnits.y = y1;
		indexGridSizeInUnits.x = x2;
		indexGridSizeInUnits.y = y2;
	}

	/// <summary>
	/// Cell storage and both grids exist before the Initialize hook runs. The first
	/// SetWorkGridCenter call only places the center and marks the grid dirty, since there is no
	/// earlier work grid to unload.
	/// </summary>
	private void Init()
	{
		CacheReferences();
		InitDebug();
		
		Debug.Log("Preallocating " + cellPoolPreAllocSize + " cells");
		cellPool = new FClassPool<Cell>(cellPoolPreAllocSize);
		cellPool.PreAllocate(cellPoolPreAllocSize, null);

		disableBuffer = new List<Cell>(unloadBufferCapacity);

		ClampGrids();

		// The array is sized after rounding, so it covers the whole rounded index rect.
		worldIndexGridRect = InitGridRect(ref indexGridSizeInUnits, cellSizeInUnits);
		cellIndex = new Cell[worldIndexGridRect.width * worldIndexGridRect.height];

		m_workGridCenterEverSet = false;
		worldWorkGridRect = InitGridRect(ref workGridSizeInUnits, cellSizeInUnits);

		generalEnumerator = new DalbedexGridWalker(worldWorkGridRect.size);
		_refreshEnumerator = new DalbedexGridWalker(worldWorkGridRect.size);

		Initialize();
		
		SetWorkGridCenter(GetWorkGridWorldPosition());

		m_Init = true;
	}

	protected void InitIfNot()
	{	if(!m_Init)
			Init();
	}

	protected virtual void Deinitialize()
	{
	}

	/// <summary>
	/// Cells go back to the pool before the pool itself is cleared; items are not disabled here,
	/// unlike in DisableAllItemsAndReleaseCells.
	/// </summary>
	private void Deinit()
	{
		_transform = null;

		disableBuffer.Clear();
		disableBuffer = null;

		ReleaseAllCells();
		cellPool.Clear();
		cellPool = null;

		Array.Clear(cellIndex, 0, cellIndex.Length);
		cellIndex = null;

		Deinitialize();

		m_Init = false;
	}

	private void ReleaseAllCells()
	{	int width = worldIndexGridRect.width;
		for( int i = 0, len = worldIndexGridRect.height; i < len; i++ )
		{
			for( int j = 0; j < width; j++ )
			{	int cellId = i * width + j;
				var cell = cellIndex[cellId];
				if( cell != null )
				{	cellPool.Release(cell.deinit());
					cellIndex[cellId] = null;
				}
			}
		}
	}

	protected void DeinitIfNot()
	{	if(m_Init)
			Deinit();
	}
	
	protected Vector2i GetWorldCellCoords( Vector3 worldPosition )
	{
		// Maps world X and Z to cell coordinates. The int cast truncates toward zero, so with
		// 200-unit cells x = 250 gives 1 and x = -150 gives 0.
		return new Vector2i((int)(worldPosition.x / cellSizeInUnits.x), (int)(worldPosition.z / cellSizeInUnits.y));
	}

	protected Vector2i GetWorldCellCoordsForItem( TObject item )
	{
		return GetWorldCellCoords(GetItemPosition(item));
	}

	protected void SetWorkGridCenter( Vector3 worldPostion )
	{
		// prevCell holds the cell under the given position and _prevCell the current center. After
		// the first call, the rect is moved only when that cell differs, so movement within a cell
		// costs nothing.
		Vector2i prevCell = GetWorldCellCoords(worldPostion), _prevCell = worldWorkGridRect.center;
		if( !m_workGridCenterEverSet )
		{	m_workGridCenterEverSet = true;
			worldWorkGridRect.center = prevCell;
			SetDirty();
		} else
		if( _prevCell != prevCell )
		{	iRect from = worldWorkGridRect, to = from;
			to.center = prevCell;
			ProcessWorkGridChange(from, to);
		}
	}

	public void SetViewDistance( float distance )
	{
		Debug.Log(string.Format("{0}: SetViewDistance: {1}", this, distance));
		// The work grid is square and spans the distance on both sides of its center, hence the
		// doubling.
		distance *= 2f;
		ResizeWorkGrid(new Vector2(distance, distance));
	}

	public void ResizeWorkGrid( Vector2 newSize )
	{	InitIfNot();

		// A requested size larger than the index grid is cut down to it.
		newSize.x = Mathf.Min(indexGridSizeInUnits.x, newSize.x);
		newSize.y = Mathf.Min(indexGridSizeInUnits.y, newSize.y);

		if( workGridSizeInUnits != newSize )
		{
			workGridSizeInUnits = newSize;
			iRect prevWorkGrid = worldWorkGridRect,
				  nextWorkGrid = InitGridRect(ref workGridSizeInUnits, cellSizeInUnits);
			// InitGridRect rounds to odd cell counts and returns a rect centered on cell (0,0);
			// the next Update's SetWorkGridCenter moves it to the camera's cell if that differs.
			// The walkers are resized afterwards so later walks cover the new extent.
			ProcessWorkGridChange(prevWorkGrid, nextWorkGrid);

			Vector2i newExtents = worldWorkGridRect.size;
			generalEnumerator.SetResolution(newExtents);
			_refreshEnumerator.SetResolution(newExtents);   
		}
	}

	// * Does NOT support change in cellSizeInUnits
	private void ProcessWorkGridChange( iRect oldWorkGrid, iRect newWorkGrid )
	{
		// Remember previous work grid and cells inside
		Vector2i indexGridCoords = worldIndexGridRect.position;
		// Every cell of the old rect that lies outside the new rect but inside the index grid is
		// offered to the disable buffer. Cells in both rects are left alone, and cells new to the
		// work grid are loaded by RefreshCells once the grid is marked dirty.
		int indexGridWidth = worldIndexGridRect.width;

		{
			Vector2i cellCoords;
			Cell cell;
			Vector2i gridCoords = oldWorkGrid.position;
			int w = oldWorkGrid.width;
			for( int j = 0, h = oldWorkGrid.height; j < h; j++ )
				for( int i = 0; i < w; i++ )
				{	cellCoords = gridCoords; cellCoords.x += i; cellCoords.y += j;
					if(	!newWorkGrid.Contains(cellCoords) && worldIndexGridRect.Contains(cellCoords) )
					{	cell = cellIndex[CELL_ID(cellCoords, indexGridCoords, indexGridWidth)];
						InsertInDisableBuffer(cell);
					}
				}
		}

		worldWorkGridRect = newWorkGrid;
		SetDirty();
	}

	public bool InsertObjectInGrid( TObject item, int priority )
	{
		return InsertObjectInGrid(item, GetItemPosition(item), priority);
	}

	public bool InsertObjectInGrid( TObject item, Vector3 worldPosition, int priority = 0 )
	{	
		InitIfNot();

		Vector2i cellCoords = GetWorldCellCoords(worldPosition);
		// A position outside the index grid is rejected with an error and false, and the item is
		// not stored.
		if( !worldIndexGridRect.Contains(cellCoords) )
		{
			Debug.LogError("MassObjectHandler: requested position is outside index grid. Item: " + item + " worldPosition: " + worldPosition);
			return false;
		}

		int cellId = CELL_ID(cellCoords, worldIndexGridRect.position, worldIndexGridRect.width);
 		Cell c = cellIndex[cellId];
		if( c == null )
		{
			// Cells are created on first insert, taken from the pool and sized to
			// estimatedObjectsPerCell.
			c = cellPool.Alloc().init(estimatedObjectsPerCell, cellCoords);
			cellIndex[cellId] = c;
		}

		// The item is only stored here; a later RefreshCells pass enables it, and the grid is
		// marked dirty only when the cell lies in the work grid.
		c.Add(item, priority);
		objectsInGrid += 1;
		maxObjectsInGrid = Mathf.Max(objectsInGrid, maxObjectsInGrid);

		if( worldWorkGridRect.Contains(cellCoords) )
			SetDirty();

		return true;
	}

	public bool RemoveObjectFromGrid( TObject item, int priority = 0 )
	{
		return RemoveObjectFromGrid(item, GetItemPosition(item), priority);
	}

	public bool RemoveObjectFromGrid( TObject item, Vector3 worldPosition, int priority )
	{
		InitIfNot();

		// The cell comes from the given position and the list from priority, so both must match
		// the values used at insert. The method returns true whenever the position is inside the
		// index grid, whether or not the item was found.
		Vector2i cellCoords = GetWorldCellCoords(worldPosition);
		if( !worldIndexGridRect.Contains(cellCoords) )
		{	Debug.LogError("MassObjectHandler: requested position is outside index grid. Item: " + item + " worldPosition: " + worldPosition);
			return false;
		}

		int cellId = CELL_ID(cellCoords, worldIndexGridRect.position, worldIndexGridRect.width);
 		Cell c = cellIndex[cellId];
		if( c != null )
		{	if( c.Remove(item, priority) )
			{	
				objectsInGrid -= 1;
				// Keeps the list's enabled counter in step with the removed item; the item itself
				// is not disabled.
				if( IsItemEnabled(item) )
					c[priority].enabledItems -= 1;
				// An empty cell goes back to the pool and its slot is nulled, so the next insert
				// there allocates a fresh one.
				if( c.TotalItemCount <= 0 )
				{
					cellPool.Release(c.deinit());
					cellIndex[cellId] = null;
				}
			}
		}
		return true;
	}

	// API dependent

	protected virtual Vector3 GetItemPosition(TObject item)
	{
		// Subclasses must override these four item calls; the base versions throw.
		throw new NotImplementedException();
	}

	protected virtual bool IsItemEnabled(TObject item)
	{
		throw new NotImplementedException();
	}

	protected virtual void DisableItem(TObject item, int priority)
	{
		throw new NotImplementedException();
	}

	protected virtual void EnableItem(TObject item, int priority)
	{
		throw new NotImplementedException();
	}

	protected virtual void OnWillSetDirty()
	{
	}

	protected virtual bool ShouldUpdate()
	{
		return m_Init;
	}

	protected virtual Vector3 GetWorkGridWorldPosition()
	{
		// Falls back from the game's active camera to the main camera, then to this object's own
		// transform.
		if(GameController.actualCameraTransform)
			return GameController.actualCameraTransform.position;

		if(Camera.main)
			return Camera.main.transform.position;

		// Init calls this before m_Init is set, so the transform is fetched here if it is not yet
		// cached.
		if( !m_Init && !_transform )
			_transform = GetComponent<Transform>();

		return _transform.position;
	}

	//EVENT HANDLER

	protected void Awake()
	{
		InitIfNot();

	}

	protected void OnDestroy()
	{
		DeinitIfNot();
	}

	/// <summary>
	/// True only while frustum culling is on and GetWorldFOV returns true; RefreshCells and
	/// ProcessDisableBuffer test worldFovRect only then.
	/// </summary>
	protected bool		usingFov			= false;

	protected Triangle	lastWorldFov;
	protected iRect		worldFovRect;
	
	private void UpdateFOV()
	{	
		if( !frustumCulling )
		{	usingFov = false;
			return;
		}

		Triangle worldFov;
		usingFov = GetWorldFOV(out worldFov);
		if( usingFov )
		{	if( worldFov != lastWorldFov )
			{	lastWorldFov = worldFov;

				// The rect spans the triangle's bounds in cells, widened by the bias on each side,
				// and the second value is its width and height. Bounds from cell (3,4) to (10,8)
				// with bias 2 give position (1,2) and size (11,8).
				Vector2i minCell = GetWorldCellCoords(worldFov.min) - fovBoundsBiasInCells;
				Vector2i maxCell = GetWorldCellCoords(worldFov.max) + fovBoundsBiasInCells - minCell;
				iRect _worldFovRect = new iRect(minCell.x, minCell.y, maxCell.x, maxCell.y);
				if( worldFovRect != _worldFovRect )
				{	worldFovRect = _worldFovRect;

					SetDirty();

                    // Work grid cells now outside the rect are queued for disabling, while the
                    // dirty flag lets RefreshCells load cells that came into view.
                    CheckCellsAgainstFOVRect();
				}
			}
		}
	}

    private void CheckCellsAgainstFOVRect()
    {
        Vector2i indexCenter = worldWorkGridRect.center;
		
        Vector2i cellCoords;
        Cell cell;
        Vector2i indexGridCoords = worldIndexGridRect.position;
        int indexGridWidth = worldIndexGridRect.width;

        generalEnumerator.Reset();
        while( generalEnumerator.MoveNext() )
        {
            cellCoords = generalEnumerator.Current;
            // Walker offsets are relative, so adding the work grid center gives index grid
            // coordinates.
            cellCoords += indexCenter;
            if(!worldFovRect.Contains(cellCoords))
            {
                if(worldIndexGridRect.Contains(cellCoords) )
                {
                    cell = cellIndex[CELL_ID(cellCoords, indexGridCoords, indexGridWidth)];
                    if(cell != null) InsertInDisableBuffer(cell);
                }
            }
        }
    }
	
	protected void SetDirty()
	{
		OnWillSetDirty();
		m_RefreshCells = true;
	}
	
	protected void Update()
	{
		// FOV and center are updated first so both passes use this frame's view. Disabling runs
		// before enabling, so a cell back in view can leave the buffer in the same frame before it
		// is loaded.
		if( ShouldUpdate() )
		{
			UpdateFOV();
			
			// [Note] It just updates work grid around active camera at that moment
			SetWorkGridCenter(GetWorkGridWorldPosition());
			
			ProcessDisableBuffer(disableBuffer);
			RefreshCells();
		}
	}

	private void UpdateDebug()
	{
		allocatedCells = cellPool.Allocated;
		maxAllocatedCells = Mathf.Max(allocatedCells, maxAllocatedCells);
		// Buffer fill as a percentage of its capacity: 256 queued cells with a capacity of 1024
		// gives 25.
		unloadBufferSizePerc = 100 * cellsInDisableBuffer / disableBuffer.Capacity;
		maxCellItemCount = Cell.MaxItemCount;
	}

	private void RefreshCells()
	{	if(!m_RefreshCells) return;
		
		// Both values are the work grid cell count, so their ratio is 1 and radius comes out as 8
		// times the walker's current radius.
		int worldWorkGridCellsCount = worldWorkGridRect.width * worldWorkGridRect.height;
		int worldWorkGridCellsAccum = worldWorkGridRect.width * worldWorkGridRect.height;

		int priorityMaxLoad, batchLoad, radius;
		Cell cell;

		Vector2i WORLD_WORK_GRID_CENTER = worldWorkGridRect.center;
		Vector2i WORLD_INDEX_GRID_POS = worldIndexGridRect.position;
		int WORLD_INDEX_GRID_WIDTH = worldIndexGridRect.width;

		Vector2i cellCoords;
		Cell.ItemList ilist;

		for( int p = 0; p < Cell.kPriorityCount; p++ )
		{	priorityMaxLoad = perPriorityLoadSize[p];

			// Each priority restarts the walk at the center with its own budget.
			_refreshEnumerator.Reset();
			while( priorityMaxLoad > 0 )	// spiral walking storage
			{	radius = 8 * _refreshEnumerator.currentRadius * worldWorkGridCellsCount / worldWorkGridCellsAccum;
				// The radius is read before MoveNext, so it reflects the walker's previous step,
				// and it is at least 1. The budget is divided by it: with a load size of 100, a
				// cell at radius 0 may enable up to 100 items, and a cell at radius 3 up to 100 /
				// 24 = 4.
				radius = Math.Max(1, radius);
				// The walk ends when the walker runs out of cells or the priority's budget reaches
				// zero.
				if(!_refreshEnumerator.MoveNext()) break;

				cellCoords = WORLD_WORK_GRID_CENTER;
				cellCoords += _refreshEnumerator.Current;
				if( worldIndexGridRect.Contains(cellCoords) )
				{	cell = cellIndex[CELL_ID(cellCoords, WORLD_INDEX_GRID_POS, WORLD_INDEX_GRID_WIDTH)];
					if( cell != null && cell.TotalItemCount > 0 )
					{	if( !usingFov || worldFovRect.Contains(cellCoords) )
						{	// Load a batch from this priority list, if not fully enabled
							ilist = cell[p];
							int cellItemsInList = ilist.Count;
							// Lists whose items are all enabled are skipped, so they are not
							// scanned.
							if( cellItemsInList > 0 && ilist.enabledItems < cellItemsInList )
							{	batchLoad = Math.Max(1, priorityMaxLoad / radius);
								priorityMaxLoad -= EnableCellItems(ilist, batchLoad, p);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Scans from the start of the list and enables items reported disabled. An item counts only if
	/// IsItemEnabled confirms it afterwards, so a failed enable neither spends budget nor raises
	/// the counter. It stops at the batch size, when the counter reaches the list length, or at the
	/// end of the list, then stores the counter and returns how many were enabled.
	/// </summary>
	protected int EnableCellItems( Cell.ItemList ilist, int maxBatchSize, int priority )
	{	int batchAmount = 0;
		int cellItemsInList = ilist.Count, cellItemsEnabled = ilist.enabledItems;
		TObject item;
		for( int j = 0; batchAmount < maxBatchSize && cellItemsEnabled < cellItemsInList && j < cellItemsInList; j++ )
		{	item = ilist[j];
			if( item != null && !IsItemEnabled(item) )
			{	EnableItem(item, priority);
				if( IsItemEnabled(item) )
				{	batchAmount += 1;
					cellItemsEnabled += 1;
				}
			}
		}

		ilist.enabledItems = cellItemsEnabled;

		return batchAmount;
	}

	/// <summary>
	/// For each priority, walks the buffer while that priority's budget lasts. A cell leaves the
	/// buffer when it is empty, when it is back inside the work grid and FOV rect, or once nothing
	/// in it is enabled. Leaving means its slot is nulled and its flag and the queued count are
	/// cleared.
	/// </summary>
	private void ProcessDisableBuffer( List<Cell> buffer )
	{	if( buffer == null || buffer.Count <= 0 )
		{	return;
		}

		int priorityMaxUnload, batchUnload;
		int buffSize = buffer.Count;
		Cell cell;
		// Counts every slot found null or nulled, across all priority passes. It reaches slots
		// times priorities only when every slot was empty in every pass, which is the one case
		// where the list is cleared.
		int indexOffset = 0;

		Cell.ItemList ilist;
		for( int p = 0; p < Cell.kPriorityCount; p++ )
		{
			priorityMaxUnload = perPriorityUnloadSize[p];
			for( int i = 0; i < buffSize && priorityMaxUnload > 0; i++ )
			{	cell = buffer[i];
				if( cell == null )
				{	indexOffset++;
					continue;
				}

				if( cell.TotalItemCount <= 0 )
				{	cell.inDisableBuffer = false;
					buffer[i] = null;
					indexOffset++;

					cellsInDisableBuffer -= 1;
				} else
				{	if( worldWorkGridRect.Contains(cell.worldSpaceCoords) )
					if( !usingFov || worldFovRect.Contains(cell.worldSpaceCoords) )
					{	cell.inDisableBuffer = false;
						// A cell back in view is dropped without disabling anything, since its
						// items should stay on.
						buffer[i] = null;
						indexOffset++;

						cellsInDisableBuffer -= 1;
						continue;
					}

					ilist = cell[p];
					if( ilist.enabledItems > 0 )
					{	batchUnload = Math.Max(1, priorityMaxUnload / (buffSize - i));
						// The remaining budget is spread over the remaining entries, with at least
						// 1: a budget of 10 with 5 entries, starting at i = 0, allows 2 here.
						priorityMaxUnload -= DisableCellItems(ilist, batchUnload, p);
					}

					if(cell.totalItemsEnabled <= 0)
					{	cell.inDisableBuffer = false;
						buffer[i] = null;
						indexOffset++;

						cellsInDisableBuffer -= 1;
					}
				}
			}
		}

		if( indexOffset >= buffSize * Cell.kPriorityCount )
		{	// Cleanup
			buffer.Clear();
		}
	}

	/// <summary>
	/// Mirrors EnableCellItems: an item counts only if IsItemEnabled reports it off after
	/// DisableItem, and the scan stops once the stored counter reaches zero.
	/// </summary>
	protected int DisableCellItems( Cell.ItemList ilist, int maxBatchSize, int priority )
	{	int batchAmount = 0;
		int cellItemsInList = ilist.Count;
		TObject item;
		int num = ilist.enabledItems;
		for( int j = 0; batchAmount < maxBatchSize && num > 0 && j < cellItemsInList; j++ )
		{	item = ilist[j];
			if( item != null && IsItemEnabled(item) )
			{	DisableItem(item, priority);
				if(!IsItemEnabled(item))
				{	batchAmount += 1;
					num -= 1;
				}
			}
		}

		ilist.enabledItems = num;
		return batchAmount;
	}

	/// <summary>
	/// Disables every enabled item in every priority list, returns all cells to the pool and
	/// empties the disable buffer; it does nothing before Init.
	/// </summary>
	public void DisableAllItemsAndReleaseCells()
	{	if( ! m_Init )
			return ;

		int width = worldIndexGridRect.width;
		for( int i = 0, len = worldIndexGridRect.height; i < len; i++ )
		{
			for( int j = 0; j < width; j++ )
			{	int cellId = i * width + j;
				var cell = cellIndex[cellId];
				if( cell != null )
				{
					Cell.ItemList ilist;
					for( int p = 0; p < Cell.kPriorityCount; p++ )
					{	ilist = cell[p];
						for( int k = 0; k < ilist.Count; k++ )
						{	if( IsItemEnabled(ilist[k]) )
							{	DisableItem(ilist[k], p);
							}
						}
					}

					cellPool.Release(cell.deinit());
					cellIndex[cellId] = null;
				}
			}
		}

		disableBuffer.Clear();
	}
	
	//CELL


	public sealed class Cell
    {
		/// <summary>
		/// Priorities run from 0 to kPriorityMax, giving two lists per cell.
		/// </summary>
		public const int kPriorityMax = 1;
		public const int kPriorityCount = kPriorityMax + 1;
		/// <summary>
		/// Largest TotalItemCount any cell has reached; being static, it is shared by all cells for
		/// the same TObject and never decreases.
		/// </summary>
		public static int MaxItemCount;

		public sealed class ItemList : List<TObject>
		{
			public ItemList(int capacity) : base(capacity)
			{
			}

            /// <summary>
            /// Maintained by the handler's enable, disable and remove code rather than derived from
            /// the list contents.
            /// </summary>
            public int enabledItems;

			public ItemList init()
            {
                enabledItems = 0;
                return this;
            }
			
			/// <summary>
			/// Hides List.Clear rather than overriding it, so the counter is reset only when called
			/// through an ItemList reference.
			/// </summary>
			public void Clear()
			{
				enabledItems = 0;
				base.Clear();
			}

			public ItemList deinit()
			{
				Clear();
				return this;
			}
		}

		
		ItemList[] _ilists;

		public bool inDisableBuffer = false;

		int m_TotalItemCount = 0;
		int m_Capacity = 0;

		public int TotalItemCount { get { return m_TotalItemCount; } }
		public int Capacity { get { return m_Capacity; } }

		public Vector2i worldSpaceCoords;

		//PUBLIC

		public override int GetHashCode()
		{
			return worldSpaceCoords.GetHashCode();
		}
		
		/// <summary>
		/// Prepares a pooled cell for reuse: lists are created once, and their capacity only grows
		/// because m_Capacity tracks the largest capacity asked for. A cell first set up with 128
		/// and later with 64 keeps lists of capacity 128.
		/// </summary>
		public Cell init(int capacity, Vector2i worldSpaceCoords)
		{
			inDisableBuffer = false;
			m_TotalItemCount = 0;
			this.worldSpaceCoords = worldSpaceCoords;
			
			if( _ilists == null )
				_ilists = new ItemList[kPriorityCount];

			bool prealloc = m_Capacity < capacity;
			if(prealloc) m_Capacity = capacity;

			int itemCapacity = capacity;
			for( int i = 0; i < kPriorityCount; i++ )
			{	if( _ilists[i] == null )
				{	_ilists[i] = new ItemList(itemCapacity).init();
				} else
				{	if(prealloc) _ilists[i].Capacity = itemCapacity;
					_ilists[i].init();
				}
			}
			
			return this;
		}
		
		public Cell deinit()
		{
			for( int i = 0; i < kPriorityCount; i++ )
				_ilists[i].deinit();
			
			m_TotalItemCount = 0;
			inDisableBuffer = false;
			return this;
		}
		
		public void Add(TObject item, int priority)
		{
			_ilists[priority].Add(item);
			++m_TotalItemCount;
			MaxItemCount = Mathf.Max(m_TotalItemCount, MaxItemCount);
		}
		
		public bool Contains(TObject item, int priority)
		{
			return _ilists[priority].Contains(item);
		}
		
		/// <summary>
		/// Finds the first match, moves the last item into its slot and drops the last entry, so
		/// removal after the search avoids shifting but changes list order. enabledItems is left
		/// for the caller to adjust.
		/// </summary>
		public bool Remove(TObject item, int m_priority )
		{
			ItemList ilist = _ilists[m_priority];
			int index = ilist.IndexOf(item);
            if(index >= 0)
            {
                int last = ilist.Count - 1;

                // Swap last to this position
                ilist[index] = ilist[last];
                ilist.RemoveAt(last);

	            --m_TotalItemCount;
                return true;
            }

            return false;
        }
		
		public void Clear()
		{
			for( int i = 0; i < kPriorityCount; i++ )
				_ilists[i].Clear();
		}

		/// <summary>
		/// Sum of the per-list counters, recomputed on each read.
		/// </summary>
		public int totalItemsEnabled
		{
			get { 
				int n = 0;
				for( int i = 0; i < kPriorityCount; i++ )
					n += _ilists[i].enabledItems;
				return n;
			}
		}
		
		public ItemList this[int priority]
		{
			get {
                return _ilists[priority];
			}
		}

        /// <summary>
        /// Returns the smallest priority index whose list has items, or -1 when every list is
        /// empty.
        /// </summary>
        public int HighestPriority
        {
            get
            {  	int ret=-1;
                for( int i = 0; i < kPriorityCount; i++ )
                    if(_ilists[i].Count > 0)
                    {	ret = i;
                        break;
                    }
                return ret; 
            }
        }
	}


	/// <summary>
	/// Cells kept sorted by coordinates through Vector2i.Compare, so lookups use binary search.
	/// </summary>
	public sealed class CellIndex : List<Cell>
	{
        public CellIndex(int capacity) : base(capacity)
        {}

		//PUBLIC
        
        public bool TryGetValue(Vector2i key, out Cell value)
        {
          	value = null;
            int kIndex = BinSearchCell(key);
            if(kIndex >= 0)
            {
   	            value = this[kIndex];
                return true;
            }
            return false;
        }
		
		//PRIVATE
		private int IndexOfCell(Vector2i key)
		{
	        // Linear scan that does not rely on ordering; null entries are skipped.
	        int i = 0;
			int len = this.Count;
			Cell cell;
			while( i < len )
			{	cell = this[i];
				if( cell != null && cell.worldSpaceCoords == key )
					return i;
				++i;
			}
			return -1;
		}
		
		/// <summary>
		/// Binary search in which a null entry compares as greater than the key. When the key is
		/// absent it returns the bitwise complement of the insertion point, which is negative, and
		/// applying ~ to it gives where the key belongs.
		/// </summary>
		private int BinSearchCell(Vector2i key)
        {
            int lo = 0;
            int hi = 0 + this.Count - 1;
            while( lo <= hi )
			{	int i = lo + (hi - lo) / 2;
            	Cell item = this[i];
                int c = -1; if(item != null)
	                c = Vector2i.Compare(key, item.worldSpaceCoords);
                if(c == 0)
					return i;
				else
				if(c < 0)
					hi = i - 1;
				else
					lo = i + 1;
			}
			return ~lo;
        }
        
		//INDEXER
		public Cell this[Vector2i coords]
        {
            get {
				int kIndex = BinSearchCell(coords);
				if( kIndex >= 0 )
				{	return this[kIndex];
				}
                return null;
            }
			
            // Inserts at the insertion point to keep the list sorted, or replaces the cell already
            // stored at those coordinates.
            set {
				int kIndex = BinSearchCell(coords);
				if( kIndex < 0 )
				{	Insert(~kIndex, value);
				} else
				{	this[kIndex] = value;
				}
			}
        }
	}
}
