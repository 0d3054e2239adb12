/*
 * Serializable settings objects for texturing and populating terrain types.
 * TerrainTypeMaterialInfo groups CustomTerrainSplatmap entries, each holding FTTextureInfo
 * channels, together with grass, detail and tree descriptions. CreateMaterial binds the splatmap
 * textures into a material, while FTDetailPrototypeInfo and FTTreeInfo convert into Unity
 * DetailPrototype and TreePrototype objects. FTTextureInfo weights its splat color through its
 * FTerrainPlacementInfo. Each Add and Remove method rebuilds its array through a List copy, so the
 * field always ends up holding a new array.
 */
using UnityEngine;
using System.Collections.Generic;

namespace FTerrain
{
	[System.Serializable]
	public class FTTextureInfo
	{
		public bool disabled;
		
		public string name;
		public FFractalInfo fractalInfo;
	
	
		public TerrainTextureCnt texture;
		
		public FTerrainPlacementInfo placementInfo;
		/// <summary>
		/// The splatmap color this texture writes to
		/// </summary>
		public Color color;
		/// <summary>
		/// If there is more RGBA textures this will be used
		/// </summary>
		public bool useAlpha;
		/// <summary>
		/// Defines start alpha, if texture is RGBA
		/// </summary>
		public float startAlpha;
		/// <summary>
		/// Color already in the splatmap, which ReturnColorMultiplier blends away from.
		/// </summary>
		public Color prevColor;
		
		public float totalRange;
		public float maxColorValue;
		
		/// <summary>
		/// Scratch values that ReturnColorMultiplier reuses across calls instead of locals.
		/// </summary>
		private Color tmpColor;
		private Color tmpColor2;
		private float valN;
		public bool rangeProcessed;
		
		/// <summary>
		/// Every constructor creates the texture container, placement info and fractal info, so
		/// those fields start out non-null.
		/// </summary>
		public FTTextureInfo (){
			texture = new TerrainTextureCnt();		
			placementInfo = new FTerrainPlacementInfo();
			fractalInfo = new FFractalInfo();
		}
		

		public FTTextureInfo (Color cl){
			texture = new TerrainTextureCnt();
			color = cl;
			placementInfo = new FTerrainPlacementInfo();
			fractalInfo = new FFractalInfo();
		}
		
		public FTTextureInfo (Color cl,bool dis){
			texture = new TerrainTextureCnt();
			color = cl;
			disabled = dis;
			placementInfo = new FTerrainPlacementInfo();
			fractalInfo = new FFractalInfo();
		}
		/// <summary>
		/// Prepares the placement ranges and the fractal setup, skipping either one when it is
		/// null.
		/// </summary>
		public void ProcessRange (){
			if(placementInfo!=null){
				placementInfo.ProcessRanges();
			}
			if(fractalInfo!=null){
				fractalInfo.Setup();
			}
		}
		
		public bool IsInRange(float val){
			return true;
		}
		
		/// <summary>
		/// Blends prevColor toward color by the placement weight valN for the given value, so each
		/// channel is prevColor*(1-valN) + color*valN. With prevColor red, color green and valN
		/// 0.25, the result is (0.75, 0.25, 0). Alpha is blended the same way only when useAlpha is
		/// set; otherwise it stays 1 from Color.white.
		/// </summary>
		public Color ReturnColorMultiplier (int val){
			tmpColor = Color.white;
			
			tmpColor2 = new Color(0f,0f,0f,0f);
			// While rangeProcessed is false the ranges are processed first;
			// CustomTerrainSplatmap.ProcessRanges clears that flag for every channel.
			if(!rangeProcessed){
				ProcessRange();
			}
			valN = placementInfo.GeneralGetMultiplier((float) val);
			
			tmpColor.b = prevColor.b * (1f-valN);
			tmpColor.g = prevColor.g * (1f-valN);
			tmpColor.r =  prevColor.r * (1f-valN);
			
			if(useAlpha){
				tmpColor.a =  prevColor.a * (1f-valN);
			}
			
			
			tmpColor2.b += color.b * valN;
			tmpColor2.g += color.g * valN;
			tmpColor2.r += color.r * valN;
			
			if(useAlpha){
				tmpColor2.a += color.a * valN;
			}
			
			tmpColor = tmpColor + tmpColor2;
			return tmpColor;
		}
		
		/// <summary>
		/// A disabled entry, or one without placement info, contributes weight 0; otherwise the
		/// weight comes from the height and the surface normal.
		/// </summary>
		public float GetGeneralMultiplier (float height, Vector3 normal){
			if(disabled){
				return 0f;
			}
			if(this.placementInfo!=null){
				return placementInfo.GeneralGetMultiplier(height, normal);
			}
			return 0f;
		}
	}
	
	
	[System.Serializable]
	public class FTDetailPrototypeInfo{
		public string name;
		public GameObject prefab;
		public TerrainType fType;
		
		public FTerrainPlacementInfo placementInfo;
		
		// DetailPrototype variables
		public Mesh mesh;
		public Material material;
		public Texture2D texture;
		public float minWidth;
		public float maxWidth;
		public float minHeight;
		public float maxHeight;
		public float noiseSpread;
		public float bendFactor;
		public Color healthyColor;
		public Color dryColor;
		public Vector3 randomRotation;
		public DetailRenderMode renderMode;
		
		public DetailPrototype unityTerrain_DP;
		
		/// <summary>
		/// Copies Unity's default sizes, noise, bend, colors and render mode from a new
		/// DetailPrototype into the editable fields.
		/// </summary>
		public FTDetailPrototypeInfo(){
			name = "new detail type";
			placementInfo = new FTerrainPlacementInfo();
			unityTerrain_DP = new DetailPrototype();
			
			if(unityTerrain_DP==null){
				return;
			}
			
			
			
			minWidth = unityTerrain_DP.minWidth;
			maxWidth = unityTerrain_DP.maxWidth;
			minHeight = unityTerrain_DP.minHeight;
			maxHeight = unityTerrain_DP.maxHeight;
			noiseSpread = unityTerrain_DP.noiseSpread;
			bendFactor = unityTerrain_DP.bendFactor;
			healthyColor = unityTerrain_DP.healthyColor;
			dryColor = unityTerrain_DP.dryColor;
			renderMode = unityTerrain_DP.renderMode;
		}
		
		/// <summary>
		/// Each call replaces unityTerrain_DP with a new prototype. With a texture, the texture
		/// replaces the prefab mesh and the healthy and dry colors are copied. Without one, the
		/// prefab mesh is used and Unity's default colors stay.
		/// </summary>
		public DetailPrototype ToUnityTerrainDP(){
			unityTerrain_DP = new DetailPrototype();
			
			unityTerrain_DP.prototype = prefab;
			
			unityTerrain_DP.usePrototypeMesh = true;
			
			if(texture != null){
				unityTerrain_DP.prototypeTexture = texture;
				
				unityTerrain_DP.usePrototypeMesh = false;
				
				unityTerrain_DP.healthyColor = healthyColor;
				unityTerrain_DP.dryColor = dryColor;
			}else{
				unityTerrain_DP.usePrototypeMesh = true;
			}
			
			
			unityTerrain_DP.minWidth = minWidth;
			unityTerrain_DP.maxWidth = maxWidth;
			unityTerrain_DP.minHeight = minHeight;
			unityTerrain_DP.maxHeight = maxHeight;
			unityTerrain_DP.noiseSpread = noiseSpread;
			unityTerrain_DP.bendFactor = bendFactor;
			unityTerrain_DP.renderMode = renderMode;
			
			// Unity's object truth test treats a destroyed texture like null here.
			if(!texture){
				Debug.Log("Returning DetailPrototype with name : "+name + " unityTerrain_DP.usePrototypeMesh = "+unityTerrain_DP.usePrototypeMesh);
			}else{
				Debug.Log("Returning DetailPrototype with texture : "+name + " unityTerrain_DP.usePrototypeMesh = "+unityTerrain_DP.usePrototypeMesh);
			}
			return unityTerrain_DP;
		}
	}
	
	
		
	[System.Serializable]
	public class FTTreeInfo{
		public string name;
		public GameObject prefab;
		public float bendFactor;
		
		public FTerrainPlacementInfo placementInfo;
		
		public TreePrototype unityTerrain_protype;
		
		public FTTreeInfo(){
			name = "new tree";
			placementInfo = new FTerrainPlacementInfo();
		}
		
		/// <summary>
		/// Returns a new prototype without storing it, whereas SetupUnityTerrainPrototype stores
		/// one in unityTerrain_protype; both copy only the prefab and the bend factor.
		/// </summary>
		public TreePrototype ToUnityTerrainTree(){
			var tr = new TreePrototype();
			tr.prefab = prefab;
			tr.bendFactor = bendFactor;
			return tr;
		}
		
		public void SetupUnityTerrainPrototype(){
			unityTerrain_protype = new TreePrototype();
			unityTerrain_protype.prefab = prefab;
			unityTerrain_protype.bendFactor = bendFactor;
		}
	}
	
	
	
	[System.Serializable]
	public class TerrainTypeMaterialInfo{
		
		/// <summary>
		/// The name of the terrain type
		/// </summary>
		public string name;
		/// <summary>
		/// The id
		/// </summary>
		public int id;
		
		
		public CustomTerrainSplatmap[] splatmaps;
		/// <summary>
		/// The material
		/// </summary>
		public Material material;
		/// <summary>
		/// The shader used to create the material
		/// </summary>
		public Shader wanted_shader;
		/// <summary>
		/// The height at wich to appear/de-appear
		/// </summary>
		public Vector2 heightRange;
		
		/// <summary>
		/// All the detail objects
		/// </summary>
		public FTDetailPrototypeInfo[] detailPrototypes;
		/// <summary>
		/// All the grass types
		/// </summary>
		public FTDetailPrototypeInfo[] grassPrototypes;
		
		/// <summary>
		/// Unity-side prototype arrays kept next to the editable descriptions;
		/// AddUnityDetailPrototype and RemoveUnityDetailPrototype edit the detail array on its own.
		/// </summary>
		public DetailPrototype[] unityTerrain_detailPrototypes;
		
		public FTTreeInfo[] treePrototypes;
		
		public TreePrototype[] untiyTerrain_trees;
		
		
		public TerrainTypeMaterialInfo(){
		
		}
		
		
		/// <summary>
		/// A null or empty array becomes one slot. Every entry is then replaced with a new default
		/// splatmap of four channels, so existing splatmaps are discarded too.
		/// </summary>
		public void TerrainType(){
			
			if(splatmaps == null || splatmaps.Length == 0){
				splatmaps = new CustomTerrainSplatmap[1];
			}
			for(int i=0;i<splatmaps.Length;i++){
				splatmaps[i] = new CustomTerrainSplatmap();
			}
		}
		
		/// <summary>
		/// Builds a new material from wanted_shader, names it "terr_" plus the type name and stores
		/// it in material. For each texture info of each splatmap, the color and bump textures are
		/// bound only when their shader property name is non-empty, each with the same
		/// textureScale. Splatmaps, their texture infos and their texture containers must all be
		/// non-null.
		/// </summary>
		public Material CreateMaterial (string path){

		    material = new Material(wanted_shader);
			material.name = "terr_"+name;;
			
			for(int i=0;i<splatmaps.Length;i++){
				for(int x =0;x<splatmaps[i].heightTextureInfos.Length;x++){
					
					if(splatmaps[i].heightTextureInfos[x].texture.shaderChannel_color!=null && splatmaps[i].heightTextureInfos[x].texture.shaderChannel_color.Length>0){
						material.SetTexture(splatmaps[i].heightTextureInfos[x].texture.shaderChannel_color, splatmaps[i].heightTextureInfos[x].texture.texture_color);

						material.SetTextureScale(splatmaps[i].heightTextureInfos[x].texture.shaderChannel_color, splatmaps[i].heightTextureInfos[x].texture.textureScale);
					}
					if(splatmaps[i].heightTextureInfos[x].texture.shaderChannel_bump!=null && splatmaps[i].heightTextureInfos[x].texture.shaderChannel_bump.Length>0){
						material.SetTexture(splatmaps[i].heightTextureInfos[x].texture.shaderChannel_bump, splatmaps[i].heightTextureInfos[x].texture.texture_bump);
						
						material.SetTextureScale(splatmaps[i].heightTextureInfos[x].texture.shaderChannel_bump, splatmaps[i].heightTextureInfos[x].texture.textureScale);
					}
				}
			}
			
			return material;
		}
		
		/// <summary>
		/// A null array becomes a new one-element array holding the default tree.
		/// </summary>
		public void AddTree(){
			List<FTTreeInfo> l = null;
			if(treePrototypes!=null){
				l = new List<FTTreeInfo>(treePrototypes);
			}else{
				l = new List<FTTreeInfo>();
			}
			var n = new FTTreeInfo();
			
			l.Add(n);
			treePrototypes=l.ToArray();
		}
		
		public void RemoveTree (int id){
			// Ids outside the accepted range leave the contents as they were, but the field still
			// gets a fresh copy.
			List<FTTreeInfo> l = new List<FTTreeInfo>(treePrototypes);
			if(id>0 && id < l.Count){
				l.RemoveAt(id);
			}
			treePrototypes = l.ToArray();
		}
		
		public void AddSplatmap(){
			List<CustomTerrainSplatmap> l = null;
			if(splatmaps!=null){
				l = new List<CustomTerrainSplatmap>(splatmaps);
			}else{
				l = new List<CustomTerrainSplatmap>();
			}
			
			// The new splatmap arrives with its four default channels.
			var n = new CustomTerrainSplatmap();
			
			l.Add(n);
			splatmaps=l.ToArray();
		}
		public void RemoveSplatmap(int id){
			List<CustomTerrainSplatmap> l = new List<CustomTerrainSplatmap>(splatmaps);
			
			if(id>0 && id < l.Count){
				l.RemoveAt(id);
			}
			splatmaps = l.ToArray();
		}
		
		public void AddGrassPrototype(){
			List<FTDetailPrototypeInfo> l= null;
			if(grassPrototypes!=null){
				l = new List<FTDetailPrototypeInfo>(grassPrototypes);
			}else{
				l = new List<FTDetailPrototypeInfo>();
			}
	
			
			// New grass and detail entries come from FTDetailPrototypeInfo's constructor, so they
			// already carry Unity's default DetailPrototype values.
			var n = new FTDetailPrototypeInfo();
			
			l.Add(n);
			grassPrototypes=l.ToArray();
		}
		public void RemoveGrassPrototype(int id){
			List<FTDetailPrototypeInfo> l = new List<FTDetailPrototypeInfo>(grassPrototypes);
			if(id>0 && id < l.Count){
				l.RemoveAt(id);
			}
			grassPrototypes = l.ToArray();
		}
		
		public void AddDetailPrototype(){
			List<FTDetailPrototypeInfo> l = null;
			if(detailPrototypes!=null){
				l = new List<FTDetailPrototypeInfo>(detailPrototypes);
			}else{
				l = new List<FTDetailPrototypeInfo>();
			}
			var n = new FTDetailPrototypeInfo();
			
			l.Add(n);
			detailPrototypes=l.ToArray();
		}
		public void RemoveDetailPrototype(int id){
			
			List<FTDetailPrototypeInfo> l = new List<FTDetailPrototypeInfo>(detailPrototypes);
			if(id>0 && id < l.Count){
				l.RemoveAt(id);
			}
			detailPrototypes = l.ToArray();
		}
		
		public void AddUnityDetailPrototype(){
			List<DetailPrototype> l = null;
			if(unityTerrain_detailPrototypes!=null){
				l = new List<DetailPrototype>(unityTerrain_detailPrototypes);
			}else{
				l = new List<DetailPrototype>();
			}
			// Holds Unity DetailPrototype objects directly; no settings are copied from
			// FTDetailPrototypeInfo.
			var n = new DetailPrototype();
			
			l.Add(n);
			unityTerrain_detailPrototypes=l.ToArray();
		}
		public void RemoveUnityDetailPrototype(int id){
			
			List<DetailPrototype> l = new List<DetailPrototype>(unityTerrain_detailPrototypes);
			if(id>0 && id < l.Count){
				l.RemoveAt(id);
			}
			unityTerrain_detailPrototypes = l.ToArray();
		}
		
		
    }
	
	[System.Serializable]
	public class CustomTerrainSplatmap {
		public string name;
		public FTTextureInfo[] heightTextureInfos;
		public Texture2D outPut_textue;
		
		public CustomTerrainSplatmap(){
			
			// Creates one channel each for red, green and blue, plus a fourth whose color is black
			// with alpha 1. Only the fourth uses alpha, and it starts disabled, so
			// GetGeneralMultiplier gives it weight 0 until it is enabled.
			var colors = new Color[4];
			
			colors[0] = Color.red;
			colors[1] = Color.green;
			colors[2] = Color.blue;
			colors[3] = new Color(0f,0f,0f,1f);
			heightTextureInfos = new FTTextureInfo[4];
			
			for(int i=0;i<heightTextureInfos.Length;i++){
				
				heightTextureInfos[i] = new FTTextureInfo(colors[i]);

			}
			heightTextureInfos[3].useAlpha = true;
			heightTextureInfos[3].disabled = true;
		}
		
		public void ProcessRanges (){
			if(heightTextureInfos==null){
				return;
			}
			
			for(int i=0;i<heightTextureInfos.Length;i++){
				// Clears every rangeProcessed flag and reprocesses the placement ranges; each
				// entry's placementInfo must be non-null.
				heightTextureInfos[i].rangeProcessed = false;
				heightTextureInfos[i].placementInfo.ProcessRanges();
			}
		}
		
		public void AddHeightTexture(){
			List<FTTextureInfo> l= null;
			if(heightTextureInfos!=null){
				l = new List<FTTextureInfo>(heightTextureInfos);
			}else{
				l = new List<FTTextureInfo>();
			}
			
			// Added entries use the parameterless constructor, so their color stays all zeros and
			// they neither use alpha nor start disabled.
			FTTextureInfo n = new FTTextureInfo();
			l.Add(n);
			heightTextureInfos=l.ToArray();
		}
		public void RemoveHeightTexture(int id){
			List<FTTextureInfo> l = new List<FTTextureInfo>(heightTextureInfos);
			if(id>0 && id < l.Count){
				l.RemoveAt(id);
			}
			heightTextureInfos = l.ToArray();
		}
		

	}
	
	[System.Serializable]
	public class UnityTerrainCInfo{
		/// <summary>
		/// Plain values mirroring Unity Terrain settings; only heightmapPixelError (5) and
		/// lightmapIndex (-1) get non-zero defaults.
		/// </summary>
		public Material materialTemplate;
		public float treeDistance;
		public float treeBillboardDistance;
		public float treeCrossFadeLength;
		public int treeMaximumFullLODCount;
		public int baseMapResolution;
		public float basemapDistance;
		public float detailObjectDensity;
		public float detailObjectDistance;
		public int detailResolution;
		public int detailSubPatches;
		public float heightmapPixelError = 5;
		public int heightmapMaximumLOD ;
		public bool castShadows;
		public int lightmapIndex = -1;
		
		
		
		public UnityTerrainCInfo(){
		   
		}
	}
}
