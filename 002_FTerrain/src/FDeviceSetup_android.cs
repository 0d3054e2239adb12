using UnityEngine;

/// <summary>
/// Mobile device setup: the user picks one of the device profiles (quality preset), a GUI layout
/// (aspect ratio id) and a resolution multiplier of the native screen; the choices are saved and
/// the profile is applied on the next Awake (the quality panel reloads the scene).
/// </summary>
public class FDeviceSetup_android : FDeviceSetup {
	const string kDeviceKey = "FDS_and_device";
	const string kGUISettingKey = "FDS_and_gui";
	const string kResolutionMultiplierKey = "FDS_and_resMult";

	public FDeviceInfo[] devices;
	public float[] resolutionMultipliers = new float[] { 1f, 0.75f, 0.5f };
	public int currentResolutionMultiplierId;
	int currentDeviceId;

	/// <summary>
	/// Configures the saved profile, or editorDevice when none was saved, then applies the saved
	/// GUI layout and resolution multiplier.
	/// </summary>
	public override void Awake() {
		base.Awake();

		if (devices.Length == 0) {
			Debug.LogError("FDeviceSetup_android: no device profiles");
			return;
		}

		currentDeviceId = Mathf.Clamp(PlayerPrefs.GetInt(kDeviceKey, editorDevice), 0, devices.Length - 1);
		FDeviceInfo device = devices[currentDeviceId];
		if (PlayerPrefs.HasKey(kGUISettingKey))
			device.aspectRatioId = PlayerPrefs.GetInt(kGUISettingKey);

		ConfigureForDevice(device);
		SetCustomResolutionMultiplier(PlayerPrefs.GetInt(kResolutionMultiplierKey, currentResolutionMultiplierId));
	}

	/// <summary>
	/// Saves the chosen profile; true when it differs from the active one, so the scene must be
	/// reloaded to apply it.
	/// </summary>
	public bool SetWantedDevice(int id) {
		if (id < 0 || id >= devices.Length || id == currentDeviceId)
			return false;

		PlayerPrefs.SetInt(kDeviceKey, id);
		PlayerPrefs.Save();
		currentDeviceId = id;
		ConfigureForDevice(devices[id]);
		return true;
	}

	/// <summary>
	/// Saves the GUI layout; true when it changed, so the scene must be reloaded to apply it.
	/// </summary>
	public bool SetWantedGUISetting(int id) {
		if (id < 0 || id == actualDevice.aspectRatioId)
			return false;

		PlayerPrefs.SetInt(kGUISettingKey, id);
		PlayerPrefs.Save();
		actualDevice.aspectRatioId = id;
		MainController.deviceAspectRatioId = id;
		return true;
	}

	/// <summary>
	/// Renders at a fraction of the native screen size and saves the choice.
	/// </summary>
	public void SetCustomResolutionMultiplier(int id) {
		if (id < 0 || id >= resolutionMultipliers.Length)
			return;

		currentResolutionMultiplierId = id;
		PlayerPrefs.SetInt(kResolutionMultiplierKey, id);
		float multiplier = resolutionMultipliers[id];
		Screen.SetResolution((int)(screenNativeResolution.width * multiplier), (int)(screenNativeResolution.height * multiplier), true);
	}
}
