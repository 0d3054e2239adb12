/*
 * Drives a quad-tree terrain whose root cell is the FTerrain itself. Each UpdateTerrain call finds
 * the cell under the viewer and fills activeCells with a grid of cells for each depth, sized by
 * the current setup's LODRadii, then updates them. RefineProcess then blends normals and stitches
 * seams against each cell's superCell. Finally the bounding rectangle of each depth is handed to
 * every registered TerrainLOD. The quality and maxDepth setters keep setup and the setups' radius
 * arrays in step, so set them before updating. FTerrainException is a plain Exception subclass
 * with the two base constructors.
 */
using System;
using UnityEngine;

namespace FTerrain
{
    public class FTerrainException : Exception
    {

        public FTerrainException()
        : base(){

        }

        public FTerrainException(string message)
        : base(message){

        }


    }

    [Serializable]
    public class FTerrain : Cell
    {
        #region Enums

        public enum CreationMode
        {
            SphericOnOrigin = 0,
            Spheric = 1,
            Plane = 2
        }

        public enum MeshCreationMode
        {
            Runtime = 0,
            Simple = 1,
            Baked = 2
        };

        #endregion

        #region Declarations

        public FTerrainController controller;

        public CreationMode creationMode;


        public MeshCreationMode meshCreationMode;


        /// <summary>
        /// Upper bound on how many depths get a rectangle in lodAreas. UpdateTerrain uses the
        /// smaller of this and the depth it actually updated, and sets it to 1 when that minimum is
        /// not positive.
        /// </summary>
        public int maxLODDepth;

        /// <summary>
        /// Backing field of maxDepth; writing it directly skips the MaxDepthChanged resize of the
        /// LOD radius arrays.
        /// </summary>
        public int m_MaxDepth;
        
        protected int m_Quality;
        
        /// <summary>
        /// Selectable setups: the quality setter indexes into this array and copies the chosen
        /// entry into setup, whose LODRadii UpdateTerrain reads.
        /// </summary>
        public TerrainSetup[] setups;
        
        public TerrainSetup setup;
		
		
		
		/// <summary>
		/// Null entries are free slots that RegisterTerrainLOD reuses, and each registered lod's
		/// lodId is its index here.
		/// </summary>
		public TerrainLOD[] lodList;
		
		/// <summary>
		/// Cell containing the view position at the deepest updated level, looked up again on every
		/// UpdateTerrain call.
		/// </summary>
		private Cell cellWeAreIn;
		
		/// <summary>
		/// activeCells[d] is read as a row-major square grid of side LODRadii[d]*2+1, with null
		/// where no cell is present.
		/// </summary>
		public Cell[][] activeCells;
		
		/// <summary>
		/// Union of the active cell rects at each depth. The array is only reallocated when too
		/// short, so it can be longer than the count passed to UpdateLOD.
		/// </summary>
		protected Rect[] lodAreas;

        #endregion

        public double meanPlanetRadiusInMeters = 6367444.65;

        /// <summary>
        /// Multiplier for the planet radius and notAdjustedSize in the scaled properties; 1 leaves
        /// them unchanged.
        /// </summary>
        public double scale = 1;

        public double scaledMeanPlanetRadiusInMeter
        {
            get { return meanPlanetRadiusInMeters * scale; }
        }
       
        #region Properties

        public Vector2 notAdjustSizeScaled
        {
            get { return notAdjustedSize * (float)scale; }
        }

        public int maxDepth
        {
            get
            {
                return m_MaxDepth;
            }
            set
            {
                // MaxDepthChanged runs only on a real change, so assigning the same depth again
                // does not touch the radius arrays.
                var changed = (m_MaxDepth != value);
                m_MaxDepth = value;
                if (changed) MaxDepthChanged();
            }
        }

        public int quality
        {
            get { return m_Quality; }
            set
            {
                m_Quality = value;
                if (setups != null)
                {
                    int n = setups.Length;
                    // Clamps to a valid index: with three setups, -1 becomes 0 and 5 becomes 2,
                    // and the chosen setup replaces setup.
                    m_Quality = (m_Quality < 0) ? 0 : m_Quality;
                    m_Quality = (m_Quality >= n) ? n - 1 : m_Quality;
                    setup = setups[m_Quality];
                }
                else
                {
                    // Without a setups array, setup is cleared and the unclamped value is kept.
                    setup = null;
                }
            }
        }

        #endregion

        #region Terrain methods

        /// <summary>
        /// Overwritten with the center of the cell the viewer is in, so cell preparation is centred
        /// on that cell rather than on the exact viewer position.
        /// </summary>
        private Vector3 viewPosition3D = new Vector3();
        public Vector2 heightRange = new Vector2(0,10000);

        /// <summary>
        /// Returns the root data path: the streaming assets path followed by the terrain name.
        /// </summary>
        public override string dataPath
        {
            get { return string.Format("{0}/{1}", Application.streamingAssetsPath, terrainName); }
        }

        #endregion
		
		public string terrainName = "Terrain";
		#region Unity functions

		/// <summary>
		/// Runs the quality setter while setups is still null, so setup stays null until setups is
		/// filled and quality is set again.
		/// </summary>
		public FTerrain(){
            quality = 0;
            meanPlanetRadiusInMeters = 6367444.65;
		}


        protected void OnEnable()
        {
            base.OnEnable();

            // After enabling, the setups array is never empty; a missing one gets a single setup
            // sized to the current maxDepth.
            if (setups == null || setups.Length == 0)
            {
                setups = new TerrainSetup[1];
                setups[0] = new TerrainSetup(maxDepth);
            }
            if(terrainName == null){
                terrainName = "Terrain";
            }
            // The terrain is the root of its own cell tree.
            rootCell = this;
        }

        #endregion

        #region Fence

        /// <summary>
        /// The main update function.
        /// Finds the cell the view position is in, sets the wanted status of all updated cells to Off,
        /// prepares the cells needed around the view position and updates them.
        /// Then cracks between the levels of detail are removed, the LOD areas are computed
        /// and all registered TerrainLODs are updated.
        /// </summary>
        /// <param name='viewPosition'>
        /// View position.
        /// </param>
        /// <param name='viewDirection'>
        /// View direction.
        /// </param>
        public void UpdateTerrain(Vector3 viewPosition, Vector3 viewDirection, int depthLimit = int.MaxValue)
        {

            // Depth is capped by both the caller's limit and the number of radii: a limit of 8
            // with 5 radii gives 5.
            int actualDepth = Mathf.Min(depthLimit, setup.LODRadii.Length);
            viewPosition3D = viewPosition;
            Cell s = SubCellAtPositionAndDepth(viewPosition3D, actualDepth);

            cellWeAreIn = s;
            viewPosition3D = cellWeAreIn.center;
            
            
            Cell.SetupCellDepthBuffer(ref activeCells, setup.LODRadii, depthLimit);

            // The wanted status is reset to Off before PrepareToUpdate runs and UpdateCell applies
            // the statuses. Swapping these steps would overwrite what PrepareToUpdate set.
            SetUpdatedCellsWantedStatus(Cell.Status.Off);

            PrepareToUpdate(activeCells, viewPosition3D, setup.LODRadii, depthLimit);

            UpdateCell();

            var lodRes = new Vector2();

            var fLodR = 0f;
			Cell[] cells = null;
			
            for (int d = 0; d < actualDepth; d++)
            {
				cells = activeCells[d];
                // Each depth's grid reaches LODRadii[d] cells on every side of the center: a
                // radius of 2 gives a 5 by 5 grid, which is the resolution RefineProcess walks.
                fLodR = setup.LODRadii[d] * 2 + 1;
                lodRes.Set(fLodR, fLodR);

                RefineProcess(cells, lodRes);
            }
            // Only the first maxLOD depths get a bounding rectangle.
            var maxLOD = Mathf.Min(maxLODDepth, actualDepth);

			if(maxLOD>0)
			{
				
				if(lodAreas == null || lodAreas.Length<maxLOD){
					lodAreas = new Rect[maxLOD];	
				}
				var block = new Rect(-1f,-1f,0f,0f);			
				Rect rr;
				var isFirst = false;
				
				
				for(int d = 0; d < maxLOD; d++){
					cells = activeCells[d];
					
					// isFirst tells whether this depth has met a non-null cell yet: the first rect
					// seeds block and later ones widen it.
					isFirst = false;
					for(int c=0;c<cells.Length;c++){
						
						s = cells[c];
						if(s!=null){
							
							rr = s.rect;
							if(!isFirst){
								block = rr;
								isFirst = true;
							}else{
								// Rects (0,0)-(10,10) and (10,0)-(20,10) merge into xMin 0, xMax
								// 20, yMin 0, yMax 10.
								block.xMin = Mathf.Min(rr.xMin,block.xMin);
								block.xMax = Mathf.Max(rr.xMax,block.xMax);
								
								block.yMin = Mathf.Min(rr.yMin,block.yMin);
								block.yMax = Mathf.Max(rr.yMax,block.yMax);
								
							}
						}
						
					}	
					if(isFirst){
						 
						lodAreas[d] = block;
					}else{
						// A depth with no cells gets a zero-sized rect at (-1,-1) as its marker.
						lodAreas[d] = new Rect(-1f,-1f,0f,0f);
					}
				}
				if(lodList!=null){
					TerrainLOD lod;
					for(int l=0;l<lodList.Length;l++){
						lod = lodList[l];
						
						if(lod!=null){
							lod.UpdateLOD(lodAreas, maxLOD);
						}
					}
					
				}
				
			}else{
				// With maxLOD zero or less, maxLODDepth is raised to 1, so later updates produce
				// one area whenever at least one depth is updated.
				maxLODDepth = 1;
			}
			if(Application.isPlaying && cellWeAreIn.sa!=null){
				cellWeAreIn.sa.BecomeMainArea();
			}
        }

        /// <summary>
        /// Debug outline of a rect in the XZ plane, drawn 1000 units up for one second. Depths 0 to
        /// 5 are red, green, blue, magenta, yellow and cyan; other depths are white. A rect
        /// centered at (10,20) of size (4,6) spans x 8 to 12 and z 17 to 23.
        /// </summary>
        public static void DrawRectDepth(Rect lodRect, int depthLevel)
        {
            var s = lodRect.size*.5f;
            var c = new Vector3(lodRect.center.x, 0,lodRect.center.y);
            
            var p0 =  c+new Vector3(-s.x, 1000, -s.y);
            var p1 = c+new Vector3(s.x, 1000, -s.y);
            var p2 = c+new Vector3(s.x, 1000, s.y);
            var p3 = c+new Vector3(-s.x, 1000, s.y);

            var cc = Color.white;
            switch(depthLevel){
                case 0:
                    cc = Color.red;
                break;

                case 1:
                    cc = Color.green;
                break;

                case 2:
                    cc = Color.blue;
                break;

                case 3:
                    cc = Color.magenta;
                break;

                case 4:
                    cc = Color.yellow;
                break;

                case 5:
                    cc = Color.cyan;
                break;
            }

            Debug.DrawLine(p0, p1, cc, 1f);
            Debug.DrawLine(p1, p2, cc, 1f);
            Debug.DrawLine(p2, p3, cc, 1f);
            Debug.DrawLine(p3, p0, cc, 1f);
        }

        /// <summary>
        /// Uses the current setup's radii.
        /// </summary>
        public Cell[][] SimulateUpdateAndReturnActiveCells(Vector3 position, Vector3 viewDirection, int depthLimit = int.MaxValue)
        {
            return SimulateUpdateAndReturnActiveCells(position, viewDirection, setup.LODRadii, depthLimit);
        }

        /// <summary>
        /// Works out the cells a viewer at position would need, writing into a fresh buffer instead
        /// of activeCells. Only x and z of the position are used. The point snaps to the 2D center
        /// of its containing cell, and the simulated pass starts from the On status.
        /// </summary>
        public Cell[][] SimulateUpdateAndReturnActiveCells(Vector3 position, Vector3 viewDirection, float[] LodRadii, int depthLimit = int.MaxValue)
        {
            int actualDepth = Mathf.Min(depthLimit, LodRadii.Length);


            Cell[][] cc = null;
            Cell.SetupCellDepthBuffer(ref cc, LodRadii, depthLimit);

            var p = new Vector2(position.x, position.z);
            Cell s = SubCellAtPositionAndDepth(p, actualDepth);

            p = s.center2D;
            var v = Cell.Status.On;
            SimulatePrepareToUpdate(cc, p, LodRadii, ref v, depthLimit);

            return cc;
        }

        public void Reset()
        {
            // Setting maxDepth to 0 first trims the setups' radius arrays to length 0 when the
            // depth was not already 0; the base reset runs afterwards.
            maxDepth = 0;
            base.Reset();
        }

        /// <summary>
        /// Updates how many layers of the quad-tree should be kept, call this when maxDepth has changed
        /// </summary>
        public void MaxDepthChanged()
        {
            if (setups == null)
            {
                // A null array first gets one new setup, so the loop has something to resize.
                AddTerrainSetup();
            }
            TerrainSetup s = null;

            for (int i = 0; i < setups.Length; i++)
            {
                s = setups[i];
                if (s == null)
                {
                    s = new TerrainSetup(maxDepth);
                }

                if (s.LODRadii.Length < maxDepth)
                {
                    // Growing copies the old radii and fills the first new slot with the last old
                    // radius, or with 1 when there were none: radii [4,2] grown to depth 3 become
                    // [4,2,2].
                    var n = new float[maxDepth];

                    int cd = 0;
                    for (cd = 0; cd < s.LODRadii.Length; cd++)
                    {
                        n[cd] = s.LODRadii[cd];
                    }
                    if (cd > 0)
                    {
                        n[cd] = n[cd - 1];
                    }
                    else
                    {
                        n[cd] = 1;
                    }
                    s.LODRadii = n;

                }
                else if (s.LODRadii.Length > maxDepth)
                {
                    // Shrinking keeps the first maxDepth radii.
                    var n = new float[maxDepth];

                    int cd = 0;
                    for (cd = 0; cd < maxDepth; cd++)
                    {
                        n[cd] = s.LODRadii[cd];
                    }
                    s.LODRadii = n;
                }
            }
        }

        public void RemoveTerrainSetup(int id)
        {
            // Out-of-range ids are ignored. The slot is cleared, then the remaining non-null
            // setups are packed in order into an array one shorter, so removing the only setup
            // leaves an empty array.
            if (setups == null || id < 0 || id >= setups.Length) return;
            if (setups[id] != null)
            {
                setups[id] = null;
            }
            var n = new TerrainSetup[setups.Length - 1];
            int c = 0;

            for (int i = 0; i < setups.Length; i++)
            {
                if (setups[i] != null)
                {
                    n[c] = setups[i];
                    c++;
                }
            }
            setups = n;
        }

        public void AddTerrainSetup()
        {
            if (setups == null)
            {
                setups = new TerrainSetup[1];
            }
            else
            {
                // Copies the existing references into an array one longer; the new last slot gets
                // a setup sized to maxDepth.
                var n = new TerrainSetup[setups.Length + 1];
                for (int i = 0; i < setups.Length; i++)
                {
                    n[i] = setups[i];
                }
                setups = n;
            }
            setups[setups.Length - 1] = new TerrainSetup(maxDepth);
        }

        /// <summary>
        /// hard reset to a zero state.
        /// </summary>
        public void SetToStartState()
        {
            // Off is applied with the true flag, then UpdateRecursively is called to act on the
            // new statuses.
            SetWantedStatus(Cell.Status.Off, true);
            UpdateRecursively();
        }

        #endregion

        #region Static functions

        /// <summary>
        /// lodCells is read as a row-major grid of floor(x) by floor(y) entries at index y*w+x and
        /// must hold at least that many. Each non-null cell blends normals with its upper neighbour
        /// (index + w) and right neighbour (index + 1) when they have visible contents, so each
        /// shared edge is blended once. Its mesh edges are then stitched to its superCell's mesh.
        /// </summary>
        public static void RefineProcess(Cell[] lodCells, Vector2 lodResolution)
        {
            int ws = 0;
            int e = 0;

            Cell curCell = null, superCell = null;

            int w = Mathf.FloorToInt(lodResolution.x), h = Mathf.FloorToInt(lodResolution.y);

            FMesh.MergeSide ns = FMesh.MergeSide.None;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    ws = y * w + x;
                    curCell = lodCells[ws];

                    if (curCell == null) continue;
                    if (y + 1 < h)
                    {
                        e = ws + w;
                        if (lodCells[e] != null && lodCells[e].hasVisibleContents)
                        {

                            curCell.BlendElevationNormals(lodCells[e], CustomSide.Top);
                        }
                    }
                    if (x + 1 < w)
                    {
                        e = ws + 1;
                        if (lodCells[e] != null && lodCells[e].hasVisibleContents)
                        {

                            curCell.BlendElevationNormals(lodCells[e], CustomSide.Right);
                        }
                    }

                    // Flags mark grid borders, where cells meet the coarser level. Because of the
                    // else-if, a single-row grid is flagged only Bottom and a single-column grid
                    // only Left.
                    ns = FMesh.MergeSide.None;
                    if (y == 0)
                    {
                        ns |= FMesh.MergeSide.Bottom;
                    }
                    else if (y == h - 1)
                    {
                        ns |= FMesh.MergeSide.Top;
                    }
                    if (x == 0)
                    {
                        ns |= FMesh.MergeSide.Left;
                    }
                    else if (x == w - 1)
                    {
                        ns |= FMesh.MergeSide.Right;
                    }
                    // Every non-null cell needs a superCell with an elevation map and a mesh
                    // handler.
                    superCell = curCell.superCell;

                    var cellRes = curCell.elevationMap.resolution;

                    var superRes = superCell.elevationMap.resolution;

                    // Vertex spacing is size divided by resolution minus one. A 100-unit cell with
                    // 33 samples has spacing 3.125 and its 200-unit superCell with 33 samples has
                    // 6.25, so the step ratio passed below is 2 on each axis.
                    var realCellRes = cellRes - Vector2.one;
                    var realCellSize = curCell.size;
                    var realCellScaling = new Vector2(realCellSize.x / realCellRes.x, realCellSize.y / realCellRes.y);


                    var realSuperRes = superRes - Vector2.one;
                    var realSuperSize = superCell.size;
                    var realSuperCellScaling = new Vector2(realSuperSize.x / realSuperRes.x, realSuperSize.y / realSuperRes.y);

                    // Offset of this cell's corner inside its superCell, in the same units as the
                    // sizes.
                    var offsetInSuperCellSpace = curCell.corner2D - superCell.corner2D;


                    curCell.meshHandler.fMesh.EliminateCracks(superCell.meshHandler.fMesh, 
                        superRes,
                        realSuperSize,
                        offsetInSuperCellSpace,
                        cellRes,
                        ns,
                        Mathf.RoundToInt(realSuperCellScaling.x / realCellScaling.x),
                        Mathf.RoundToInt(realSuperCellScaling.y / realCellScaling.y));
                }
            }
        }

        #endregion

        #region Help Methods

        public void RegisterTerrainLOD(TerrainLOD lod)
        {
            // Reuses the first null slot and grows the array by four only when none is free. With
            // a null list, Array.Resize creates a four-slot array and the lod takes slot 0, which
            // also becomes its lodId.
            int n = (lodList == null) ? 0 : lodList.Length;
            int k = n;

            for (int i = 0; i < n; i++)
            {
                if (lodList[i] == null)
                {
                    k = i;
                    break;
                }
            }

            if (k == n)
            {
                Array.Resize(ref lodList, k + 4);
            }
			
            lodList[k] = lod;
            lod.lodId = k;
        }

        public void UnregisterTerrainLOD(TerrainLOD lod)
        {
            int n = lod.lodId;
            // Ids start at 0, so slot 0 is cleared like any other.
            if (n >= 0)
            {
                // Resetting lodId to -1 makes a second unregister of the same lod do nothing.
                lod.lodId = -1;
                lodList[n] = null;

            }
        }
        #endregion
    }
}
