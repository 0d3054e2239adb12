/*
 * Implements one node of a terrain quadtree. Each cell stores its planar placement (center, size,
 * resolution) and its geographic frame (corner and size in degrees), owns five data maps loaded
 * from and saved under its dataPath, and drives four handlers that build, enable and destroy its
 * visible content. Paging is a two-step pass: PrepareToUpdate walks down from a cell around a view
 * position, setting each subcell's wantedStatus and filling per-depth buffers, then UpdateCell
 * applies the transition from status to wantedStatus and recurses through UpdateSubCells, which
 * swaps the cellsToUpdate and updatedCells buffers. Lookup helpers map positions, UVs and degree
 * coordinates to subcells down to rootCell.maxDepth. Editing helpers subdivide the tree, copy map
 * slices between parent and child, blend map edges with neighbours and build StreamingArea
 * objects.
 */
using UnityEngine;
using System;

namespace FTerrain
{
	/// <summary>
	/// Cell script.
	/// 
	/// - Basic unit of the quadtree
	/// - A Cell may have SubCells (as described in a quadtree)
	/// - The cell holds the data maps (elevation, details, trees, grass, splat) and the handlers that instantiate its visual content.
	///     
	/// - Cells also contain properties to help paging :
	///     - status							Current status. This is an enum. Used together with "wantedStatus" to compute how we want the cell to react.
	///     - cellsToUpdate						The list of cells to update when paging. Used to determine what to page.
	///     - updatedCells						The list of cells updated during the previous paging pass.
	/// 												
	/// Paging strategy :
	/// 	Uses a strategy that tries to minimize page in/out time by avoiding doing redundant work.
	///		
	///     - We want unpaging to be as fast as possible but paging should be treated the less hastily as possible so as doing the work only once, and when it is useful.
	/// </summary>
	[System.Serializable]
	public class Cell : ScriptableObject
	{
		/// <summary>
		/// Sentinel id value; the ids given in Subdivide are row-major subcell indices built from
		/// non-negative loop counters, so they never equal it.
		/// </summary>
		public const int InvalidCellID = -1;

		/// <summary>
		/// Map names passed alongside dataPath to Load and SaveIfDirty of the matching map, in
		/// LoadData, LoadMapByType, SaveMapByType and SaveAllData.
		/// </summary>
		public const string kMapNameElevation = "elevation";
		public const string kMapNameDetails = "details";
		public const string kMapNameTrees = "trees";
		public const string kMapNameGrass = "grass";
		public const string kMapNameSplat = "splat";

		// map types generated for each cell (ie: elevation, details, trees, grass, splat)
		public const int kTerrainMapTypeElevation = 0;
		public const int kTerrainMapTypeDetail = 1;
		public const int kTerrainMapTypeTree = 2;
		public const int kTerrainMapTypeGrass = 3;
		public const int kTerrainMapTypeSplat = 4;

		/// <summary>
		/// Number of map types; the indices 0 to 4 above are the only values GetDataMapByType,
		/// LoadMapByType, SaveMapByType, SetMapResolutionByType and UnloadMapByType accept, and any
		/// other value is logged as invalid.
		/// </summary>
		public const int kTerrainMapTypeCount = 5;
		
		/// <summary>
		/// The member order matters: hasVisibleContents and willHaveVisibleContents compare with
		/// &gt;= Ghost, so Ghost, Mixed and On count as visible while Off and DataOnly do not.
		/// </summary>
		public enum Status {
			Off,			// The cell is off, no data is loaded, only the quadtree information are loaded.
			DataOnly,		// only contains data loaded, no collisions nor meshes nor any ingame data.
			Ghost,			// no material, no textures, collisions, only meshes and shader for determining good LOD.
			Mixed,			// a mix of Ghost cells and On cells. The ON cells overlap the ghost cells.
			On,				// everything is On, including materials, textures and collisions.
		};
		
		public enum CollisionType {
			MeshCollider,
			NoCollision,
			Other,
		};

		/// <summary>
		/// Raised at the end of AdjustPosition, after this cell and all of its subcells have been
		/// repositioned.
		/// </summary>
		public System.Action onCellPositionUpdated;

		// Quadtree reference stuff
		public int				id;
		/// <summary>
		/// Subdivide gives each subcell its parent's depth plus one; paging indexes the LOD radius
		/// array and the per-depth buffers with it, and lookups compare it with a target depth or
		/// rootCell.maxDepth.
		/// </summary>
		public int         		depth;

		// is this cell dirty, and need to be recomputed at edit time ?
		public bool				m_isCellDirty;

		// position of the cell center, relative to the rootCell
		public Vector3		 	m_Center;
		/// <summary>
		/// Meter size kept apart from m_Size, which PositionOnOrigin and RotateOnOrigin overwrite;
		/// ComputeSizeInDegrees converts it, and each subcell receives the parent's value divided
		/// by the parent's resolution, e.g. 14400 / 4 = 3600.
		/// </summary>
		public Vector2 notAdjustedSize = new Vector2(14400, 14400);
		// size of the area covered by the cell.
		public Vector2		 	m_Size = new Vector2(14400, 14400);
		// number of subcells per dimension
		public Vector2		 	m_Resolution = new Vector2(1.0f, 1.0f);

		/// <summary>
		/// Degree span of the area, set by SetWorldCoordinateFrame, which always sets
		/// extentsInDegrees to half of it.
		/// </summary>
		public Vector2d sizeInDegrees;
		public Vector2d extentsInDegrees;

		// world coordinates of the center of the area occupied by the cell
		public Vector2d			notAdjustedCenterWorlCoordinates;
		/// <summary>
		/// Cached result of centerWorldCoordinates, valid only while centerWorldCoordinatesComputed
		/// is true; SetWorldCoordinateFrame clears that flag.
		/// </summary>
		public Vector2d			m_centerWorldCoordinates;
		protected bool				centerWorldCoordinatesComputed;

		// 3d position in the world of the m_centerWorldCoordinates
		public Vector3d m_realWorldCenter;
		/// <summary>
		/// Same caching rule for m_realWorldCenter; SetWorldCoordinateFrame clears it so the sphere
		/// point follows a new frame.
		/// </summary>
		protected bool realWorldCenterUpdated;


		/// <summary>
		/// Set by RotateOnOrigin; LocalWorldPositionAtCoords applies it to planet-frame offsets
		/// before adding center.
		/// </summary>
		public Quaternion rotationToZero = Quaternion.identity;

		/// <summary>
		/// Minimum corner of the cell in degrees; worldEndCoordinates is that corner plus
		/// sizeInDegrees, and both are used as the corner points on the sphere when sizing the
		/// cell.
		/// </summary>
		public Vector2d			worldCoordinates;
		public Vector2d			worldEndCoordinates;

		// reference to the rootCell
		public FTerrain 		rootCell;
		// this cells superCell
		public Cell				superCell;
		// array of subcells
		public Cell[]			subCells;

		// data maps


		// elevation map
		public ElevationMap elevationMap = new ElevationMap();

		// detail map
		public DetailMap detailsMap = new DetailMap();

		// tree map
		public TreeMap treeMap = new TreeMap();

		// grass map
		public GrassMap grassMap = new GrassMap();

		// splat map
		public TextureMapWrapper splatMap = new TextureMapWrapper();

		// road map
		public FRoadMap roadMap = new FRoadMap();


		// Collisions
		public CollisionType collisionType;

		// Mesh handling
		public CellMeshHandler m_MeshHandler;

		/// <summary>
		/// These may be null; the properties in the handlers region create them on first use, so
		/// code should go through those properties.
		/// </summary>
		public CellDetailsHandler m_DetailsHandler;
		public CellTreesHandler m_TreesHandler;
		public CellGrassHandler m_GrassHandler;

		/// <summary>
		/// Subcells handled in the previous paging pass; only the first updatedCellsCount slots are
		/// valid.
		/// </summary>
		private Cell[] updatedCells;
		private int updatedCellsCount;

		/// <summary>
		/// Subcells collected by the current PrepareToUpdate; UpdateSubCells swaps this array with
		/// updatedCells after each pass, so neither is reallocated unless the window size changes.
		/// </summary>
		private Cell[] cellsToUpdate;
		private int cellsToUpdateCount;


		/// <summary>
		/// StreamingArea created by SetupStreamingSystem for cells at the wanted depth; Enable
		/// switches it on only while the application is playing, Disable switches it off in every
		/// mode.
		/// </summary>
		public StreamingArea sa;

		// DEBUG utils
		public bool selected;
		public static bool debugActive = false;

    
		// StatusSystem
		public Status lastStatus;
		/// <summary>
		/// status is the last applied state and wantedStatus the target; UpdateCellOnly runs the
		/// transition for that pair, then copies wantedStatus into status and keeps the previous
		/// value in lastStatus.
		/// </summary>
		public Status status;
		public Status wantedStatus;
		/// <summary>
		/// Bitmask rebuilt by Mix: bit (id &amp; 31) is set for each visible subcell, so ids 3 and
		/// 35 share a bit.
		/// </summary>
		protected int currentMixStatus;

		/// <summary>
		/// Every cell starts as a 1x1 Off leaf with no root, parent or paging buffers; Subdivide
		/// fills in the tree links afterwards.
		/// </summary>
		public Cell()
		{
			id = 0;
			depth = 0;
			m_Center = Vector3.zero;
			m_Size = new Vector2(14400, 14400);
			m_Resolution = new Vector2(1.0f, 1.0f);
			sizeInDegrees = Vector2d.zero;
			extentsInDegrees = Vector2d.zero;
			worldCoordinates = Vector2d.zero;
			m_centerWorldCoordinates = Vector2d.zero;
			centerWorldCoordinatesComputed = false;
			rootCell = null;
			superCell = null;
			subCells = null;
			m_MeshHandler = null;
			updatedCells = null;
			updatedCellsCount = 0;
			cellsToUpdate = null;
			cellsToUpdateCount = 0;
			status = Status.Off;
			wantedStatus = Status.Off;
		}

		/// <summary>
		/// Gets the root grid coords. 
		/// The strategy to find if a cell is colliding a given ray is to find the cell located at the z=0 plane y=ray0.y+(0 - ray0.z)*(ray1y-ray0.y)/(ray1z-ray0.z)
		/// </summary>
		/// <value>The root grid coords.</value>
		public Vector2i rootGridCoords
		{
			get
			{
				// Integer position of this cell in a grid of cells of its own size counted from
				// the root corner, e.g. root corner x 0, center x 2500 and size 1000 give
				// floor(2.5) = 2; PrepareToUpdate uses it to place cells in the per-depth buffer.
				Vector3 ce = center;
				Vector3 co = rootCell.corner;
				Vector2 s = size;
				
				return new Vector2i(Mathf.FloorToInt((ce.x-co.x)/s.x), Mathf.FloorToInt((ce.z-co.z)/s.y));
			}
		}

		public virtual string dataPath
		{
			get
			{
				// Recurses to the root and appends each id, so for cells that do not override it a
				// root with id 0 gives "/0" and its subcell 5 gives "/0/5".
				return string.Format("{0}/{1}", superCell != null ? superCell.dataPath : string.Empty, id);
			}
		}

		public virtual string path
		{
			get
			{
				// Built the same way as dataPath; SetupStreamingSystem uses it as the name of the
				// StreamingArea game object.
				return string.Format("{0}/{1}", superCell != null ? superCell.path : string.Empty, id);
			}
		}

		public bool isCellDirty
		{
			get { return m_isCellDirty; }
		}

		public void SetCellDirty()
		{
			// Marks this cell and then the root, so the root's flag shows whether anything in the
			// tree changed; the check stops the call when this cell is its own root.
			m_isCellDirty = true;
			if(rootCell != this)
				rootCell.SetCellDirty();
		}

		public void UnsetCellDirty()
		{
			// Clears only this cell; the root keeps its flag. ReloadDataForced and SaveAllData
			// call this after refreshing or writing the maps.
			m_isCellDirty = false;
		}

		protected FArea[] substractAreas;
		protected int substractAreasCount;

		// position of the center of this cell
		// affects CellObject position
		public Vector3 center
		{
			get { return m_Center; }
			set
			{
				m_Center = value;
			}
		}

		/// <summary>
		/// This function is used to access the 2d position of the center of the cell, ignoring the y component.
		/// </summary>
		/// <value>The center2D.</value>
		public Vector2 center2D
		{
			get
			{
				Vector3 c = center;
				return new Vector2(c.x, c.z);
			}
		}

		// size of the area covered by the cell
		// affects the cells localscale XZ
		// in world unit
		public Vector2 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}
		
		// the number of subcells
		// affects number of vertices of the elevation mesh
		public Vector2 resolution
		{
			get { return m_Resolution; }
			set { m_Resolution = value; }
		}

		// the array dimensions of the cell hightmap
		public int width { get { return (int)m_Resolution.x; } }
		public int height { get { return (int)m_Resolution.y; } }

		public Vector2 subCellSize
		{
			get {
				// Size of one subcell in world units, e.g. size 14400 with resolution 4 gives
				// 3600; the lookup methods divide positions by it.
				return new Vector2(size.x/resolution.x, size.y/resolution.y);
			}
		}

		public Vector2 extents
		{
			get
			{
				return new Vector2(m_Size.x * 0.5f, m_Size.y * 0.5f);
			}
		}

		// new method thats use cell.size and cell.position instead of the mesh bounds that is not available some times
		public Rect rect
		{
			get {
				Vector2 ext = extents;
				Vector2 cent2D = center2D;
				
				float width = m_Size.x;
				float height = m_Size.y;
				
				// The rect's x and y hold the world x and z of the minimum corner, so rect.y is a
				// z coordinate.
				return new Rect(-ext.x + cent2D.x, 
				                -ext.y + cent2D.y,
				                width, height);
			}
		}

		public Vector2 corner2D
		{
			get
			{
				Vector2 ce = center2D;
				Vector2 ex = extents;
				return ce - ex;
			}
		}

		public Vector3 corner
		{
			get
			{
				// Minimum x and z corner of the cell, keeping the center's y.
				Vector3 ce = center;
				Vector2 ex = extents;
				ce.x -= ex.x;
				ce.z -= ex.y;
				return ce;
			}
		}

		public Vector2d ComputeSizeInDegrees(Database db)
		{
			// Scales the meter size by degrees per meter of a grid cell at the equator, e.g. 14400
			// m on a grid of 1440 m per 0.1 degree gives 1.0 degree; it reads notAdjustedSize so
			// world-space resizing does not change the result.
			var s = new Vector2d(((double)notAdjustedSize.x/(double)db.grid.cellSizeInMetersAtEquator.x) * db.grid.cellSizeInDegrees.x, ((double)notAdjustedSize.y/(double)db.grid.cellSizeInMetersAtEquator.y) * db.grid.cellSizeInDegrees.y);
			return s;
		}

		public Vector2d centerWorldCoordinates
		{
			get
			{
				// Computed once from the corner plus half the degree size, e.g. corner (10, 45)
				// and extents (0.5, 0.5) give (10.5, 45.5); the setter also marks the value
				// computed, so a set value holds until the next SetWorldCoordinateFrame.
				if(!centerWorldCoordinatesComputed)
				{
					m_centerWorldCoordinates = worldCoordinates + extentsInDegrees;
					centerWorldCoordinatesComputed = true;
				}

				return m_centerWorldCoordinates;
			}
			set
			{
				m_centerWorldCoordinates = value;
				centerWorldCoordinatesComputed = true;
			}
		}


		public Vector3d realWorldCenter
		{
			get
			{
				if(!realWorldCenterUpdated)
				{
					// Converts the center coordinates to a 3D point on a sphere of the root's mean
					// planet radius, scaled by the root's scale, and caches it; rootCell must be
					// set.
					m_realWorldCenter = GeoGrid.PositionAtWorldCoordinates(centerWorldCoordinates, rootCell.meanPlanetRadiusInMeters, rootCell.scale);
					realWorldCenterUpdated = true;
				}

				return m_realWorldCenter;
			}
		}

		public void SetWorldCoordinateFrame(Database db)
		{
			// Snaps the stored center to the grid, derives the degree size and starts the
			// recursive frame setup from the corner, e.g. center 10.7 on a 0.5 degree grid snaps
			// to 10.5, and with a 1.0 degree size the corner becomes 10.0.
			centerWorldCoordinates = AdjustWorldCoordinates(db, notAdjustedCenterWorlCoordinates);
			var sid = ComputeSizeInDegrees(db);
			var wc = centerWorldCoordinates - sid*0.5;
			SetWorldCoordinateFrame(wc, sid);
		}

		/// <summary>
		/// Sets the world coordinates and size in degrees of this cell and its subCells. The center gets adjusted depending on the creation mode.
		/// </summary>
		/// <param name="worldCoords">World coordinates of the corner of the cell.</param>
		/// <param name="_sizeInDegrees">The new sizeInDegrees of the area covered by the cell, given in degrees.</param>
		public void SetWorldCoordinateFrame(Vector2d worldCoords, Vector2d _sizeInDegrees)
		{
			worldCoordinates = worldCoords;
			sizeInDegrees = _sizeInDegrees;
			extentsInDegrees = _sizeInDegrees*0.5;
			// Both caches are cleared so centerWorldCoordinates and realWorldCenter are recomputed
			// from the new corner.
			centerWorldCoordinatesComputed = false;
			realWorldCenterUpdated = false;

			worldEndCoordinates = worldCoordinates + _sizeInDegrees;

			// adjust center and size
			switch(rootCell.creationMode)
			{
				// Only Spheric moves the cell here, putting its center at the sphere point of its
				// center coordinates; the other known modes leave center as it is and unknown
				// modes throw.
				case FTerrain.CreationMode.Plane:
					break;

				case FTerrain.CreationMode.Spheric:
					center = (Vector3)realWorldCenter;
					break;

				case FTerrain.CreationMode.SphericOnOrigin:
					break;

				default:
					throw new System.Exception("Not implemented!");
			}


			// adjust subcells wc and size
			if(superCell != null)
				notAdjustedSize = new Vector2(superCell.notAdjustedSize.x/superCell.resolution.x, superCell.notAdjustedSize.y/superCell.resolution.y);

			// notAdjustedSize has just been taken from the parent's value divided by the parent's
			// resolution. Each subcell gets the degree size divided by this resolution and a
			// corner offset by its row-major column and row, e.g. with resolution 4, index 6 is
			// column 2, row 1, so its corner is worldCoords plus 2 subcell widths and 1 subcell
			// height.
			if(subCells != null)
			{
				var scsid = new Vector2d(_sizeInDegrees.x/resolution.x, _sizeInDegrees.y/resolution.y);
				var count = subCells.Length;
				Cell c = null;
				for(int i = 0; i<count; i++)
				{
					c = subCells[i];
					if(c != null)
					{
						Vector2d v = new Vector2d(i%(int)resolution.x, i/(int)resolution.x);
						var swc = new Vector2d(worldCoords.x + v.x*scsid.x, worldCoords.y + v.y*scsid.y);
						c.SetWorldCoordinateFrame(swc, scsid);
					}
				}
			}
		}

		public void AdjustPosition(Vector2d offsetInDegrees)
		{
			// Only SphericOnOrigin recomputes placement, rotating around the sphere point of the
			// root center shifted by offsetInDegrees; after that the mesh handler repositions the
			// content, subcells follow and the callback fires last.
			switch(rootCell.creationMode)
			{
				case FTerrain.CreationMode.Plane:
					break;

				case FTerrain.CreationMode.Spheric:
					break;

				case FTerrain.CreationMode.SphericOnOrigin:
					RotateOnOrigin(GeoGrid.PositionAtWorldCoordinates(rootCell.centerWorldCoordinates + offsetInDegrees, rootCell.meanPlanetRadiusInMeters, rootCell.scale));
					break;

				default:
					throw new System.Exception("Not implemented!");
			}

			meshHandler.PositionContent(this);

			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.AdjustPosition(offsetInDegrees);

			if(onCellPositionUpdated != null)
				onCellPositionUpdated();
		}

		#region handlers

		public CellMeshHandler meshHandler
		{
			get
			{
				// Created on first access, so DestroyObjects or Disable on a cell that never
				// showed content still builds empty handlers before calling them.
				if(m_MeshHandler == null)
					m_MeshHandler = new CellMeshHandler();
				return m_MeshHandler;
			}
		}

		public CellDetailsHandler detailsHandler
		{
			get
			{
				if(m_DetailsHandler == null)
					m_DetailsHandler = new CellDetailsHandler();
				return m_DetailsHandler;
			}
		}

		public CellTreesHandler treesHandler
		{
			get
			{
				if(m_TreesHandler == null)
					m_TreesHandler = new CellTreesHandler();
				return m_TreesHandler;
			}
		}

		public CellGrassHandler grassHandler
		{
			get
			{
				if(m_GrassHandler == null)
					m_GrassHandler = new CellGrassHandler();
				return m_GrassHandler;
			}
		}

		#endregion

		public bool willHaveVisibleContents
		{
			// True for a target of Ghost, Mixed or On; PrepareToUpdate and Mix read it on subcells
			// before those subcells are updated.
			get { return wantedStatus >= Status.Ghost; }
		}

		public bool hasVisibleContents
		{
			get { return status >= Status.Ghost; }
		}

		protected void OnEnable()
		{
			// Recreates any map that is null and points it back at this cell; maps that already
			// exist keep their reference, which LoadData and LoadMapByType set again before each
			// load.
			if(elevationMap == null)
			{
				elevationMap = new ElevationMap();
				elevationMap.cell = this;
			}

			if(detailsMap == null)
			{
				detailsMap = new DetailMap();
				detailsMap.cell = this;
			}

			if(treeMap == null)
			{
				treeMap = new TreeMap();
				treeMap.cell = this;
			}

			if(grassMap == null)
			{
				grassMap = new GrassMap();
				grassMap.cell = this;
			}

			if(splatMap == null)
			{
				splatMap = new TextureMapWrapper();
				splatMap.cell = this;
			}
		}

		protected void OnDestroy()
		{
			// The whole subtree is driven to Off first, which disables and destroys objects and
			// unloads maps with the flag false, and only then are this cell's maps unloaded with
			// the flag true.
			SetWantedStatusAndUpdate(Status.Off, true);
			UnloadDataForced();
		}

		#region paging

		public void SetUpdatedCellsWantedStatus(Status status)
		{
			// Walks the previous pass's lists recursively, so it reaches only cells paged in the
			// last pass, not every subcell.
			Cell c = null;
			for(int i=0; i<updatedCellsCount; i++)
			{
				c = updatedCells[i];
				if(c != null)
				{
					c.wantedStatus = status;
					c.SetUpdatedCellsWantedStatus(status);
				}
			}
		}

		/// <summary>
		/// Computes the wanted status of the subcells around the view position and fills the active cells buffer of each depth.
		/// </summary>
		public void PrepareToUpdate(Cell[][] activeCells, Vector3 viewPosition, float[] LODRadii, int depthLimit = int.MaxValue)
		{
			// Stops at leaves and at depths at or beyond the smaller of depthLimit and the number
			// of LOD radii. The radius at this depth is the active half-width in subcells and the
			// update window adds one ring, e.g. radius 1 gives a 3x3 active and a 5x5 update
			// window, 25 slots, reduced to the subcell count when that is smaller.
			int depthCount = Mathf.Min(depthLimit, LODRadii.Length);
			if(depth < depthCount && subCells != null && subCells.Length > 0)
			{
				int subCellCount = subCells.Length;
				int viewDistance = Mathf.FloorToInt(LODRadii[depth]);
				int activeWidth = viewDistance*2 + 1;
				int updateWidth = (viewDistance + 1)*2 + 1;
				int updateCount = updateWidth*updateWidth;
				updateCount = updateCount > subCellCount ? subCellCount : updateCount;

				// reallocate the update lists, turning off the cells they were holding
				if(cellsToUpdate == null || cellsToUpdate.Length != updateCount)
				{
					// A new window size means new buffers; the cells held by the old ones are
					// driven to Off and updated first so none stays paged in without being
					// tracked.
					if(cellsToUpdate != null)
						foreach(Cell c in cellsToUpdate)
							if(c != null)
							{
								c.wantedStatus = Status.Off;
								c.UpdateCell();
							}

					if(updatedCells != null)
						foreach(Cell c in updatedCells)
							if(c != null)
							{
								c.wantedStatus = Status.Off;
								c.UpdateCell();
							}

					cellsToUpdate = new Cell[updateCount];
					updatedCells = new Cell[updateCount];
					updatedCellsCount = 0;
				}

				// The list is refilled from scratch on every pass; updatedCells keeps the previous
				// pass for UpdateSubCells.
				cellsToUpdateCount = 0;

				Vector2i viewCoords = SubCellCoords(viewPosition);
				int activeMinX = viewCoords.x - viewDistance;
				int activeMinY = viewCoords.y - viewDistance;
				// The update window is the active square grown by one subcell on every side; maxX
				// and maxY are exclusive, hence activeMax + 2, and all four bounds are then
				// clipped to the resolution.
				int minX = activeMinX - 1;
				int minY = activeMinY - 1;
				int activeMaxX = viewCoords.x + viewDistance;
				int activeMaxY = viewCoords.y + viewDistance;
				int maxX = activeMaxX + 1 + 1;
				int maxY = activeMaxY + 1 + 1;

				Vector2 res = resolution;
				int resX = Mathf.FloorToInt(res.x);
				int resY = Mathf.FloorToInt(res.y);

				minX = minX < 0 ? 0 : minX;
				minY = minY < 0 ? 0 : minY;
				maxX = maxX > resX ? resX : maxX;
				maxY = maxY > resY ? resY : maxY;

				int visibleCount = 0;
				int bufferIndex = 0;

				// Grid column and row of the buffer's first slot, counted in this cell's subcell
				// size from the root corner, so bufferIndex is the subcell's offset inside the
				// (2r+1)-wide active square around the viewer; indices outside the buffer are
				// clamped to its first or last slot.
				int originX = Mathf.FloorToInt((viewPosition.x - rootCell.corner.x)/subCellSize.x) - viewDistance;
				int originY = Mathf.FloorToInt((viewPosition.z - rootCell.corner.z)/subCellSize.y) - viewDistance;

				Cell[] depthBuffer = activeCells[depth];
				int lastIndex = depthBuffer.Length - 1;

				for(int y = minY; y < maxY; y++)
				{
					for(int x = minX; x < maxX; x++)
					{
						// Subcells are stored row-major, index = y * resX + x.
						Cell c = subCells[y*resX + x];
						if(c != null)
						{
							cellsToUpdate[cellsToUpdateCount] = c;
							cellsToUpdateCount++;

							// Subcells in the active square are wanted On and recurse; the outer
							// ring is wanted DataOnly, so its maps get loaded while nothing is
							// built.
							if(y >= activeMinY && y <= activeMaxY && x >= activeMinX && x <= activeMaxX)
							{
								Vector2i gridCoords = c.rootGridCoords;
								bufferIndex = (gridCoords.y - originY)*activeWidth + (gridCoords.x - originX);
								bufferIndex = bufferIndex < 0 ? 0 : bufferIndex;
								bufferIndex = bufferIndex > lastIndex ? lastIndex : bufferIndex;
								depthBuffer[bufferIndex] = c;

								// On is set before recursing because the recursion may replace it
								// with Ghost or Mixed when the subcell's own subcells are visible;
								// the visibility count reads the final value.
								c.wantedStatus = Status.On;
								c.PrepareToUpdate(activeCells, viewPosition, LODRadii, depthLimit);

								if(c.willHaveVisibleContents)
									visibleCount++;
							}
							else
							{
								c.wantedStatus = Status.DataOnly;
							}
						}
					}
				}

				// This cell's target changes only when a subcell is visible: Ghost when all of
				// them are, e.g. 16 of 16, otherwise Mixed; with none visible it keeps whatever
				// its caller set.
				if(visibleCount > 0)
				{
					if(visibleCount == subCellCount)
						wantedStatus = Status.Ghost;
					else
						wantedStatus = Status.Mixed;
				}
			}
		}

		/// <summary>
		/// Walks the active square only, without the outer ring and without touching any status or
		/// list, and reports this cell's would-be target through finalCellWantedStatus while
		/// filling the depth buffers. Each subcell starts at On and the recursion only replaces
		/// that with Ghost or Mixed, so every non-null subcell in the square counts as visible.
		/// </summary>
		protected void SimulatePrepareToUpdate(Cell[][] cellDepthBuffer, Vector3 viewPosition, float[] viewDistanceAtDepth, ref Status finalCellWantedStatus, int depthLimit = int.MaxValue)
		{
			int depthCount = Mathf.Min(depthLimit, viewDistanceAtDepth.Length);
			if(depth < depthCount && subCells != null && subCells.Length > 0)
			{
				int subCellCount = subCells.Length;
				int viewDistance = Mathf.FloorToInt(viewDistanceAtDepth[depth]);
				int activeWidth = viewDistance*2 + 1;

				Vector2i viewCoords = SubCellCoords(viewPosition);
				int minX = viewCoords.x - viewDistance;
				int minY = viewCoords.y - viewDistance;
				int maxX = viewCoords.x + viewDistance + 1;
				int maxY = viewCoords.y + viewDistance + 1;

				Vector2 res = resolution;
				int resX = Mathf.FloorToInt(res.x);
				int resY = Mathf.FloorToInt(res.y);

				minX = minX < 0 ? 0 : minX;
				minY = minY < 0 ? 0 : minY;
				maxX = maxX > resX ? resX : maxX;
				maxY = maxY > resY ? resY : maxY;

				int visibleCount = 0;
				int bufferIndex = 0;

				int originX = Mathf.FloorToInt((viewPosition.x - rootCell.corner.x)/subCellSize.x) - viewDistance;
				int originY = Mathf.FloorToInt((viewPosition.z - rootCell.corner.z)/subCellSize.y) - viewDistance;

				Cell[] depthBuffer = cellDepthBuffer[depth];
				int lastIndex = depthBuffer.Length - 1;

				for(int y = minY; y < maxY; y++)
				{
					for(int x = minX; x < maxX; x++)
					{
						Cell c = subCells[y*resX + x];
						if(c != null)
						{
							Status subCellStatus = Status.On;
							c.SimulatePrepareToUpdate(cellDepthBuffer, viewPosition, viewDistanceAtDepth, ref subCellStatus, depthLimit);

							if(subCellStatus >= Status.Ghost)
							{
								visibleCount++;
								Vector2i gridCoords = c.rootGridCoords;
								bufferIndex = (gridCoords.y - originY)*activeWidth + (gridCoords.x - originX);
								bufferIndex = bufferIndex < 0 ? 0 : bufferIndex;
								bufferIndex = bufferIndex > lastIndex ? lastIndex : bufferIndex;
								depthBuffer[bufferIndex] = c;
							}
						}
					}
				}

				if(visibleCount > 0)
				{
					if(visibleCount == subCellCount)
						finalCellWantedStatus = Status.Ghost;
					else
						finalCellWantedStatus = Status.Mixed;
				}
			}
		}

		/// <summary>
		/// Rebuilds this cell first and then each subcell, parents before children.
		/// </summary>
		public void RefreshCellRecursively()
		{
			RefreshCellOnly();

			if(subCells != null && subCells.Length > 0)
			{
				Cell c;
				for(int i=0; i<subCells.Length; i++)
				{
					c = subCells[i];
					if(c != null)
						c.RefreshCellRecursively();
				}
			}
		}

		public void RefreshCellOnly()
		{
			// Forces a full teardown and rebuild by passing through Off: the first update unloads
			// data and destroys objects, the second reloads and rebuilds up to the status the cell
			// had.
			Status currentStatus = status;
			SetWantedStatus(Status.Off, false);
			UpdateCellOnly();
			SetWantedStatus(currentStatus, false);
			UpdateCellOnly();
		}

		public void RefreshCellUpwards()
		{
			// Rebuilds this cell and then every ancestor up to the root.
			RefreshCellOnly();

			if(superCell != null)
				superCell.RefreshCellUpwards();
		}

		protected void UpdateCell()
		{
			// This cell goes before its subcells because Mix, run for a Mixed target, reads
			// cellsToUpdate and the subcells' wanted statuses before UpdateSubCells swaps the
			// lists.
			UpdateCellOnly();
			UpdateSubCells();
		}

		public void UpdateCellOnly()
		{
			// StatusAny is empty; each StatusX method branches on the current status so it does
			// only the work missing for that move.
			StatusAny();

			switch(wantedStatus)
			{
				case Status.Off:
					StatusOff();
					break;

				case Status.DataOnly:
					StatusDataOnly();
					break;

				case Status.Ghost:
					StatusGhost();
					break;

				case Status.Mixed:
					StatusMixed();
					break;

				case Status.On:
					StatusOn();
					break;

				default:
					Debug.LogError(string.Concat(this, " what status is ", wantedStatus, " ?"));
					break;
			}

			// Committed only after the transition, because the StatusX switches read the old
			// status.
			lastStatus = status;
			status = wantedStatus;
		}

		protected void UpdateSubCells()
		{
			Cell c = null;

			// first turn off the cells that are not wanted anymore
			for(int i=0; i<updatedCellsCount; i++)
			{
				c = updatedCells[i];
				if(c != null && c.wantedStatus == Status.Off)
					c.UpdateCell();
			}

			// then update the cells that are wanted
			for(int i=0; i<cellsToUpdateCount; i++)
			{
				c = cellsToUpdate[i];
				if(c != null && c.wantedStatus != Status.Off)
					c.UpdateCell();
			}

			// swap the lists
			Cell[] tmp = updatedCells;
			updatedCells = cellsToUpdate;
			cellsToUpdate = tmp;
			updatedCellsCount = cellsToUpdateCount;
		}

		public void SetCollisionType(CollisionType t, bool recursively)
		{
			collisionType = t;

			if(recursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.SetCollisionType(t, recursively);
		}

		public void SetWantedStatus(Status st, bool rescursively)
		{
			// Only records the target; nothing changes until an update method runs.
			wantedStatus = st;

			if(rescursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.SetWantedStatus(st, rescursively);
		}

		public void SetWantedStatusAndUpdate(Status st, bool rescursively)
		{
			// Applies this cell's transition before descending into its subcells.
			wantedStatus = st;
			UpdateCellOnly();

			if(rescursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.SetWantedStatusAndUpdate(st, rescursively);
		}

		public void SetWantedStatusUpwards(Status st)
		{
			wantedStatus = st;

			if(superCell != null)
				superCell.SetWantedStatusUpwards(st);
		}

		public void SetWantedStatusUpwardsAndUpdate(Status st)
		{
			// Ancestors only get the target recorded; this cell is the only one whose transition
			// runs.
			wantedStatus = st;

			if(superCell != null)
				superCell.SetWantedStatusUpwards(st);

			UpdateCellOnly();
		}

		public void StatusAny()
		{
		}

		public void StatusOff()
		{
			// Ghost content is only destroyed, while Mixed and On content is disabled first; data
			// is unloaded in every case.
			switch(status)
			{
				case Status.Off:
					break;

				case Status.DataOnly:
					break;

				case Status.Ghost:
					DestroyObjects();
					break;

				case Status.Mixed:
					Disable();
					DestroyObjects();
					break;

				case Status.On:
					Disable();
					DestroyObjects();
					break;

				default:
					throw new System.Exception("Unimplemented state!");
			}

			UnloadData();
		}

		public void StatusDataOnly()
		{
			// Data is loaded only when coming from Off; DestroyObjects runs afterwards in every
			// case, including from Off and DataOnly.
			switch(status)
			{
				case Status.Off:
					LoadData();
					break;

				case Status.DataOnly:
					break;

				case Status.Ghost:
					break;

				case Status.Mixed:
					Disable();
					break;

				case Status.On:
					Disable();
					break;

				default:
					throw new System.Exception("Unimplemented state!");
			}

			DestroyObjects();
		}

		public void StatusGhost()
		{
			// Builds objects from Off or DataOnly, rebuilds them from Mixed, where Mix had changed
			// the mesh triangles, and keeps them from On; the content ends disabled in every case.
			switch(status)
			{
				case Status.Off:
					LoadData();
					InstantiateObjects();
					break;

				case Status.DataOnly:
					InstantiateObjects();
					break;

				case Status.Ghost:
					break;

				case Status.Mixed:
					DestroyObjects();
					InstantiateObjects();
					break;

				case Status.On:
					break;

				default:
					throw new System.Exception("Unimplemented state!");
			}

			Disable();
		}

		public void StatusMixed()
		{
			// Makes sure objects exist, then recomputes the cut-outs for visible subcells with Mix
			// and enables the content; from On the content is disabled first.
			switch(status)
			{
				case Status.Off:
					LoadData();
					InstantiateObjects();
					break;

				case Status.DataOnly:
					InstantiateObjects();
					break;

				case Status.Ghost:
					break;

				case Status.Mixed:
					break;

				case Status.On:
					Disable();
					break;

				default:
					throw new System.Exception("Unimplemented state!");
			}

			Mix();
			Enable();
		}

		public void StatusOn()
		{
			// From Mixed only the triangle list saved in fMesh.triangles is put back, undoing Mix
			// without rebuilding the mesh.
			switch(status)
			{
				case Status.Off:
					LoadData();
					InstantiateObjects();
					break;

				case Status.DataOnly:
					InstantiateObjects();
					break;

				case Status.Ghost:
					break;

				case Status.Mixed:
					// restore the full triangle list
					meshHandler.fMesh.mesh.triangles = meshHandler.fMesh.triangles;
					break;

				case Status.On:
					break;

				default:
					throw new System.Exception("Unimplemented state!");
			}

			Enable();
		}

		public void LoadData()
		{
			// Each map gets its cell reference before loading and is loaded only if not loaded
			// yet, so repeated calls do no reloading.
			var dp = dataPath;

			elevationMap.cell = this;
			detailsMap.cell = this;
			treeMap.cell = this;
			grassMap.cell = this;
			splatMap.cell = this;

			if(!elevationMap.isLoaded)
				elevationMap.Load(dp, kMapNameElevation, false);

			if(!detailsMap.isLoaded)
				detailsMap.Load(dp, kMapNameDetails, false);

			if(!treeMap.isLoaded)
				treeMap.Load(dp, kMapNameTrees, false);

			if(!grassMap.isLoaded)
				grassMap.Load(dp, kMapNameGrass, false);

			if(!splatMap.isLoaded)
				splatMap.Load(dp, kMapNameSplat, false);
		}

		public void UnloadData()
		{
			elevationMap.Unload(false);
			detailsMap.Unload(false);
			treeMap.Unload(false);
			grassMap.Unload(false);
			splatMap.Unload(false);
		}

		public void UnloadDataForced()
		{
			elevationMap.Unload(true);
			detailsMap.Unload(true);
			treeMap.Unload(true);
			grassMap.Unload(true);
			splatMap.Unload(true);
		}

		public void ReloadDataForced()
		{
			// Reloads only maps that are currently loaded and then clears this cell's dirty flag;
			// unloaded maps stay unloaded.
			if(elevationMap.isLoaded)
				elevationMap.Reload(true);

			if(detailsMap.isLoaded)
				detailsMap.Reload(true);

			if(treeMap.isLoaded)
				treeMap.Reload(true);

			if(grassMap.isLoaded)
				grassMap.Reload(true);

			if(splatMap.isLoaded)
				splatMap.Reload(true);

			UnsetCellDirty();
		}

		public void InstantiateObjects()
		{
			// Calls all four handlers every time, creating any that do not exist yet.
			meshHandler.Load(this);
			detailsHandler.Load(this);
			treesHandler.Load(this);
			grassHandler.Load(this);
		}

		public void DestroyObjects()
		{
			meshHandler.Unload(this);
			detailsHandler.Unload(this);
			treesHandler.Unload(this);
			grassHandler.Unload(this);
		}

		public void Enable()
		{
			meshHandler.Enable(this);
			detailsHandler.Enable(this);
			treesHandler.Enable(this);
			grassHandler.Enable(this);

			// The streaming area is switched on only in play mode, while Disable switches it off
			// in edit mode too.
			if(Application.isPlaying && sa != null)
				sa.enabled = true;
		}

		public void Disable()
		{
			meshHandler.Disable(this);
			detailsHandler.Disable(this);
			treesHandler.Disable(this);
			grassHandler.Disable(this);

			if(sa != null)
				sa.enabled = false;
		}

		/// <summary>
		/// Removes from the mesh of this cell the areas covered by the visible subcells.
		/// </summary>
		public void Mix()
		{
			// Nothing is cut when no subcells were collected this pass. cellsToUpdate still holds
			// the list from PrepareToUpdate here, since UpdateCell runs this cell's transition
			// before UpdateSubCells swaps the lists.
			if(cellsToUpdateCount <= 0)
				return;

			if(substractAreas == null)
				substractAreas = new FArea[subCells.Length];

			substractAreasCount = 0;
			currentMixStatus = 0;

			Cell c;
			for(int i=0; i<cellsToUpdateCount; i++)
			{
				c = cellsToUpdate[i];
				if(c != null && c.willHaveVisibleContents)
				{
					// Each area is the subcell's minimum corner relative to this cell's minimum
					// corner, plus the subcell size, e.g. a 3600 subcell at column 1, row 0 of a
					// 14400 cell gives bottomLeftCorner (3600, 0).
					currentMixStatus |= 1 << (c.id & 31);
					substractAreas[substractAreasCount].bottomLeftCorner = c.corner2D - corner2D;
					substractAreas[substractAreasCount].size = c.size;
					substractAreasCount++;
				}
			}

			// Only the first substractAreasCount entries are valid; the elevation map resolution
			// and this cell's size are passed along with them.
			meshHandler.fMesh.SubstractNonOverlappingAreas(elevationMap.resolution, size, substractAreas, substractAreasCount);
		}

		#endregion

		#region subcells lookup

		public void SubCellsAtPositionAndViewDistance(Cell[] cellList, ref int freeCellIndex, Vector3 position, int viewDistance)
		{
			// Appends the non-null subcells in the (2*viewDistance+1)-wide square around the
			// position, clipped to the grid, starting at freeCellIndex; the caller must leave room
			// for up to (2*viewDistance+1)^2 entries.
			if(subCells != null && subCells.Length > 0)
			{
				Vector2i coords = SubCellCoords(position);
				int minX = coords.x - viewDistance;
				int minY = coords.y - viewDistance;
				int maxX = coords.x + viewDistance + 1;
				int maxY = coords.y + viewDistance + 1;
				int resX = (int)resolution.x;
				int resY = (int)resolution.y;

				minX = minX < 0 ? 0 : minX;
				minY = minY < 0 ? 0 : minY;
				maxX = maxX > resX ? resX : maxX;
				maxY = maxY > resY ? resY : maxY;

				for(int y = minY; y < maxY; y++)
				{
					for(int x = minX; x < maxX; x++)
					{
						Cell c = subCells[y*resX + x];
						if(c != null)
						{
							cellList[freeCellIndex] = c;
							freeCellIndex++;
						}
					}
				}
			}
		}

		public int SubCellsCountInRectAtMaxDepth(Rect aRect)
		{
			return SubCellsCountInRectAtDepth(aRect, rootCell.maxDepth);
		}

		public int SubCellsCountInRectAtDepth(Rect aRect, int _depth)
		{
			int count = 0;
			// A cell at or below the target depth, or a leaf, counts as one; otherwise the counts
			// of overlapping subcells are summed. The tests are inclusive, so rects that only
			// touch count, and a branch with no overlapping subcell returns 0.
			if(_depth > depth && subCells != null && subCells.Length > 0)
			{
				Cell c;
				Rect cr;
				for(int i=0; i<subCells.Length; i++)
				{
					c = subCells[i];
					if(c != null)
					{
						cr = c.rect;
						if(!(aRect.xMin > cr.xMax) && !(aRect.xMax < cr.xMin) && !(aRect.yMin > cr.yMax) && !(aRect.yMax < cr.yMin))
							count += c.SubCellsCountInRectAtDepth(aRect, _depth);
					}
				}
			}
			else
			{
				count++;
			}

			return count;
		}

		public void SubCellsInRectAtMaxDepth2(ref Cell[] cellList, ref int clearIndex, Rect aRect)
		{
			SubCellsInRectAtDepth2(ref cellList, ref clearIndex, aRect, rootCell.maxDepth);
		}

		public void SubCellsInRectAtDepth2(ref Cell[] cellList, ref int clearIndex, Rect aRect, int _depth)
		{
			// Counts first so the list is allocated at exactly that size, then fills it; with no
			// match cellList is left as passed and clearIndex unchanged.
			int count = SubCellsCountInRectAtDepth(aRect, _depth);
			if(count > 0)
			{
				cellList = new Cell[count];
				SubCellsInRectAtDepth(cellList, ref clearIndex, aRect, _depth);
			}
		}

		public void SubCellsInRectAtMaxDepth(Cell[] cellList, ref int clearIndex, Rect aRect)
		{
			SubCellsInRectAtDepth(cellList, ref clearIndex, aRect, rootCell.maxDepth);
		}

		public void SubCellsInRectAtDepth(Cell[] cellList, ref int clearIndex, Rect aRect, int _depth)
		{
			// Must apply the same overlap test as SubCellsCountInRectAtDepth, since
			// SubCellsInRectAtDepth2 sizes the list from that count.
			if(_depth > depth && subCells != null && subCells.Length > 0)
			{
				Cell c;
				Rect cr;
				for(int i=0; i<subCells.Length; i++)
				{
					c = subCells[i];
					if(c != null)
					{
						cr = c.rect;
						if(!(aRect.xMin > cr.xMax) && !(aRect.xMax < cr.xMin) && !(aRect.yMin > cr.yMax) && !(aRect.yMax < cr.yMin))
							c.SubCellsInRectAtDepth(cellList, ref clearIndex, aRect, _depth);
					}
				}
			}
			else
			{
				cellList[clearIndex++] = this;
			}
		}

		public Cell SubCellAtPositionAndMaxDepth(Vector3 position)
		{
			return SubCellAtPositionAndDepth(position, rootCell.maxDepth);
		}

		public Cell SubCellAtPositionAndDepth(Vector3 position, int _depth)
		{
			// Descends with the clamped lookup so positions outside this cell still resolve to an
			// edge subcell; it returns this cell at the target depth, at a leaf, or when the
			// chosen slot is null.
			if(_depth <= depth || subCells == null || subCells.Length == 0)
				return this;

			Cell c = SubCellAtPositionClamped(position);
			if(c == null)
				c = this;
			else if(c != this)
				c = c.SubCellAtPositionAndDepth(position, _depth);

			return c;
		}

		public Cell SubCellAtCoordsAndMaxDepth(Vector2d coords)
		{
			return SubCellAtCoordsAndDepth(coords, rootCell.maxDepth);
		}

		public Cell SubCellAtCoordsAndDepth(Vector2d coords, int _depth)
		{
			// Same descent as the position version, working in degrees through
			// UVAtWorldCoordinates.
			if(_depth <= depth || subCells == null || subCells.Length == 0)
				return this;

			Cell c = SubCellAtCoordsClamped(coords);
			if(c == null)
				c = this;
			else if(c != this)
				c = c.SubCellAtCoordsAndDepth(coords, _depth);

			return c;
		}

		public void CountAllCellsDeep(ref int count)
		{
			// Counts this cell and every non-null descendant; CollectAllCellsDeep visits them in
			// the same pre-order, so a list sized by this count fits exactly.
			count++;

			if(subCells != null && subCells.Length > 0)
			{
				Cell c;
				for(int i=0; i<subCells.Length; i++)
				{
					c = subCells[i];
					if(c != null)
						c.CountAllCellsDeep(ref count);
				}
			}
		}

		public void CollectAllCellsDeep(Cell[] list, ref int index)
		{
			list[index++] = this;

			if(subCells != null && subCells.Length > 0)
			{
				Cell c;
				for(int i=0; i<subCells.Length; i++)
				{
					c = subCells[i];
					if(c != null)
						c.CollectAllCellsDeep(list, ref index);
				}
			}
		}

		private Cell SubCellAtDepthAndCoords(int x, int y, int _depth)
		{
			if(_depth <= depth)
				return this;

			if(subCells == null || subCells.Length == 0)
				return null;

			int w = width;
			int h = height;
			int cellsX = (int)Mathf.Pow(w, _depth) / (int)Mathf.Pow(w, depth);
			int cellsY = (int)Mathf.Pow(h, _depth) / (int)Mathf.Pow(w, depth);
			int subX = x / (cellsX - 1);
			int subY = y / (cellsY - 1);

			Cell c = subCells[subY*w + subX];
			if(c == null)
				return null;

			if(c.depth == _depth)
				return c;

			int subCellsX = cellsX / w;
			int subCellsY = cellsY / h;
			x -= subCellsX*subX;
			y -= subCellsY*subY;

			return c.SubCellAtDepthAndCoords(x, y, _depth);
		}

		public Cell SubCellAtPosition(Vector3 position)
		{
			Cell cs = null;
			if(subCells != null && subCells.Length > 0)
			{
				int csi = SubCellIndexAtPosition(position);
				// Any index outside the array yields null; unclamped coordinates can be negative
				// or past the grid for positions outside the cell.
				if(csi != -1 && csi>=0 && csi<subCells.Length)
					cs = subCells[csi];
			}

			return cs;
		}

		public Cell SubCellAtPositionClamped(Vector3 position)
		{
			Cell cs = null;
			if(subCells != null && subCells.Length > 0)
			{
				int csi = SubCellIndexAtPositionClamped(position);
				if(csi != -1 && csi>=0 && csi<subCells.Length)
					cs = subCells[csi];
			}

			return cs;
		}

		public Cell SubCellAtCoordsClamped(Vector2d coords)
		{
			Cell cs = null;
			if(subCells != null && subCells.Length > 0)
			{
				int csi = SubCellIndexAtCoords(coords);
				if(csi != -1 && csi>=0 && csi<subCells.Length)
					cs = subCells[csi];
			}

			return cs;
		}

		public int SubCellIndexAtPosition(Vector3 position)
		{
			Vector2i v = SubCellCoords(position);
			// Row-major index, e.g. coordinates (2, 1) with resolution 4 give 6.
			return v.y*(int)resolution.x + v.x;
		}

		public int SubCellIndexAtPositionClamped(Vector3 position)
		{
			Vector2i v = SubCellCoordsClamped(position);
			return v.y*(int)resolution.x + v.x;
		}

		public int SubCellIndexAtCoords(Vector2d coords)
		{
			Vector2 uv = UVAtWorldCoordinates(coords);
			Vector2i v = SubCellCoordsAtUVClamped(uv);
			// Goes through UV: a coordinate 60% of the way across a cell with resolution 4 gives u
			// 0.6 and column floor(2.4) = 2.
			return v.y*(int)resolution.x + v.x;
		}

		public Vector2 SubCellCenter(int cellID)
		{
			// The result is relative to this cell's minimum corner, not in world space, e.g. id 6,
			// resolution 4 and subcell size 250 give column 2, row 1 and (625, 375).
			float id = cellID;

			// divide by resolution width
			Vector2 ret = Vector2.zero;
			ret.x = cellID % (int)resolution.x;
			ret.y = (id - ret.x)/ resolution.x;
			// center of cell on x and z
			Vector2 p_ = new Vector2(ret.x*subCellSize.x + subCellSize.x*0.5f, ret.y*subCellSize.y + subCellSize.y*0.5f);
			return p_;
		}

		public Vector2i SubCellCoords(Vector3 position)
		{
			// Floors the offset from the minimum corner in subcell units, so positions left of or
			// below the cell give negative coordinates.
			Vector3 positionRel = position-corner;
			Vector2 scs = subCellSize;
			return new Vector2i(Mathf.FloorToInt(positionRel.x/scs.x), Mathf.FloorToInt(positionRel.z/scs.y));
		}

		public Vector2i SubCellCoordsClamped(Vector3 position)
		{
			Vector3 positionRel = position-corner;
			// Clamps the offset to 0 to 95% of the size so the result stays inside the grid, e.g.
			// size 1000 and resolution 4: an offset of 1200 becomes 950, giving column 3.
			positionRel.x = Mathf.Clamp(positionRel.x, 0f, size.x - 0.05f*size.x);
			positionRel.z = Mathf.Clamp(positionRel.z, 0f, size.y - 0.05f*size.y);
			Vector2 scs = subCellSize;
			return new Vector2i(Mathf.FloorToInt(positionRel.x/scs.x), Mathf.FloorToInt(positionRel.z/scs.y));
		}

		public Vector2i SubCellCoordsAtUVClamped(Vector2 position)
		{
			Vector2 positionRel = new Vector2();
			// Scaling uv by size and dividing by the subcell size amounts to uv times resolution.
			positionRel.x = position.x*size.x;
			positionRel.y = position.y*size.y;
			Vector2 scs = subCellSize;
			return new Vector2i(Mathf.FloorToInt(positionRel.x/scs.x), Mathf.FloorToInt(positionRel.y/scs.y));
		}

		public void SubCellsBlendNormals()
		{
			// Runs only on a Ghost parent; each subcell is blended with the one above it and the
			// one to its right when those are visible, so each shared edge is handled once and the
			// last row and column skip the missing side.
			if(status == Status.Ghost && subCells != null && subCells.Length > 0)
			{
				int index = 0;
				int other = 0;

				for(int y = 0; y < resolution.y; y++)
				{
					for(int x = 0; x < resolution.x; x++)
					{
						index = (int)(y*resolution.x + x);

						if(y + 1 < resolution.y)
						{
							other = (int)(index + resolution.x);
							if(subCells[other] != null && subCells[other].hasVisibleContents)
								subCells[index].BlendElevationNormals(subCells[other], CustomSide.Top);
						}

						if(x + 1 < resolution.x)
						{
							other = index + 1;
							if(subCells[other] != null && subCells[other].hasVisibleContents)
								subCells[index].BlendElevationNormals(subCells[other], CustomSide.Right);
						}
					}
				}
			}
		}

		public Vector2 UVCoordsAtPosition(Vector3 position)
		{
			Vector2 s = size;
			Vector3 positionRel = position - corner;
			// Gives 0 to 1 across the cell from its minimum corner; positions outside the cell
			// give values below 0 or above 1.
			return new Vector2(positionRel.x/s.x, positionRel.z/s.y);
		}

		public void BlendElevationNormals(Cell target, CustomSide side)
		{
			meshHandler.BlendNormalsWithTGT(target, side);
		}

		public Vector2d GetWorldCoordinatesFromPosition(Vector3 pos)
		{
			Vector2 uv = UVCoordsAtPosition(pos);
			return WorldCoordinatesAtUV(uv);
		}

		public Vector2d WorldCoordinatesAtUV(Vector2 uv)
		{
			// Linear in degrees, so uv (0.5, 0.5) gives the center coordinates;
			// UVAtWorldCoordinates is its inverse.
			return new Vector2d(worldCoordinates.x + sizeInDegrees.x*uv.x, worldCoordinates.y + sizeInDegrees.y*uv.y);
		}

		public Vector2 UVAtWorldCoordinates(Vector2d coords)
		{
			double u = (coords.x - worldCoordinates.x)/sizeInDegrees.x;
			double v = (coords.y - worldCoordinates.y)/sizeInDegrees.y;
			return new Vector2((float)u, (float)v);
		}

		#endregion
			
		public Vector3 LocalWorldPositionAtUV(Vector2 uv, float height)
		{
			var v = Vector3.zero;
			if(rootCell != null)
			{
				// Builds the sphere point at planet radius plus height and subtracts this cell's
				// real world center, giving an offset in the planet frame; returns zero when no
				// root is set.
				var ret = GeoGrid.PositionAtWorldCoordinates(WorldCoordinatesAtUV(uv), rootCell.meanPlanetRadiusInMeters + height, rootCell.scale);
				v = (Vector3)(ret - realWorldCenter);
			}
			
			return v;
		}
		
		public Vector3 LocalWorldPositionAtCoords(Vector2d coords)
		{
			Vector3 v = Vector3.zero;
			
			// Uses the deepest cell at the coordinates and that cell's own height, then rotates
			// the planet-frame offset by its rotationToZero and adds its center to get a scene
			// position.
			var cell = SubCellAtCoordsAndMaxDepth(coords);
			if(cell == null)
				cell = this;
			
			if(cell != null)
			{
				var uv = cell.UVAtWorldCoordinates(coords);
				v = cell.LocalWorldPositionAtUV(uv, cell.GetHeightAtCoords(coords));
				v = cell.center + cell.rotationToZero * v;
			}
			
			return v;
		}

		#region heights

		public float GetHeightAtPositionNoBilinear(Vector3 pos)
		{
			// Picks the deepest cell, loads its elevation map just for this call if needed, and
			// reads the nearest stored sample, e.g. u 0.5 on resolution 256 reads index 128; a map
			// loaded here is unloaded again.
			Cell cell = SubCellAtPositionAndMaxDepth(pos);
			if(cell == null)
				cell = this;

			Vector2 uv = cell.UVCoordsAtPosition(pos);

			bool wasLoaded = true;
			if(!cell.elevationMap.isLoaded)
			{
				cell.LoadMapByType(kTerrainMapTypeElevation, false);
				wasLoaded = false;
			}

			int x = Mathf.RoundToInt(uv.x*cell.elevationMap.resolution.x);
			int y = Mathf.RoundToInt(uv.y*cell.elevationMap.resolution.y);
			float h = cell.elevationMap.GetData(x, y, 1, 1)[0];

			if(!wasLoaded)
				cell.elevationMap.Unload(false);

			return h;
		}

		public float GetHeightAtPosition(Vector3 pos)
		{
			Cell cell = SubCellAtPositionAndMaxDepth(pos);
			if(cell == null)
				cell = this;

			Vector2 uv = cell.UVCoordsAtPosition(pos);

			bool wasLoaded = true;
			if(!cell.elevationMap.isLoaded)
			{
				cell.LoadMapByType(kTerrainMapTypeElevation, false);
				wasLoaded = false;
			}

			// Same temporary-load pattern, with a bilinear sample at the uv.
			float h = cell.elevationMap.GetDataBilinear(uv);

			if(!wasLoaded)
				cell.elevationMap.Unload(false);

			return h;
		}

		public float GetHeightAtCoordsSub(Vector2d coords)
		{
			Cell cell = SubCellAtCoordsAndMaxDepth(coords);
			if(cell == null)
				cell = this;

			// Finds the deepest cell first; GetHeightAtCoords on its own samples only this cell's
			// map.
			return cell.GetHeightAtCoords(coords);
		}

		public float GetHeightAtCoords(Vector2d coords)
		{
			Vector2 uv = UVAtWorldCoordinates(coords);

			// Remembers whether the map was loaded here so only a temporary load is undone.
			bool needsUnload = !elevationMap.isLoaded;
			if(needsUnload)
				LoadMapByType(kTerrainMapTypeElevation, false);

			float h = elevationMap.GetDataBilinear(uv);

			if(needsUnload)
				elevationMap.Unload(false);

			return h;
		}

		#endregion

		protected static void SetupCellDepthBuffer(ref Cell[][] cellDepthBuffer, float[] viewDistanceAtDepth, int depthLimit = int.MaxValue)
		{
			// Gives each depth a buffer of (2r+1)^2 slots, r being the truncated radius, e.g. 2.7
			// gives 25 slots, and clears every slot on each call; the outer array is only
			// reallocated when too short, each inner array only when its size changed.
			int depthCount = Mathf.Min(depthLimit, viewDistanceAtDepth.Length);
			if(depthCount > 0)
			{
				if(cellDepthBuffer == null || cellDepthBuffer.Length < depthCount)
					cellDepthBuffer = new Cell[depthCount][];

				int count = 0;
				for(int i=0; i<depthCount; i++)
				{
					count = (int)viewDistanceAtDepth[i]*2 + 1;
					count *= count;

					if(count > 0)
					{
						if(cellDepthBuffer[i] == null || cellDepthBuffer[i].Length != count)
							cellDepthBuffer[i] = new Cell[count];

						for(int j=0; j<count; j++)
							cellDepthBuffer[i][j] = null;
					}
				}
			}
		}

		#region private methods

		/// <summary>
		/// Checks if the given circle intersects the given rect.
		/// </summary>
		private static bool RectIntersectsCircle(Rect aRect, Vector2 p, float r)
		{

			// Clamps the center into the rect to get the nearest point and compares squared
			// distances, avoiding a square root; a radius of zero or less never intersects.
			if (r <= 0)
				return false;

			Vector2 closestPoint = new Vector2(Mathf.Clamp(p.x, aRect.xMin, aRect.xMax), Mathf.Clamp(p.y, aRect.yMin, aRect.yMax));
			var distanceSquared = (p- closestPoint).sqrMagnitude;

			return (distanceSquared <= r*r);
		
		}

		#endregion

	    #region coordinates system related concepts

		public static Vector2d AdjustWorldCoordinates(Database db, Vector2d worldCoords)
		{
			// Snaps down to a multiple of the grid's degree size; floor rounds toward negative
			// infinity, so -0.2 on a 0.5 grid becomes -0.5.
			worldCoords.x = System.Math.Floor(worldCoords.x/db.grid.cellSizeInDegrees.x)*db.grid.cellSizeInDegrees.x;
			worldCoords.y = System.Math.Floor(worldCoords.y/db.grid.cellSizeInDegrees.y)*db.grid.cellSizeInDegrees.y;
			
			return worldCoords;
		}

		#endregion


		#region Subdivision

		/// <summary>
		/// Performs the subdivision of this cell in as many subcells as given by x and y
		/// </summary>
		/// <param name="x">the x count of subdivisions that belong to this cell.</param>
		/// <param name="y">the y count of subdivisions that belong to this cell.</param>
		public virtual void Subdivide(int x, int y)
		{	
			// Only leaves are split; a cell that already has subcells passes the call down, so
			// every leaf in the subtree gains a level, and rootCell.maxDepth is raised to at least
			// depth + 1.
			if(subCells == null || subCells.Length == 0)
			{
				// max depth
				if(rootCell != null)
					if(rootCell.maxDepth <= depth)
						rootCell.maxDepth = depth + 1;

				// this cell resolution, ie number of subcells
				resolution = new Vector2(x, y);
				int sepCount = x*y;
				
				// the cell size is computed from the cell size and the cell resolution
				Vector2 r = resolution;
				
				subCells = new Cell[sepCount];

				// the not adjusted size and the size in world unit of eahc subcell
				Vector2 subCellSize = new Vector2(notAdjustedSize.x/r.x, notAdjustedSize.y/r.y);

				// Meter size and world size are split separately because m_Size may differ from
				// notAdjustedSize after PositionOnOrigin or RotateOnOrigin.
				var scsizeinworldunit = new Vector2(m_Size.x/r.x, m_Size.y/r.y);
				var halfCellSize = scsizeinworldunit*0.5f;

				// the position of this cell center
				Vector3 thisCenter = center;
				Vector2 thisSize = extents;
				
				// the position of the top left corner
				Vector2 topLeftCorner = new Vector2(thisCenter.x - thisSize.x + halfCellSize.x, thisCenter.z - thisSize.y + halfCellSize.y);
				
				// fast forward on Y
				for(int y_=0; y_<y;y_++)
				{
					// topLeftCorner is the center of the subcell at minimum x and z; each further
					// column or row adds one subcell size, e.g. center 0, size 1000 and x = 2 give
					// subcell centers at -250 and 250.
					float yf = y_;
					// fast forward on X
					for(int x_=0; x_<x;x_++)
					{	
						// put this in a index frame to access the subcell
						int index = (y_)*x+x_;
						
						float xf = x_;
						
						// create the subcells. They will be children of this cell
						Cell subCell = ScriptableObject.CreateInstance<Cell>();
						
						// fake data for the size
						subCell.notAdjustedSize = subCellSize;
						subCell.size = scsizeinworldunit;

						// create the right matrix
						subCell.center = new Vector3(topLeftCorner.x + scsizeinworldunit.x*xf,
						                             thisCenter.y,
						                             topLeftCorner.y + scsizeinworldunit.y*yf);
						// parenting
						subCell.superCell	= this;
						// The id is the row-major index that path, SubCellIndexAtPosition and the
						// column and row maths in SetWorldCoordinateFrame rely on.
						subCell.id			= index;
						subCell.depth 		= depth+1;

						// A cell without a root is taken to be the root itself and must be an
						// FTerrain; otherwise the cast gives null.
						subCell.rootCell 	= (rootCell == null) ? this as FTerrain : rootCell;

						// force natural values
						subCell.SetMapResolutionByType(kTerrainMapTypeElevation, elevationMap.resolution, false);
						// Setting each map's resolution on the new subcell loads that map when it
						// is not loaded yet and, since the subcell is a leaf, fills the maps
						// flagged to propagate from this cell through UpdateMapsFromSuperCell.
						subCell.SetMapResolutionByType(kTerrainMapTypeDetail, detailsMap.resolution, false);
						subCell.SetMapResolutionByType(kTerrainMapTypeTree, treeMap.resolution, false);
						subCell.SetMapResolutionByType(kTerrainMapTypeGrass, grassMap.resolution, false);
						subCell.SetMapResolutionByType(kTerrainMapTypeSplat, splatMap.resolution, false);
						
						subCells[index] = subCell;
					}
				}
			}
			else
			{
				// recurse
				foreach(Cell c in subCells)
					if(c != null)
						c.Subdivide(x, y);
			}
		}	

		/// <summary>
		/// Unsubdivide.
		/// </summary>
		public void Unsubdivide()
		{
			// Removes only the deepest level: subcells that still have children are recursed into,
			// and this cell's own subcells are destroyed only when none of them has children, so
			// collapsing several levels takes several calls.
			if(subCells != null && subCells.Length > 0)
			{
				Cell c;
				
				int subCellWithNoSubCells = 0;
				
				for(int i=0;i<subCells.Length;i++)
				{
					c = subCells[i];
					
					if(c != null)
					{
						if(c.subCells == null || c.subCells.Length == 0)
						{
							subCellWithNoSubCells++;
							continue;
						}
						else
							c.Unsubdivide();
						
					}
					else
					{
						subCellWithNoSubCells++;
						continue;
					}
				}
				
				if(subCellWithNoSubCells == subCells.Length)
				{
					// destroy the subcells
					for(int i=0;i<subCells.Length;i++)
					{
						c = subCells[i];
						if(c != null)
						{
							// Destroy is deferred while playing; edit mode needs DestroyImmediate.
							if(Application.isPlaying)
								GameObject.Destroy(c);
							else
								GameObject.DestroyImmediate(c);
						}
					}
					
					subCells = null;

					if(rootCell != null)
						if(rootCell.maxDepth>depth)
							rootCell.maxDepth = depth;
				}
				
			}
		}
		#endregion

		#region neighbor cells

		private Cell leftCell
		{
			get
			{
				// Steps one cell width left of the center and looks up the cell at the same depth
				// from the root; a step outside the root rect, or a lookup that lands on this
				// cell, gives null. The result can be shallower where that branch is less
				// subdivided.
				Cell c = null;
				var p = center;
				var rootRect = rootCell.rect;
				p.x -= size.x;
				if(p.x > rootRect.xMin)
				{
					c = rootCell.SubCellAtPositionAndDepth(p, depth);
					if(c == this)
						c = null;
				}
				return c;
			}
		}

		private Cell rightCell
		{
			get
			{
				Cell c = null;
				var p = center;
				var rootRect = rootCell.rect;
				p.x += size.x;
				if(p.x < rootRect.xMax)
				{
					c = rootCell.SubCellAtPositionAndDepth(p, depth);
					if(c == this)
						c = null;
				}
				return c;
			}
		}

		private Cell topCell
		{
			get
			{
				// Top is the +z direction and bottom the -z direction, each one cell height away.
				Cell c = null;
				var p = center;
				p.z += size.y;
				var rootRect = rootCell.rect;
				if(p.z < rootRect.yMax)
				{
					c = rootCell.SubCellAtPositionAndDepth(p, depth);
					if(c == this)
						c = null;
				}
				return c;
			}
		}

		private Cell bottomCell
		{
			get
			{
				Cell c = null;
				var p = center;
				p.z -= size.y;
				var rootRect = rootCell.rect;
				if(p.z > rootRect.yMin)
				{
					c = rootCell.SubCellAtPositionAndDepth(p, depth);
					if(c == this)
						c = null;
				}
				return c;
			}
		}

		#endregion
	    #region work on requested maps
		
		// compute height range
		public void CalculateHeightRange()
		{
			// the root cell resets the range before the leaves expand it
			if(rootCell == this)
			{
				// The root resets to an empty range so the first leaf value replaces it; leaves
				// then widen it, e.g. leaves spanning 10..50 and 5..30 give 5..50. Inner cells
				// only recurse.
				var hr = rootCell.heightRange;
				hr.x = float.MaxValue;
				hr.y = float.MinValue;
				rootCell.heightRange = hr;
			}

			if(subCells != null && subCells.Length > 0) // then recurse
			{
				foreach(Cell c in subCells)
				{
					if(c != null)
						c.CalculateHeightRange();
				}
			}
			else // if we are arrived at leaves
			{	
				// A leaf loads its elevation map only for this and unloads it afterwards if it
				// loaded it.
				bool needsUnload = !elevationMap.isLoaded;

				// if we are asked to load it
				if(needsUnload)
					LoadMapByType(kTerrainMapTypeElevation, false);

				// find min and max
				var elevationMinMax = elevationMap.GetMinMax();

				var hr = rootCell.heightRange;

				// if our subcell is outside the root cell min or max height then we expend it
				if(hr.x > elevationMinMax.x)
					hr.x = elevationMinMax.x;
				
				if(hr.y < elevationMinMax.y)
					hr.y = elevationMinMax.y;

				// propagate to rootcell
				rootCell.heightRange = hr;

				// and unload it :
				if(needsUnload)
					UnloadMapByType(kTerrainMapTypeElevation, false);
			}
		}

		public void CreateSplatMapFromElevationMap(Vector2 heightRange, float hLim0, float hLim1, float hLim2, float hBlend, bool recursively)
		{
			// Loads elevation if needed and leaves it loaded; the splat texture goes by ref so
			// UpdateSplatMap may replace it, and the map counts as loaded only when the result has
			// pixels.
			LoadMapByType(kTerrainMapTypeElevation, false);
			splatMap.cell = this;

			var texture = splatMap.data;
			elevationMap.UpdateSplatMap(ref texture, heightRange, hLim0, hLim1, hLim2, hBlend);
			splatMap.data = texture;

			splatMap.m_isLoaded = splatMap.width*splatMap.height > 0;
			splatMap.SetDirty();

			if(recursively && subCells != null)
				foreach(var c in subCells)
					if(c != null)
						c.CreateSplatMapFromElevationMap(heightRange, hLim0, hLim1, hLim2, hBlend, recursively);

		}

		#endregion

		#region elevation methods
		public void SetElevationMeshResolution(Vector2 _resolution)
		{
			SetMapResolutionByType(kTerrainMapTypeElevation, _resolution, true);
		}
		
		// create the automaton heightmap
		public void LoadElevationData(Database db)
		{
			try
			{
			// If loading from the database throws, the cell falls back to a slice of its parent's
			// maps; subcells are processed afterwards, so they can slice from a parent that
			// already holds data.
			elevationMap.Load(db, notAdjustedSize, worldCoordinates);
			}
			catch(System.Exception)
			{
				UpdateMapsFromSuperCell(false);
			}

			if(subCells != null && subCells.Length>0)
				foreach(Cell c in subCells)
					if(c != null)
						c.LoadElevationData(db);
		}

		/// <summary>
		/// Loads elevation data in the current cell
		/// </summary>
		public void LoadElevationData()
		{
			LoadMapByType(kTerrainMapTypeElevation, true);
		}


		public void UnloadElevationData()
		{
			UnloadMapByType(kTerrainMapTypeElevation, true);
		}

		public void SaveElevationData()
		{
			SaveMapByType(kTerrainMapTypeElevation, true);
		}
		
		public void CreateElevationMesh()
		{
			// Builds meshes for the whole subtree, parents first, without touching any status.
			meshHandler.Load(this);
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.CreateElevationMesh();
		}
		#endregion

		#region save methods

		public void SaveAllData()
		{
			// Writes only dirty maps, then clears this cell's dirty flag.
			var dp = dataPath;
			if(elevationMap != null)
				elevationMap.SaveIfDirty(dp, kMapNameElevation);

			if(detailsMap != null)
				detailsMap.SaveIfDirty(dp, kMapNameDetails);

			if(treeMap != null)
				treeMap.SaveIfDirty(dp, kMapNameTrees);

			if(grassMap != null)
				grassMap.SaveIfDirty(dp, kMapNameGrass);

			if(splatMap != null)
				splatMap.SaveIfDirty(dp, kMapNameSplat);

			UnsetCellDirty();
		}

		#endregion

		#region work on rootCell and adjustments

		/// <summary>
		/// Positions this cell relative to the given origin
		/// </summary>
		/// <param name="origin">Origin.</param>
		public void PositionOnOrigin(Vector3d origin)
		{
			// Places the cell at its sphere point minus the origin and takes its world size from
			// the x and z difference between its two corner points on the sphere.
			var pos = (Vector3d)realWorldCenter - origin;
			center = (Vector3)pos;

			// compute size from rwcs and transform position to unity frame
			var v1 = GeoGrid.PositionAtWorldCoordinates(worldCoordinates, rootCell.meanPlanetRadiusInMeters, rootCell.scale);
			var v2 = GeoGrid.PositionAtWorldCoordinates(worldEndCoordinates, rootCell.meanPlanetRadiusInMeters, rootCell.scale);

			var v = v2-v1;
			size = new Vector2((float)(v).x, (float)(v).z);
		}

		public void RotateOnOrigin(Vector3d rwc)
		{
			// The rotation turns the direction of rwc into world up and then spins around up by
			// the root center's x coordinate in degrees; the center and both corner points are
			// taken relative to rwc and rotated the same way, and the size is the x and z span
			// between the corners.
			var rootCenter = rootCell.centerWorldCoordinates;
			var pos = (Vector3)(realWorldCenter - rwc);

			// we need to go on the root cell longitude so that the terrain doesnt rotate as we move around the rootcell.
			rotationToZero = Quaternion.Euler(0, (float)rootCenter.x, 0) * 
				Quaternion.FromToRotation((Vector3)rwc.normalized, Vector3.up);

			pos = rotationToZero * pos;
			center = pos;

			// compute size from rwcs and transform position to unity frame
			var v1 = (Vector3)(GeoGrid.PositionAtWorldCoordinates(worldCoordinates, rootCell.meanPlanetRadiusInMeters, rootCell.scale) - rwc);
			var v2 = (Vector3)(GeoGrid.PositionAtWorldCoordinates(worldEndCoordinates, rootCell.meanPlanetRadiusInMeters, rootCell.scale) - rwc);

			v1 = rotationToZero * v1;
			v2 = rotationToZero * v2;
			
			var v = v2-v1;
			size = new Vector2(v.x, v.z);
		}

		#endregion

		#region Init

		public void Reset()
		{
			// Clears the paging buffers, destroys objects and force-unloads data, then resets
			// subcells depth-first and leaves an empty subcell array, which the Length == 0 leaf
			// tests treat like null.
			center = Vector3.zero;
			status = Status.Off;
			wantedStatus = Status.Off;
			resolution = new Vector2(1.0f, 1.0f);
			
			cellsToUpdate = null;
			updatedCells = null;
			
			cellsToUpdateCount = 0;
			updatedCellsCount = 0;
			
			DestroyObjects();

			UnloadDataForced();
			
			if(subCells != null)
			{
				Cell c = null;
				
				for(int i=0; i<subCells.Length;i++)
				{
					c = subCells[i];
					if(c != null)
					{
						c.Reset();
						subCells[i] = null;
					}
				}
				
				subCells = new Cell[0];
			}
		}


		public void SetupStreamingSystem()
		{
			SetupStreamingSystem(rootCell.maxDepth);
		}

		/// <summary>
		/// must be called after updatemaps
		/// </summary>
		/// <param name="wantedDepth">Wanted depth.</param>
		public void SetupStreamingSystem(int wantedDepth)
		{
			// init the height range
			if(rootCell == this)
				CalculateHeightRange();

			// The root first computes the height range that sizes the boxes. Cells at the wanted
			// depth, or leaves above it, get a fresh StreamingArea; cells above the wanted depth
			// drop theirs and recurse.
			if(depth == wantedDepth || subCells == null || subCells.Length == 0)
			{
				// kill old one if exists
				if(sa != null)
					GameObject.DestroyImmediate(sa.gameObject);

				// create new one
				GameObject g = new GameObject(path, typeof(StreamingArea), typeof(LightmappedArea));

				// The object is named after the cell path and carries StreamingArea and
				// LightmappedArea components.
				LightmappedArea lightmappedArea = g.GetComponent<LightmappedArea>();

				// set streaming area layer
				g.gameObject.layer = LayerMask.NameToLayer("StreamingArea");

				// component StreamingArea
				sa = g.GetComponent<StreamingArea>();

				// add a collider and a script that will forward others collisions for streaming
				var bc = g.AddComponent<BoxCollider>();
				// The trigger box plus StreamingAreaCollider, which is given the area, lets
				// collisions reach the streaming area.
				bc.isTrigger = true;
				var sac = g.AddComponent<StreamingAreaCollider>();
				sac.streamingArea = sa;

				// and parent the new gameobject to the streaming areas root
				var t = sa.gameObject.GetComponent<Transform>();
				t.parent = rootCell.controller.saRoot;

				// Placed at the cell center under the controller's streaming area root.
				t.position = this.center;

				var size = this.size;
				// The box is twice the root's height range tall with its center raised by one
				// range, so it spans from the cell's y up to 2 x range, e.g. a range of 0..300
				// gives a 600-tall box from y to y + 600.
				var height = rootCell.heightRange.y - rootCell.heightRange.x;

				bc.size = new Vector3(size.x, 2.0f*height, size.y);
				bc.center = new Vector3(0f, height, 0f);

				// Compute neighbours
				var lc = leftCell;
				Cell ctmp;

				// Neighbours are linked only if their area already exists; each side also adds one
				// diagonal (left's top, right's bottom, top's right, bottom's left), covering all
				// four corners.
				if(lc != null && lc.sa != null)
				{
					sa.AddNeighbor(lc.sa, true);

					// see left corners
					ctmp = lc.topCell;
					if(ctmp != null && ctmp.sa != null)
						sa.AddNeighbor(ctmp.sa, true);
				}

				// right cell
				lc = rightCell;
				if(lc != null && lc.sa != null)
				{
					sa.AddNeighbor(lc.sa, true);

					// see right corners
					ctmp = lc.bottomCell;
					if(ctmp != null && ctmp.sa != null)
						sa.AddNeighbor(ctmp.sa, true);
				}

				// up cell
				lc = topCell;
				if(lc != null && lc.sa != null)
				{
					sa.AddNeighbor(lc.sa, true);

					// see up corners
					ctmp = lc.rightCell;
					if(ctmp != null && ctmp.sa != null)
						sa.AddNeighbor(ctmp.sa, true);
				}

				// bottom cell
				lc = bottomCell;
				if(lc != null && lc.sa != null)
				{
					sa.AddNeighbor(lc.sa, true);

					// see bottom corners
					ctmp = lc.leftCell;
					if(ctmp != null && ctmp.sa != null)
						sa.AddNeighbor(ctmp.sa, true);
				}

				// disable it
				sa.enabled = false;
			}
			else
			{
				// kill old one if exists
				if(sa != null)
					GameObject.DestroyImmediate(sa.gameObject);

				// Areas from a previous setup at another depth were destroyed above before the
				// subcells are processed.
				foreach(var c in subCells)
					if(c != null)
						c.SetupStreamingSystem(wantedDepth);
			}
		}

		#endregion

		#region maps methods



		/// <summary>
		/// Sets all the map from the maps of the super cell
		/// </summary>
		/// <param name="dirtyMapsOnly">Only update the maps that should propagate.</param>
		public void UpdateMapsFromSuperCell(bool dirtyMapsOnly)
		{
			// Copies the part of each parent map that this cell covers into this cell's map; with
			// dirtyMapsOnly only maps with shouldPropagate set are copied, and the flag is cleared
			// after each copy.
			if(superCell == null)
				return;

			var superRect = superCell.rect;
			var subRect = rect;

			// compute uvs of cell within supercell
			Rect uvRect = UvRectFromSuperAndSubRect(superRect, subRect);

			// This cell's maps stay loaded after the copy; only a parent map loaded here is
			// unloaded again.
			bool needsLoadingSubMap, needsLoadingSuperMap;

			if(!dirtyMapsOnly || elevationMap.shouldPropagate)
			{
				needsLoadingSubMap = !elevationMap.isLoaded;
				needsLoadingSuperMap = !superCell.elevationMap.isLoaded;

				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeElevation, false);
				
				if(needsLoadingSuperMap)
					superCell.LoadMapByType(kTerrainMapTypeElevation, false);

				// actual map processing
				elevationMap.SetDataFromMapSlice(superCell.elevationMap, uvRect);
				elevationMap.shouldPropagate = false;

				// unloads
				if(needsLoadingSuperMap)
					superCell.UnloadMapByType(kTerrainMapTypeElevation, false);
			}

			if(!dirtyMapsOnly || detailsMap.shouldPropagate)
			{
				needsLoadingSubMap = !detailsMap.isLoaded;
				needsLoadingSuperMap = !superCell.detailsMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeDetail, false);
				
				if(needsLoadingSuperMap)
					superCell.LoadMapByType(kTerrainMapTypeDetail, false);
				
				// actual map processing
				detailsMap.SetDataFromMapSlice(superCell.detailsMap, uvRect);
				detailsMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					superCell.UnloadMapByType(kTerrainMapTypeDetail, false);
			}

			if(!dirtyMapsOnly || treeMap.shouldPropagate)
			{
				needsLoadingSubMap = !treeMap.isLoaded;
				needsLoadingSuperMap = !superCell.treeMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeTree, false);
				
				if(needsLoadingSuperMap)
					superCell.LoadMapByType(kTerrainMapTypeTree, false);
				
				// actual map processing
				treeMap.SetDataFromMapSlice(superCell.treeMap, uvRect);
				treeMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					superCell.UnloadMapByType(kTerrainMapTypeTree, false);
			}

			if(!dirtyMapsOnly || grassMap.shouldPropagate)
			{
				needsLoadingSubMap = !grassMap.isLoaded;
				needsLoadingSuperMap = !superCell.grassMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeGrass, false);
				
				if(needsLoadingSuperMap)
					superCell.LoadMapByType(kTerrainMapTypeGrass, false);
				
				// actual map processing
				grassMap.SetDataFromMapSlice(superCell.grassMap, uvRect);
				grassMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					superCell.UnloadMapByType(kTerrainMapTypeGrass, false);

			}

			if(!dirtyMapsOnly || splatMap.shouldPropagate)
			{
				needsLoadingSubMap = !splatMap.isLoaded;
				needsLoadingSuperMap = !superCell.splatMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeSplat, false);
				
				if(needsLoadingSuperMap)
					superCell.LoadMapByType(kTerrainMapTypeSplat, false);
				
				// actual map processing
				splatMap.SetDataFromMapSlice(superCell.splatMap, uvRect);
				splatMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					superCell.UnloadMapByType(kTerrainMapTypeSplat, false);

			}
		}

		/// <summary>
		/// Computes the subrect UV placed in the superrect
		/// </summary>
		/// <returns>The from super and sub rect.</returns>
		/// <param name="superRect">Super rect.</param>
		/// <param name="subRect">Sub rect.</param>
		public static Rect UvRectFromSuperAndSubRect(Rect superRect, Rect subRect)
		{
			// Expresses the sub rect in 0 to 1 units of the super rect, clamped, e.g. super x
			// 0..1000 and sub x 500..750 give x 0.5 and width 0.25.
			float width = superRect.width;
			float height = superRect.height;
			
			return new Rect(Mathf.Clamp01((subRect.xMin-superRect.xMin)/width), Mathf.Clamp01((subRect.yMin-superRect.yMin)/height), Mathf.Clamp01(subRect.width/width), Mathf.Clamp01(subRect.height/height));
		}

		/// <summary>
		/// Sets the maps from the given sub cell
		/// </summary>
		/// <param name="subCell">Sub cell.</param>
		public void UpdateMapsFromSubCell(Cell subCell, bool dirtyMapsOnly)
		{
			// The reverse of UpdateMapsFromSuperCell, writing each subcell map into its slice of
			// this cell's map. needsLoadingSubMap tracks this cell's map and needsLoadingSuperMap
			// the subcell's; only the subcell's temporary load is undone, and the flag cleared is
			// the subcell's shouldPropagate.
			var superRect = rect;
			var subRect = subCell.rect;

			Rect uvRect = UvRectFromSuperAndSubRect(superRect, subRect);

			// parent cell isnt the only one that might need data loaded
			bool needsLoadingSubMap, needsLoadingSuperMap;
			
			if(!dirtyMapsOnly || subCell.elevationMap.shouldPropagate)
			{
				needsLoadingSubMap = !elevationMap.isLoaded;
				needsLoadingSuperMap = !subCell.elevationMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeElevation, false);
				
				if(needsLoadingSuperMap)
					subCell.LoadMapByType(kTerrainMapTypeElevation, false);
				
				// actual map processing
				elevationMap.SetDataSliceFromMap(subCell.elevationMap, uvRect);
				subCell.elevationMap.shouldPropagate = false;

				// unloads
				if(needsLoadingSuperMap)
					subCell.UnloadMapByType(kTerrainMapTypeElevation, false);
			}

			if(!dirtyMapsOnly || subCell.detailsMap.shouldPropagate)
			{
				needsLoadingSubMap = !detailsMap.isLoaded;
				needsLoadingSuperMap = !subCell.detailsMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeDetail, false);
				
				if(needsLoadingSuperMap)
					subCell.LoadMapByType(kTerrainMapTypeDetail, false);
				
				// actual map processing
				detailsMap.SetDataSliceFromMap(subCell.detailsMap, uvRect);
				subCell.detailsMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					subCell.UnloadMapByType(kTerrainMapTypeDetail, false);
			}

			if(!dirtyMapsOnly || subCell.treeMap.shouldPropagate)
			{
				needsLoadingSubMap = !treeMap.isLoaded;
				needsLoadingSuperMap = !subCell.treeMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeTree, false);
				
				if(needsLoadingSuperMap)
					subCell.LoadMapByType(kTerrainMapTypeTree, false);
				
				// actual map processing
				treeMap.SetDataSliceFromMap(subCell.treeMap, uvRect);
				subCell.treeMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					subCell.UnloadMapByType(kTerrainMapTypeTree, false);
			}

			if(!dirtyMapsOnly || subCell.grassMap.shouldPropagate)
			{
				needsLoadingSubMap = !grassMap.isLoaded;
				needsLoadingSuperMap = !subCell.grassMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeGrass, false);
				
				if(needsLoadingSuperMap)
					subCell.LoadMapByType(kTerrainMapTypeGrass, false);
				
				// actual map processing
				grassMap.SetDataSliceFromMap(subCell.grassMap, uvRect);
				subCell.grassMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					subCell.UnloadMapByType(kTerrainMapTypeGrass, false);
			}

			if(!dirtyMapsOnly || subCell.splatMap.shouldPropagate)
			{
				needsLoadingSubMap = !splatMap.isLoaded;
				needsLoadingSuperMap = !subCell.splatMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeSplat, false);
				
				if(needsLoadingSuperMap)
					subCell.LoadMapByType(kTerrainMapTypeSplat, false);
				
				// actual map processing
				splatMap.SetDataSliceFromMap(subCell.splatMap, uvRect);
				subCell.splatMap.shouldPropagate = false;

				if(needsLoadingSuperMap)
					subCell.UnloadMapByType(kTerrainMapTypeSplat, false);
			}
		}
		
		public void RecomputeMapsFromSubCellsRecursively(bool dirtyMapsOnly)
		{
			RecomputeMapsFromSubCellsRecursively(dirtyMapsOnly, rootCell.maxDepth);
		}

		/// <summary>
		/// Recomputes parent maps from sub cells, recursively
		/// Note that this doesnt propagate Changes to subcells, instead set bubbleup to true in dbeditor and send !propagate ONLY.
		/// 
		/// </summary>
		public void RecomputeMapsFromSubCellsRecursively(bool dirtyMapsOnly, int _depth)
		{
			// recurse first, up to LOD0
			if(depth < _depth && subCells != null && subCells.Length>0)
			{
				// Post-order: each subcell is brought up to date from its own subcells before it
				// is copied into this cell, so data flows from the leaves to the root. The inner
				// call uses the one-argument overload, so deeper levels take rootCell.maxDepth as
				// their limit.
				foreach(Cell sc in subCells)
				{
					if(sc != null)
					{
						sc.RecomputeMapsFromSubCellsRecursively(dirtyMapsOnly);
						// on the way back update the maps from subcells
						UpdateMapsFromSubCell(sc, dirtyMapsOnly);
					}
				}
			}
		}

		/// <summary>
		/// Blends the edges of the maps towards adiacent cells to ensure continuity
		/// </summary>
		/// <param name="dirtyMapsOnly">If set to <c>true</c> dirty maps only.</param>
		/// <param name="allSides">If set to <c>true</c> all sides.</param>
		/// <param name="recursively">If set to <c>true</c> recursively.</param>
		public void BlendMapsWithAdiacentCells(bool dirtyMapsOnly, bool allSides, bool recursively)
		{
			// get top right left bottom cell
			Cell cell = topCell;
			
			// Only the top and right edges are blended by default, so when every cell is visited
			// each shared edge is processed once, from the cell below or to the left; allSides
			// adds bottom and left.
			if(cell != null)
			{
				BlendMapsWithCell(cell, CustomSide.Top, dirtyMapsOnly);
			}
				
			cell = rightCell;
			
			if(cell != null)
			{
				BlendMapsWithCell(cell, CustomSide.Right, dirtyMapsOnly);
			}

			if(allSides)
			{

				cell = bottomCell;

				if(cell != null)
				{
					BlendMapsWithCell(cell, CustomSide.Bottom, dirtyMapsOnly);
				}

				cell = leftCell;

				if(cell != null)
				{
					BlendMapsWithCell(cell, CustomSide.Left, dirtyMapsOnly);
				}
			}

			if(recursively && subCells != null && subCells.Length>0)
			{
				for(int i=0; i<subCells.Length; i++)
				{
					cell = subCells[i];
					
					if(cell != null)
						cell.BlendMapsWithAdiacentCells(dirtyMapsOnly, allSides, recursively);
				}
			}
		}

		/// <summary>
		/// adjust the data of all maps of this cell and the other cell by blending the overlapping faces followin the side set in parameter
		/// </summary>
		/// <param name="other">Other.</param>
		/// <param name="side">Side.</param>
		public void BlendMapsWithCell(Cell other, CustomSide side, bool dirtyMapsOnly)
		{
			bool needsLoadingSubMap, needsLoadingSuperMap;

			// A map pair is blended when either side is flagged, or always without dirtyMapsOnly;
			// the literal types 0 to 3 match the kTerrainMapType constants, and maps loaded only
			// for the blend are unloaded afterwards.
			if(!dirtyMapsOnly || elevationMap.shouldPropagate || other.elevationMap.shouldPropagate)
			{
				needsLoadingSubMap = !elevationMap.isLoaded;
				needsLoadingSuperMap = !other.elevationMap.isLoaded;

				if(needsLoadingSubMap)
					LoadMapByType(0, false);
				
				if(needsLoadingSuperMap)
					other.LoadMapByType(0, false);

				elevationMap.BlendWithMap(other.elevationMap, side, true);

				// unloads
				if(needsLoadingSubMap)
					UnloadMapByType(kTerrainMapTypeElevation, false);

				if(needsLoadingSuperMap)
					other.UnloadMapByType(kTerrainMapTypeElevation, false);

				if(needsLoadingSubMap)
					UnloadMapByType(0, false);
				
				if(needsLoadingSuperMap)
					other.UnloadMapByType(0, false);
			}

			if(!dirtyMapsOnly || detailsMap.shouldPropagate || other.detailsMap.shouldPropagate)
			{
				needsLoadingSubMap = !detailsMap.isLoaded;
				needsLoadingSuperMap = !other.detailsMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(1, false);
				
				if(needsLoadingSuperMap)
					other.LoadMapByType(1, false);

				detailsMap.BlendWithMap(other.detailsMap, side, true);
				
				// unloads
				if(needsLoadingSubMap)
					UnloadMapByType(kTerrainMapTypeDetail, false);
				
				if(needsLoadingSuperMap)
					other.UnloadMapByType(kTerrainMapTypeDetail, false);
			}

			if(!dirtyMapsOnly || treeMap.shouldPropagate || other.treeMap.shouldPropagate)
			{
				needsLoadingSubMap = !treeMap.isLoaded;
				needsLoadingSuperMap = !other.treeMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(2, false);
				
				if(needsLoadingSuperMap)
					other.LoadMapByType(2, false);

				treeMap.BlendWithMap(other.treeMap, side, true);
				
				// unloads
				if(needsLoadingSubMap)
					UnloadMapByType(kTerrainMapTypeTree, false);
				
				if(needsLoadingSuperMap)
					other.UnloadMapByType(kTerrainMapTypeTree, false);
			}

			if(!dirtyMapsOnly || grassMap.shouldPropagate || other.grassMap.shouldPropagate)
			{
				needsLoadingSubMap = !grassMap.isLoaded;
				needsLoadingSuperMap = !other.grassMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(3, false);
				
				if(needsLoadingSuperMap)
					other.LoadMapByType(3, false);

				grassMap.BlendWithMap(other.grassMap, side, true);

				// unloads
				if(needsLoadingSubMap)
					UnloadMapByType(kTerrainMapTypeGrass, false);
				
				if(needsLoadingSuperMap)
					other.UnloadMapByType(kTerrainMapTypeGrass, false);
			}

			if(!dirtyMapsOnly || splatMap.shouldPropagate || other.splatMap.shouldPropagate)
			{
				needsLoadingSubMap = !splatMap.isLoaded;
				needsLoadingSuperMap = !other.splatMap.isLoaded;
				
				if(needsLoadingSubMap)
					LoadMapByType(kTerrainMapTypeSplat, false);
				
				if(needsLoadingSuperMap)
					other.LoadMapByType(kTerrainMapTypeSplat, false);
				
				splatMap.BlendWithMap(other.splatMap, side, true);

				// unloads
				if(needsLoadingSubMap)
					UnloadMapByType(kTerrainMapTypeSplat, false);
				
				if(needsLoadingSuperMap)
					other.UnloadMapByType(kTerrainMapTypeSplat, false);
			}
		}

		// map handlers
		public DataMap GetDataMapByType(int type)
		{
			// Unknown types are logged and give null, so callers must check the result.
			switch(type)
			{
				case kTerrainMapTypeElevation:
					return elevationMap;

				case kTerrainMapTypeDetail:
					return detailsMap;

				case kTerrainMapTypeTree:
					return treeMap;
				
				case kTerrainMapTypeGrass:
					return grassMap;
				
				case kTerrainMapTypeSplat:
					return splatMap;
				
				default:
					Debug.LogError(string.Format("Invalid datamap type {0}", type));
					break;
			}

			return null;
		}

		public void LoadMapByType(int type, bool recursively)
		{
			var dp = dataPath;
			switch(type)
			{
				case kTerrainMapTypeElevation:
					if(!elevationMap.isLoaded)
					{
						elevationMap.cell = this;
						elevationMap.Load(dp, kMapNameElevation, false);
					}
					break;
					
				case kTerrainMapTypeDetail:
					if(!detailsMap.isLoaded)
					{
						detailsMap.cell = this;
						detailsMap.Load(dp, kMapNameDetails, false);
					}
					break;
					
				case kTerrainMapTypeTree:
					if(!treeMap.isLoaded)
					{
						treeMap.cell = this;
						treeMap.Load(dp, kMapNameTrees, false);
					}
					break;
					
				case kTerrainMapTypeGrass:
					if(!grassMap.isLoaded)
					{
						grassMap.cell = this;
						grassMap.Load(dp, kMapNameGrass, false);
					}
					break;
					
				case kTerrainMapTypeSplat:
					if(!splatMap.isLoaded)
					{
						splatMap.cell = this;
						splatMap.Load(dp, kMapNameSplat, false);
					}
					break;
					
				default:
					Debug.LogError(string.Format("Invalid datamap type {0}", type));
					return ;
			}

			if(recursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.LoadMapByType(type, recursively);
		}

		// save a map if it is dirty
		public void SaveMapByType(int type, bool recursively)
		{
			var dp = dataPath;
			switch(type)
			{
				case kTerrainMapTypeElevation:
					elevationMap.SaveIfDirty(dp, kMapNameElevation);
					break;
					
				case kTerrainMapTypeDetail:
					detailsMap.SaveIfDirty(dp, kMapNameDetails);
					break;
					
				case kTerrainMapTypeTree:
					treeMap.SaveIfDirty(dp, kMapNameTrees);
					break;
					
				case kTerrainMapTypeGrass:
					grassMap.SaveIfDirty(dp, kMapNameGrass);
					break;
					
				case kTerrainMapTypeSplat:
					splatMap.SaveIfDirty(dp, kMapNameSplat);
					break;
					
				default:
					Debug.LogError(string.Format("Invalid datamap type {0}", type));
					return ;
			}

			if(recursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.SaveMapByType(type, recursively);
		}

		public void SetMapResolutionByType(int type, Vector2 resolution, bool recursively)
		{
			// Loads the map if needed, then sets its resolution and marks it dirty; the splat map
			// is resampled instead of assigned. If a map had to be loaded here and this cell is a
			// leaf, the maps flagged to propagate are refilled from the parent; loaded maps stay
			// loaded.
			var dp = dataPath;
			bool dataInitedFromOutsideSources = false;
			switch(type)
			{
				case kTerrainMapTypeElevation:
				{
					if(!elevationMap.isLoaded)
					{
						dataInitedFromOutsideSources = true;
						elevationMap.cell = this;
						elevationMap.Load(dp, kMapNameElevation, false);
					}
					elevationMap.resolution = resolution;
					elevationMap.SetDirty();
				}
					break;
					
				case kTerrainMapTypeDetail:
				{
					if(!detailsMap.isLoaded)
					{
						dataInitedFromOutsideSources = true;
						detailsMap.cell = this;
						detailsMap.Load(dp, kMapNameDetails, false);
					}
					detailsMap.resolution = resolution;
					detailsMap.SetDirty();
				}
					break;
					
				case kTerrainMapTypeTree:
				{
					if(!treeMap.isLoaded)
					{
						dataInitedFromOutsideSources = true;
						treeMap.cell = this;
						treeMap.Load(dp, kMapNameTrees, false);
					}
					treeMap.resolution = resolution;
					treeMap.SetDirty();
				}
					break;
					
				case kTerrainMapTypeGrass:
				{
					if(!grassMap.isLoaded)
					{
						dataInitedFromOutsideSources = true;
						grassMap.cell = this;
						grassMap.Load(dp, kMapNameGrass, false);
					}
					grassMap.resolution = resolution;
					grassMap.SetDirty();
				}
					break;
					
				case kTerrainMapTypeSplat:
				{
					if(!splatMap.isLoaded)
					{
						dataInitedFromOutsideSources = true;
						splatMap.cell = this;
						splatMap.Load(dp, kMapNameSplat, false);
					}
					splatMap.Resample(resolution, false, false);
					splatMap.SetDirty();
				}
					break;
					
				default:
					Debug.LogError(string.Format("Invalid datamap type {0}", type));
					return ;
			}

			if(dataInitedFromOutsideSources)
			{
				if(subCells == null || subCells.Length == 0) // at this moment, we are at minimal depth, so update from super
					UpdateMapsFromSuperCell(true);
			}

			if(recursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.SetMapResolutionByType(type, resolution, recursively);
		}

		public void UnloadMapByType(int type, bool recursively)
		{
			switch(type)
			{
				case kTerrainMapTypeElevation:
					elevationMap.Unload(false);
					break;
					
				case kTerrainMapTypeDetail:
					detailsMap.Unload(false);
					break;
					
				case kTerrainMapTypeTree:
					treeMap.Unload(false);
					break;
					
				case kTerrainMapTypeGrass:
					grassMap.Unload(false);
					break;
					
				case kTerrainMapTypeSplat:
					splatMap.Unload(false);
					break;
					
				default:
					Debug.LogError(string.Format("Invalid datamap type {0}", type));
					return ;
			}
			
			if(recursively && subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.UnloadMapByType(type, recursively);
		}

		public long GetDirtyMapsByteSize(bool recursively)
		{
			// Adds ByteSize only for dirty maps; the total is a long so a large tree does not
			// overflow an int.
			long ret = 0;
			if(elevationMap.isDirty)
				ret += elevationMap.ByteSize;

			if(detailsMap.isDirty)
				ret += detailsMap.ByteSize;

			if(treeMap.isDirty)
				ret += treeMap.ByteSize;

			if(grassMap.isDirty)
				ret += grassMap.ByteSize;

			if(splatMap.isDirty)
				ret += splatMap.ByteSize;

			if(recursively)
				if(subCells != null)
					foreach(Cell c in subCells)
						if(c != null)
							ret += c.GetDirtyMapsByteSize(recursively);

			return ret;
		}

		#endregion

		#region messages broadcast

		public void DoRecursively(Action<Cell> enumeratorCallback)
		{
			// Pre-order: the callback sees a parent before its subcells.
			enumeratorCallback(this);
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
					c.DoRecursively(enumeratorCallback);
		}

		public void LoadAllDataRecursively()
		{
			LoadData();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.LoadAllDataRecursively();
		}
		
		public void UnloadAllDataRecursively()
		{
			UnloadData();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.UnloadAllDataRecursively();
		}

		public void ReloadDataForcedRecursively()
		{
			ReloadDataForced();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.ReloadDataForcedRecursively();
		}
		
		public void InstantiateObjectsRecursively()
		{
			InstantiateObjects();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.InstantiateObjectsRecursively();
		}
		
		public void DestroyObjectsRecursively()
		{
			DestroyObjects();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.DestroyObjectsRecursively();
		}
		
		public void EnableRecursively()
		{
			Enable();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.EnableRecursively();
		}
		
		public void DisableRecursively()
		{
			Disable();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.DisableRecursively();
		}
		
		public void UpdateRecursively()
		{
			// Applies each cell's own pending transition without the list handling of
			// UpdateSubCells, so it suits statuses set through SetWantedStatus.
			UpdateCellOnly();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.UpdateRecursively();
		}

		public void SaveAllDataRecursively()
		{
			SaveAllData();
			
			if(subCells != null)
				foreach(Cell c in subCells)
					if(c != null)
						c.SaveAllDataRecursively();
		}

		#endregion

		#region debug tools

		public void DrawCell(Color color)
		{
			// The default lifts the outline 5000 units above the center.
			DrawCell(color, new Vector3(0.0f, 5000.0f, 0.0f));
		}
		
		public void DrawCell(Color color, float offset)
		{
			DrawCell(color, new Vector3(0.0f, offset, 0.0f));
		}

		public void DrawCell(Color color, Vector3 offset)
		{
			// Drawing at 95% of the extents keeps outlines of adjacent or nested cells apart; each
			// line lasts one second.
			Vector2 ext = extents*0.95f;
			
			Vector3 y = this.center + offset;
			Vector3 a = y + new Vector3(-ext.x, 0.0f, -ext.y);
			Vector3 b = y + new Vector3(ext.x, 0.0f, -ext.y);
			Vector3 c = y + new Vector3(ext.x, 0.0f, ext.y);
			Vector3 d = y + new Vector3(-ext.x, 0.0f, ext.y);
			
			Debug.DrawLine(a, b, color, 1f);
			Debug.DrawLine(b, c, color, 1f);
			Debug.DrawLine(c, d, color, 1f);
			Debug.DrawLine(d, a, color, 1f);
		}

		#endregion

		#region work on the status

		/// <summary>
		/// Gets the paint data for a given cell, when painting in a cell at maxDepth.
		/// Each cell concerned will be slightly modified, its width/height size will be adjusted so that a smaller area is affected, allowing the painting to be done on a much smaller subcell.
		/// </summary>
		/// <param name="position">Position.</param>
		/// <param name="realWorldBrushSize">Real world brush size.</param>
		/// <param name="subCellsToPaint">Sub cells to paint.</param>
		/// <param name="subCellUvRectsToPaint">Sub cell uv rects.</param>
		/// <param name="brushUvRects">Brush uv rects.</param>
		/// <param name="_depth">Depth.</param>
		public void GetPaintData(Vector3 position, Vector2 realWorldBrushSize, out Cell[] subCellsToPaint, out Rect[] subCellUvRectsToPaint, out Rect[] brushUvRects, int _depth)
		{
			// The brush rect is centered on the position in x and z. For each cell under it the
			// overlap is expressed twice, in brush UVs and in cell UVs, e.g. a brush from 0 to 100
			// over a 100-wide cell from 75 to 175 gives brush x 0.75, width 0.25 and cell x 0,
			// width 0.25.
			Rect aRect = new Rect(position.x-0.5f*realWorldBrushSize.x, position.z-0.5f*realWorldBrushSize.y, realWorldBrushSize.x, realWorldBrushSize.y);
			
			var count = 0;
			Cell[] cellList = null;
			SubCellsInRectAtDepth2(ref cellList, ref count, aRect, _depth);
			
			Rect[] subCellUvRects = null;
			Rect[] brushUvRects_ = null;
			
			// With no cell under the brush all three outputs are null.
			if(count>0)
			{
				subCellUvRects = new Rect[count];
				brushUvRects_ = new Rect[count];
				
				Cell c;
				
				for(int i=0;i<count;i++)
				{
					c = cellList[i];
					if(c != null)
					{
						var cr = c.rect;
						var common = Rect.MinMaxRect(Mathf.Max(aRect.xMin, cr.xMin), 
						                             Mathf.Max(aRect.yMin, cr.yMin), 
						                             Mathf.Min(aRect.xMax, cr.xMax), 
						                             Mathf.Min(aRect.yMax, cr.yMax));
						
						var sw = aRect.width;
						var sh = aRect.height;
						
						// compute the rect that indicates what is the actual area to paint
						brushUvRects_[i] = new Rect((common.xMin-aRect.xMin)/sw, (common.yMin-aRect.yMin)/sh, common.width/sw, common.height/sh);
						
						// width and height of the cell currently processed
						var swc = cr.width;
						var shc = cr.height;
						
						// compute the rect that indicates what is the actual area to paint
						subCellUvRects[i] = new Rect((common.xMin-cr.xMin)/swc, (common.yMin-cr.yMin)/shc, common.width/swc, common.height/shc);
					}
				}
			}
			
			subCellsToPaint = cellList;
			subCellUvRectsToPaint = subCellUvRects;
			brushUvRects = brushUvRects_;
		}

		#endregion
	}
}
