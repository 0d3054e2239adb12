using UnityEngine;

/// <summary>
/// Platform filter set in the inspector: Check is true for the listed runtime platforms only.
/// </summary>
[System.Serializable]
public class FRuntimePlatformHandler {
	public RuntimePlatform[] platforms;

	public bool Check(RuntimePlatform plt) {
		return platforms != null && System.Array.IndexOf(platforms, plt) >= 0;
	}
}
