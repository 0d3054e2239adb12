/*
 * Measures the memory cost of loading a bundle from StreamingAssets: it snapshots memory, loads
 * every asset, releases the bundle, snapshots again and logs the difference. The background
 * loading priority is lowered for the load and restored before the second snapshot.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class StreamBundleLoadMemtest : MonoBehaviour {
	public string bundleToLoad = "MemtestBundle.unity3d";
	public Object[] LoadedAssets;

	void Start() {
		StartCoroutine(LoadAB());
	}
	
	IEnumerator LoadAB(ThreadPriority loadingPriority = ThreadPriority.Low) {
		
		using (var before = new FMemoryTools.GeneralMemorySnapshot()) {
			
			before.SnapshotMemory();
			Debug.Log("Before:\n" + before.ToString());
			
			ThreadPriority tp = Application.backgroundLoadingPriority;
			Application.backgroundLoadingPriority = loadingPriority;
			
			AssetBundle bundle = null;
			
			string loadurl = string.Format("file:///{0}/{1}", Application.streamingAssetsPath, bundleToLoad);
			
			Debug.Log("Load URL: " + loadurl);
			
			string testpath = string.Format("{0}/{1}", Application.streamingAssetsPath, bundleToLoad);
			
			// Only logs; the WWW request below runs whether or not the file is present.
			if (!File.Exists(testpath)) {
				Debug.LogError("File does not exist: " + testpath);
			} else {
				Debug.Log("File exists: " + testpath);
			}
			
			using (var www = new WWW(loadurl)) {
				
				www.threadPriority = loadingPriority;
				yield return www;
				
				if (!string.IsNullOrEmpty(www.error)) {
					Debug.LogError(www.error);
				}
				if (!www.isDone) {
					Debug.LogError("Not done. " + www.progress + " " + www.bytesDownloaded);
				} else {
					bundle = www.assetBundle;
				}
			}
			bool bundleLoaded = (bundle != null);
			
			if (bundleLoaded) {
				// LoadedAssets keeps references to the assets, and Unload(false) frees only the
				// bundle itself, so the after snapshot still counts the loaded objects.
				LoadedAssets = bundle.LoadAll();
				bundle.Unload(false);
			} else {
				Debug.LogError("Bundle not loaded.");
			}
			
			Application.backgroundLoadingPriority = tp;
			
			using (var after = new FMemoryTools.GeneralMemorySnapshot()) {
				
				after.SnapshotMemory();
				Debug.Log("After: " + after.ToString());
				
				// The difference is its own snapshot and is disposed too.
				var diff = after - before;
				using (diff) {
					Debug.Log("Diff: " + diff.ToString());
				}
			}
		}
	}
}
