/*
 * Serialized list of asset references with a bounds-checked read indexer and an add that
 * deduplicates.
 */
using UnityEngine;

public class SceneAssetsList : MonoBehaviour {
	public Object[] sharedAssets;
	
	public Object this[int index] {
		get {
			if (sharedAssets != null && index >= 0 && index < sharedAssets.Length) {
				return sharedAssets[index];
			}
			return null;
		}
		set {
			if (sharedAssets != null) {
				sharedAssets[index] = value;
			}
		}
	}
	
	public int AddSharedAsset(Object asset) {
		if (!asset) {
			return -1;
		}
		
		if (sharedAssets == null) {
			sharedAssets = new Object[0];
		}
		
		// Example: with [A, null, B], adding B returns 2, adding C fills slot 1, and only a full
		// array grows by one.
		int index = System.Array.IndexOf(sharedAssets, asset);
		
		if (index < 0) {
			index = System.Array.IndexOf(sharedAssets, null);
			if (index < 0) {
				System.Array.Resize(ref sharedAssets, sharedAssets.Length + 1);
				index = sharedAssets.Length - 1;
			}
			
			sharedAssets[index] = asset;
		}
		
		return index;
	}
}
