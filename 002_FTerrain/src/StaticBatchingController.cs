/*
 * Static counter that runs Unity static batching once the main area and all its neighbours finish
 * preloading.
 */
using UnityEngine;

public class StaticBatchingController : MonoBehaviour {
	private static int preloadedAreas = 0;
	private static int sessionAreaCount;
	private static GameObject[] batch;
	private static GameObject batchRoot;
	
	public static void StartBatchingSession(StreamingArea mainArea, GameObject[] mainBatch) {
		preloadedAreas = 0;
		sessionAreaCount = 1 + mainArea.neighbourDepthList.Count;
		batch = mainBatch;
		batchRoot = mainArea.staticBatchRoot;
	}
	
	public static void AreaFinishedPreloading(StreamingArea anArea) {
		preloadedAreas++;
		// Example: three neighbours give a count of four, so the fourth call combines; later calls
		// never match again until the next session resets the count.
		if (preloadedAreas == sessionAreaCount) {
			StaticBatchingUtility.Combine(batch, batchRoot);
			batch = null;
			batchRoot = null;
		}
	}
	
	private void OnDestroy() {
		if (batch != null) {
			for (int i = 0; i < batch.Length; i++) {
				batch[i] = null;
			}
		}
		
		batch = null;
		batchRoot = null;
	}
}
