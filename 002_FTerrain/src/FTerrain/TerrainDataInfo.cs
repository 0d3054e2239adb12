/*
 * Holds terrain type definitions edited as serialized data, and copies the main material of a
 * named type into a Unity TerrainData. TerrainsGeneralInfo looks types up by name and treats a
 * type's first material as its main one. It then flattens that material's splatmaps, detail
 * prototypes and tree prototypes into the TerrainData prototype arrays. The add and remove helpers
 * rebuild whole arrays through a List, so any reference to the old array goes stale.
 * FTerrainPlacementInfo turns a height or a surface normal into a weight from 0 to 1, and caches
 * its height span on first use.
 */
using UnityEngine;
using System.Collections.Generic;

 
  
namespace FTerrain
{
	#region FGeneralTerrain classes 

	public class TerrainsGeneralInfo : MonoBehaviour
	{
		public TerrainType[] generalTerrainTypes;
		
		/// <summary>
		/// Scans in order and returns the first type whose name matches exactly, so later
		/// duplicates are never reached; no match gives null.
		/// </summary>
		public TerrainType ReturnTerrainType (string nm)
		{
			for (int i = 0; i < generalTerrainTypes.Length; i++)
			{
				if (generalTerrainTypes [i].name == nm)
				{
					return generalTerrainTypes [i]; 
				}
			}
		 	
			return null;
		}
		
		/// <summary>
		/// Gives null when the type is missing or its materials array is null or empty; otherwise
		/// element 0 counts as the main material.
		/// </summary>
		public TerrainTypeMaterialInfo ReturnTerrainTypeMainMaterial (string nm)
		{
			TerrainType toRet = ReturnTerrainType (nm);
			
			if (toRet != null)
			{
				if (toRet.materials != null)
				{
					if (toRet.materials.Length > 0)
					{
						return toRet.materials [0];
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// A null array is treated as empty, so the first call yields a one-element array holding a
		/// type with the constructor's default name.
		/// </summary>
		public void AddTerrainType ()
		{
			List<TerrainType> lst = null;
			if (generalTerrainTypes != null)
			{
				lst = new List<TerrainType> (generalTerrainTypes);
			} else
			{
				lst = new List<TerrainType>();
				
			}
			
			TerrainType n = new TerrainType ();
			
			lst.Add (n);
			
			generalTerrainTypes = lst.ToArray ();
			
			 
		}
		
		public void RemoveTerrainType (int id)
		{
			List<TerrainType> lst = new List<TerrainType>(generalTerrainTypes);
			
			// An id of zero, or one at or past the count, leaves the contents unchanged, though
			// the field still receives a fresh array.
			if (id > 0 && id < lst.Count)
			{
				lst.RemoveAt (id);
			}
			
			generalTerrainTypes = lst.ToArray ();
		}
		 
		/// <summary>
		/// Writes into the given TerrainData and returns that same object. Splat prototypes come
		/// out flattened in splatmap order: two splatmaps with three and two height texture infos
		/// give five prototypes, the first three from splatmap 0.
		/// </summary>
		public TerrainData FillUpUnityTerrainData (TerrainData td, string terrainT)
		{
			TerrainTypeMaterialInfo mat = ReturnTerrainTypeMainMaterial (terrainT);
			
			List<SplatPrototype> tmpSplatPrototypes = new List<SplatPrototype>();
			
			for (int i = 0; i < mat.splatmaps.Length; i++)
			{
				for (int j = 0; j < mat.splatmaps [i].heightTextureInfos.Length; j++)
				{
					SplatPrototype nProt = new SplatPrototype ();
					nProt.texture = mat.splatmaps [i].heightTextureInfos [j].texture.texture_color;
					nProt.tileSize = mat.splatmaps [i].heightTextureInfos [j].texture.textureScale;
					tmpSplatPrototypes.Add (nProt);
				}
			}
			
			Debug.Log ("tmpSplatPrototypes.Length = " + tmpSplatPrototypes.Count);
			
			td.splatPrototypes = tmpSplatPrototypes.ToArray ();
			
			DetailPrototype[] tmpDetailPrototypes;
			
			// A null detail list leaves the TerrainData's existing detail prototypes as they were;
			// tmpDetailPrototypes is only a local.
			if (mat.detailPrototypes != null)
			{
				tmpDetailPrototypes = new DetailPrototype[mat.detailPrototypes.Length];
				
				for (int i = 0; i < tmpDetailPrototypes.Length; i++)
				{
					// Each converted prototype is copied field by field into a fresh
					// DetailPrototype, and RefreshPrototypes then runs on the new set.
					tmpDetailPrototypes [i] = UnityDetailPrototypeClone (mat.detailPrototypes [i].ToUnityTerrainDP ());
				}
				td.detailPrototypes = tmpDetailPrototypes;
				td.RefreshPrototypes ();
			} else
			{
				tmpDetailPrototypes = null;
			}
			
			TreePrototype[] tmpTreePrototypes;
			
			// The same rule holds for trees: without a tree list, the current tree prototypes stay
			// in place.
			if (mat.treePrototypes != null)
			{
				tmpTreePrototypes = new TreePrototype[mat.treePrototypes.Length];
				
				for (int i = 0; i < mat.treePrototypes.Length; i++)
				{
					tmpTreePrototypes [i] = mat.treePrototypes [i].ToUnityTerrainTree ();
				}
				td.treePrototypes = tmpTreePrototypes;
			} else
			{
				tmpTreePrototypes = null;
			}
			
			return td; 
		}
		
		/// <summary>
		/// Copies the eleven listed settings into a new DetailPrototype; any setting not listed
		/// keeps the default of a newly constructed one.
		/// </summary>
		public DetailPrototype UnityDetailPrototypeClone (DetailPrototype dp)
		{
			DetailPrototype n = new DetailPrototype ();
			
			n.prototype = dp.prototype;
			n.prototypeTexture = dp.prototypeTexture;
			n.minWidth = dp.minWidth;
			n.maxWidth = dp.maxWidth;
			n.minHeight = dp.minHeight;
			n.maxHeight = dp.maxHeight;
			n.noiseSpread = dp.noiseSpread;
			n.bendFactor = dp.bendFactor;
			n.healthyColor = dp.healthyColor;
			n.dryColor = dp.dryColor;
			n.renderMode = dp.renderMode;
			 
			return n;
		}
		
		/// <summary>
		/// Replaces the caller's array variable with one a slot longer whose last entry is a
		/// default DetailPrototype, so a length 3 array becomes length 4.
		/// </summary>
		public void AddDetailPrototype (ref DetailPrototype[] dt_p)
		{
			System.Array.Resize<DetailPrototype> (ref dt_p, dt_p.Length + 1);
			dt_p [dt_p.Length - 1] = new DetailPrototype ();
		}
		
		/// <summary>
		/// Returns a new array and leaves the input untouched; unlike the type and material
		/// removers, an id outside 0 to count minus 1 throws from List.RemoveAt.
		/// </summary>
		public DetailPrototype[] RemoveDetailPrototype (DetailPrototype[] dt_p, int id)
		{
			List<DetailPrototype> lst = new List<DetailPrototype>(dt_p);
			
			lst.RemoveAt (id);
			
			return lst.ToArray ();
		}
	} 
		
	#endregion

	[System.Serializable]
	public class TerrainType
	{
		public string name;
		public TerrainTypeMaterialInfo[] materials;
		
		public TerrainType ()
		{
			name = "new terrain type";
		}
		
		/// <summary>
		/// Follows the same append rule as AddTerrainType: a null array counts as empty.
		/// </summary>
		public void  AddMaterial ()
		{
			List<TerrainTypeMaterialInfo> lst = null;
			if (materials != null)
			{
				lst = new List<TerrainTypeMaterialInfo> (materials);
			} else
			{
				lst = new List<TerrainTypeMaterialInfo>();
			}
			
			TerrainTypeMaterialInfo n = new TerrainTypeMaterialInfo ();
			
			lst.Add (n);
			
			materials = lst.ToArray ();
		}
		
		public void RemoveMaterial (int id)
		{
			List<TerrainTypeMaterialInfo> lst = new List<TerrainTypeMaterialInfo>(materials);
			
			// Uses the same bounds as RemoveTerrainType, so index 0 and out-of-range ids leave the
			// materials unchanged.
			if (id > 0 && id < lst.Count)
			{
				lst.RemoveAt (id);
			}
			
			materials = lst.ToArray ();

		}
	}
	 
	#region FTerrainPlacementInfo
	
	/// <summary>
	/// Settings that weight placement by a height band, or by how close a surface normal lies to a
	/// chosen axis.
	/// </summary>
	[System.Serializable]
	public class FTerrainPlacementInfo
	{
		public bool  heightCheck;
		public Vector2  heightRange;			 
		public float totalHeightRange;
		public float maxHeightVal;
		public Vector2 randomizerHeightRange; //Which height to randomize
			
		public float randomizerMultiplier;
		
		public Vector3 randomRotation;
		public Vector3 maxScale = new Vector3 (1.0f, 1.0f, 1.0f);
		public Vector3 minScale = new Vector3 (1.0f, 1.0f, 1.0f);
		
		public bool  normalCheck;				// Use normal detection Y values
		public float normalLimit;				// What is limit considered as Y Axis?
		public Vector3 normalAxis;
		
		/// <summary>
		/// While this is false, totalHeightRange is treated as stale and each multiplier call runs
		/// ProcessRanges first; code that edits the ranges has to reset it.
		/// </summary>
		public  bool rangeProcessed; 
		
		public FTerrainPlacementInfo ()
		{
			
		}
		 
		/// <summary>
		/// The span runs from heightRange.x to maxHeightVal when that cap is positive and below
		/// heightRange.y, and to heightRange.y otherwise; for a range of (10, 50), a cap of 40
		/// gives a span of 30 and no cap gives 40.
		/// </summary>
		public void  ProcessRanges ()
		{   
			if (maxHeightVal > 0 && maxHeightVal < heightRange.y)
			{
				totalHeightRange = maxHeightVal - heightRange.x;
			} else
			{
				totalHeightRange = heightRange.y - heightRange.x;
			}
			
			rangeProcessed = true;
		}
		
		public bool IsInRange (float val)
		{
			// The lower bound is inclusive and the upper one exclusive, so a height equal to
			// heightRange.y weighs 0.
			return val >= heightRange.x && val < heightRange.y;
		}
		
		/// <summary>
		/// Height checking wins over normal checking: with heightCheck on, the normal is ignored
		/// even when normalCheck is set, and with both off the result is 0.
		/// </summary>
		public float GeneralGetMultiplier (float height, Vector3 nrm)
		{ 
			if (rangeProcessed == false)
			{
				ProcessRanges ();//When height/layer changes or after creating new etc 
			}
			 
			//If height controlled
			if (heightCheck == true)
			{
				if (!IsInRange (height))
				{
					return 0;
				}
				
				return ReturnHeightMultiplier (height);
			} else if (normalCheck == true)
			{
				return ReturnNormalMultiplier (nrm);
			} 
			return 0;
		}
		
		/// <summary>
		/// Height-only variant; with heightCheck off it returns 0 whatever normalCheck holds.
		/// </summary>
		public float GeneralGetMultiplier (float height)
		{ 
			if (rangeProcessed == false)
			{
				ProcessRanges ();//When height/layer changes or after creating new etc 
			}
			 
			//If height controlled
			if (heightCheck == true)
			{
				if (IsInRange (height) == false)
				{
					return 0;
				}
				
				return ReturnHeightMultiplier (height);
			} 
			
			return 0;
		} 
		
		public float ReturnHeightMultiplier (float vl)
		{
			valN = 0;
			
			if (!rangeProcessed)
			{
				ProcessRanges ();
			}
			 			
			if (IsInRange (vl) == false)
			{
				return 0;
			}

			//if range less than zero, convert to zero point - to make calculations correct
			if (heightRange.x < 0)
			{
				// With a negative lower bound this shift already moves that bound to zero,
				// so for x = -10 a height of 0 gives 10 / span.
				vl += -heightRange.x;
			}
			
			// The weight is the height's distance above the band floor divided by the span, then
			// clamped. For a range of (10, 50) with no cap, height 30 gives 20 / 40 = 0.5; with a
			// cap of 40 (span 30), height 45 gives 35 / 30, which is clamped to 1.
			valN = (vl - Mathf.Max (heightRange.x, 0f)) / totalHeightRange;
			
			//make sure inside the range
			if (valN > 1)
			{
				valN = 1;
			}
			
			if (valN < 0)
			{ 
				valN = 0; 
			} 
			
			return valN;
		}
		
		/// <summary>
		/// The weight is 1 minus the distance between the normal and normalAxis, but only when that
		/// distance is under normalLimit. A normal equal to the axis gives 1; one 0.3 away with a
		/// limit of 0.5 gives 0.7; one 0.6 away gives 0.
		/// </summary>
		public float ReturnNormalMultiplier (Vector3 vl)
		{
			valN = 0;
			
			if ((vl - normalAxis).magnitude < normalLimit)
			{
				valN = 1f - (vl - normalAxis).magnitude;
			}
			 
			return valN;
		}
		
		/// <summary>
		/// Scratch result shared by both multiplier methods and overwritten on each call.
		/// </summary>
		float valN;
	}
	#endregion
	
	//Texture layer control class
	[System.Serializable]
	public class TerrainTextureCnt
	{
		public Texture2D texture_color;
		public string texture_color_resource;
		
		public string shaderChannel_color;						//Material shader channel
		public Texture2D texture_bump;
		public string texture_bump_resource;
		
		public string shaderChannel_bump;						//Material channel
		
		public Vector2 textureScale;
		
		public TerrainTextureCnt ()
		{
			texture_color_resource = string.Empty;
			texture_bump_resource = string.Empty;
			shaderChannel_bump = string.Empty;
		}
		
		 
	}
	
		
	 
	
	[System.Serializable]
	public class FFractalInfo
	{
		public bool enabled;
		public int seed = 10;
		public Perlin perlin;
		public FractalNoise fractal;
		public float offset;
		public float gain;
		public float lacunarity = 1.2f;
		public float h = 0.1f;
		public float octaves = 12f;
		public float scale;
		public FractalNoiseType fractalType;
		
		public float h_offset;

		/// <summary>
		/// Field initializers run before this body, so Setup builds the noise objects from seed 10,
		/// h 0.1, lacunarity 1.2 and 12 octaves.
		/// </summary>
		public FFractalInfo ()
		{
			enabled = false;
			Setup ();
		}
		
		/// <summary>
		/// Builds new perlin and fractal objects from the field values at the time of the call, so
		/// later edits to seed, h, lacunarity or octaves need another call.
		/// </summary>
		public void Setup ()
		{
			perlin = new Perlin (Mathf.RoundToInt (seed));
			fractal = new FractalNoise (h, lacunarity, octaves, perlin);
		}
	}
}
