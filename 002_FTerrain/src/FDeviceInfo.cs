using UnityEngine;

/// <summary>
/// Quality profile of one device: FDeviceSetup.ConfigureForDevice applies it and copies its values
/// into MainController, where the rest of the game reads them.
/// </summary>
[System.Serializable]
public class FDeviceInfo {
	public string name;
	public int deviceId;
	public bool unsupportedDevice;

	// Screen
	public bool changeResolution;
	public Vector2 wantedResolution;
	public bool fullScreen;
	public int aspectRatioId;
	public float guiScale = 1;

	// Quality: -1 keeps the active Unity level; custom settings are layered onto the last level.
	public int unityQualityId = -1;
	public int qualitySettingId;
	public bool hasCustomQualitySettings;
	public FQualitySettings customQualitySettingsInfo;
	public int shaderLodLevel;
	public string[] postEffects;
	public bool useFog;

	// View distances
	public float mainCameraViewDistance = 3000;
	public FLayerCullingInfo[] layerViewDistances;
	public bool handleBackgroundCamera;
	public float backgroundCameraViewDistance = 15000;

	// Input
	public bool hasTouchInput;
	public bool hasAccelereromter;
	public bool canMapInput = true;

	/// <summary>
	/// Copies the profile into MainController as FDeviceSetup.ConfigureForDevice does, but leaves the
	/// platform, the Unity quality level and the resolution alone (SceneControllerGame's editor
	/// device preview sets the platform itself).
	/// </summary>
	public void ConfigureForDevice() {
		MainController.actualDeviceId = deviceId;
		MainController.actualDeviceInfo = this;
		MainController.hasAccellerometer = hasAccelereromter;
		MainController.canMapInput = canMapInput;
		MainController.deviceAspectRatioId = aspectRatioId;
		MainController.qualitySettingId = qualitySettingId;
		MainController.guiScale = guiScale;
		MainController.postEffects = postEffects;
		MainController.mainCameraViewDistance = mainCameraViewDistance;
		MainController.layerCullInfos = layerViewDistances;
		MainController.useFog = useFog;
	}
}
