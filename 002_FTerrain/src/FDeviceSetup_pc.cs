using UnityEngine;

/// <summary>
/// Desktop device setup: the profile is actualDevice (set in the inspector), on top of which the
/// user's choices from the video settings panel are applied and saved: a Unity quality level from
/// allowedUserSelectableQuality, custom quality values for the customQualityId level, and the
/// window resolution and full screen mode.
/// </summary>
public class FDeviceSetup_pc : FDeviceSetup {
	const string kQualityKey = "FDS_pc_quality";
	const string kAaKey = "FDS_pc_aa";
	const string kShadowDistKey = "FDS_pc_shadowDist";
	const string kVSyncKey = "FDS_pc_vSync";
	const string kLodBiasKey = "FDS_pc_lodBias";
	const string kMaximumLODLevelKey = "FDS_pc_maxLod";
	const string kMasterTextureLimitKey = "FDS_pc_texLimit";
	const string kResolutionWidthKey = "FDS_pc_resW";
	const string kResolutionHeightKey = "FDS_pc_resH";
	const string kFullScreenKey = "FDS_pc_fullScreen";

	/// <summary>
	/// Unity quality levels the user may pick; empty means all of them.
	/// </summary>
	public int[] allowedUserSelectableQuality;
	/// <summary>
	/// The level that takes the custom values; negative means the last level.
	/// </summary>
	public int customQualityId = -1;
	public int wantedQualityId;

	public int customQualityAa;
	public float customShadowDist;
	public int customVSyncCount;
	public float customLodBias;
	public int customMaximumLODLevel;
	public int customMasterTextureLimit;

	public bool customFullScreen;
	int customResolutionWidth;
	int customResolutionHeight;

	/// <summary>
	/// Loads the saved choices into the profile and configures the device with it. Values never saved
	/// come from the profile and the active Unity settings.
	/// </summary>
	public override void Awake() {
		base.Awake();

		if (customQualityId < 0)
			customQualityId = QualitySettings.names.Length - 1;
		if (allowedUserSelectableQuality == null || allowedUserSelectableQuality.Length == 0) {
			allowedUserSelectableQuality = new int[QualitySettings.names.Length];
			for (int i = 0; i < allowedUserSelectableQuality.Length; i++)
				allowedUserSelectableQuality[i] = i;
		}

		if (PlayerPrefs.HasKey(kQualityKey))
			actualDevice.unityQualityId = PlayerPrefs.GetInt(kQualityKey);
		if (PlayerPrefs.HasKey(kResolutionWidthKey)) {
			customResolutionWidth = PlayerPrefs.GetInt(kResolutionWidthKey);
			customResolutionHeight = PlayerPrefs.GetInt(kResolutionHeightKey);
			actualDevice.changeResolution = true;
			actualDevice.wantedResolution = new Vector2(customResolutionWidth, customResolutionHeight);
		}
		customFullScreen = PlayerPrefs.GetInt(kFullScreenKey, actualDevice.fullScreen ? 1 : 0) > 0;
		actualDevice.fullScreen = customFullScreen;

		ConfigureForDevice(actualDevice);
		wantedQualityId = MainController.unityQualityId;

		customQualityAa = PlayerPrefs.GetInt(kAaKey, QualitySettings.antiAliasing);
		customShadowDist = PlayerPrefs.GetFloat(kShadowDistKey, QualitySettings.shadowDistance);
		customVSyncCount = PlayerPrefs.GetInt(kVSyncKey, QualitySettings.vSyncCount);
		customLodBias = PlayerPrefs.GetFloat(kLodBiasKey, QualitySettings.lodBias);
		customMaximumLODLevel = PlayerPrefs.GetInt(kMaximumLODLevelKey, QualitySettings.maximumLODLevel);
		customMasterTextureLimit = PlayerPrefs.GetInt(kMasterTextureLimitKey, QualitySettings.masterTextureLimit);

		if (wantedQualityId == customQualityId)
			SetCustomQualitySettings();
	}

	/// <summary>
	/// Switches to the Unity quality level at once (with the custom values on the custom level) and
	/// saves the choice.
	/// </summary>
	public void SetQualityCustom(int qualityId) {
		wantedQualityId = qualityId;
		actualDevice.unityQualityId = qualityId;
		MainController.unityQualityId = qualityId;
		QualitySettings.SetQualityLevel(qualityId);
		PlayerPrefs.SetInt(kQualityKey, qualityId);

		if (qualityId == customQualityId)
			SetCustomQualitySettings();
	}

	/// <summary>
	/// Applies the custom values to the active Unity quality level.
	/// </summary>
	public void SetCustomQualitySettings() {
		QualitySettings.antiAliasing = customQualityAa;
		QualitySettings.shadowDistance = customShadowDist;
		QualitySettings.vSyncCount = customVSyncCount;
		QualitySettings.lodBias = customLodBias;
		QualitySettings.maximumLODLevel = customMaximumLODLevel;
		QualitySettings.masterTextureLimit = customMasterTextureLimit;
	}

	public void SaveCustomQualitySettings() {
		PlayerPrefs.SetInt(kAaKey, customQualityAa);
		PlayerPrefs.SetFloat(kShadowDistKey, customShadowDist);
		PlayerPrefs.SetInt(kVSyncKey, customVSyncCount);
		PlayerPrefs.SetFloat(kLodBiasKey, customLodBias);
		PlayerPrefs.SetInt(kMaximumLODLevelKey, customMaximumLODLevel);
		PlayerPrefs.SetInt(kMasterTextureLimitKey, customMasterTextureLimit);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Records and saves the wanted window size; ApplyCustomResolution applies it.
	/// </summary>
	public void SetCustomResolution(int width, int height) {
		customResolutionWidth = width;
		customResolutionHeight = height;
		actualDevice.wantedResolution = new Vector2(width, height);
		PlayerPrefs.SetInt(kResolutionWidthKey, width);
		PlayerPrefs.SetInt(kResolutionHeightKey, height);
		PlayerPrefs.Save();
	}

	public void SetCustomFullScreen(bool fullScreen) {
		customFullScreen = fullScreen;
		PlayerPrefs.SetInt(kFullScreenKey, fullScreen ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Sets the screen to the custom size and full screen mode; without a custom size the current
	/// size is kept.
	/// </summary>
	public void ApplyCustomResolution() {
		int width = customResolutionWidth > 0 ? customResolutionWidth : Screen.width;
		int height = customResolutionHeight > 0 ? customResolutionHeight : Screen.height;
		Screen.SetResolution(width, height, customFullScreen);
		actualDevice.fullScreen = customFullScreen;
	}
}
