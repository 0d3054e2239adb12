/*
 * Manages one cell of a streamed terrain grid. SetLOD switches the cell to a wanted level of
 * detail: it drives that level's streamer to load, then unloads every other loaded level, and
 * UnloadAllNow does the same unloading at once. Each level has its own Terrain, and after each
 * load or unload the cell passes that terrain to its four neighbor cells through
 * SetNeighborsAtLODLevel and UpdateNeighbor, which keep the cached tleft/ttop/tright/tbot terrains
 * in step and call Terrain.SetNeighbors. onLoadFinish fires when the first level finishes loading
 * and onUnloadFinish when the last loaded level is gone. LocalWorldPositionAtCoords and SetHeight
 * map positions into the cell's terrain to sample or write heights.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FUnityTerrainCell : MonoBehaviour 
{
	/// <summary>
	/// Marker level meaning nothing is shown; isCulled also treats any level outside lods as
	/// culled.
	/// </summary>
	public const int kLODLevelCulled = -1;

	public enum WorkMode
	{
		StreamGameObjects,
		SetActiveState
	}

	/// <summary>
	/// Assigned before a load finishes, so running SetLOD coroutines compare it with their own
	/// wanted level to notice that a newer call has taken over.
	/// </summary>
	public int actualLodLevel = kLODLevelCulled; //lod level the cell is set to in SetLOD or kLODUnloaded

	public FUnityTerrainRoot terrainRoot;
	public Terrain terrain; // in contrast to FUnityTerrainRoot#terrain this is the actual terrain object, not a prefab to be instantiated

	//-------------------
	// MODEL
	//------------------- 

	public Vector2 completeTerrainSize;
	public Vector3 completeTerrainStartPosition;
	public Vector2 completeTerrainCellSize;

	/// <summary>
	/// Of these corners only bottomLeft is read here; the cell covers bottomLeft to bottomLeft +
	/// extents in the coordinate space given to LocalWorldPositionAtCoords.
	/// </summary>
	public Vector2d bottomRight;
	public Vector2d extents;
	public Vector2d topLeft;
	public Vector2d topRight;
	public Vector2d bottomLeft;
	
	public int index; // index in the list of FUTerrainCells of FUnityTerrainRoot
	/// <summary>
	/// Multiplied by completeTerrainCellSize to find this cell's offset from the start corner of
	/// the whole terrain.
	/// </summary>
	public Vector2 gridCoords; // cell grid coordinates!
	public Vector2 terrainComposerCords;
	
	/// <summary>
	/// Heightmap indices computed by SetHeight; they are only read within that same call.
	/// </summary>
	private int posXInTerrain;
	private int posYInTerrain;

	/// <summary>
	/// Per-level data: the streamer that loads the level, its GameObject and its Terrain. The
	/// Terrain getter fetches and caches the Terrain from the streamer's m_Root while unset;
	/// reading through an array element such as lods[i] stores that cache in the array, while
	/// reading through a copy such as currentLOD does not.
	/// </summary>
	[Serializable]
	public struct LOD
	{
		private Terrain m_Terrain;
		public Terrain terrain
		{
			get
			{
				if(!m_Terrain && streamer != null && streamer.m_Root)
				{
					m_Terrain = streamer.m_Root.GetComponent<Terrain>();
				}
				return m_Terrain;
			}
			set { m_Terrain = value; }
		}

		[SerializeField]
		private bool streamed;

		[SerializeField]
		private CGameObjectStreamer m_streamer;
		public CGameObjectStreamer streamer
		{
			get
			{
				return(streamed)
					? m_streamer
					: null;
			}
			set {
				m_streamer = value;
				streamed = !(m_streamer == null);
			}
		}

		[SerializeField]
		private GameObject m_gameObject;
		public GameObject gameObject
		{
			get { return m_gameObject; }
			// Assigning also makes the streamer recompute its bundle path from the object's name,
			// or from null when cleared; without a streamer only the field changes.
			set 
			{
				m_gameObject = value;
				if(streamed)
				{
					if(m_gameObject)
					{
						m_streamer.CalculateBundlePath(m_gameObject.name);
					}else
					{
						m_streamer.CalculateBundlePath(null);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// When null or empty the cell works with the single terrain field, and SetLOD only refreshes
	/// neighbors and settings as level 0.
	/// </summary>
	public LOD[] lods; // may be empty if performance not an issue
	/// <summary>
	/// True from the first completed level load until every level is unloaded; it makes each finish
	/// event fire once per load/unload cycle.
	/// </summary>
	private bool m_DidLoadAnyLOD;
	
	//--------------------------------------
	// NEIGHBORS
	//--------------------------------------
	
	public FUnityTerrainCell left; 
	public FUnityTerrainCell top;
	public FUnityTerrainCell right;
	public FUnityTerrainCell bottom;

	public enum NeighborSide : int
	{
		Left,
		Top,
		Right,
		Bottom
	}
	/// <summary>
	/// Terrains currently linked as neighbors of this cell's current-level terrain, always passed
	/// together to SetNeighbors; written here and by neighbor cells through UpdateNeighbor.
	/// </summary>
	private Terrain tleft;
	private Terrain ttop;
	private Terrain tright;
	private Terrain tbot;

	//--------------------------------------
	// CALLBACKS
	//--------------------------------------
	public event Action<FUnityTerrainCell> onLoadFinish;
	public event Action<FUnityTerrainCell> onUnloadFinish;
	
	//--------------------------------------

	public Vector3 LocalWorldPositionAtCoords(Vector2d inCoords)
	{
		Vector2d localPosition = new Vector2d(0,0);

		if(inCoords.x > (bottomLeft.x + extents.x) || inCoords.x < bottomLeft.x)
		{
			Debug.LogError("LocalWorldPositionAtCoords > out of cell bounds " + inCoords.ToString() + " bottomLeft " + bottomLeft.ToString());
			return Vector3.zero;
		}

		if(inCoords.y > (bottomLeft.y + extents.y) || inCoords.y < bottomLeft.y)
		{
			Debug.LogError("LocalWorldPositionAtCoords > out of cell bounds " + inCoords.ToString() + " bottomLeft " + bottomLeft.ToString());
			return Vector3.zero;
		}
		
		localPosition.x = (inCoords.x - bottomLeft.x) / extents.x;
		localPosition.y = (inCoords.y - bottomLeft.y) / extents.y;
		
		// Rewrites x and z on every call, so the start corner is always half the complete size
		// below the origin, whatever was serialized.
		completeTerrainStartPosition.x = -(completeTerrainSize.x / 2.0f);
		completeTerrainStartPosition.z = -(completeTerrainSize.y / 2.0f);
		
		Vector3 worldPosition = Vector3.zero;
		worldPosition.x = (float)(completeTerrainStartPosition.x + completeTerrainCellSize.x * gridCoords.x + localPosition.x * completeTerrainCellSize.x );
		worldPosition.z = (float)(completeTerrainStartPosition.z + completeTerrainCellSize.y * gridCoords.y + localPosition.y * completeTerrainCellSize.y );
		
		// Falls back to a Terrain on this GameObject; if there is none, y stays 0.
		if(terrain == null)
		{
			terrain = gameObject.GetComponent<Terrain>();
		}
		
		if(terrain != null)
		{
			worldPosition.y = terrain.SampleHeight(worldPosition);
		}
		
		return worldPosition;
	}

	/// <summary>
	/// Sets a 2x2 block of heightmap samples to pos.y. pos is made relative to the terrain origin,
	/// divided by the terrain size and scaled to heightmap indices, and the block starts one sample
	/// before that index. Example: a 1000-wide terrain with a 513-wide heightmap and a relative x
	/// of 500 gives index 256, so columns 255 and 256 are written.
	/// </summary>
	public void SetHeight(Vector3 pos)
	{
		if(terrain == null)
		{
			terrain = gameObject.GetComponent<Terrain>();
		}
		
		if(terrain != null)
		{

			int heightMapWidth = terrain.terrainData.heightmapWidth;
			int heightMapHeight = terrain.terrainData.heightmapHeight;

			int brushSize = 2;
			
			// Get the relative position of the terrain from the world position.
			Vector3 tempCoord = (pos - terrain.gameObject.transform.position);
			Vector3 tempTerrainCoords;
			tempTerrainCoords.x = tempCoord.x / terrain.terrainData.size.x;
			tempTerrainCoords.y = tempCoord.y / terrain.terrainData.size.y;
			tempTerrainCoords.z = tempCoord.z / terrain.terrainData.size.z;
			
			//Get the exact position in the heightmap.
			posXInTerrain = (int)(tempTerrainCoords.x * heightMapWidth);
			posYInTerrain = (int)(tempTerrainCoords.z * heightMapHeight);
			
			//Get the height of the selected point and specific brush size
			int halfSize = brushSize /2;
			
			// The whole 2x2 block must lie inside the heightmap; otherwise nothing is written and
			// an error is logged.
			if(( (posXInTerrain - halfSize) >= 0 && (posXInTerrain - halfSize) <= heightMapWidth - brushSize ) && ( (posYInTerrain - halfSize) >= 0 && (posYInTerrain - halfSize) <= heightMapHeight -brushSize ))
			{
				//Get the heights in a specified size array height = array[brushSize,brushSize]
				float[,] myHeights = terrain.terrainData.GetHeights(posXInTerrain - halfSize,posYInTerrain - halfSize, brushSize,brushSize);
				//Change the height in the specified size array to the new height
				for(int brushRow = 0; brushRow < brushSize; brushRow ++)
				{
					for(int brushCol = 0; brushCol < brushSize; brushCol ++)
					{
						// Heights are stored as a fraction of terrainData.size.y, so a world
						// height of 300 on a 600-high terrain becomes 0.5.
						myHeights[brushRow,brushCol] = (pos.y / terrain.terrainData.size.y);
					}
				}
				//Set the height of the terrain from the new height array
				terrain.terrainData.SetHeights((posXInTerrain - halfSize), (posYInTerrain - halfSize), myHeights);
			}
			else
			{
				// somebody went wrong, lets not modify the terrain
				Debug.LogError(" pos not in terrain cell");
			}
		}
	}

	/// <summary>
	/// Returns a copy of the entry and throws when the cell is culled, so callers check isCulled
	/// first.
	/// </summary>
	public LOD currentLOD { get { return lods[actualLodLevel]; } }
	
	public bool isCulled
	{
		get
		{
			return actualLodLevel < 0 || actualLodLevel >= lods.Length;
		}
	}
	
	/// <summary>
	/// Culled cells and levels without a streamer count as loaded, so only a streamed level that is
	/// not yet loaded reports false.
	/// </summary>
	public bool isCurrentLODLoaded
	{
		get
		{
			if(isCulled || currentLOD.streamer == null)
			{
				return true;
			}
			return currentLOD.streamer.m_isLoaded;
		}
	}

	/// <summary>
	/// True when lods is null or no streamer reports loaded; a level that is still loading counts
	/// as unloaded here.
	/// </summary>
	public bool areAllLODsUnloaded
	{
		get
		{
			if(lods != null)
			{
				for(int i = 0; i < lods.Length; i++)
				{
					var ls = lods[i].streamer;
					if(ls != null && ls.m_isLoaded)
					{
						return false;
					}
				}
			}
			return true;
		}
	}
	
	//--------------------------------------

	private void UnfuckingsetAllNeighbors()
	{
		Terrain target;
		
		for(int i = 0; i < lods.Length; i++)
		{
			target = lods[i].terrain;
			
			if(target)
			{
				MySetNeighbors(target, null,null,null,null);
			}
			
			if(left)
			{
				left.UpdateNeighbor(NeighborSide.Right, null, i);
			}
			
			if(top)
			{
				top.UpdateNeighbor(NeighborSide.Bottom, null, i);
			}
			
			if(right)
			{
				right.UpdateNeighbor(NeighborSide.Left, null, i);
			}
			
			if(bottom)
			{
				bottom.UpdateNeighbor(NeighborSide.Top, null, i);
			}
		}
		
		tleft = null;
		ttop = null;
		tright = null;
		tbot = null;
		
	}
	
	/// <summary>
	/// Single place where SetNeighbors is called on a terrain; terrain must be non-null.
	/// </summary>
	private static void MySetNeighbors(Terrain terrain, Terrain left, Terrain top, Terrain right, Terrain bottom)
	{
		terrain.SetNeighbors (left,top,right,bottom);
	}
	 
	/// <summary>
	/// Coroutine that moves the cell to wantedLodLevel, or reruns for the same level when force is
	/// set; an out-of-range level, including kLODLevelCulled, culls the cell. actualLodLevel is
	/// assigned first and checked again after every wait, so a later SetLOD call for another level
	/// stops this one from attaching or unloading stale levels. After the wanted level is in place,
	/// every other loaded or loading level is unloaded in turn.
	/// </summary>
	public IEnumerator SetLOD(int wantedLodLevel, bool force)
	{
		if(lods != null && lods.Length > 0)
		{
			if(force || wantedLodLevel != actualLodLevel)
			{
				CGameObjectStreamer streamer;

				if(wantedLodLevel >= 0 && wantedLodLevel < lods.Length)
				{
					actualLodLevel = wantedLodLevel;

					streamer = lods[wantedLodLevel].streamer;
					if(streamer != null && !streamer.m_isLoaded) 
					{
						
						// Only one coroutine starts the load; any other waits until the streamer
						// stops loading.
						if(!streamer.m_isLoading)
						{
							IEnumerator ie = streamer.LoadAsync(false);
							while(ie.MoveNext())
								yield return ie.Current;
						}
						else
						{
							while(streamer.m_isLoading)
								yield return null;						

						}
						
						// Neighbors and runtime settings are attached only when the target is
						// unchanged after the wait, and only for a level that had to be loaded
						// here.
						if(wantedLodLevel == actualLodLevel)
						{
							terrain = lods[wantedLodLevel].terrain;
							SetNeighborsAtLODLevel(wantedLodLevel, terrain);
							ApplyRuntimeTerrainSettings(wantedLodLevel, terrain);
							OnLODLoaded(streamer);
						}
					}
				}
				else
				{
					wantedLodLevel = kLODLevelCulled;
					actualLodLevel = wantedLodLevel;
				}
				
				if(actualLodLevel == wantedLodLevel)
				{
					for(int i = 0; i < lods.Length; i++)
					{
						if(wantedLodLevel != i && actualLodLevel == wantedLodLevel)
						{
							streamer = lods[i].streamer;
							if(streamer != null && (streamer.m_isLoaded || streamer.m_isLoading)) 
							{
								// A level still loading is waited on before it is unloaded, and
								// the whole coroutine stops if the target changed during that
								// wait.
								while(streamer.m_isLoading)
									yield return null;
								if(actualLodLevel != wantedLodLevel)
									yield break;
								// Links are cleared and the terrain disabled before the streamer
								// unloads, so no neighbor terrain still points at it.
								Terrain terr = lods[i].terrain;
								lods[i].terrain = null;
								if(terr)
								{
									if(terrain == terr)
									{
										terrain = null;
									}
									SetNeighborsAtLODLevel(i, null);
									MySetNeighbors(terr, null,null,null,null);
									terr.enabled = false;
								}
								IEnumerator ie = streamer.UnloadAsync();
								while(ie.MoveNext())
									yield return ie.Current;

								// terrainData is released separately after the streamer's unload
								// completes.
								if(terr && terr.terrainData)
								{
									Resources.UnloadAsset(terr.terrainData);
								}
								terr = null;
								OnLODUnloaded(streamer);
							}
						}
					}
				}
			}
		}else
		{
			// Without LOD entries the single terrain is handled as level 0.
			SetNeighborsAtLODLevel(0, terrain);
			ApplyRuntimeTerrainSettings(0, terrain);
		}
			
		

		yield break;
	}
	
	/// <summary>
	/// Culls the cell and unloads every loaded or loading level immediately with UnloadNow,
	/// clearing links in the same order as SetLOD and raising onUnloadFinish once the last level is
	/// gone.
	/// </summary>
	public void UnloadAllNow()
	{
		terrain = null;
		if(lods != null && lods.Length > 0)
		{
			actualLodLevel = kLODLevelCulled;
			
			for(int i = 0; i < lods.Length; i++)
			{
				CGameObjectStreamer streamer = lods[i].streamer;
				if(streamer != null)
				{
					if(streamer.m_isLoaded || streamer.m_isLoading)
					{
						Terrain terr = lods[i].terrain;
						lods[i].terrain = null;
						if (terr)
						{
							if(terrain == terr)
							{
								terrain = null;
							}
							SetNeighborsAtLODLevel(i, null);
							MySetNeighbors (terr, null,null,null,null);
							terr.enabled = false;
						}
						
						streamer.UnloadNow();

						if(terr && terr.terrainData)
						{
							Resources.UnloadAsset(terr.terrainData);
						}
						
						terr = null;
						OnLODUnloaded(streamer);
					}
				}
			}
		}
	}

	public virtual void ApplyRuntimeTerrainSettings()
	{
		if(terrain != null)
		{
			ApplyRuntimeTerrainSettings(actualLodLevel, terrain);
		}
	}

	/// <summary>
	/// Applies the root's runtime settings entry for lodLevel to terrain. It does nothing when the
	/// level is negative, the terrain or root is missing, or the settings array is empty, and logs
	/// an error when the index has no entry or the entry is null.
	/// </summary>
	public virtual void ApplyRuntimeTerrainSettings(int lodLevel, Terrain terrain)
	{
		if(lodLevel >= 0 && terrain != null && terrainRoot != null && terrainRoot.runtimeLodSettings != null && terrainRoot.runtimeLodSettings.Length > 0)
		{
			if(lodLevel < terrainRoot.runtimeLodSettings.Length)
			{
				FTerrainRuntimeLODSettings runtimeLODSettings = terrainRoot.runtimeLodSettings[lodLevel];
				if(runtimeLODSettings != null)
				{
					runtimeLODSettings.ApplyToTerrain(terrain);
				}
				else
				{
					Debug.LogError(string.Format("No terrain lod settings found for lod level: {0}", lodLevel));
				}
			}
			else
			{
				Debug.LogError(string.Format("No terrain lod settings found for lod level: {0}", lodLevel));
			}
		}
	}
	
	/// <summary>
	/// Raises onLoadFinish only for the first completed load since the cell was last fully
	/// unloaded.
	/// </summary>
	private void OnLODLoaded(CGameObjectStreamer aStreamer)
	{
		if(aStreamer.m_isLoaded && !m_DidLoadAnyLOD)
		{
			m_DidLoadAnyLOD = true;
			RaiseOnLoadFinish();
		}
	}

	/// <summary>
	/// Raises onUnloadFinish only after an earlier load and only once no level is still loaded.
	/// </summary>
	private void OnLODUnloaded(CGameObjectStreamer aStreamer)
	{
		if(areAllLODsUnloaded && m_DidLoadAnyLOD)
		{
			m_DidLoadAnyLOD = false;
			RaiseOnUnloadFinish();
		}
	}
	
	private void RaiseOnLoadFinish()
	{
		if(onLoadFinish != null)
		{
			onLoadFinish(this);
		}
	}

	private void RaiseOnUnloadFinish()
	{
		if(onUnloadFinish != null)
		{
			onUnloadFinish(this);
		}
	}

	/// <summary>
	/// Refreshes links for the current level; a culled cell that has LODs is skipped, while a cell
	/// without LODs uses its single terrain.
	/// </summary>
	public void SetNeighborsAtLODLevel()
	{
		if(lods != null && lods.Length > 0 && isCulled)
			return;
		SetNeighborsAtLODLevel(actualLodLevel, GetTerrainAtActualLODLevel());
	}
	
	/// <summary>
	/// Passes target to all four neighbors as this cell's terrain at lodLevel. For the current
	/// level it also reads the neighbors' terrains at the same level into the cached fields and
	/// links target to them; a level that is not current gets its links cleared. A level whose
	/// streamer is unloading passes null, so neighbors drop it. When lods is non-empty, lodLevel
	/// must index it.
	/// </summary>
	private void SetNeighborsAtLODLevel(int lodLevel, Terrain target)
	{
		bool canHaveNeighbors = target != null;
		bool hasLods = lods != null && lods.Length > 0;
		CGameObjectStreamer streamer = hasLods ? lods[lodLevel].streamer : null;
		bool unloading = streamer != null && streamer.m_isUnloading;

		Terrain _terrain = unloading ? null : target;
		bool hasTarget = canHaveNeighbors && !unloading;
		bool currentlevel = lodLevel == actualLodLevel;

		
		if(left)
		{
			if(currentlevel)
				tleft = hasTarget ? left.GetTerrainAtLODLevel(lodLevel) : null;
			left.UpdateNeighbor(NeighborSide.Right, _terrain, lodLevel);
		}
		
		if(top)
		{
			if(currentlevel)
				ttop = hasTarget ? top.GetTerrainAtLODLevel(lodLevel) : null;
			top.UpdateNeighbor(NeighborSide.Bottom, _terrain, lodLevel);
		}
		
		if(right)
		{
			if(currentlevel)
				tright = hasTarget ? right.GetTerrainAtLODLevel(lodLevel) : null;
			right.UpdateNeighbor(NeighborSide.Left, _terrain, lodLevel);
		}
		
		if(bottom)
		{
			if(currentlevel)
				tbot = hasTarget ? bottom.GetTerrainAtLODLevel(lodLevel) : null;
			bottom.UpdateNeighbor(NeighborSide.Top, _terrain, lodLevel);
		}
		
		if(canHaveNeighbors)
		{
			if(currentlevel)
			{
				if(unloading)
				{
					if(tleft != null || ttop != null || tright != null || tbot != null)
					{
						Debug.LogError("FUnityTerrainCell: unloading == true while setting neighbors that are != null, this will crash as soon as terrain is unloaded!");
					}
				}
				
				MySetNeighbors (target, tleft,ttop,tright,tbot);
			}
			else
			{
				MySetNeighbors (target, null,null,null,null);
			}
		}
	}
	
	/// <summary>
	/// Called by a neighbor cell to set one side of this cell's terrain at lodLevel. If that
	/// level's streamer is unloading, its links are cleared instead. Otherwise the side is stored
	/// and applied when this cell is culled, is at that same level, or its current level is still
	/// loading; any other case only logs an error.
	/// </summary>
	public void UpdateNeighbor(NeighborSide side, Terrain currentLodTerrain, int lodLevel)
	{
		if(lods != null && lods.Length > 0)
		{
			CGameObjectStreamer streamer = lods[lodLevel].streamer;
			Terrain target = lods[lodLevel].terrain;
			
			if(target)
			{
				if(streamer != null && streamer.m_isUnloading)
				{
					MySetNeighbors(target,null,null,null,null);
				}
				else
				{
					bool currentlyCulled = actualLodLevel < 0 || actualLodLevel >= lods.Length;
					if(currentlyCulled
					   || actualLodLevel == lodLevel 
					   || (lods[actualLodLevel].streamer != null && lods[actualLodLevel].streamer.m_isLoading))
					{
						switch(side)
						{
						case NeighborSide.Left:
							tleft = currentLodTerrain;
							break;
						case NeighborSide.Top:
							ttop = currentLodTerrain;
							break;
						case NeighborSide.Right:
							tright = currentLodTerrain;
							break;
						case NeighborSide.Bottom:
							tbot = currentLodTerrain;
							break;
						}
						
						
						MySetNeighbors(target,tleft,ttop,tright,tbot);
					}else if(currentlyCulled == false)
					{
						Debug.LogError("FUnityTerrainCell: UpdateNeighbor: actualLODLevel " + actualLodLevel + " && lodLevel " + lodLevel + " && target != null && !streamer.m_isUnloading && !lods[actualLodLevel].streamer.m_isLoading. This is strange!");
					}
				}
			}
		}
	}


	public Terrain GetTerrainAtActualLODLevel()
	{
		return GetTerrainAtLODLevel(actualLodLevel);
	}
	
	/// <summary>
	/// Returns null for out-of-range levels and for levels whose streamer is unloading; with no
	/// LODs it returns the single terrain for any level.
	/// </summary>
	public Terrain GetTerrainAtLODLevel(int lodLevel)
	{
		if(lods != null && lods.Length > 0)
		{
			if(lodLevel >= 0 && lodLevel < lods.Length)
			{
				if(lods[lodLevel].streamer == null || !lods[lodLevel].streamer.m_isUnloading)
				{
					return lods[lodLevel].terrain;
				}
			}
			return null;
		}
		return terrain;
	}

	/// <summary>
	/// Removes the links to neighbors first, then releases the terrainData of every level that
	/// still has a terrain.
	/// </summary>
	public void OnDestroy()
	{
		UnfuckingsetAllNeighbors();
		
		if(lods != null)
		{
			for(int i = 0; i < lods.Length; i++)
			{
				if(lods[i].terrain != null)
				{
					Resources.UnloadAsset(lods[i].terrain.terrainData);
				}
			}
		}
	}
		
}
