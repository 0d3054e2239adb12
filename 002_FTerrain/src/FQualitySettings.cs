using UnityEngine;

/// <summary>
/// A set of custom quality values (FDeviceInfo.customQualitySettingsInfo) that is layered onto the
/// active Unity quality level.
/// </summary>
public class FQualitySettings : MonoBehaviour {
	public int antiAliasing = 0;
	public float shadowDistance = 150f;
	public int vSyncCount = 1;
	public float lodBias = 1f;
	public int masterTextureLimit = 0;

	public void ApplyToUnityQualitySettings() {
		QualitySettings.antiAliasing = antiAliasing;
		QualitySettings.shadowDistance = shadowDistance;
		QualitySettings.vSyncCount = vSyncCount;
		QualitySettings.lodBias = lodBias;
		QualitySettings.masterTextureLimit = masterTextureLimit;
	}
}
