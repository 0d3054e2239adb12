/*
 * Turns groups of transforms on or off according to which terrain LOD depth covers this object's
 * X/Z position. Each LODLevel turns a cell-size range into a depth range in CalculateDepthRanges.
 * The component registers with its controller's FTerrain while enabled and leaves it when disabled
 * or reassigned. UpdateLOD takes one area per depth, picks at most one level to activate and
 * applies that choice to every transform in each level that is not skipped.
 */
using UnityEngine;


using FTerrain;

namespace FTerrain
{
	public class TerrainLOD : MonoBehaviour
	{
		[System.Serializable]
		public struct LODLevel
		{	
			public bool ignore;
			public Vector2i depthRange;
			public Vector2 cellSizeRange;
			public Transform[] lods;
			/// <summary>
			/// Set by UpdateLOD and applied to every transform in lods.
			/// </summary>
			internal bool activeState;

			public bool skip
			{	
				// Levels flagged ignore or with no transforms are left untouched by UpdateLOD.
				get { return (ignore || (null == lods) || (lods.Length == 0)); }
			}
			public int lodsCount
			{	
				get { return (null != lods ? lods.Length : 0); }
			}
		}

		public TerrainLOD.LODLevel[] lodLevels;
		
		[SerializeField,HideInInspector]
		protected FTerrainController m_terrCtrl;
		
		[HideInInspector]
		public int lodId = -1; 
		
		public FTerrainController terrainController 
		{
			get { return m_terrCtrl; }
			set 
			{
				// Unregistering before the swap keeps the old terrain from holding this component.
				UnregisterFromTerrain();
				m_terrCtrl = value;
				RegisterToTerrain();
			}
		}
		
		
		protected void OnEnable()
		{
			RegisterToTerrain();
		}
		
		protected void OnDisable()
		{
			UnregisterFromTerrain();
		}
		
		public void Setup(FTerrainController ctrl)
		{
			terrainController = ctrl;
		}
		
		public void CalculateDepthRanges()
		{	
			if (!m_terrCtrl)
			{
				Debug.LogError("TerrainLOD:CalculateDepthRanges() terrainController is not assigned");
				return;
			}
			FTerrain terr = m_terrCtrl.terrain;
			if (!terr)
				return;
			
			int lodNum = (null != lodLevels ? lodLevels.Length : 0); 
			if (lodNum > 0)
			{	
				float minDist, dist;
				Vector2 terrSize = terr.notAdjustedSize,
					    terrRes = terr.resolution;
				int maxTerrDepth = terr.maxLODDepth;
				
				for (int i = 0; i < lodNum; ++i)
				{
					minDist = float.MaxValue;
					dist = float.MaxValue;
					
					Vector2 csR = lodLevels[i].cellSizeRange;
					Vector2i dR = lodLevels[i].depthRange;
													
					//find depth
					for (int d = 0; d < maxTerrDepth; ++d)
					{
						// Cell size at depth d is size.x / res.x^d. With size 1000 and res 2 the
						// sizes are 1000, 500, 250; a range (300, 600) picks x = 2 (|300−250| =
						// 50) and y = 1 (|600−500| = 100). The strict comparisons keep the
						// shallower depth on ties.
						float cellS = (terrSize.x / Mathf.Pow(terrRes.x, d));
						
						float dMinMin = Mathf.Abs(csR.x - cellS);
						float dMinMax = Mathf.Abs(csR.y - cellS);
						if (minDist > dMinMin)
						{
							minDist = dMinMin;
							dR.x = d;
						}
						if (dist > dMinMax)
						{
							dist = dMinMax;
							dR.y = d;
						}
					}
					// The nearest depths can come out inverted, as in the example above, so they
					// are swapped to keep x ≤ y, giving (1, 2).
					if (dR.x > dR.y)
					{
						int tmpDepth = dR.x;
						dR.x = dR.y;
						dR.y = tmpDepth;
					}
					lodLevels[i].depthRange = dR;
				}
			}
			else 
			{
				Debug.LogWarning("TerrainLOD: No cell size ranges have been assigned", transform.gameObject);
				return;
			}
		}
		
		public void RegisterToTerrain()
		{
			if (!m_terrCtrl)
				return;
			FTerrain terr = m_terrCtrl.terrain;
			if (!terr)
				return;
			
			CalculateDepthRanges();
			
			terr.RegisterTerrainLOD(this);
		}
		
		public void UnregisterFromTerrain()
		{
			if (!m_terrCtrl)
				return;
			FTerrain terr = m_terrCtrl.terrain;
			if (!terr)
				return;
			
			terr.UnregisterTerrainLOD(this);
		}
		
		/// <summary>
		/// Scans depths from _maxLodDepth−1 down and stops at the first area containing the
		/// position. It activates the first non-skipped level with depthRange.x ≤ that depth and
		/// either depth &lt; depthRange.y or being the last level. lodAreas needs at least
		/// _maxLodDepth entries.
		/// </summary>
		public void UpdateLOD(Rect[] lodAreas, int _maxLodDepth)
		{
			int lsl = lodLevels.Length;
			for (int i = 0; i < lsl; ++i)
			{
				if (!lodLevels[i].skip)
					lodLevels[i].activeState = false;
			}

			Vector3 refPos = GetComponent<Transform>().position;
			Vector2 pos2 = new Vector2(refPos.x, refPos.z);
			
			for (int i = _maxLodDepth-1; i >= 0; --i)
			{
				Rect refRect = lodAreas[i];
				if (refRect.Contains(pos2))
				{	
					for (int l = 0; l < lsl; ++l)
					{
						TerrainLOD.LODLevel ldl = lodLevels[l];
						
						if (ldl.skip)
							continue;
						int len = ldl.lodsCount;
						Vector2i dr = ldl.depthRange; 
						if (dr.x <= i)
						{
							//last or passes the top limit
							if (l == (lsl - 1) || i < dr.y)
							{
								ldl.activeState = true;
								// LODLevel is a struct, so the changed copy is written back into
								// the array.
								lodLevels[l] = ldl;
								break;
							}
						}
					}
					break;
				}	// if (refRect.Contains(pos2))
			}		// for (int i = _maxLodDepth-1; i >= 0; --i)
			
			for (int l = 0; l < lsl; ++l)
			{
				TerrainLOD.LODLevel ldl = lodLevels[l];
				
				if (ldl.skip)
					continue;
				int len = ldl.lodsCount;
				for (int k = 0; k < len; ++k)
					ldl.lods[k].gameObject.SetActive(ldl.activeState);
			}
		}
	}
}
