/*
 * Applies a per-device setup: it copies the platform choice and each device option into static
 * fields on MainController, then sets Unity's quality level, screen resolution and shader LOD.
 * Awake records the native resolution and the GameDB platform, and publishes the component as the
 * static instance. OnDestroy clears that instance only if it still points at this object. The
 * native resolution that ConfigureForDevice logs is the one captured in Awake.
 */
using UnityEngine;

public class FDeviceSetup : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so the last FDeviceSetup to wake is the one held here.
	/// </summary>
	public static FDeviceSetup instance;

	public FDeviceInfo actualDevice;

	public int editorDevice = 0;
	
	public RuntimePlatform wantedPlatform;
	public FGameDB.Platform wantedGameDBPlatform;
	
	public bool hasQualitySettingsPanelEnable = false;
	public bool hasInAppPurchases = false;

	bool offlineSave = true;
	bool userRelativeSave = false;
	
	/// <summary>
	/// Captured once in Awake from Screen.currentResolution and used only in the configuration log.
	/// </summary>
	protected Resolution screenNativeResolution;



	public virtual void Awake(){
		screenNativeResolution = Screen.currentResolution;
		FGameDB.GamePlatform = wantedGameDBPlatform;

		instance = this;
	}



	protected virtual  void OnDestroy(){
		// Comparing first keeps a newer instance from being cleared when an older one is
		// destroyed.
		if( instance == this )
			instance = null;
	}



    public virtual void ConfigureForDevice( FDeviceInfo deviceInfo ) {
		Debug.Log( "FDeviceSetup: " +
			"<b>ConfigureDevice</b>:\n" +
			"<b>Name</b>: " + deviceInfo.name + "\n" +
			"<b>Unity Quality ID</b>: " + deviceInfo.unityQualityId + "\n" +
			"<b>Device ID</b>: " + deviceInfo.deviceId + "\n" +
			"<b>Has Custom Quality Settings</b>: " + deviceInfo.hasCustomQualitySettings + "\n" +
			"<b>Wanted GameDB Platform</b>: " + wantedGameDBPlatform + "\n" +
			"<b>Wanted Platform</b>: " + wantedPlatform + "\n" +
			"<b>Screen Native Resolution</b>: w: " + screenNativeResolution.width + ", h: " + screenNativeResolution.height);

		// The first three values come from this component's own fields, the rest from the device
		// info.
		MainController.actualPlatform = wantedPlatform;
		MainController.hasQualitySettingsPanelEnable = hasQualitySettingsPanelEnable;
		MainController.hasInAppPurchases = hasInAppPurchases;
		
		actualDevice = deviceInfo;
		MainController.actualDeviceId = deviceInfo.deviceId;
		MainController.actualDeviceInfo = deviceInfo;
		MainController.hasAccellerometer = deviceInfo.hasAccelereromter;
        MainController.canMapInput = deviceInfo.canMapInput;
		MainController.deviceAspectRatioId = deviceInfo.aspectRatioId;
        MainController.qualitySettingId = deviceInfo.qualitySettingId;
        MainController.guiScale = deviceInfo.guiScale;
		MainController.postEffects = deviceInfo.postEffects;
		MainController.mainCameraViewDistance = deviceInfo.mainCameraViewDistance;
		MainController.layerCullInfos = deviceInfo.layerViewDistances;
		MainController.useFog = deviceInfo.useFog;

		bool forceDefaultQualitySetting_bool = false;
		
		// Quality Settings
		if (deviceInfo.hasCustomQualitySettings){
			// Custom settings are applied on top of the last quality level in the project's list;
			// with three levels, names.Length is 3 and the id is 2.
			int qualitySettingsId = QualitySettings.names.Length-1;
			// With no levels defined the id is -1, and this flag makes the default branch below
			// run as well.
			if( qualitySettingsId < 0 ) forceDefaultQualitySetting_bool = true;
			
			MainController.unityQualityId = qualitySettingsId;
			Debug.Log("<b> ::: FDeviceSetup ::: SetQualityLevel: " + qualitySettingsId + " </b>");
			QualitySettings.SetQualityLevel( qualitySettingsId );
    
        	// Runs after SetQualityLevel, so these custom values replace the ones the selected
        	// level brought in.
        	deviceInfo.customQualitySettingsInfo.ApplyToUnityQualitySettings();
		}
		
		if( deviceInfo.hasCustomQualitySettings == false || forceDefaultQualitySetting_bool ){
			// A unityQualityId of -1 keeps whatever level is current and only records it in
			// MainController.
			if( deviceInfo.unityQualityId != -1) {
				MainController.unityQualityId = deviceInfo.unityQualityId;
				Debug.Log("<b> ::: FDeviceSetup ::: SetQualityLevel: " + MainController.unityQualityId + " </b>");
				QualitySettings.SetQualityLevel( MainController.unityQualityId );
			} else {
				MainController.unityQualityId = QualitySettings.GetQualityLevel();
			}
		}

		if( deviceInfo.changeResolution ) {
			Vector2 recentResolution = new Vector2( Screen.width, Screen.height );
			bool resolutionIsSupported = true;

			if( resolutionIsSupported ) {
				// A zero vector leaves the resolution unchanged even when changeResolution is set.
				if( deviceInfo.wantedResolution != Vector2.zero ) {
					Screen.SetResolution((int)deviceInfo.wantedResolution.x, (int)deviceInfo.wantedResolution.y, deviceInfo.fullScreen);
					Debug.Log( "<b> ::: FDeviceSetup ::: Changing Resolution from '"+recentResolution.x+" x "+recentResolution.y+"' to '" + deviceInfo.wantedResolution.x + " x " + deviceInfo.wantedResolution.y + "'</b>" );
				}
			} else {
				Debug.Log( "<b> ::: FDeviceSetup ::: WantedResolution '" + deviceInfo.wantedResolution.x + " x " + deviceInfo.wantedResolution.y + "' is not supported by current screen. </b>" );
				
				int minWidthDifference = int.MaxValue;
				int index = Screen.resolutions.Length-1;
				for( int i = 0; i < Screen.resolutions.Length; i++ ) {
					int thisWidthDifference = (int)Mathf.Abs( Screen.resolutions[i].width - deviceInfo.wantedResolution.x );
					
					if( thisWidthDifference < minWidthDifference ) {
						minWidthDifference = thisWidthDifference;
						index = i;
					}
				}
				Screen.SetResolution( Screen.resolutions[index].width, Screen.resolutions[index].height, deviceInfo.fullScreen );
				Debug.Log( "<b> ::: FDeviceSetup ::: Changing Resolution from '"+recentResolution.x+" x "+recentResolution.y+"' to nearest '" + Screen.resolutions[index].width + " x " + Screen.resolutions[index].height + "'</b>" );
			}
			
		}

		// Zero or negative values leave the global maximum shader LOD as it was.
		if( deviceInfo.shaderLodLevel > 0 ) {
			Shader.globalMaximumLOD = deviceInfo.shaderLodLevel;
		}
	}
}
