/*
 * Hands out per-shader replacement materials and computes fade values for level-of-detail
 * cross-fading, through static entry points that all forward to one shared instance. The first
 * controller enabled turns on the fade globals, builds a material pool for each shader variant
 * mapping, can warm up the variant shaders, and then publishes itself as the shared instance.
 * Borrowing a variant copies the properties it shares with the original material into a pooled
 * instance. Releasing it resets those properties from the mapping's prototype and returns the
 * instance to the pool. Loaded materials are sorted into fade-parameter groups, and each group's
 * cutout range bounds the curve computed in computeFade.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

public class FFadeShaderController : MonoBehaviour
{
	/// <summary>
	/// Chooses which Material getter and setter pair copies a shared property; Range is copied
	/// exactly like Float.
	/// </summary>
	public enum ShaderPropertyType
	{
		Color,
		Vector,
		Float,
		Range,
		TexEnv
	}

	/// <summary>
	/// Two descriptors are equal only when both type and name match; the name test is ordinal and
	/// accepts nulls. Equal descriptors also hash alike, because the hash XORs the name hash (0 for
	/// a null name) with the type hash.
	/// </summary>
	[Serializable]
	public struct ShaderPropDescriptor
	{
		public string name;
		public ShaderPropertyType type;

		public ShaderPropDescriptor(string name, ShaderPropertyType type)
		{
			this.name = name;
			this.type = type;
		}

		public override bool Equals(object obj)
		{
			if(obj is ShaderPropDescriptor)
				return this == (ShaderPropDescriptor)obj;

			// For any other object this falls back to ValueType.Equals, which returns false when
			// the runtime types differ.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return (name != null ? name.GetHashCode() : 0) ^ type.GetHashCode();
		}

		public static bool operator==(ShaderPropDescriptor lhs, ShaderPropDescriptor rhs)
		{
			return lhs.type == rhs.type && String.Equals(lhs.name, rhs.name);
		}
		public static bool operator!=(ShaderPropDescriptor lhs, ShaderPropDescriptor rhs)
		{
			return lhs.type != rhs.type || !String.Equals(lhs.name, rhs.name);
		}
	}

	[Serializable]
	public struct ShaderVariantMapping
	{
		/// <summary>
		/// Holds indices into the controller's sharedShaderProps; the bool conversion lets callers
		/// test whether the index array is assigned before using Length or the indexer.
		/// </summary>
		[Serializable]
		public struct ShaderProps
		{
			public int[] props;
			
			public int this[int index]
			{
				get { return props[index]; }
				set { props[index] = value; }
			}
			
			public int Length { get { return props.Length; } }
			
			public static implicit operator bool(ShaderProps sprop)
			{
				return sprop.props != null;
			}
		}
		
		[Serializable]
		public struct MaterialVariantInstance
		{
			public bool inUse;
			public Material instance;
		}


		public string variantName;

		public Shader[] original;
		public Shader variant;
		/// <summary>
		/// Has one entry per element of original, in the same order, because it is looked up with
		/// the position that getShaderVariantMappingIndexForShader reports inside original.
		/// </summary>
		public ShaderProps[] originalShaderProps; // connection between this and original
		public ShaderProps variantShaderProps; // connection between this and shared
		/// <summary>
		/// The number of instances init creates; once all of them are lent,
		/// getMaterialVariantInstance returns null.
		/// </summary>
		public int materialPoolSize;

		public Material materialPrototype;

		/// <summary>
		/// Highest value usedCount has reached; usedCount rises on every request, including
		/// requests that find no free slot, so this can exceed materialPoolSize.
		/// </summary>
		public int usedMax;

		MaterialVariantInstance[] materialPool;
		int usedCount;

		/// <summary>
		/// Requires materialPoolSize to be set first. A missing prototype is built from the variant
		/// shader on the first pass and reused for every later instance; each instance then takes
		/// the prototype's properties and keywords. With a size of 0 the loop never runs, so no
		/// prototype is created.
		/// </summary>
		public void init()
		{
			materialPool = new MaterialVariantInstance[materialPoolSize];
			for(int i = 0; i < materialPool.Length; i++)
			{
				if(!materialPrototype)
					materialPrototype = new Material(variant); // another forced copy here
	
				var newMaterial = new Material(materialPrototype); // forced copy here
				newMaterial.CopyPropertiesFromMaterial(materialPrototype);
				newMaterial.shaderKeywords = materialPrototype.shaderKeywords;

				materialPool[i].instance = newMaterial;
			}
		}

		/// <summary>
		/// Requires init to have run, because it walks materialPool; the prototype itself is not
		/// destroyed here.
		/// </summary>
		public void deinit()
		{
			for(int i = 0; i < materialPool.Length; i++)
			{
				DestroyImmediate(materialPool[i].instance);
			}
		}


		/// <summary>
		/// Lends the first free slot in pool order and marks it in use.
		/// </summary>
		public Material getMaterialVariantInstance()
		{
			usedCount += 1;
			if(usedCount > usedMax)
				usedMax = usedCount;

			var count = materialPool.Length;
			for(int i = 0; i < count; ++i)
			{
				if(!materialPool[i].inUse)
				{
					materialPool[i].inUse = true;
					return materialPool[i].instance;
				}
			}

			return null;
		}

		/// <summary>
		/// Matches by instance ID among lent slots only, so a material that came from elsewhere or
		/// was already released changes nothing.
		/// </summary>
		public void releaseMaterialVariantInstance(Material variant)
		{
			var count = materialPool.Length;
			var vid = variant.GetInstanceID();
			for(int i = 0; i < count; ++i)
			{
				if(!materialPool[i].inUse)
					continue;
	
				if(materialPool[i].instance.GetInstanceID() == vid)
				{
					materialPool[i].inUse = false;
					usedCount -= 1;
					break;
				}
			}
		}
	}



	/// <summary>
	/// cutoutRange.x is the lower bound and cutoutRange.y the upper bound of the fade curve;
	/// xfadeRange widens the overlap around the 0.5 midpoint.
	/// </summary>
	[Serializable]
	public struct FadeParams
	{
		public Vector2 cutoutRange;
		public float xfadeRange;

		public static FadeParams Default 
		{
			get 
			{
				// default
				var ret = new FadeParams();
				ret.cutoutRange = new Vector2(0f, 1f);
				ret.xfadeRange = 0f;
				return ret;
			}
		}
	}

	/// <summary>
	/// A group of materials sharing one FadeParams; materialNames holds substrings tested against
	/// loaded material names, and materials collects the matches.
	/// </summary>
	[Serializable]
	public struct MaterialFadeParams
	{
		public string[] materialNames;
		public Material[] materials;
		public FadeParams fadeParams;
	}


	/// <summary>
	/// Set in OnEnable only while empty and cleared in OnDisable only by the instance that holds
	/// it, so a second enabled controller stays idle.
	/// </summary>
	static FFadeShaderController sharedController = null;

	public ShaderVariantMapping[] shaderVariantMappings;
	public ShaderPropDescriptor[] sharedShaderProps;

	public MaterialFadeParams[] materialsFadeParams;

	public float globalFadeTimeInSeconds = 1f;

	public bool warmupShaderVariants = true;


	static bool hasSharedController()
	{
		return sharedController != null;
	}

	/// <summary>
	/// The pools are built before sharedController is assigned, so any static call that reaches
	/// this instance finds them ready.
	/// </summary>
	void OnEnable()
	{
		if(sharedController == null)
		{
			SLODGroupGlobals.lodXFadeEnabled = true;
			SLODGroupGlobals.kLODFadeTime = globalFadeTimeInSeconds;
			
			for(int i = 0; i < shaderVariantMappings.Length; i++)
				shaderVariantMappings[i].init();

			if(warmupShaderVariants)
			{
				// One variant shader per mapping, in mapping order.
				var shaders = new Shader[shaderVariantMappings.Length];
				for(int i = 0; i < shaderVariantMappings.Length; i++)
					shaders[i] = shaderVariantMappings[i].variant;
				
				FShaderUtils.WarmupShaders(shaders, gameObject);
			}

			sharedController = this;
		}
	}

	/// <summary>
	/// Runs only on the shared controller. Every material in the shared dependencies bundle goes
	/// through the same path as NotifyMaterialLoaded, and entries that test false are skipped.
	/// </summary>
	void Start()
	{
		if(sharedController == this)
		{
			var sabundle = FSharedAssetsLoader.singleton;
			if(sabundle && sabundle.isLoaded)
			{
				var materials = sabundle.dependenciesBundle.LoadAll(typeof(Material));
				for(int i = 0, cnt = materials.Length; i < cnt; ++i)
				{
					var material = (Material)materials[i];
					if(material)
						notifyMaterialLoaded(material);
				}
			}
		}
	}

	/// <summary>
	/// sharedController is cleared before the pools are destroyed, so static calls made during
	/// teardown find no controller. The globals then return to a fade time of 1 with cross-fading
	/// off.
	/// </summary>
	void OnDisable()
	{
		if(sharedController == this)
		{
			sharedController = null;
		
			for(int i = 0; i < shaderVariantMappings.Length; i++)
				shaderVariantMappings[i].deinit();

			SLODGroupGlobals.kLODFadeTime = 1f;
			SLODGroupGlobals.lodXFadeEnabled = false;
		}
	}

	/// <summary>
	/// Linear search that returns the first descriptor whose name compares equal, or -1.
	/// </summary>
	int getShaderPropDescriptorIndexByName(string shaderProp)
	{
		for(int i = 0; i < sharedShaderProps.Length; i++)
		{
			if(String.Compare(shaderProp, sharedShaderProps[i].name) == 0)
				return i;
		}

		return -1;
	}

	/// <summary>
	/// The first mapping holding a shader with the same instance ID wins. Example: if mapping 1 has
	/// original = [S0, S1], looking up S1 returns 1 with internalShaderIndex 1. When nothing
	/// matches, both results are -1.
	/// </summary>
	int getShaderVariantMappingIndexForShader(Shader original, out int internalShaderIndex)
	{
		var varmaplen = shaderVariantMappings.Length;
		var oid = original.GetInstanceID();

		internalShaderIndex = -1;

		for(int i = 0; i < varmaplen; i++)
		{
			var shaders = shaderVariantMappings[i].original;
			var shaderslen = shaders.Length;
			for(int j = 0; j < shaderslen; j++)
			{
				if(shaders[j].GetInstanceID() == oid)
				{
					internalShaderIndex = j;
					return i;
				}
			}
		}

		// not found
		return -1;
	}

	int getShaderVariantMappingIndexForShader(Shader original)
	{
		int shaderIndex;
		return getShaderVariantMappingIndexForShader(original, out shaderIndex);
	}

	/// <summary>
	/// Returns null when no controller is active or the shader is not mapped.
	/// </summary>
	public static Shader GetShaderVariantForShader(Shader original)
	{
		if(hasSharedController())
			return sharedController.getShaderVariantForShader(original);

		return null;
	}

	Shader getShaderVariantForShader(Shader original)
	{
		var index = getShaderVariantMappingIndexForShader(original);
		if(index >= 0)
			return shaderVariantMappings[index].variant;

		return null;
	}

	public static Material GetMaterialVariantForMaterial(Material original)
	{
		if(hasSharedController())
			return sharedController.getMaterialVariantForMaterial(original);

		Debug.LogError("FFadeShaderController: not yet ready!");
		return null;
	}

	/// <summary>
	/// Returns null for a null material, an unmapped shader or an exhausted pool. Each non-negative
	/// entry in variantProps is copied from the original when the original shader also lists it;
	/// otherwise it comes from the prototype, so leftovers from an earlier borrower are
	/// overwritten. Example: with sharedShaderProps [_Color Color, _MainTex TexEnv], variantProps
	/// [0,1,-1] and originalProps [1], _Color comes from the prototype and _MainTex texture, offset
	/// and scale come from the original. The -1 slot is skipped.
	/// </summary>
	Material getMaterialVariantForMaterial(Material original)
	{
		if(original)
		{
			int orginalShaderIndex;
			var varmapIndex = getShaderVariantMappingIndexForShader(original.shader, out orginalShaderIndex);
			if(varmapIndex >= 0)
			{
				var variant = shaderVariantMappings[varmapIndex].getMaterialVariantInstance();
				if(variant)
				{
					var variantProps = shaderVariantMappings[varmapIndex].variantShaderProps.props; // indices to shaderProps
					var originalProps = shaderVariantMappings[varmapIndex].originalShaderProps[orginalShaderIndex].props; // indices to variants variantProps
					
					var variantPropsLen = variantProps.Length;
					for(int i = 0; i < variantPropsLen; i++)
					{
						var sharedIndex = variantProps[i]; // index to shaderVariantMappings.sharedShaderProps
						
						if(sharedIndex >= 0)
						{
							// Only membership matters here; the position found is not used.
							var originalSharedIndex = Array.IndexOf(originalProps, sharedIndex);
							if(originalSharedIndex >= 0)
							{
								var propdesc = sharedShaderProps[sharedIndex];
								switch(propdesc.type)
								{
								case ShaderPropertyType.Color:
									variant.SetColor(propdesc.name, original.GetColor(propdesc.name));
									break;
								case ShaderPropertyType.Float:
									variant.SetFloat(propdesc.name, original.GetFloat(propdesc.name));
									break;
								case ShaderPropertyType.Range:
									variant.SetFloat(propdesc.name, original.GetFloat(propdesc.name));
									break;
								case ShaderPropertyType.TexEnv:
									variant.SetTexture(propdesc.name, original.GetTexture(propdesc.name));
									variant.SetTextureOffset(propdesc.name, original.GetTextureOffset(propdesc.name));
									variant.SetTextureScale(propdesc.name, original.GetTextureScale(propdesc.name));
									break;
								case ShaderPropertyType.Vector:
									variant.SetVector(propdesc.name, original.GetVector(propdesc.name));
									break;
								default:
									Debug.LogError("FFAdeShaderController: unhandled shader property type: " + propdesc.type);
									break;
								}
							}
							else
							{
								var propdesc = sharedShaderProps[sharedIndex];
								var proto = shaderVariantMappings[varmapIndex].materialPrototype;

								switch(propdesc.type)
								{
								case ShaderPropertyType.Color:
									variant.SetColor(propdesc.name, proto.GetColor(propdesc.name));
									break;
								case ShaderPropertyType.Float:
									variant.SetFloat(propdesc.name, proto.GetFloat(propdesc.name));
									break;
								case ShaderPropertyType.Range:
									variant.SetFloat(propdesc.name, proto.GetFloat(propdesc.name));
									break;
								case ShaderPropertyType.TexEnv:
									variant.SetTexture(propdesc.name, proto.GetTexture(propdesc.name));
									variant.SetTextureOffset(propdesc.name, proto.GetTextureOffset(propdesc.name));
									variant.SetTextureScale(propdesc.name, proto.GetTextureScale(propdesc.name));
									break;
								case ShaderPropertyType.Vector:
									variant.SetVector(propdesc.name, proto.GetVector(propdesc.name));
									break;
								default:
									Debug.LogError("FFAdeShaderController: unhandled shader property type: " + propdesc.type);
									break;
								}
							}
						}
					}
					
					return variant;
				}
			}
		}
		return null;
	} // getMaterialVariantForMaterial

	/// <summary>
	/// Without a controller this only logs, reading the name of both arguments.
	/// </summary>
	public static void ReleaseMaterialVariantForShader(Shader original, Material variant)
	{
		if(hasSharedController())
			sharedController.releaseMaterialVariantForShader(original, variant);
		else
			Debug.LogError("FFadeShaderController: couldn't release material variant '" + variant.name + "' for shader '" + original.name + "'!");
	}

	/// <summary>
	/// original must be the shader the variant was borrowed for, since it selects the mapping.
	/// Every shared property is reset to the prototype before the instance goes back to the pool.
	/// If the shader is unmapped, nothing changes and the instance stays in use.
	/// </summary>
	void releaseMaterialVariantForShader(Shader original, Material variant)
	{
		var varmapIndex = getShaderVariantMappingIndexForShader(original);
		if(varmapIndex >= 0)
		{
			var variantProps = shaderVariantMappings[varmapIndex].variantShaderProps.props; // indices to shaderProps
			
			var variantPropsLen = variantProps.Length;
			for(int i = 0; i < variantPropsLen; i++)
			{
				var sharedIndex = variantProps[i]; // index to shaderVariantMappings.sharedShaderProps

				if(sharedIndex >= 0)
				{
					var propdesc = sharedShaderProps[sharedIndex];
					var proto = shaderVariantMappings[varmapIndex].materialPrototype;
					
					switch(propdesc.type)
					{
					case ShaderPropertyType.Color:
						variant.SetColor(propdesc.name, proto.GetColor(propdesc.name));
						break;
					case ShaderPropertyType.Float:
						variant.SetFloat(propdesc.name, proto.GetFloat(propdesc.name));
						break;
					case ShaderPropertyType.Range:
						variant.SetFloat(propdesc.name, proto.GetFloat(propdesc.name));
						break;
					case ShaderPropertyType.TexEnv:
						variant.SetTexture(propdesc.name, proto.GetTexture(propdesc.name));
						variant.SetTextureOffset(propdesc.name, proto.GetTextureOffset(propdesc.name));
						variant.SetTextureScale(propdesc.name, proto.GetTextureScale(propdesc.name));
						break;
					case ShaderPropertyType.Vector:
						variant.SetVector(propdesc.name, proto.GetVector(propdesc.name));
						break;
					default:
						Debug.LogError("FFAdeShaderController: unhandled shader property type: " + propdesc.type);
						break;
					}
				}
			}

			shaderVariantMappings[varmapIndex].releaseMaterialVariantInstance(variant);
		}
	}

	/// <summary>
	/// Does nothing without a controller; materials loaded earlier are picked up by Start only if
	/// they are in the shared bundle.
	/// </summary>
	public static void NotifyMaterialLoaded(Material material)
	{
		if(hasSharedController())
			sharedController.notifyMaterialLoaded(material);
	}

	void notifyMaterialLoaded(Material material)
	{
		autoParametrizeMaterialByName(material);
	}

	/// <summary>
	/// Groups are tried in order. The first group with a name entry that is empty or occurs in the
	/// material name takes the material, appending it if absent. Example: names ["Leaf"] match
	/// "OakLeaf_A". The result is the material's position in that group's materials array, not the
	/// group index, or -1 when no group matches.
	/// </summary>
	int autoParametrizeMaterialByName(Material material)
	{
		var materialIndex = -1;

		var nmaterial = material.name;
		var cnt = materialsFadeParams.Length;
		for(int i = 0; i < cnt; i++)
		{
			var found = false;
			var matnames = materialsFadeParams[i].materialNames;
			if(matnames != null)
			{
				var mats = materialsFadeParams[i].materials;
				var matnamescnt = matnames.Length;
				for(int j = 0; j < matnamescnt; j++)
				{
					if(String.IsNullOrEmpty(matnames[j]) || nmaterial.Contains(matnames[j]))
					{
						var cmatidx = Array.IndexOf(mats, material);
						if(cmatidx < 0)
						{
							// new
							cmatidx = mats.Length;
							Array.Resize(ref mats, cmatidx+1);
							mats[cmatidx] = material;
						}

						// Array.Resize made a new array held only in the local mats, so it must be
						// stored back into the group.
						materialsFadeParams[i].materials = mats;
						materialIndex = cmatidx;
						found = true;
						break;
					}
				}
			}

			if(found)
				break;
		}

		return materialIndex;
	}
	
	/// <summary>
	/// Classifies by render queue: 2000–2449 is solid, 2450–2999 is cutout (reads _Cutoff if
	/// present), 3000–3999 is transparent (reads _Color if present), and anything else stays
	/// unknown and yields -1. Example: queue 2450 is cutout. The MT_ constants serve only as
	/// labels, and the result is the group index from the chosen helper.
	/// </summary>
	int autoParametrizeMaterialByType(Material material)
	{
		var materialIndex = -1;

		const int MT_UNKNOWN = 0;
		const int MT_SOLID = 1;
		const int MT_CUTOUT = 3;
		const int MT_TRANSPARENT = 2;

		var materialType = MT_UNKNOWN;

		var renderQueue = material.renderQueue;
		var colorPropID = -1;

		if(materialType == MT_UNKNOWN && renderQueue >= 2000 && renderQueue < 2450)
			materialType = MT_SOLID;
		if(materialType == MT_UNKNOWN && renderQueue >= 2450 && renderQueue < 3000)
		{
			colorPropID = Shader.PropertyToID("_Cutoff");
			if(!material.HasProperty(colorPropID))
				colorPropID = -1;
			materialType = MT_CUTOUT;
		}
		if(materialType == MT_UNKNOWN && renderQueue >= 3000 && renderQueue < 4000)
		{
			colorPropID = Shader.PropertyToID("_Color");
			if(!material.HasProperty(colorPropID))
				colorPropID = -1;
			materialType = MT_TRANSPARENT;
		}

		switch(materialType)
		{
		case MT_UNKNOWN:
			break;
			
		case MT_SOLID:
			materialIndex = autoParametrizeSolidMaterial(material);
			break;
			
		case MT_TRANSPARENT:
			materialIndex = autoParametrizeTransparentMaterial(material, colorPropID);
			break;

		case MT_CUTOUT:
			materialIndex = autoParametrizeCutoutMaterial(material, colorPropID);
			break;
			
		default:
			Debug.LogError("FFadeShaderController: unhandled material type: "+materialType);
			break;
		}

		return materialIndex;
	}

	/// <summary>
	/// Joins the first group whose lower cutout is within 0.001 of 0, or appends a new group built
	/// from FadeParams.Default. Returns the group index.
	/// </summary>
	int autoParametrizeSolidMaterial(Material material)
	{
		var materialIndex = -1;

		var cnt = materialsFadeParams.Length;
		var cutoutLower = 0f;
		for(int i = 0; i < cnt; i++)
		{
			var found = false;

			var ccutoutLower = materialsFadeParams[i].fadeParams.cutoutRange.x;
			if(Mathf.Abs(cutoutLower - ccutoutLower) <= 0.001f)
			{
				materialIndex = i;
				found = true;
			}

			if(found)
				break;
		}

		if(materialIndex < 0)
		{
			materialIndex = cnt;
			Array.Resize(ref materialsFadeParams, materialIndex+1);
			materialsFadeParams[materialIndex].materials = new Material[]{material};
			materialsFadeParams[materialIndex].fadeParams = FadeParams.Default; // special
		}
		else
		{
			// An already listed material is written back into its own slot; a new one grows the
			// array by one and fills the new last slot.
			var cmatidx = Array.IndexOf(materialsFadeParams[materialIndex].materials, material);
			if(cmatidx < 0)
			{
				cmatidx = materialsFadeParams[materialIndex].materials.Length;
				Array.Resize(ref materialsFadeParams[materialIndex].materials, cmatidx+1);
			}

			materialsFadeParams[materialIndex].materials[cmatidx] = material;
		}

		// Applies to the whole group. In computeFade it moves the fade-in endpoint to 0.55 and the
		// fade-out start to 0.45.
		materialsFadeParams[materialIndex].fadeParams.xfadeRange = 0.1f; // special

		return materialIndex;
	} // autoParametrizeSolidMaterial

	/// <summary>
	/// The lower cutout is the _Color alpha, or 0.25 when that property is missing. A group within
	/// 0.001 of it is joined, and its lower bound is then set to this value. Example: alpha 0.6
	/// joins a group at 0.6005 and moves it to 0.6.
	/// </summary>
	int autoParametrizeTransparentMaterial(Material material, int colorPropID)
	{
		var materialIndex = -1;

		var cnt = materialsFadeParams.Length;
		var cutoutLower = 0.25f;
		if(colorPropID >= 0)
		{
			var color = material.GetColor(colorPropID);
			cutoutLower = color.a;
		}

		for(int i = 0; i < cnt; i++)
		{
			var found = false;

			var ccutoutLower = materialsFadeParams[i].fadeParams.cutoutRange.x;
			if(Mathf.Abs(cutoutLower - ccutoutLower) <= 0.001f)
			{
				materialIndex = i;
				found = true;
			}

			if(found)
				break;
		}
		
		if(materialIndex < 0)
		{
			materialIndex = cnt;
			Array.Resize(ref materialsFadeParams, materialIndex+1);
			materialsFadeParams[materialIndex].materials = new Material[]{material};
			materialsFadeParams[materialIndex].fadeParams = FadeParams.Default; // special
		}
		else
		{
			var cmatidx = Array.IndexOf(materialsFadeParams[materialIndex].materials, material);
			if(cmatidx < 0)
			{
				cmatidx = materialsFadeParams[materialIndex].materials.Length;
				Array.Resize(ref materialsFadeParams[materialIndex].materials, cmatidx+1);
			}
			
			materialsFadeParams[materialIndex].materials[cmatidx] = material;
		}

		materialsFadeParams[materialIndex].fadeParams.cutoutRange.x = cutoutLower;

		return materialIndex;
	} // autoParametrizeTransparentMaterial


	/// <summary>
	/// Same grouping as the transparent case, except that the lower cutout comes from the _Cutoff
	/// float, with 0.25 when it is missing.
	/// </summary>
	int autoParametrizeCutoutMaterial(Material material, int cutoffrPropID)
	{
		var materialIndex = -1;
		
		var cnt = materialsFadeParams.Length;
		var cutoutLower = 0.25f;
		if(cutoffrPropID >= 0)
		{
			cutoutLower = material.GetFloat(cutoffrPropID);
		}
		
		for(int i = 0; i < cnt; i++)
		{
			var found = false;
			
			var ccutoutLower = materialsFadeParams[i].fadeParams.cutoutRange.x;
			if(Mathf.Abs(cutoutLower - ccutoutLower) <= 0.001f)
			{
				materialIndex = i;
				found = true;
			}
			
			if(found)
				break;
		}
		
		if(materialIndex < 0)
		{
			materialIndex = cnt;
			Array.Resize(ref materialsFadeParams, materialIndex+1);
			materialsFadeParams[materialIndex].materials = new Material[]{material};
			materialsFadeParams[materialIndex].fadeParams = FadeParams.Default; // special
		}
		else
		{
			var cmatidx = Array.IndexOf(materialsFadeParams[materialIndex].materials, material);
			if(cmatidx < 0)
			{
				cmatidx = materialsFadeParams[materialIndex].materials.Length;
				Array.Resize(ref materialsFadeParams[materialIndex].materials, cmatidx+1);
			}
			
			materialsFadeParams[materialIndex].materials[cmatidx] = material;
		}
		
		materialsFadeParams[materialIndex].fadeParams.cutoutRange.x = cutoutLower;
		
		return materialIndex;
	} // autoParametrizeCutoutMaterial

	/// <summary>
	/// Without a controller the default parameters are used, so the full 0–1 range applies.
	/// </summary>
	public static float ComputeFadeForMaterial(Material material, float fadePercent, bool fadeIn)
	{
		if(hasSharedController())
			return sharedController.computeFadeForMaterial(material, fadePercent, fadeIn);

		return computeFade(FadeParams.Default, fadePercent, fadeIn);
	}

	float computeFadeForMaterial(Material material, float fadePercent, bool fadeIn)
	{
		FadeParams fparams;
		getFadeParamsForMaterial(material, out fparams);
		
		return computeFade(fparams, fadePercent, fadeIn);
	}

	public static bool GetFadeParamsForMaterial(Material material, out FadeParams result)
	{
		if(hasSharedController())
			return sharedController.getFadeParamsForMaterial(material, out result);

		result = FadeParams.Default;
		return false;
	}

	/// <summary>
	/// The first group listing the material by instance ID supplies its parameters, and null
	/// entries are skipped. An unlisted material gets the defaults and false.
	/// </summary>
	bool getFadeParamsForMaterial(Material material, out FadeParams result)
	{
		if(material)  // never call on null - better disable fading altogether
		{
			var iid = material.GetInstanceID();
			for(int i = 0; i < materialsFadeParams.Length; i++)
			{
				foreach(var mat in materialsFadeParams[i].materials)
				{
					if(mat && mat.GetInstanceID() == iid)
					{
						result = materialsFadeParams[i].fadeParams;
						return true;
					}
				}
			}
		}

		result = FadeParams.Default;
		return false;
	}

	public static float ComputeFade(FadeParams fadeParams, float fadePercent, bool fadeIn)
	{
		return computeFade(fadeParams, fadePercent, fadeIn);
	}

	/// <summary>
	/// Example with defaults d=1, xfadeRange=0. Fading in at 0.25 gives 1-(0.25/0.5)=0.5. Fading
	/// out at 0.75 gives (0.75-0.5)/0.5=0.5. The result is clamped to the cutout range, within [0,1].
	/// </summary>
	static float computeFade(FadeParams fadeParams, float fadePercent, bool fadeIn)
	{
		var fade = fadePercent;

		// linear
		var fadeResult = 0f;
		var a = fadeParams.cutoutRange.x;
		// The cutout range bounds the whole curve, so a range of 0.25..1 keeps the result
		// within 0.25..1.
		var d = fadeParams.cutoutRange.y;

		// currently this smoothes around 0.5 in a radius of 'xfadeRange/2' on both sides
		// this means, the slewed out 50% activation at 0.5 could lead to 25% activation in the original LODGroup
		float b, cutUpper;

		// fade in or out?
		if(fadeIn)
		{
			b = 0f;
			cutUpper = 0.5f + fadeParams.xfadeRange / 2f;
			// Fade-in runs from d at 0 down to a at 0.5+xfadeRange/2. With xfadeRange=0.1 that
			// point is 0.55.
			fadeResult = a + (d - a) * (1f - ((fade - b)/(cutUpper - b)));
		}
		// fade out
		else
		{
			b = 0.5f - fadeParams.xfadeRange / 2f;
			cutUpper = 1f;
			// Fade-out runs from a at 0.5-xfadeRange/2 up to d at 1.
			fadeResult = a + (d - a) * ((fade - b)/(cutUpper - b));
		}

		// Ratios past the ends are clamped. Example: fade-in with a=0.25, d=1 and xfadeRange=0.1
		// at 0.275 gives 0.25+0.75*(1-0.5)=0.625. Past 0.55 the value drops below a and is held at
		// 0.25.
		return Mathf.Clamp01(Mathf.Clamp(fadeResult, a, d));
	}
}
