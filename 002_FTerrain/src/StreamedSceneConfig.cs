/*
 * Supplies the paths used to find streamed scene bundles. Each enabled component makes its Config
 * the static active one, with the last enabled winning, and records itself in allConfigs.
 * Disabling it clears the active config only if that config is still its own; activeConfig then
 * falls back to a shared default built for scene Global. ExecuteInEditMode makes this registration
 * also run in the editor.
 */
using UnityEngine;
using System.IO;

[ExecuteInEditMode]
public class StreamedSceneConfig : MonoBehaviour {
	[System.Serializable]
	public class Config {
		public string sceneName;
		public string basePath;
		public string streamingPath;
		
		public string projectRelativeAssetsOutput { get { return "Assets/" + basePath; } }
		
		private static Config s_default = null;
		
		private static string m_CachedStreamingAssetsPath = null;
		
		public void SetSceneName(string scenename) {
			sceneName = scenename;
			if (string.IsNullOrEmpty(basePath)) {
				basePath = "StreamedScenesAssets/" + sceneName;
			} else {
				// Replaces only the last segment: basePath Foo/Old with scene Global becomes
				// Foo/Global, while an empty one becomes StreamedScenesAssets/Global.
				basePath = Path.GetDirectoryName(basePath) + "/" + sceneName;
			}
			if (string.IsNullOrEmpty(streamingPath)) {
				streamingPath = "Scenarios/" + sceneName;
			} else {
				streamingPath = Path.GetDirectoryName(streamingPath) + "/" + sceneName;
			}
		}
		
		public void RefreshPaths() {
			SetSceneName(sceneName);
		}
		
		private static string GetCurrentStreamingAssetsPath() {
			if (m_CachedStreamingAssetsPath == null) {
				// Cached once per run; later changes to the streamer's path are not picked up.
				m_CachedStreamingAssetsPath = ResourcesStreamer.StreamingAssetsPath;
			}
			return m_CachedStreamingAssetsPath;
		}
		
		public string BundleURL(string bundleFileName) {
			string p = BundlePath(bundleFileName);
			if (p.IndexOf(':') < 0) {
				p = "file:///" + p;
			}
			return p;
		}
		
		public string BundlePath(string bundleFileName) {
			// Example: streamingPath Scenarios/Global and name X give the streaming assets path
			// followed by /Scenarios/Global/X.unity3d.
			return  string.Format("{0}/{1}/{2}{3}", GetCurrentStreamingAssetsPath(), streamingPath, bundleFileName, ".unity3d");
		}
		
		public static Config Default {
			get {
				if (s_default == null) {
					s_default = CreateDefault();
				}
				return s_default;
			}
		}
		
		public static Config CreateDefault() {
			Config c = new Config();
			c.SetSceneName("Global");
			return c;
		}
	}
	
	public Config config;
	
	private static Config m_activeConfig = null;
	public static Config activeConfig {
		get {
			if (m_activeConfig == null) {
				m_activeConfig = Config.Default;
			}
			return m_activeConfig;
		}
	}
	
	private static StreamedSceneConfig[] allConfigs = new StreamedSceneConfig[0];
	
	private static int addConfig(StreamedSceneConfig conf) {
		int idx = System.Array.IndexOf(allConfigs, conf);
		if (idx < 0) {
			// Freed slots, nulled by removeConfigAtIndex, are reused before the array grows.
			idx = System.Array.IndexOf(allConfigs, null);
			if (idx < 0) {
				idx = allConfigs.Length;
				System.Array.Resize(ref allConfigs, idx+1);
			}
			allConfigs[idx] = conf;
		}
		return idx;
	}
	
	private static StreamedSceneConfig removeConfig(StreamedSceneConfig conf) {
		return removeConfigAtIndex(System.Array.IndexOf(allConfigs, conf));
	}
	
	private static StreamedSceneConfig removeConfigAtIndex(int index) {
		StreamedSceneConfig old = null;
		// A component not in the list has index -1 and yields null with no change.
		if (index >= 0) {
			old = allConfigs[index];
			allConfigs[index] = null;
		}
		return old;
	}
	
	protected void OnEnable() {
		SetActiveConfig();
	}

	internal void SetActiveConfig() {
		if (config != null) {
			Debug.Log(string.Format("Active Streamed Scene Config: {0}", this), gameObject);	
			m_activeConfig = config;
			addConfig(this);
		}
	}
	
	protected void OnDisable() {
		removeConfig(this);
		
		if (m_activeConfig == config) {
			m_activeConfig = null;
		}
	}
}
