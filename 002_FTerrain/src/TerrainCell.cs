/*
 * Holds one terrain cell's grass density maps and streams grass meshes for the quads near the
 * camera. Setup links a graphics object by name, picks a grass setup from the quality level and
 * calls InitializeGrassSystem, which builds a LodGrid over the quads, sizes the FPool and prepares
 * per-prototype mesh buffers. While grass LOD is active, Update advances one LodGrid pass a step
 * per frame. The grid calls ActivateCell to fill pooled patch meshes from the density maps and
 * DeactivateCell to release them, and replaced meshes are destroyed a few per frame. Other code
 * can query patch indices and instance counts and cut grass, which zeroes density bytes and
 * refreshes the owning quad.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// CacheReferences fetches the FPool from this GameObject, and InitializeGrassSystem resizes its
/// pools, so the component must be present.
/// </summary>
[RequireComponent(typeof(FPool))]
public class TerrainCell: MonoBehaviour {
	public string 			graphicsObjectName;					// graphics Object to be associated
	public string 			savePath 						= "/Simple Terrains";
	public Vector2 			vertexResolution				= new Vector2(17.0f, 17.0f);
	public Vector2 			size							= new Vector2(700.0f, 700.0f);
	public DetailMaps		detailMap;															// detail map array
	public Material[]		grassCutParticles				= new Material[4];
	public GrassSetup[]		grassSetups						= new GrassSetup[1];
	public int 				grassSetupId;
	/// <summary>
	/// Indexed by MainController.qualitySettingId; each entry is an index into grassSetups.
	/// </summary>
	public int[]			qualitySettings;
	public TerrainQuad[]	quads;
	/// <summary>
	/// 16 quads of 43.75 units span 700 units per axis, the same as size; ActivateCell divides
	/// positions by quadSize to get coordinates inside one quad.
	/// </summary>
	public Vector2			quadResolution					= new Vector2(16.0f, 16.0f);
	public Vector2			quadSize						= new Vector2(43.75f, 43.75f);
	/// <summary>
	/// Gates Update, the patch queries and grass cutting; OnEnable sets it and OnDisable clears it.
	/// </summary>
	public bool				grassLodActive;

	/// <summary>
	/// The grassSetups entry chosen in InitializeGrassSystem; the query, cut and activation methods
	/// read their prototypes from it.
	/// </summary>
	public GrassSetup 		grassSetup;
	[System.Serializable]
	public class GrassSetup {
		public string 			name;
		public int				lodMultiplier					= 1;			// lodMultiplier value on the scene basis
		public int	 			grassLodRadius 					= 1;			// lodRadius in cells
		public float 			grassMinViewDist 				= 1.0f;			// min view dist in world units
		public float 			grassMaxViewDist 				= 1.0f;			// max view dist in world units
		public float 			grassDensityPerSquareMeter 		= 1.0f;			// grass per square meter
		public int				grassCellYieldThreshold			= 32;
		public FDetailPrototype[] grassPrototypes				= new FDetailPrototype[4];

		public GrassSetup() {
			lodMultiplier					= 1;			// lodMultiplier value on the scene basis
			grassLodRadius 					= 1;			// lodRadius in cells
			grassMinViewDist 				= 1.0f;			// min view dist in world units
			grassMaxViewDist 				= 1.0f;			// max view dist in world units
			grassDensityPerSquareMeter 		= 1.0f;			// grass per square meter
			grassCellYieldThreshold			= 32;
			grassPrototypes					= new FDetailPrototype[4];
		}
		/// <summary>
		/// Kept out of serialization so only the scaled values, not the flag, are stored.
		/// </summary>
		[System.NonSerialized]
		private bool			initialized;
		/// <summary>
		/// Example: with lodMultiplier 2, a radius of 1 becomes 2 and view distances of 1 become 2.
		/// </summary>
		public void Initialize() {
			// Scales radius and view distances by lodMultiplier; repeat calls leave them as they are.
			if (initialized) return;
			initialized						= true;
			grassLodRadius	*=	lodMultiplier;
			grassMinViewDist*=	lodMultiplier;
			grassMaxViewDist*=	lodMultiplier;
		}
	}

	[System.Serializable]
	public class DetailMaps {
		public enum Channel {
			Red						= 0,
			Green					= 1,
			Blue					= 2,
			Alpha					= 3
		}
		public enum Index {
			None					= -1,
			Zero					= 0,
			One						= 1,
			Two						= 2,
			Three					= 3
		}
		public const int 		MaxCount 						= 4;				// max count available

		[HideInInspector]
		public byte[]			map0;
		[HideInInspector]
		public byte[]			map1;
		[HideInInspector]
		public byte[]			map2;
		[HideInInspector]
		public byte[]			map3;

		public bool				map0Set;
		public bool				map1Set;
		public bool				map2Set;
		public bool				map3Set;

		[System.Serializable]
		public struct Metadata {
			public Vector2i		patchResolution;
			public Vector2i		size;
			public int			cellsPerPatch;
			public Vector2		cellSize;
			public Vector2		cellExtents;
			// precalculated grid cell
			public Virtual2DGrid grassGrid;
		}
		public Metadata[]		metaData;

		/// <summary>
		/// Number of slots whose flag is set, recomputed after every indexer assignment.
		/// </summary>
		public int				Count;
		public DetailMaps() {
			map0							= null;
			map1							= null;
			map2							= null;
			map3							= null;
			
			map0Set							= false;
			map1Set							= false;
			map2Set							= false;
			map3Set							= false;
			
			metaData						= new Metadata[MaxCount];
			
			UpdateMapCount();
		}
		
		/// <summary>
		/// The getter returns null for a slot whose flag is clear; any index outside 0..3 throws in
		/// both the getter and the setter.
		/// </summary>
		public byte[]	this[int index] {
			get {
				switch(index) {
					case 0:
						if (map0Set) return map0;
						break;
					case 1:
						if (map1Set) return map1;
						break;
					case 2:
						if (map2Set) return map2;
						break;
					case 3:
						if (map3Set) return map3;
						break;
					default:
						throw new System.IndexOutOfRangeException("Map index out of range");
				}
				return null;
			}
			set {
				switch(index) {
					case 0:
						map0										= value;
						// Assigning null clears the flag, so a slot counts as present only while
						// it holds an array.
						map0Set										= map0 != null;
						break;
					case 1:
						map1										= value;
						map1Set										= map1 != null;
						break;
					case 2:
						map2										= value;
						map2Set										= map2 != null;
						break;
					case 3:
						map3										= value;
						map3Set										= map3 != null;
						break;
					default:
						throw new System.IndexOutOfRangeException("Map index out of range");
				}
				UpdateMapCount();
			}		
		}
		private void UpdateMapCount() {
			Count 										= 0;
			if (map0Set) Count++;
			if (map1Set) Count++;
			if (map2Set) Count++;
			if (map3Set) Count++;
		}

		/// <summary>
		/// Metadata is a struct, so each entry is copied, given a grid built from the cell size and
		/// the map's resolution, and written back; slots without a map are skipped.
		/// </summary>
		public void InitializeMetaData(Vector2 center, Vector2 size) {
			Metadata meta;
			for(int mi=0;mi<MaxCount;++mi) {
				if (this[mi] == null) continue;
				meta							= metaData[mi];
				meta.grassGrid					= Virtual2DGrid.newWithSizeAndResolution(size, (Vector2)meta.size);
				metaData[mi] 					= meta;
			}
		}

		/// <summary>
		/// An existing array of the right length is reused with its contents; otherwise a zeroed
		/// array is stored through the indexer, which sets the flag and Count. The metadata is
		/// replaced in both cases.
		/// </summary>
		public byte[]	New(int mapIndex, int size, Metadata meta) {
			byte[] newMap				= null;
			newMap						= this[mapIndex];
			if (newMap == null || newMap.Length != size) {
				newMap					= new byte[size];
				this[mapIndex]			= newMap;
			}
			metaData[mapIndex] 			= meta;
			return newMap;
		}
		
		/// <summary>
		/// Drops the stored array for the slot, after which GetLinear reads 0 for every index in
		/// it.
		/// </summary>
		public void AllZero(int mapIndex) {
			switch(mapIndex) {
				case 0: map0 = null; break;
				case 1: map1 = null; break;
				case 2: map2 = null; break;
				case 3: map3 = null; break;
				default: throw new System.IndexOutOfRangeException("Map index out of range");
			}
		}
		
		/// <summary>
		/// Maps a byte to 0..1, e.g. 128 gives about 0.502; a slot with no map reads 0.
		/// </summary>
		public float GetLinear(int mapIndex, int index) {
			byte val				= 0;
			byte[] map				= this[mapIndex];
			if (map != null) val	= map[index];
			return ((float)val)/255.0f;
		}
		
		/// <summary>
		/// The slot's map must exist. The clamped value is scaled and truncated, so 0.5 is stored
		/// as 127.
		/// </summary>
		public void SetLinear(int mapIndex, int index, float value) {
			this[mapIndex][index]	= (byte)(Mathf.Clamp01(value) * 255);
		}
		
		/// <summary>
		/// Returns the first positive value found in map order 0 to 3, or 0 when every map is zero
		/// or missing at that index.
		/// </summary>
		public float	Any(int index) {
			float r					= 0;
			for(int m=0;m<MaxCount;++m) {
				r							= GetLinear(m, index);
				if (r > 0.0f) break;
			}
			return r;
		}
	}


	public Transform		thisTr;
	protected Mesh			terrainMesh;
	protected FPool			detailsPool;
	/// <summary>
	/// Lets Setup run only once unless it is forced.
	/// </summary>
	private bool			settedUp						= false;

	/// <summary>
	/// Awake runs before OnEnable, so the transform and pool are cached before Setup uses them.
	/// </summary>
	public void Awake() {
		CacheReferences();
	}
	public void CacheReferences() {
		thisTr				= transform;
		detailsPool			= gameObject.GetComponent<FPool>();
	}

	void OnEnable() {
		Setup();
		StartGrassLodProcess();
	}

	public void OnDisable() {
		StopGrassLodProcess();
	}

	/// <summary>
	/// With force set, everything is rebuilt again, including the pools and buffers.
	/// </summary>
	public void Setup(bool force=false) {
		if (settedUp && !force) return;
		settedUp								= true;

		if (!string.IsNullOrEmpty(graphicsObjectName)) {
			GameObject g			= GameObject.Find (graphicsObjectName);
			if (g!=null) {
				FTerrainCellGraphics fTerrainCellGraphics       = GameObject.Find (graphicsObjectName).GetComponent<FTerrainCellGraphics> ();
				fTerrainCellGraphics.connectedTerrainCell		= this;
			} else {
				Debug.LogError ("TerrainCell Setup  Error no graphics cell found... ");
			}
		}
		ChooseGrassSetupId();
		InitializeGrassSystem();
	}

	/// <summary>
	/// A quality id outside qualitySettings, or a setup id outside grassSetups, throws here.
	/// </summary>
	protected void ChooseGrassSetupId() {
		int thisQualityId		= MainController.qualitySettingId;
		grassSetupId			= qualitySettings[thisQualityId];
		Debug.Log("TerrainCell: choosing grass setup #" + grassSetupId + " -> " + grassSetups[grassSetupId].name);
	}

	/// <summary>
	/// The LOD process is stopped first so StartGrassLodProcess does not find it already active.
	/// </summary>
	public void SetGrassSetupId(int setupId) {
		StopGrassLodProcess();
		grassSetupId			= setupId;
		Setup(true);
		StartGrassLodProcess();
	}

	/// <summary>
	/// Starting while already active logs an error, pauses the editor through Debug.Break and
	/// leaves the state unchanged.
	/// </summary>
	public void StartGrassLodProcess() {
		if (grassLodActive) {
			Debug.LogError("SO WHAT?");
			Debug.Break();
			return;
		}

		grassLodActive		= true;
	}
	public void StopGrassLodProcess() {
		grassLodActive		= false;
	}

	/// <summary>
	/// Turns a world XZ position into the density byte index for map mapIndex, or -1 when LOD is
	/// inactive or the map has no grid.
	/// </summary>
	public int	GetGrassIndexAtPosition(Vector3 worldPosition, int mapIndex) {
		int result								= -1;
		DetailMaps.Metadata meta				= detailMap.metaData[mapIndex];
		if (grassLodActive && meta.grassGrid != null) {
			// Copies z into y so the cast to Vector2 keeps the ground-plane x and z.
			worldPosition.y						= worldPosition.z;
			Vector2 p							= (Vector2)worldPosition;
			// Moves the origin from the cell center to its lower corner, center minus half of
			// size.
			p.x									-= center.x - size.x*0.5f;
			p.y									-= center.y - size.y*0.5f;
			Vector2i coords						= Vector2i.zero;
			meta.grassGrid.subGridCoordsAtPositionClamped(p, ref coords);
			// Flips both axes the same way ActivateCell does; e.g. with a 64x64 map, coords (0,0)
			// give 63*64+63 = 4095.
			result								= (meta.size.y-1-coords.y) * meta.size.x + (meta.size.x-1-coords.x);
		}
		return result;
	}
	/// <summary>
	/// Sums, over the prototypes bound to mapIndex, the rounded density times the per-cell maximum;
	/// e.g. 0.5 with a maximum of 6 adds 3. Patch ids of 0 or below give 0.
	/// </summary>
	public int	GetGrassPatchInstancesCount(int mapIndex, int grassPatchId) {
		int				mapId					= 0;
		int				ptCount					= grassSetup.grassPrototypes.Length;
		float			linValue;
		int				instancesCount			= 0;
		if (grassLodActive && grassPatchId > 0) {
			for(int i=0;i<ptCount;++i) {
				FDetailPrototype proto	= grassSetup.grassPrototypes[i];
				mapId					= proto.DetailMapIndex;
				if (mapId < 0 || mapIndex != mapId) continue;

				linValue				= detailMap.GetLinear(mapId, grassPatchId);
				instancesCount			+= Mathf.RoundToInt(linValue * proto.runtimePerCellMaxInstances);
			}
		}
		return instancesCount;
	}
	/// <summary>
	/// Fills cutMaterials with a cut particle material for each prototype that would show grass in
	/// the patch, zeroes that patch's density and refreshes the quad that holds it.
	/// </summary>
	public void CutGrassPatchAtIndex(int mapIndex, int grassPatchId, 
		ref Material[] cutMaterials
	) {
		int				mapId					= 0;
		int				ptCount					= grassSetup.grassPrototypes.Length;

		// The array is resized to the prototype count and cleared, so slots for prototypes that
		// did not fire stay null.
		if (cutMaterials == null || cutMaterials.Length != ptCount) {
			cutMaterials 						= new Material[ptCount];
		}

		for(int i=0;i<ptCount;++i) {
			cutMaterials[i]						= null;
		}

		if (grassLodActive) {
			float			linValue				= 0;
			for(int i=0;i<ptCount;++i) {
				FDetailPrototype proto			= grassSetup.grassPrototypes[i];
				mapId							= proto.DetailMapIndex;
				if (mapId < 0 || mapIndex != mapId) continue;
				
				linValue						= detailMap.GetLinear(mapId, grassPatchId);
				// check if grass cell would instantiate any object				
				if (Mathf.RoundToInt(linValue * proto.runtimePerCellMaxInstances) > 0)
					cutMaterials[i]				= grassCutParticles[i];
				
				// modify detail map if needed
				if (linValue != 0.0f) {
					// A nonzero density means the map exists, so writing through the indexer here
					// is valid.
					detailMap[mapId][grassPatchId] = 0;
					
					// modify quad graphics accordingly
					DetailMaps.Metadata meta		= detailMap.metaData[mapId];
					// Converts the byte index back to grid coordinates, undoes the axis flip and
					// divides by patchResolution to find the quad whose LodGrid cell must be
					// refreshed.
					int x							= (meta.size.y-1-meta.grassGrid.subGridIndexToXCoordinate(grassPatchId))/meta.patchResolution.x;
					int y							= (meta.size.x-1-meta.grassGrid.subGridIndexToYCoordinate(grassPatchId))/meta.patchResolution.y;
					int quadIndex					= quadLodGrid.subGridIndexAtCoordinates(x, y);
					quadLodGrid.RefreshCell(quadIndex);
				}
			}
		}
	}

	private LodGrid		quadLodGrid;
	/// <summary>
	/// Pooled patch objects indexed by prototype and then quad id; slots for prototypes without a
	/// map stay null.
	/// </summary>
	private PoolableDetail[][]		patcharray;
	/// <summary>
	/// Per-prototype copies of the source mesh's positions and colors, which ActivateCell
	/// transforms for each instance.
	/// </summary>
	private Vector3[][]	prototypeVertexLayout;
	private Color[][]		prototypeColorLayout;
	/// <summary>
	/// Per-prototype buffers sized for a full patch and reused by every ActivateCell call.
	/// </summary>
	private Vector3[][]	grassPatchVBO;
	private int[][]		grassPatchIBO;
	private Vector3[][]	grassPatchNBO;
	private Color[][]		grassPatchCBO;
	private Vector2[][]	grassPatchUBO;
	private Vector2 			center							= Vector2.zero;
	/// <summary>
	/// Receives meshes from DeactivateCell; Update destroys a few of them each frame.
	/// </summary>
	private MeshDestroyQueue		meshDestroyQueue				= new MeshDestroyQueue();
	protected void InitializeGrassSystem() {
		int ptCount				= 0;
		center					= new Vector2(
			thisTr.position.x,
			thisTr.position.z
		);

		detailMap.InitializeMetaData(center, size);

		// initialize quad lod grid
		grassSetup				= grassSetups[grassSetupId];
		// Initialize multiplies in place, once per GrassSetup, so repeat calls do not compound the
		// lodMultiplier.
		grassSetup.Initialize();

		// The LOD radius is the setup value already scaled by lodMultiplier.
		quadLodGrid				= LodGrid.newWithSizeResolutionCenterAndLodRadius(size, quadResolution, center, grassSetup.grassLodRadius);
		quadLodGrid.setFrustumCullingMode(LodGrid.FrustumCullingMode.Disabled);
		// Only activation and deactivation callbacks are supplied; the other callback slots are
		// null.
		quadLodGrid.setDelegates(ActivateCell, null, DeactivateCell, null, null, null, null);

		// pools
		detailsPool.DestroyPools();
		int grassPrototypesCount						= grassSetup.grassPrototypes.Length;
		int lodLength									= grassSetup.grassLodRadius*2+1;
		// Two objects per prototype for each quad in the (2r+1)² LOD window; e.g. 4 prototypes
		// with radius 1 give 2*4*9 = 72.
		int detailsPoolSize								= 2*grassPrototypesCount*lodLength*lodLength;
		detailsPool.poolPrototypes[0].instanceCount		= detailsPoolSize;
		detailsPool.CreatePools();
		
		// grass setup
		if (prototypeVertexLayout == null || prototypeVertexLayout.Length != grassPrototypesCount) { prototypeVertexLayout 	= new Vector3[grassPrototypesCount][]; }
		if (prototypeColorLayout == null || prototypeColorLayout.Length != grassPrototypesCount) {  	prototypeColorLayout 	= new Color[grassPrototypesCount][]; }
		
		if (grassPatchVBO == null || grassPatchVBO.Length != grassPrototypesCount) { 				grassPatchVBO 			= new Vector3[grassPrototypesCount][]; }
		if (grassPatchIBO == null || grassPatchIBO.Length != grassPrototypesCount) {				grassPatchIBO 			= new int[grassPrototypesCount][]; }
		if (grassPatchNBO == null || grassPatchNBO.Length != grassPrototypesCount) { 				grassPatchNBO 			= new Vector3[grassPrototypesCount][]; }
		if (grassPatchCBO == null || grassPatchCBO.Length != grassPrototypesCount) { 				grassPatchCBO 			= new Color[grassPrototypesCount][]; }
		if (grassPatchUBO == null || grassPatchUBO.Length != grassPrototypesCount) { 				grassPatchUBO 			= new Vector2[grassPrototypesCount][]; }

		Vector3[][] 			tmpNormalsLayout		= new Vector3[grassPrototypesCount][];
		Vector2[][]				tmpUvsLayout			= new Vector2[grassPrototypesCount][];
		int[][]					tmpTrianglesLayout		= new int[grassPrototypesCount][];
		int						quadArraySize 			= (int)(quadResolution.x * quadResolution.y);
		if (patcharray == null || patcharray.Length != grassPrototypesCount) { 					patcharray 				= new PoolableDetail[grassPrototypesCount][]; }
		
		int 					mapId					= 0;
		FDetailPrototype 		proto;
		for(ptCount=0;ptCount<grassPrototypesCount;++ptCount) {
			proto									= grassSetup.grassPrototypes[ptCount];
			mapId									= proto.DetailMapIndex;
			if (mapId < 0) continue;

			if (patcharray[ptCount] == null || patcharray[ptCount].Length != quadArraySize) { 		patcharray[ptCount] = new PoolableDetail[quadArraySize]; }

			DetailMaps.Metadata meta				= detailMap.metaData[mapId];

			// Example: 2x2 cells at density 1 give 4 per cell, and relativeDensity 0.5 then yields
			// 2 instances. Values under 1 are raised to 1.
			float grassDensityPerCell 				= meta.cellSize.x * meta.cellSize.y * grassSetup.grassDensityPerSquareMeter;
			if (grassDensityPerCell < 1.0f) {
				Debug.LogError("Grass density should be at least: " + (1.0f/(meta.cellSize.x * meta.cellSize.y)));
				grassDensityPerCell					= 1.0f;
			}
			proto.runtimePerCellMaxInstances		= Mathf.RoundToInt(grassDensityPerCell * proto.relativeDensity);
			if (proto.runtimePerCellMaxInstances <= 0) {
				Debug.LogWarning("Terrain Cell grass prototype: " + ptCount +" instances per cell are below 1.");
				proto.runtimePerCellMaxInstances	= 1;
			}

			prototypeVertexLayout[ptCount]			= proto.mesh.vertices;
			tmpNormalsLayout[ptCount]				= proto.mesh.normals;
			prototypeColorLayout[ptCount]			= proto.mesh.colors;
			tmpUvsLayout[ptCount]					= proto.mesh.uv;
			tmpTrianglesLayout[ptCount]				= proto.mesh.triangles;

			int vertexLayoutSize					= prototypeVertexLayout[ptCount].Length;
			int trianglesLayoutSize					= tmpTrianglesLayout[ptCount].Length;

			// Sized for the worst case of every cell at full density; e.g. 16 cells, 2 instances
			// and 4 vertices give 128.
			int vboLength							= meta.cellsPerPatch * proto.runtimePerCellMaxInstances * vertexLayoutSize;
			int iboLength							= meta.cellsPerPatch * proto.runtimePerCellMaxInstances * trianglesLayoutSize;
	
			if (grassPatchVBO[ptCount] == null || grassPatchVBO[ptCount].Length != vboLength) {		grassPatchVBO[ptCount] 	= new Vector3[vboLength]; }
			if (grassPatchNBO[ptCount] == null || grassPatchNBO[ptCount].Length != vboLength) {		grassPatchNBO[ptCount] 	= new Vector3[vboLength]; }
			if (grassPatchCBO[ptCount] == null || grassPatchCBO[ptCount].Length != vboLength) { 	grassPatchCBO[ptCount] 	= new Color[vboLength]; }
			if (grassPatchUBO[ptCount] == null || grassPatchUBO[ptCount].Length != vboLength) { 	grassPatchUBO[ptCount] 	= new Vector2[vboLength]; }
	
			if (grassPatchIBO[ptCount] == null || grassPatchIBO[ptCount].Length != vboLength) { 	grassPatchIBO[ptCount]	= new int[iboLength]; }
	
			int				vertexArrayIndex		= 0;
			// Normals and UVs are the same for every instance, so they are tiled once here; only
			// positions and colors are rewritten on activation.
			for(int i=0;i<vboLength;++i) {
				vertexArrayIndex					= i % vertexLayoutSize;;
				grassPatchNBO[ptCount][i].x			= tmpNormalsLayout[ptCount][vertexArrayIndex].x;
				grassPatchNBO[ptCount][i].y			= tmpNormalsLayout[ptCount][vertexArrayIndex].y;
				grassPatchNBO[ptCount][i].z			= tmpNormalsLayout[ptCount][vertexArrayIndex].z;
				grassPatchUBO[ptCount][i].x			= tmpUvsLayout[ptCount][vertexArrayIndex].x;
				grassPatchUBO[ptCount][i].y			= tmpUvsLayout[ptCount][vertexArrayIndex].y;
			}
	
			for(int i=0;i<iboLength;++i) {
				vertexArrayIndex					= i % trianglesLayoutSize;
				// Repeats the triangle list once per instance, offset by that instance's first
				// vertex; with 4 vertices and 6 indices, entry 6 becomes 4 plus triangles[0].
				grassPatchIBO[ptCount][i]			= vertexLayoutSize * (i / trianglesLayoutSize) + tmpTrianglesLayout[ptCount][vertexArrayIndex];
			}

			// Stores proto back so the computed runtimePerCellMaxInstances lands in the setup's
			// array.
			grassSetup.grassPrototypes[ptCount]		= proto;
			detailMap.metaData[mapId]				= meta;
		}
		
		// Publishes the view distances, already scaled by lodMultiplier, as global shader values.
		Shader.SetGlobalFloat("_FGrassMinViewDist", grassSetup.grassMinViewDist);
		Shader.SetGlobalFloat("_FGrassMaxViewDist", grassSetup.grassMaxViewDist);
	}


	/// <summary>
	/// One LodGrid pass, stepped by hand from Update instead of run by StartCoroutine.
	/// </summary>
	private IEnumerator				lodCoroutine;
	void Update() {
		if (grassLodActive) {
			// Falls back to Camera.main when no game camera is set yet.
			if (GameController.actualGameCamera == null) {
				GameController.actualGameCamera			= Camera.main;
				if (GameController.actualGameCamera != null) {
					GameController.actualCameraTransform= GameController.actualGameCamera.transform;
				}
			}
			
			if (lodCoroutine != null) {
				// Advances the pass one step per frame; when it ends, the next frame samples the
				// camera position and starts a new pass.
				if (!lodCoroutine.MoveNext()) {
					lodCoroutine	= null;
				}
			} else {
				quadLodGrid.SetViewPosition(GameController.actualCameraTransform.position);
				lodCoroutine			= quadLodGrid.Update();
			}
			
			// Destroys at most a few queued meshes per frame to spread the cost.
			meshDestroyQueue.PerformDestroy();
		}
	}
	
	public void OnLodFinish(LodGrid aLodGrid) {
	}
	
	/// <summary>
	/// Scratch state shared by ActivateCell across its yields.
	/// </summary>
	private TerrainQuad				quad;
	private FDetailPrototype		grassPrototype;
	private Vector3					grassPos3D;
	private Vector3					relScale;
	private Vector2					grassLocalCellPos 				= Vector2.zero;
	private Vector2					randDir;
	private Vector2					inQuadUV;
	private Vector2					coordUv							= Vector2.zero;
	private Vector3					patchRotation3d					= Vector3.zero;
	private float					grassData;
	private float					randPosX;
	private float					randPosY;
	private Mesh					theMesh;
	
	private int  					ptIndex							= 0;
	private int  					m								= 0;
	private int  					X								= 0;
	private int  					Y								= 0;
	private int  					grassCellId						= 0;
	private int  					grassCellDensity;

	private int 					seed;
	/// <summary>
	/// For each prototype with a map, a mesh and a material, takes or reuses a pooled object for
	/// this quad. It fills the shared buffers with every instance the quad's density cells call
	/// for, then uploads them to that object's mesh.
	/// </summary>
	public IEnumerator ActivateCell(
		LodGrid 		aLodGrid,
		int 			cellId,
		int 			_x,
		int 			_y,
		Vector2 		localCellPos2D,
		Vector2i		currentCellCoords
	) {
		quad					= quads[cellId];
		int						pcount; 
		int						mapIndex				= -1;
		pcount					= grassSetup.grassPrototypes.Length;
		ptIndex					= 0;
		while(ptIndex < pcount) {
			grassPrototype					= grassSetup.grassPrototypes[ptIndex];
			mapIndex						= grassPrototype.DetailMapIndex;
			if (mapIndex < 0) { ptIndex++; continue; }
			if (grassPrototype.mesh == null || grassPrototype.material == null) { ptIndex++; continue; }
			DetailMaps.Metadata meta					= detailMap.metaData[mapIndex];

			PoolableDetail patchObj						= patcharray[ptIndex][cellId];
			if (patchObj == null) {
				patchObj								= detailsPool.GetInstance(0) as PoolableDetail;
				patcharray[ptIndex][cellId]				= patchObj;
			}
			MeshFilter mf								= patchObj.cachedMeshFilter;
			MeshRenderer mr								= patchObj.cachedMeshRenderer;

			mr.sharedMaterial							= grassPrototype.material;
			Vector3[] vertexLayout						= prototypeVertexLayout[ptIndex];
			Color[] colorLayout							= prototypeColorLayout[ptIndex];
			int vertexLayoutSize						= vertexLayout.Length;
			Vector3[] vbo								= grassPatchVBO[ptIndex];
			Color[] cbo									= grassPatchCBO[ptIndex];

			int cnt										= 0;
			int vboBaseIndex							= 0;
			int maxInstances							= 0;
			int vIndex									= 0;
			// The quad's cells in the density map; e.g. patchResolution 4 and _x 2 give X from 8
			// to 11.
			int startX									= _x * meta.patchResolution.x;
			int startY									= _y * meta.patchResolution.y;
			int endX									= startX + meta.patchResolution.x;
			int endY									= startY + meta.patchResolution.y;
			Y											= startY;

			while(Y < endY) {
				X											= startX;
				while(X < endX) {
					// Same flipped indexing as GetGrassIndexAtPosition, so cuts and lookups hit
					// the same byte.
					grassCellId						= (meta.size.y-1-Y) * meta.size.x + (meta.size.x-1-X);
					grassData						= detailMap.GetLinear(mapIndex, grassCellId);

					coordUv.Set(X-startX, Y-startY);
					// Center of this density cell in the quad's local space.
					grassLocalCellPos				= meta.cellExtents + Vector2.Scale(meta.cellSize, coordUv);
	
					maxInstances 					= grassPrototype.runtimePerCellMaxInstances;
					grassCellDensity				= Mathf.RoundToInt(grassData * maxInstances);
					// Blends toward the density; e.g. a factor of 0.5 and density 0.2 give 0.5 +
					// 0.1 = 0.6.
					float densityScale				= (1.0f - grassPrototype.densityScaleFactor) + grassPrototype.densityScaleFactor * grassData;
					relScale						= grassPrototype.relativeScale * densityScale;
					float unhealthyThreshold		= grassPrototype.healthyPercentage * densityScale;
					if (grassCellDensity > 0) {
						// Saves the global random state so the fixed seeding below does not leak
						// to other code.
						seed						= Random.seed;
						for(m=0;m<grassCellDensity;++m) {
							// save and setup random state for polish if needed
							Random.seed					= grassCellId * (ptIndex+1) * (m+1);
							
							// calculations
							randDir						= Random.insideUnitCircle;
							// Offsets span half a cell each way around the cell center.
							randPosX					= Random.value-0.5f;
							randPosY					= Random.value-0.5f;
							randPosX					*= meta.cellSize.x;
							randPosY					*= meta.cellSize.y;

							inQuadUV.x					= grassLocalCellPos.x;
							inQuadUV.x					+= randPosX;
							inQuadUV.y					= grassLocalCellPos.y;
							inQuadUV.y					+= randPosY;
							// Dividing by quadSize gives 0..1 coordinates for quad.GetPoint.
							inQuadUV.x					/= quadSize.x;
							inQuadUV.y					/= quadSize.y;
							
							grassPos3D					= quad.GetPoint(inQuadUV.x, inQuadUV.y);

							Matrix4x4 tr;
							// Y stays 0, so each instance faces a random horizontal direction.
							patchRotation3d.x			= randDir.x;
							patchRotation3d.z			= randDir.y;
							tr							= Matrix4x4.TRS(
								grassPos3D,
								Quaternion.LookRotation(patchRotation3d), 
								relScale * (1.0f + grassPrototype.uniformScaleRange.x + (grassPrototype.uniformScaleRange.y - grassPrototype.uniformScaleRange.x) * Random.value)
							);

							// Reset for each instance; when the threshold is 0 or below it is
							// never set, so every vertex is tinted healthy.
							bool unhealthy				= false;
							for(int v=0;v<vertexLayoutSize;++v) {
								vIndex						= vboBaseIndex + v;
								vbo[vIndex]					= tr.MultiplyPoint3x4(vertexLayout[v]);

								if (unhealthyThreshold > 0.0f) {
									unhealthy				= Random.value > unhealthyThreshold;
								}
								if (unhealthy) {
									cbo[vIndex]				= colorLayout[v] * grassPrototype.unhealthyColor;
								} else {
									cbo[vIndex]				= colorLayout[v] * grassPrototype.healthyColor;
								}
								// Keeps the source mesh's alpha whatever the tint.
								cbo[vIndex].a				= colorLayout[v].a;
							}
							vboBaseIndex				+= vertexLayoutSize;
						}
						
						// restore random state
						Random.seed					= seed;
						
						// Counts only non-empty cells; with a threshold of 32, the 33rd such cell
						// yields a frame and resets the count.
						if (cnt >= grassSetup.grassCellYieldThreshold) {
							yield return null;
							cnt							= 0;
						} else {
							cnt							++;
						}
					}

					X++;
				}
				Y++;
			}
	
			// Reuses the filter's mesh when there is one, otherwise creates a dynamic mesh.
			theMesh										= mf.sharedMesh;
			if (theMesh == null) {
				theMesh									= new Mesh();
				theMesh.MarkDynamic();
			} else {
				theMesh.Clear(false);
			}
	
			// The index buffer covers the full buffer, so vertices past this patch's instances are
			// zeroed to leave only degenerate triangles instead of a previous patch's grass.
			if (vboBaseIndex > 0) {
				if (vboBaseIndex < vbo.Length) {
					for(int v=vboBaseIndex; v<vbo.Length;++v) {
						vbo[v].Set(0.0f, 0.0f, 0.0f);
					}
				}
				theMesh.vertices		= vbo;
				theMesh.normals			= grassPatchNBO[ptIndex];
				theMesh.colors			= cbo;
				theMesh.uv				= grassPatchUBO[ptIndex];
				theMesh.triangles		= grassPatchIBO[ptIndex];
			}
			theMesh.RecalculateBounds();
			theMesh.Optimize();
			if (mf.sharedMesh == null) {
				mf.sharedMesh			= theMesh;
			}

			// A patch with no instances keeps its cleared mesh, and its object is not enabled.
			if (vboBaseIndex > 0) {
				patchObj.PoolEnable(thisTr.position, thisTr.rotation);
				mr.enabled					= true;
			}
			ptIndex++;
		}

		yield break;
	}


	/// <summary>
	/// For every prototype slot with an object, detaches and clears its mesh, queues the mesh for
	/// destruction, returns the object to the pool and empties the slot.
	/// </summary>
	public IEnumerator DeactivateCell(
		LodGrid 		aLodGrid,
		int 			cellId, 
		int 			_x,
		int 			_y, 
		Vector2 		localCellPos2D,
		Vector2i		currentCellCoords
	) {
		PoolableDetail		pd;
		int					ptLen						= grassSetup.grassPrototypes.Length;
		pd												= null;
		for(int c=0;c<ptLen;++c) {
			if (patcharray[c] == null) continue;

			pd 											= patcharray[c][cellId];
			if (pd != null) {
				Mesh m									= pd.cachedMeshFilter.sharedMesh;
				if (m != null) {
					pd.cachedMeshRenderer.enabled			= false;
					pd.cachedMeshRenderer.sharedMaterial	= null;
					pd.cachedMeshFilter.sharedMesh			= null;
					m.Clear(false);
					m.RecalculateBounds();
	
					meshDestroyQueue.Enqueue(m);
				}
				pd.PoolDisable();
				patcharray[c][cellId]			= null;
			}
		}

		yield break;
	}

	/// <summary>
	/// Destroys at most the given number of meshes per call, 5 by default, skipping null entries.
	/// </summary>
	private class MeshDestroyQueue : Queue<Mesh> {
		private const int m_MaxDestroyCount 			= 5;
		public MeshDestroyQueue() {
		}

		public void PerformDestroy(int maxDestroyCount=m_MaxDestroyCount) {
			int len = Mathf.Min(maxDestroyCount, this.Count);
			if (len > 0) {
				Mesh		m						= null;
				for(int i=0;i<len;++i) {
					m 							= Dequeue();
					if (m != null) {
						GameObject.DestroyImmediate(m);
					}
				}
			}
		}
	}
}
