/*
 * Loads one shared asset bundle for the active streamed scene config and keeps it until the
 * component is destroyed. LoadAsync downloads the bundle from the URL built by
 * StreamedSceneConfig.activeConfig. It then gives each material in the bundle the shader listed
 * for its name in materialShaderAssociations, and can warm up those listed shaders. Only after
 * that is dependenciesBundle set, so isLoaded turns true once shaders are assigned. OnDestroy
 * stops the coroutine and unloads. A static singleton, found by search or claimed in OnEnable,
 * exposes the reassignment methods.
 */
using UnityEngine;
using System.Collections;

public class FSharedAssetsLoader : MonoBehaviour {
	public const string SceneDependenciesPostfix = "__SharedAssets";
	public string m_bundlePath = "__SharedAssets";
	public bool m_isLoading = false;
	public bool m_isUnloading = false;
	public bool isLoaded { get { return dependenciesBundle != null; } }
	public bool warmUpAllShaders = true;
	
	private static FSharedAssetsLoader m_singleton = null;
	public static FSharedAssetsLoader singleton {
		get {
			if (m_singleton == null) {
				// Lazy lookup when no instance has registered in OnEnable; stays null if none
				// exists in the scene.
				m_singleton = FindObjectOfType(typeof(FSharedAssetsLoader)) as FSharedAssetsLoader;
			}
			return m_singleton;
		}
	}
	
	public AssetBundle dependenciesBundle = null;
	private WWW www = null;
	private Mesh triangle = null;
	
	[System.Serializable]
	public class MaterialShaderAssociation {
		public string materialName;
		public Shader wantedShader;
	}
	
	public MaterialShaderAssociation[] materialShaderAssociations;
	
	protected void OnEnable() {
		if (m_singleton == null) {
			m_singleton = this;
		}
	}
	
	protected void OnDisable() {
		// Only the registered instance clears the slot, so disabling a second loader keeps the
		// first one reachable.
		if (m_singleton == this) {
			m_singleton = null;
		}
	}
	
	protected void OnDestroy() {
		StopAllCoroutines();
		UnloadNow();
	}
	
	public IEnumerator LoadAsync() {
		if (dependenciesBundle) {
			Debug.LogError("Already loaded", gameObject);
			yield break;
		}
		
		if (m_isLoading) {
			Debug.LogError("Already loading", gameObject);
			yield break;
		}
		m_isLoading = true;
		
		yield return null;
		
		dependenciesBundle = null;
		AssetBundle tmpBundle = null;
		
		if (www != null) {
			Debug.LogError("Shared Assets Loader: www != null, this should not happen.");
			www.Dispose();
		}
		
		// The WWW is disposed when the using block ends; tmpBundle keeps the bundle, and www is
		// nulled afterwards so UnloadNow does not dispose it a second time.
		using (www = new WWW(StreamedSceneConfig.activeConfig.BundleURL(m_bundlePath))) {
			www.threadPriority = ThreadPriority.Low;
			yield return www;
			
			if (www != null) {
				if (www.error == null && www.isDone) {
					tmpBundle = www.assetBundle;
				} else if (Debug.isDebugBuild) {
					Debug.LogError(string.Format("Streaming: BUNDLE COULD NOT BE LOADED! URL: {0} isDone: {1}, wwwError: {2}", www.url, www.isDone, www.error));
				}
			}
		}
		
		if (tmpBundle) {
			AssignMaterialShaders(tmpBundle);
			if (warmUpAllShaders) {
				WarmupAllLocalShadersOnly(tmpBundle);
			}
		}
		
		// Set only after shaders are assigned; on failure this stays null and m_isLoading is
		// reset, so a later LoadAsync may retry.
		dependenciesBundle = tmpBundle;
		www = null;
		
		m_isLoading = false;
	}
	
	private void AssignMaterialShaders(AssetBundle self) {
		var mats = self.LoadAll(typeof(Material));
		
		if (mats != null && mats.Length > 0) {
			for (int i = 0; i < mats.Length; i++) {
				Material mat = (Material)mats[i];
				if (mat) {
					reassignMaterialShader(mat);
					FFadeShaderController.NotifyMaterialLoaded(mat);
				}
			}
		}
	}
	
	private void WarmupAllLocalShadersOnly(AssetBundle self) {
		var shadersToWarmUp = new System.Collections.Generic.List<Shader>();
		
		// Duplicates are dropped: two materials mapped to the same shader warm it up once.
		for (int i = 0; i < materialShaderAssociations.Length; i++) {
			if (materialShaderAssociations[i] != null && materialShaderAssociations[i].wantedShader != null) {
				if (!shadersToWarmUp.Contains(materialShaderAssociations[i].wantedShader))
					shadersToWarmUp.Add(materialShaderAssociations[i].wantedShader);
			}
		}
		
		WarmupAllShaders(self, shadersToWarmUp.ToArray());
	}
	
	private void WarmupAllShaders(AssetBundle self, Object[] shaders = null) {
		Debug.Log("FWarmupAllShaders");
		// A null list means every shader in the bundle; the local-only path always passes an
		// array, even an empty one.
		if (shaders == null)
			shaders = self.LoadAll(typeof(Shader));
		
		FShaderUtils.WarmupShaders(shaders, gameObject);
	}
	
	private void UnloadNow() {
		// Returns listed shaders to HideFlags.None, undoing the HideAndDontSave set while
		// materials were assigned.
		CleanupShaders();
		
		if (www != null) {
			WWW tmpWWW = www;
			www = null;
			tmpWWW.Dispose();
			tmpWWW = null;
		}
		
		ResourcesStreamer.UnloadBundleCustom(ref dependenciesBundle, true);
		dependenciesBundle = null;
		m_isUnloading = false;
		m_isLoading = false;
	}
	
	private void CleanupShaders() {
		if (materialShaderAssociations != null) {
			MaterialShaderAssociation wantedMaterial;
			Shader wantedShader;
			
			for (int i = 0; i < materialShaderAssociations.Length; i++) {
				wantedMaterial = materialShaderAssociations[i];
				if (wantedMaterial != null) {
					wantedShader = wantedMaterial.wantedShader;
					if (wantedShader != null) {
						wantedShader.hideFlags = HideFlags.None;
					}
				}
			}
		}
	}
	
	public static void ReassignShadersToMaterials() {
		if (singleton) {
			m_singleton.reassignShadersToMaterials();
		}
	}
	
	private void reassignShadersToMaterials() {
		if (dependenciesBundle) {
			AssignMaterialShaders(dependenciesBundle);
		}
	}
	
	public static void ReassignMaterialShader(Material mat) {
		if (singleton) {
			m_singleton.reassignMaterialShader(mat);
		}
	}
	
	/// <summary>
	/// Every material whose name has an entry in the associations gets that shader, found by exact name.
	/// </summary>
	private void reassignMaterialShader(Material mat) {
		Shader ws = GetShaderForMaterial(mat.name);
		// The material is marked HideAndDontSave even when no shader matches, keeping it out of
		// scene saving and unused-asset unloading.
		mat.hideFlags = HideFlags.HideAndDontSave;
		if (ws == null) {
			return;
		}
		ws.hideFlags = HideFlags.HideAndDontSave;
		
		mat.shader = ws;
	}
	
	private Shader GetShaderForMaterial(string mName) {
		if (materialShaderAssociations != null) {
			for (int i = 0; i < materialShaderAssociations.Length; i++) {
				// Exact, case-sensitive name match; the first matching entry wins, and an unlisted
				// name returns null.
				if (materialShaderAssociations[i].materialName == mName) {
					return materialShaderAssociations[i].wantedShader;
				}
			}
		}
		return null;
	}
}
