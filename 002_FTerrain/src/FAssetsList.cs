/*
 * Holds an inspector-assigned array of Unity object references, with no logic.
 */
using UnityEngine;

public class FAssetsList : MonoBehaviour {
	public Object[] sharedAssets;
}
