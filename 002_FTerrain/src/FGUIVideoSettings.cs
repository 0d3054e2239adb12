/*
 * Drives a video settings panel for screen resolution, full screen, a quality level, per-value
 * custom quality settings and a scenario detail step. In the normal deferred mode, each control
 * writes into a cached_* field and raises the pending flag, which enables Apply and Revert.
 * ApplyChanges later pushes the caches to the PC device setup, Unity's QualitySettings and
 * MainController. ShowPanel must run first: it takes deviceInfoPc, reloads the caches from live
 * state, rebuilds every control under the initializing guard and starts a coroutine that polls the
 * window size. Hiding with pending edits goes through an accept window, and some edits end in an
 * application quit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The control and dfPanel fields set in Start, and the base ShowPanel and HidePanel, come from
/// FGUIGeneralSubPanel.
/// </summary>
public class FGUIVideoSettings : FGUIGeneralSubPanel {
	/// <summary>
	/// Pairs a quality dropdown entry's display name with its QualitySettings level id.
	/// InitializeQualityDropdown adds one per allowed level in dropdown order, so dropdown index i
	/// maps to list entry i.
	/// </summary>
	public class CQualitySettingAssoc {
		public int qualityId = 0;
		public string qualityName = string.Empty;
		public CQualitySettingAssoc(string nm, int ql) {
			qualityName = nm;
			qualityId = ql;
		}
	}
	
	/// <summary>
	/// Signature of the callback that ChangesApplied runs once an apply has finished.
	/// </summary>
	public delegate void ChangesAppliedDelegate();
	
	
	private const bool applyExpensiveChanges = true;											// Set this to true if you want to refresh the screen after setting new resolution etc.
	private const int preferredRefreshRate = 0;													// Set this to your desired refresh rate if you have a CRT display, otherwise leave it at 0 to make Unity autodetect the rate.

	/// <summary>
	/// Awake copies these bounds to the sliders: shadow distance 0 to 4000, LOD bias 0.3 to 3 in
	/// steps of 0.05, and maximum LOD level 0 to 7, whose float value is later cast to int.
	/// </summary>
	private const float MIN_SHADOW_DISTANCE_VALUE = 0f;     
    private const float MAX_SHADOW_DISTANCE_VALUE = 4000f;
    private const float MIN_LOD_BIAS_VALUE = 0.3f;
    private const float MAX_LOD_BIAS_VALUE = 3f;
    private const float MIN_MAXIMUM_LOD_LEVEL_VALUE = 0f;
	private const float MAX_MAXIMUM_LOD_LEVEL_VALUE = 7f;
	private const float STEPSIZE_LOD_BIAS_VALUE = 0.05f;
	
	// Accept window
	private const string acceptWindowMessage_title = "Video Settings";
	private const string acceptWindowMessage = "Apply current settings?";
	/// <summary>
	/// Shown instead of the plain message whenever applicationMustBeReboot is set; answering yes
	/// then ends in Reboot.
	/// </summary>
	private const string acceptWindowMessage_rebootRequired = "Apply current settings? \n Application must be restarted!";
	private const string F_CUSTOM_QUALITY_LEVEL_NAME = "Custom";
	


	#region GUI Panels

	public dfPanel 											resolutionPanel;
	public dfPanel 											qualityPanel;
	public dfDropdown										resolutionDropdown;
	public dfDropdown										qualityDropdown;	
	public dfButton											applyButton;
	public dfButton											revertButton;
	/// <summary>
	/// Looked up among the children in Start if not assigned; nothing else in this class reads it.
	/// </summary>
	public FQualitySettings									fQualitySettings;
	/// <summary>
	/// When true, the handlers write straight to Screen or QualitySettings instead of the caches,
	/// and SetupApplyRevertButtons keeps Apply and Revert disabled.
	/// </summary>
	public bool												applyChangesImmediately = false;

	/// <summary>
	/// Backing field for toApplyChanges; write through the property so the Apply and Revert buttons
	/// follow it.
	/// </summary>
	private bool											_toApplyChanges = false;
	/// <summary>
	/// Raised by master texture limit and scenario detail edits; routes the apply through the
	/// restart accept window. ShowPanel and DiscardButtonHandler clear it.
	/// </summary>
	private bool											applicationMustBeReboot = false;
	/// <summary>
	/// Last window size seen by ResolutionChangeCheck, compared on each poll.
	/// </summary>
	private int												lastScreenWidth;
	private int 											lastScreenHeight;
	/// <summary>
	/// Keeps RegisterEvents and DeRegisterEvents from subscribing or unsubscribing twice.
	/// </summary>
	private bool											eventsRegistered = false;
	private string[]										qualityLevels = null;
	private Resolution[]   									resolutions	= null;
	/// <summary>
	/// Raised while InitializeGUI or InitializeGUI_NoScreen sets controls from the caches.
	/// CheckChanged, SliderValueChanged and DropdownChange return at once while it is set, so this
	/// refill is not taken as a user edit.
	/// </summary>
	private bool											initializing = false;
	// cached variables that are set when we call the InitializeGUI
	private int												cached_resolution_width;
	private int												cached_resolution_height;
	private int										 		cached_vSyncCount;
	private BlendWeights									cached_blendWeights;
	private int 											cached_shadowCascades;
	private ShadowProjection 								cached_shadowProjection;
	private int 											cached_antiAliasing;
	private AnisotropicFiltering							cached_anisotropicFiltering;
	private int 											cached_masterTextureLimit;
	private bool 											cached_fullScreen;
	/// <summary>
	/// Holds a dropdown index, not a quality id; InitializeQualityDropdown sets it from
	/// deviceInfoPc.wantedQualityId.
	/// </summary>
	private int 											cached_qualityLevel;
	private float 											cached_shadowDistance;
	private float 											cached_lodBias;
	private int 											cached_maximumLODLevel;
	
	/// <summary>
	/// Set by ClosePanel; run once and cleared when the panel hides, or by the restart accept
	/// callback.
	/// </summary>
	protected FGUIVideoSettingsDelegate						wasClosedDelegate = null;
	/// <summary>
	/// ChangesApplied stops and clears this coroutine if it is set.
	/// </summary>
	private Coroutine										applyScreenChangesCoroutine = null;
	/// <summary>
	/// Kept across applies: ApplyChanges replaces it only when given a non-null delegate, and
	/// ChangesApplied runs it without clearing it.
	/// </summary>
	protected ChangesAppliedDelegate ChangesAppliedCurrentDelegate = null;
	public FGUILoadingPanel 								fGUILoadingPanel = null;
	public dfSprite											resolutionDropdownSprite;
	public dfSprite											qualityDropdownSprite;
	/// <summary>
	/// Tracks whether the arrow sprite is turned, so repeated open or close events don't rotate it
	/// twice.
	/// </summary>
	private bool											resolutionDropdownIsOpen = false;
	private bool											qualityDropdownIsOpen = false;

	/// <summary>
	/// Rebuilt by every InitializeQualityDropdown; DropdownChange reads the selected entry's
	/// qualityId from it.
	/// </summary>
	private List<CQualitySettingAssoc> qlAssoc = null;
	/// <summary>
	/// Copied from deviceInfoPc on each InitializeQualityDropdown and compared with the selected
	/// entry in DropdownChange.
	/// </summary>
	public int customQualityId = 0;
	
	/// <summary>
	/// Taken from FDeviceSetup.instance on the first ShowPanel. InitializeCachedVariables and
	/// ApplyChanges read it without a null check, so ShowPanel must run before them.
	/// </summary>
	protected FDeviceSetup_pc								deviceInfoPc = null;
	
	#endregion
	
	#region CUSTOM QUALITY SLIDERS GUI

	public dfCheckbox										fullScreen_checkbox;
	/// <summary>
	/// Shown and dimmed together with customSettingsPanel while a non-custom quality level is
	/// selected.
	/// </summary>
	public dfControl										customSettingsLocker = null;
	public dfPanel											customSettingsPanel = null;
	/// <summary>
	/// Dropdown index of the custom level. If the custom id is not among the allowed levels, it
	/// keeps its earlier value, 0 at first.
	/// </summary>
	private int												customQualityLevelIndex;
	// masterTextureLimit
	public dfLabel											masterTextureLimit_label;
	public dfButton											masterTextureLimit_decrementButton;
	public dfButton											masterTextureLimit_incrementButton;
	
	// anisotropicFiltering
	public dfLabel											anisotropicFiltering_label;
	public dfButton											anisotropicFiltering_decrementButton;
	public dfButton											anisotropicFiltering_incrementButton;

	// antiAliasing
	public dfLabel											antiAliasing_label;
	public dfButton											antiAliasing_decrementButton;
	public dfButton											antiAliasing_incrementButton;
		
	// shadowProjection
	public dfLabel											shadowProjection_label;
	public dfButton											shadowProjection_decrementButton;
	public dfButton											shadowProjection_incrementButton;
		
	// shadowCascade
	public dfLabel											shadowCascade_label;
	public dfButton											shadowCascade_decrementButton;
	public dfButton											shadowCascade_incrementButton;

	// shadowDistance
	public dfSlider											shadowDistance_slider;
	public dfLabel											shadowDistance_label;

	// blendWeights
	public dfLabel											blendWeights_label;
	public dfButton											blendWeights_decrementButton;
	public dfButton											blendWeights_incrementButton;
		
	// vSync
	public dfLabel											vSync_label;
	public dfButton											vSync_decrementButton;
	public dfButton											vSync_incrementButton;

	// lodBias
	public dfSlider											lodBias_slider;
	public dfLabel											lodBias_label;

	// maximumLODLevel
	public dfSlider											maximumLODLevel_slider;
	public dfLabel											maximumLODLevel_label;

	#endregion
	
	#region SCENARIO DETAIL GUI

	public dfLabel											scenarioDetail_label;
	/// <summary>
	/// Display labels indexed by cachedScenarioDetail; both step methods and
	/// UpdateScenarioDisplayLabel clamp the index to its last entry.
	/// </summary>
	public string[]											scenarioDetailLevels;
	/// <summary>
	/// Loaded from MainController.qualitySettingId and written back on every ApplyChanges, changed
	/// or not.
	/// </summary>
	private int												cachedScenarioDetail; 

	#endregion
	
	#region RESOLUTION CHANGE EVENT
	
	/// <summary>
	/// When set, each resolution item carries an aspect ratio suffix such as "(16:9)".
	/// </summary>
	private bool											calculateAspectRatio = true;
    /// <summary>
    /// Seconds between window size polls in ResolutionChangeCheck.
    /// </summary>
    private float                                           resolutionCoroutineWaitTime = 0.5f;
	private Coroutine										ResolutionChangeCoroutine = null;
	
	#endregion
	
	
	
	/// <summary>
	/// Live window size, read each time; the apply and resize logic compares the caches against it.
	/// </summary>
	private int FGVS_SCREEN_WIDTH { 
		get { return Screen.width; }
	}
	private int FGVS_SCREEN_HEIGHT { 
		get { return Screen.height; }
	}	
	
	
	#region EVENT BINDING
	
	/// <summary>
	/// Called from Start. Both dropdowns share the three dropdown handlers and all three sliders
	/// share SliderValueChanged; each handler tells the senders apart by reference.
	/// </summary>
	private void RegisterEvents() {
		if (eventsRegistered) return;
		
		resolutionDropdown.DropdownOpen += DropdownOpen;
		resolutionDropdown.DropdownClose += DropdownClose;
		resolutionDropdown.SelectedIndexChanged += DropdownChange;
		
		qualityDropdown.DropdownOpen += DropdownOpen;
		qualityDropdown.DropdownClose += DropdownClose;
		qualityDropdown.SelectedIndexChanged += DropdownChange;
		
		shadowDistance_slider.ValueChanged += SliderValueChanged;
		
		lodBias_slider.ValueChanged += SliderValueChanged;
		maximumLODLevel_slider.ValueChanged += SliderValueChanged;
		
		fullScreen_checkbox.CheckChanged += CheckChanged;
		
		eventsRegistered = true;
	}
	
	/// <summary>
	/// Mirror of RegisterEvents, called from OnDestroy; it removes exactly the handlers that
	/// RegisterEvents added.
	/// </summary>
	private void DeRegisterEvents() {
		if (!eventsRegistered) return;
		
		resolutionDropdown.DropdownOpen -= DropdownOpen;
		resolutionDropdown.DropdownClose -= DropdownClose;
		resolutionDropdown.SelectedIndexChanged -= DropdownChange;
		
		qualityDropdown.DropdownOpen -= DropdownOpen;
		qualityDropdown.DropdownClose -= DropdownClose;
		qualityDropdown.SelectedIndexChanged -= DropdownChange;
		
		shadowDistance_slider.ValueChanged -= SliderValueChanged;
		
		lodBias_slider.ValueChanged -= SliderValueChanged;
		maximumLODLevel_slider.ValueChanged -= SliderValueChanged;
		
		fullScreen_checkbox.CheckChanged -= CheckChanged;
		
		eventsRegistered = false;
	}
	
	#endregion
	
	#region UNITY METHODS
	
	/// <summary>
	/// The slider bounds are set here, before ShowPanel pushes the cached values into the sliders
	/// through the Update*Label(true) calls.
	/// </summary>
	public override void Awake() {
		base.Awake();
		shadowDistance_slider.MinValue = MIN_SHADOW_DISTANCE_VALUE;
        shadowDistance_slider.MaxValue = MAX_SHADOW_DISTANCE_VALUE;
        lodBias_slider.MinValue = MIN_LOD_BIAS_VALUE;
        lodBias_slider.MaxValue = MAX_LOD_BIAS_VALUE;
        lodBias_slider.StepSize = STEPSIZE_LOD_BIAS_VALUE;
        maximumLODLevel_slider.MinValue = MIN_MAXIMUM_LOD_LEVEL_VALUE;
		maximumLODLevel_slider.MaxValue = MAX_MAXIMUM_LOD_LEVEL_VALUE;
	}
	
	/// <summary>
	/// Fills any unassigned component references, then subscribes the control events once. Both
	/// control and dfPanel fall back to the dfPanel on this object.
	/// </summary>
	public override void Start() {
		base.Start();

		if (fQualitySettings == null)
			fQualitySettings = GetComponentInChildren<FQualitySettings>();
		if (fQualitySettings == null && !applyChangesImmediately)
			Debug.LogWarning("FGUIVideoSettings: fQualitySettings component must be added to this game object when `applyChangesImmediately` is FALSE");
		
		if (applyChangesImmediately) {
			Debug.LogError("<b> :::::: FGUIVideoSettings: `applyChangesImmediately` DEPRECATED, OLD IMPLEMENTATION ::::: </b>");
		}
		
		if (control == null)
			control = GetComponent<dfPanel>();
		if (dfPanel == null)
			dfPanel = GetComponent<dfPanel>();
		
		RegisterEvents();
	}
	
	/// <summary>
	/// Unsubscribes so the controls no longer call back into this panel.
	/// </summary>
	public void OnDestroy() {
		DeRegisterEvents();
	}

	#endregion
	
	#region OVERRIDES
	
	/// <summary>
	/// Does nothing unless FDeviceSetup.instance is an FDeviceSetup_pc.
	/// </summary>
	public void Save() {
		FDeviceSetup_pc pc = FDeviceSetup.instance as FDeviceSetup_pc;
		if (pc != null) pc.SaveCustomQualitySettings();
	}
	
	/// <summary>
	/// Applies the saved custom quality values when the custom level is the one in use.
	/// </summary>
	public void Load() {
		FDeviceSetup_pc pc = FDeviceSetup.instance as FDeviceSetup_pc;
		// For any other quality level, or a non-PC device setup, this makes no calls.
		if (pc != null && pc.wantedQualityId == pc.customQualityId) pc.SetCustomQualitySettings();
	}
	
	/// <summary>
	/// The order matters: deviceInfoPc must exist before InitializeCachedVariables reads it, and
	/// the caches must be filled before InitializeGUI draws from them. Any edits left from an
	/// earlier opening are dropped here.
	/// </summary>
	public override void ShowPanel() {
		base.ShowPanel();

		if (FDeviceSetup.instance != null && deviceInfoPc == null)
			deviceInfoPc = FDeviceSetup.instance as FDeviceSetup_pc;

		// Restarts the window size polling; _InternalHidePanel stops it.
		StartResolutionChangeCheckCoroutine();
		
		// The argument is ignored; the caches are always reloaded from deviceInfoPc and the live
		// screen and quality state.
		InitializeCachedVariables(-1);
		InitializeGUI();
		
		// Clearing through the property also disables Apply and Revert.
		toApplyChanges = false;
		applicationMustBeReboot = false;
		// Hides a loading panel that an earlier apply may have left showing.
		StopLoadingAnimation();
	}
	
	/// <summary>
	/// With pending deferred edits, the accept window decides, and its callback applies or discards
	/// and then hides. Otherwise the panel hides at once.
	/// </summary>
	public override void HidePanel() {
		if (!applyChangesImmediately && toApplyChanges) {
			if (applicationMustBeReboot) {
				MainController.persistantGUI.ShowAcceptWindow(ApplyChangesRebootDelegate, acceptWindowMessage_title, acceptWindowMessage_rebootRequired);
			} else {
				MainController.persistantGUI.ShowAcceptWindow(ApplyChangesDelegate, acceptWindowMessage_title, acceptWindowMessage);
			}
		} else {
			_InternalHidePanel();
		}
	}
	
	/// <summary>
	/// A null argument keeps any delegate stored earlier.
	/// </summary>
	public void ClosePanel(FGUIVideoSettingsDelegate theDelegate) {
		if (theDelegate != null)
			wasClosedDelegate = theDelegate;
		
		HidePanel();
	}
	
	/// <summary>
	/// Does nothing without pending edits. A restart-requiring edit asks first through the accept
	/// window. Otherwise it applies at once and keeps the panel open, redrawing through
	/// __ApplyButtonHandler.
	/// </summary>
	public void ApplyButtonHandler() {
		if (!toApplyChanges) return;
		
		if (applicationMustBeReboot) {
			MainController.persistantGUI.ShowAcceptWindow(ApplyChangesRebootDelegate, acceptWindowMessage_title, acceptWindowMessage_rebootRequired);
		} else {
			ApplyChanges(__ApplyButtonHandler);
		}
	}
	/// <summary>
	/// Redraws the controls from the caches the apply just pushed, then clears the pending flag.
	/// The caches are not reloaded from live state here.
	/// </summary>
	private void __ApplyButtonHandler() {
		InitializeGUI();
		toApplyChanges = false;
	}
	
	/// <summary>
	/// Throws away the cached edits by reloading them from deviceInfoPc and the live screen and
	/// quality state, then redraws.
	/// </summary>
	public void DiscardButtonHandler() {
		if (!toApplyChanges) return;
		
		InitializeCachedVariables(-1);
		InitializeGUI();
		toApplyChanges = false;
		applicationMustBeReboot = false;
		
		SetupApplyRevertButtons(false);
	}
	
	/// <summary>
	/// TOP BUTTONS
	/// </summary>
	private bool toApplyChanges {
		// In deferred mode, writing the property also enables or disables Apply and Revert, so the
		// buttons always match the pending state.
		set {
			if (!applyChangesImmediately) {
				SetupApplyRevertButtons(value);
			}
			_toApplyChanges = value;
		}
		// we dont want to set this property from outside. We set this internal method because of HidePanel override method
		get { return _toApplyChanges; }
	}
	
	/// <summary>
	/// TOP BUTTONS
	/// </summary>
	/// <param name="value">If set to <c>true</c> value.</param>
	private void SetupApplyRevertButtons(bool value) {
		// Immediate mode forces both buttons off whatever value is passed.
		if (applyChangesImmediately)
			value = false;
		
		SetupApplyButton(value);
		SetupRevertButton(value);
	}
	private void SetupApplyButton(bool value) {
		// A missing button is skipped, so the panel works without Apply or Revert.
		if (applyButton != null) {
			applyButton.enabled = value;
		}
	}
	private void SetupRevertButton(bool value) {
		if (revertButton != null) {
			revertButton.enabled = value;
		}
	}

	/// <summary>
	/// ACCEPT WINDOW
	/// </summary>
	/// <param name="buttonIndex">Button index.</param>

	private void ApplyChangesDelegate(int buttonIndex) {
		if (buttonIndex == 1f) {			// 1 = yes
			ApplyChanges (__ApplyChangesDelegate);
		}
		
		toApplyChanges = false;
		_InternalHidePanel ();
	}
	
	/// <summary>
	/// ACCEPT WINDOW
	/// </summary>
	/// <param name="buttonIndex">Button index.</param>
	private void ApplyChangesRebootDelegate(int buttonIndex) {
		// On yes, the apply ends in __ApplyChangesRebootDelegate, which hides and quits. On any
		// other answer the panel stays open with its edits still pending, but wasClosedDelegate is
		// still run and cleared.
		if (buttonIndex == 1f) {// 1= yes
			ApplyChanges (__ApplyChangesRebootDelegate);
		}
		
		if (wasClosedDelegate != null) {
			wasClosedDelegate();
			wasClosedDelegate = null;
		}
	}
	/// <summary>
	/// Completion callback for the plain accept path: clears the pending flag and hides the panel.
	/// </summary>
	private void __ApplyChangesDelegate() {
		toApplyChanges = false;
		_InternalHidePanel ();
	}
	/// <summary>
	/// Completion callback for the restart path: hides the panel first, then saves everything and
	/// quits through Reboot.
	/// </summary>
	private void __ApplyChangesRebootDelegate() {
		toApplyChanges = false;
		_InternalHidePanel ();
		Reboot ();
	}
	
	/// <summary>
	/// Saves every settings panel through the general settings panel, then quits the application;
	/// the new settings take effect on the next start.
	/// </summary>
	private void Reboot() {
		MainController.persistantGUI.fGUIGeneralSettingsPanel.SaveAllSettings();
		MainController.QuitApplication();
	}
	
	/// <summary>
	/// Hides through the base class only: no accept window, no closing delegate, and the resize
	/// polling keeps running.
	/// </summary>
	public void HideOnly() {
		base.HidePanel();
	}
	
	/// <summary>
	/// Runs the closing delegate once, hides the panel, and stops the resize polling and any
	/// ApplyScreenChanges coroutine that was started by name.
	/// </summary>
	private void _InternalHidePanel() {
		if (wasClosedDelegate != null) {
			wasClosedDelegate();
			wasClosedDelegate = null;
		}
		
		base.HidePanel();
		StopResolutionChangeCheckCoroutine();
		
		StopCoroutine("ApplyScreenChanges");
	}
	
	#endregion
	
	#region APPLY CHANGES
	
	/// <summary>
	/// Pushes the cached values to the device setup object, then finishes with ChangesApplied,
	/// which runs the stored delegate; a null argument keeps an earlier one.
	/// Resolution is applied last, after the quality values, and only when full screen or size
	/// differ from the current state. Assumes deviceInfoPc was set in ShowPanel; a null device
	/// setup throws here.
	/// </summary>
	void ApplyChanges(ChangesAppliedDelegate del = null) {
		// ChangesApplied hides this loading panel again at the end of this same call.
		StartLoadinAnimation();

		if (del != null)
			ChangesAppliedCurrentDelegate = del;
		
		bool shouldChangeResolution = false;
		// Full screen is compared with the device setup's stored value, while the size below is
		// compared with the live screen.
		if (deviceInfoPc.customFullScreen != cached_fullScreen) {
			deviceInfoPc.SetCustomFullScreen(cached_fullScreen);
			shouldChangeResolution = true;
		}
		// InitializeCachedVariables sets the cached size to the live size. On a 1920x1080 screen,
		// picking 1280x720 makes this true, and picking the current row leaves it false.
		if (FGVS_SCREEN_WIDTH != cached_resolution_width || FGVS_SCREEN_HEIGHT != cached_resolution_height) {
			deviceInfoPc.SetCustomResolution(cached_resolution_width, cached_resolution_height);
			shouldChangeResolution = true;
		}

		Debug.Log("Setting Terrain Quality " + cachedScenarioDetail );
		// The scenario detail is written on every apply, whether or not it changed.
		MainController.qualitySettingId = cachedScenarioDetail;
		
		
		// The custom values are pushed only while the custom entry is selected; with any other
		// level the cached custom edits are dropped. The last four are written to QualitySettings
		// after the device setup calls, so they end with the cached values.
		if (qualityDropdown.SelectedIndex == customQualityLevelIndex) {
			deviceInfoPc.customQualityAa = cached_antiAliasing;
			deviceInfoPc.customShadowDist = cached_shadowDistance;
			deviceInfoPc.customVSyncCount = cached_vSyncCount;
			deviceInfoPc.customLodBias = cached_lodBias;
			deviceInfoPc.customMaximumLODLevel = cached_maximumLODLevel;
			deviceInfoPc.customMasterTextureLimit = cached_masterTextureLimit;

			deviceInfoPc.SaveCustomQualitySettings();
			deviceInfoPc.SetCustomQualitySettings();
			QualitySettings.anisotropicFiltering = cached_anisotropicFiltering;
			QualitySettings.shadowProjection = cached_shadowProjection;
			QualitySettings.shadowCascades = cached_shadowCascades;
			QualitySettings.blendWeights = cached_blendWeights;
		}
		
		// Applied after the quality values, only when full screen or the size changed.
		if (shouldChangeResolution) {
			deviceInfoPc.ApplyCustomResolution();
		}
		
		ChangesApplied();
	}
	
	/// <summary>
	/// Coroutine: if the full screen state differs, it requests the switch once at the current size
	/// and then waits frame by frame for as long as Screen.fullScreen still differs. It then sets
	/// the cached size in whatever mode is now active, waits one more frame and finishes through
	/// ChangesApplied.
	/// </summary>
	private IEnumerator ApplyScreenChanges() {
		if (Screen.fullScreen != cached_fullScreen) {
			bool switched = false;
			while (Screen.fullScreen != cached_fullScreen) {
				if (!switched) {
					Screen.SetResolution(FGVS_SCREEN_WIDTH, FGVS_SCREEN_HEIGHT, cached_fullScreen);
					switched = true;
				}
				yield return new WaitForEndOfFrame();
			}
		}
		Screen.SetResolution(cached_resolution_width, cached_resolution_height, Screen.fullScreen);
		yield return new WaitForEndOfFrame();
		ChangesApplied();
		yield break;
	}
	
	/// <summary>
	/// Records the applied full screen state in MainController, hides the loading panel, disables
	/// the buttons and stops any screen change coroutine. It then runs the stored completion
	/// delegate; the pending flag itself is cleared by that delegate.
	/// </summary>
	private void ChangesApplied() {
		Debug.Log("<b><color=red> SET MainController.actualDeviceInfo.fullScreen:"+cached_fullScreen+" </color></b>");
		MainController.actualDeviceInfo.fullScreen = cached_fullScreen;
		StopLoadingAnimation();
		SetupApplyRevertButtons(false);
		
		if (applyScreenChangesCoroutine != null) {
			StopCoroutine(applyScreenChangesCoroutine);
			applyScreenChangesCoroutine = null;
		}
		
		if (ChangesAppliedCurrentDelegate != null)
			ChangesAppliedCurrentDelegate();
	}
	
	#endregion
	
	#region GUI LOADING

	/// <summary>
	/// The loading panel is optional; both methods do nothing without it.
	/// </summary>
	private void StartLoadinAnimation() {
		if (fGUILoadingPanel != null) {
			fGUILoadingPanel.ShowPanel();
		}		
	}
	public void StopLoadingAnimation() {
		if (fGUILoadingPanel != null) {
			fGUILoadingPanel.HidePanel();
		}
	}
	
	#endregion
	
	#region INITIALIZE
	
	/// <summary>
	/// The cached resolution is reset to the live screen size, so only a resolution picked in the
	/// dropdown after this counts as a change.
	/// </summary>
	private void InitializeCachedVariables(int qualityLevel = -1) {
		// The custom values come from the device setup, while anisotropic filtering, shadow
		// projection, cascades and blend weights come from the live QualitySettings.
		cached_resolution_width = FGVS_SCREEN_WIDTH;
		cached_resolution_height = FGVS_SCREEN_HEIGHT;
		cached_masterTextureLimit = deviceInfoPc.customMasterTextureLimit;
		cached_antiAliasing = deviceInfoPc.customQualityAa;
		cached_shadowDistance = deviceInfoPc.customShadowDist;
		cached_vSyncCount = deviceInfoPc.customVSyncCount;
		cached_lodBias = deviceInfoPc.customLodBias;
		cached_maximumLODLevel = deviceInfoPc.customMaximumLODLevel;
		cached_anisotropicFiltering = QualitySettings.anisotropicFiltering;
		cached_shadowProjection = QualitySettings.shadowProjection;
		cached_shadowCascades = QualitySettings.shadowCascades;
		cached_blendWeights = QualitySettings.blendWeights;

		cached_fullScreen = Screen.fullScreen;
		
		cachedScenarioDetail = MainController.qualitySettingId;
	}
	
	/// <summary>
	/// Fills the resolution list, the checkbox, the quality dropdown and then every value control
	/// from the caches. The guard also blocks reentry from a handler that fires during the refill.
	/// </summary>
	private void InitializeGUI() {
		if (initializing) return;
		initializing = true;
		
		InitializeResolutionDropdown();
		UpdateFullScreenCheckbox();
		InitializeQualityDropdown();
		InitializeGUIQualitySettings();
		
		initializing = false;
	}
	
	/// <summary>
	/// Same refill without the resolution list and full screen checkbox.
	/// </summary>
	private void InitializeGUI_NoScreen() {
		if (initializing) return;
		initializing = true;
		
		InitializeQualityDropdown();
		InitializeGUIQualitySettings();
		
		initializing = false;
	}
	
	/// <summary>
	/// Each label update also hides the decrement or increment button at the ends of its range; the
	/// three sliders get their values pushed as well.
	/// </summary>
	private void InitializeGUIQualitySettings() {
		UpdateMasterTextureLimitLabel();
		UpdateAnisotropicFilteringLabel();
		UpdateAntiAliasingLabel();
		UpdateShadowProjectionLabel();
		UpdateShadowCascadeLabel();
		UpdateShadowDistanceLabel(true);
		UpdateBlendWeightsLabel();
		UpdateVSynLabel();
		UpdateLodBiasLabel(true);
		UpdateMaximumLODLevelLabel(true);
		UpdateScenarioDisplayLabel();
	}
	
	/// <summary>
	/// Invalidates the GUI.
	/// </summary>
	public void InvalidateGUI() {
	}
	
	#endregion
	
	
	#region EVENTS
	
	/// <summary>
	/// Raises the check changed event.
	/// </summary>
	/// <param name="control">Control.</param>
	/// <param name="value">If set to <c>true</c> value.</param>
	private void CheckChanged(dfControl control, bool value) {
		// In deferred mode the value is only cached, and ApplyChanges decides whether to switch.
		// In immediate mode the switch happens now at the current size.
		if (initializing) return;
		
		if (control == fullScreen_checkbox) {
			if (applyChangesImmediately) {
				Screen.SetResolution(FGVS_SCREEN_WIDTH, FGVS_SCREEN_HEIGHT, value);
				
				Debug.Log("<b><color=red> SET MainController.actualDeviceInfo.fullScreen:" + value
				          + " </color></b>");
				MainController.actualDeviceInfo.fullScreen = value;
			} else {
				toApplyChanges = true; 
				cached_fullScreen = value;
			}
		}
	}
	
	/// <summary>
	/// Raises the slider value changed event.
	/// </summary>
	/// <param name="control">Control.</param>
	/// <param name="value">Value.</param>
	public void SliderValueChanged(dfControl control, float value) {
		// Touching any slider first moves the dropdown to the custom level through
		// SetCustomQualitySettings. The labels are then updated with false, so a slider is not
		// rewritten from inside its own change event. Example: maximum LOD slider at 3.7 gives
		// (int) 3, and the label shows "3".
		if (initializing) return;
		
		if (control == shadowDistance_slider) {
			SetCustomQualitySettings();
			if (applyChangesImmediately) {
				QualitySettings.shadowDistance = value;
			} else {
				toApplyChanges = true;
				cached_shadowDistance = value;
			}
			UpdateShadowDistanceLabel(false);
		}
		if (control == lodBias_slider) {
			SetCustomQualitySettings();
			if (applyChangesImmediately) {
				QualitySettings.lodBias = value;
			} else {
				toApplyChanges = true;
				cached_lodBias = value;
			}
			UpdateLodBiasLabel(false);
		}
        if (control == maximumLODLevel_slider) {
			SetCustomQualitySettings();
			if (applyChangesImmediately) {
				QualitySettings.maximumLODLevel = (int) value;
			} else {
				toApplyChanges = true;
				cached_maximumLODLevel = (int) value;
			}
			UpdateMaximumLODLevelLabel(false);
		}
        
	}
	
	/// <summary>
	/// Raises the dropdown open event.
	/// </summary>
	/// <param name="dropdown">Dropdown.</param>
	/// <param name="popup">Popup.</param>
	/// <param name="overridden">If set to <c>true</c> overridden.</param>
	private void DropdownOpen(dfDropdown dropdown, dfListbox popup, ref bool overridden) {

		// Turns the arrow sprite 180 degrees on open; DropdownClose turns it back. The open flag
		// keeps a repeated event from turning it twice, and a missing sprite skips the step.
		if (dropdown == resolutionDropdown) {
			if (resolutionDropdownSprite == null || resolutionDropdownIsOpen) return;
			resolutionDropdownIsOpen = true;
			resolutionDropdownSprite.gameObject.transform.Rotate(Vector3.forward, 180f);
			return;
		}
		
		if (dropdown == qualityDropdown) {
			if (qualityDropdownSprite == null || qualityDropdownIsOpen) return;
			qualityDropdownIsOpen = true;
			qualityDropdownSprite.gameObject.transform.Rotate(Vector3.forward, 180f);
			return;
		}
	}
	
	/// <summary>
	/// Raises the dropdown close event.
	/// </summary>
	/// <param name="dropdown">Dropdown.</param>
	/// <param name="popup">Popup.</param>
	/// <param name="overridden">If set to <c>true</c> overridden.</param>
	private void DropdownClose(dfDropdown dropdown, dfListbox popup, ref bool overridden) {
		
		// Reverses the rotation only if DropdownOpen recorded the dropdown as open.
		if (dropdown == resolutionDropdown) {
			if (resolutionDropdownSprite == null || resolutionDropdownIsOpen == false) return;
			resolutionDropdownIsOpen = false;
			resolutionDropdownSprite.gameObject.transform.Rotate(Vector3.forward, -180f);
			return;
		}
		
		if (dropdown == qualityDropdown) {
			if (qualityDropdownSprite == null || qualityDropdownIsOpen == false) return;
			qualityDropdownIsOpen = false;
			qualityDropdownSprite.gameObject.transform.Rotate(Vector3.forward, -180f);
			return;
		}
	}
	
	/// <summary>
	/// Resolution: the index points into resolutions. The "(Custom)" item appended by
	/// InitializeResolutionDropdown sits at index resolutions.Length, so picking it fails the
	/// bounds check and only logs. In deferred mode only width and height are kept. Quality: the
	/// selected level goes to the device setup at once, even in deferred mode, and the pending flag
	/// is not raised.
	/// </summary>
	private void DropdownChange(dfControl control, int selectedIndex) {
		if (initializing) return;
		
		if (control == resolutionDropdown) {
			if (resolutions == null || resolutions.Length == 0 || selectedIndex >= resolutions.Length) {
				Debug.LogError("Some screen resolution variables are not initialized");
			} else {
				Resolution res = resolutions[selectedIndex];
				if (applyChangesImmediately) {
					Screen.SetResolution(res.width, res.height, Screen.fullScreen, preferredRefreshRate);
				} else {
					toApplyChanges = true;
					cached_resolution_width = res.width;
					cached_resolution_height = res.height;
					Debug.Log("<b>DropdownChange(" + selectedIndex + ") resolutionDropdown </b>");
				}
			}
			return;
		}
		
		if (control == qualityDropdown) {
			if (selectedIndex >= qlAssoc.Count) {
				Debug.LogError("Some error with quality dropdown");
				return;
			}
			
			if (qlAssoc[selectedIndex].qualityId == customQualityId) {
				deviceInfoPc.SetQualityCustom(qlAssoc[selectedIndex].qualityId);
				SetCustomQualitySettings();
			} else {
				HideCustomQualitySetings();
				deviceInfoPc.SetQualityCustom(qlAssoc[selectedIndex].qualityId);
			}
			return;
		}
	}
	
	#endregion
	
	
	#region GRAPHIC SETTINGS
	
	/// <summary>
	/// Initializes the quality dropdown.
	/// </summary>
	private void InitializeQualityDropdown() {
		// Builds the entries from allowedUserSelectableQuality ids and their
		// QualitySettings.names. Example: allowed {0,2,5}, wanted 2, custom 5 gives three items,
		// cached_qualityLevel 1 and customQualityLevelIndex 2; index 1 is selected and the custom
		// panel is locked. If the wanted id is missing, cached_qualityLevel keeps its earlier
		// value.
		qlAssoc = new List<CQualitySettingAssoc>();
		List<string> qualitySetupNames = new List<string>();
		
		if (deviceInfoPc != null) {
			customQualityId = deviceInfoPc.customQualityId;
			for (int k=0 ; k < deviceInfoPc.allowedUserSelectableQuality.Length; k++) {
				qlAssoc.Add(new CQualitySettingAssoc(QualitySettings.names[deviceInfoPc.allowedUserSelectableQuality[k]], deviceInfoPc.allowedUserSelectableQuality[k]));
				qualitySetupNames.Add(QualitySettings.names[deviceInfoPc.allowedUserSelectableQuality[k]]);
				
				if (deviceInfoPc.allowedUserSelectableQuality[k] == deviceInfoPc.wantedQualityId) {
					cached_qualityLevel = k;
				}
				if (deviceInfoPc.allowedUserSelectableQuality[k] == customQualityId) {
					customQualityLevelIndex = k;
				}
			}
		}
		
		qualityLevels = qualitySetupNames.ToArray();
			
		if (qualityLevels != null) {
			qualityDropdown.enabled = true;
			qualityDropdown.Items = qualityLevels;
			qualityDropdown.SelectedIndex = cached_qualityLevel;
			
			if (cached_qualityLevel != customQualityLevelIndex ) {
				HideCustomQualitySetings();
			} else {
				SetCustomQualitySettings();
			}
		} else {
			qualityDropdown.enabled = false;
		}
	}
	
	/// <summary>
	/// Initializes the resolution dropdown.
	/// </summary>
	private void InitializeResolutionDropdown() {
		// Rebuilds the items from Screen.resolutions in the same order, so item i is
		// resolutions[i]. If the live size has no matching entry, a "W x H (Custom)" item is
		// appended and selected.
		resolutions = Screen.resolutions;
		string[] resolutionNames = ResolutionsToStringArray(resolutions);
		
		if (resolutionNames != null) {
			resolutionDropdown.enabled = true;
			resolutionDropdown.Items = resolutionNames;
			
			int currentindex = ResolutionFindCurrentIndex(resolutions);
			if (currentindex < 0) {
				// when currentindex is negative, it means that current screen resolution is not in the valid resolutions enumeration, so we create a custom res item.
				string customResolutionItemName = "(Custom)";
				RemoveCustomResolutionDropdownItem(customResolutionItemName);
				string customResolutionItem = FGVS_SCREEN_WIDTH + " x " + FGVS_SCREEN_HEIGHT + " " + customResolutionItemName;
				resolutionDropdown.AddItem(customResolutionItem);
				resolutionDropdown.SelectedIndex = resolutionDropdown.Items.Length - 1;
			} else {
				resolutionDropdown.SelectedIndex = currentindex;
			}
		} else {
			resolutionDropdown.enabled = false;
		}
	}
	
	/// <summary>
	/// Removes the first item exactly equal to the given name; Array.IndexOf returns -1 when there
	/// is none, and then the items stay as they are.
	/// </summary>
	private void RemoveCustomResolutionDropdownItem(string customResolutionItemName) {
		int i = Array.IndexOf(resolutionDropdown.Items, customResolutionItemName);
		if (i >= 0) {
			List<string>newArray = new List<string>();
			for (int k = 0; k < resolutionDropdown.Items.Length; k++) {
				if (k == i) continue;
				newArray.Add(resolutionDropdown.Items[k]);
			}
			
			resolutionDropdown.Items = newArray.ToArray();
		}
	}
	
	/// <summary>
	/// Returns the first entry whose width and height both match the live size; refresh rate is
	/// ignored, so of two 1920x1080 entries the first wins. Returns -1 for a null array or no
	/// match.
	/// </summary>
	private int ResolutionFindCurrentIndex(Resolution[] resolutions) {
		if (resolutions == null) {
			return -1;
		}
		for (int i = 0; i < resolutions.Length; i ++) {
			if (FGVS_SCREEN_WIDTH == resolutions[i].width && FGVS_SCREEN_HEIGHT == resolutions[i].height) {
				return i;
			}
		}
		
		// found nothing
		return -1;
	}
	
	/// <summary>
	/// Labels keep the input order. The ratio is an exact float comparison: 1920/1080 equals 16f/9f
	/// and gives "16:9", 1280/1024 is 1.25 and gives "5:4", and 1366/768 matches none and gives
	/// "others".
	/// </summary>
	private string[] ResolutionsToStringArray(Resolution[] resolutions) {
		if (resolutions == null) {
			return null;
		}
		
		string[] output = new string[resolutions.Length];
		
		for (int i = 0; i < resolutions.Length; i ++) {
			string aspectRatio = string.Empty;
			if (calculateAspectRatio) {
				float divisor = (float) resolutions[i].width / (float) resolutions[i].height;
				if (divisor == 16f / 9f) {
					aspectRatio = "16:9";
				} else if (divisor == 5f / 4f) {
					aspectRatio = "5:4";
				} else if (divisor == 4f / 3f) {
					aspectRatio = "4:3";
				} else if (divisor == 16f / 10f) {
					aspectRatio = "16:10";
				} else {
					aspectRatio = "others";
				}
				
				output[i] = resolutions[i].width + " x " + resolutions[i].height + " (" + aspectRatio + ")";
			} else {
				output[i] = resolutions[i].width + " x " + resolutions[i].height;
			}
		}
		
		return output;
	}
	
	/// <summary>
	/// Shows the cached full screen state, which can differ from Screen.fullScreen while an edit is
	/// pending.
	/// </summary>
	private void UpdateFullScreenCheckbox() {
		if (fullScreen_checkbox != null) {
			fullScreen_checkbox.IsChecked = cached_fullScreen;
		}
	}
	
	/// <summary>
	/// Selects the custom entry if another is selected, then unlocks the custom panel at full
	/// opacity. Every value editor calls this first, so editing any single value switches to the
	/// custom level.
	/// </summary>
	private void SetCustomQualitySettings() {
		if (qualityDropdown.SelectedIndex != customQualityLevelIndex) {
			qualityDropdown.SelectedIndex = customQualityLevelIndex;
		}
		
		customSettingsPanel.Opacity = 1f;
		customSettingsLocker.IsVisible = false;
	}
	
	/// <summary>
	/// Dims the custom panel to 0.4 opacity and shows the locker control over it.
	/// </summary>
	private void HideCustomQualitySetings() {
		customSettingsPanel.Opacity = 0.4f;
		customSettingsLocker.IsVisible = true;
	}
	
	
	#endregion
	
	#region MASTER TEXTURE LIMIT
	
	/// <summary>
	/// Steps down one level, 3 to 2 to 1 to 0, and stays at 0. An unknown value only logs and is
	/// kept. A deferred change also marks that a restart is needed.
	/// </summary>
	private void DecrementMasterTextureLimit() {
		SetCustomQualitySettings();
		switch (cached_masterTextureLimit) {
		case 0: // "Full Res"
			cached_masterTextureLimit = 0;
			break;
		case 1: // "Half Res"
			cached_masterTextureLimit = 0;
			break;
		case 2: // "Quarter Res"
			cached_masterTextureLimit = 1;
			break;
		case 3: // "Eigth Res"
			cached_masterTextureLimit = 2;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_masterTextureLimit:" + cached_masterTextureLimit + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.masterTextureLimit = cached_masterTextureLimit;
		} else {
			toApplyChanges = true;
			applicationMustBeReboot = true;
		}
		UpdateMasterTextureLimitLabel();
	}
	
	/// <summary>
	/// Steps up one level to at most 3, with the same logging and restart marking as the decrement.
	/// </summary>
	private void IncrementMasterTextureLimit() {
		SetCustomQualitySettings();
		switch (cached_masterTextureLimit) {
		case 0: // "Full Res"
			cached_masterTextureLimit = 1;
			break;
		case 1: // "Half Res"
			cached_masterTextureLimit = 2;
			break;
		case 2: // "Quarter Res"
			cached_masterTextureLimit = 3;
			break;
		case 3: // "Eigth Res"
			cached_masterTextureLimit = 3;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_masterTextureLimit:" + cached_masterTextureLimit + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.masterTextureLimit = cached_masterTextureLimit;
		} else {
			toApplyChanges = true;
			applicationMustBeReboot = true;
		}	
		UpdateMasterTextureLimitLabel();
	}
	
	/// <summary>
	/// The decrement button is hidden at 0 and the increment button at 3; the label maps 0 to 3 to
	/// the four resolution names.
	/// </summary>
	private void UpdateMasterTextureLimitLabel() {
		masterTextureLimit_decrementButton.IsVisible = cached_masterTextureLimit > 0;
		masterTextureLimit_incrementButton.IsVisible = cached_masterTextureLimit < 3;
		
		if (masterTextureLimit_label != null) {
			string strLabel = string.Empty;
			
			if (antiAliasing_label != null) {
				switch (cached_masterTextureLimit) {
				case 0:
					strLabel = "Full Res";
					break;
				case 1:
					strLabel = "Half Res";
					break;
				case 2:
					strLabel = "Quarter Res";
					break;
				case 3:
					strLabel = "Eigth Res";
					break;
				default:
					Debug.LogError("FGUIVideoSettings: case '" + cached_masterTextureLimit + "' missing");
					break;
				}
				
				masterTextureLimit_label.Text = strLabel;
			}
		}
	}
	
	#endregion
	
	#region ANISTROPIC FILTERING
	
	/// <summary>
	/// Order is Disable, Enable, ForceEnable; stepping down from Disable stays at Disable.
	/// </summary>
	private void DecrementAnisotropicFiltering() {
		SetCustomQualitySettings();
		switch (cached_anisotropicFiltering) {
		case AnisotropicFiltering.Disable:
			cached_anisotropicFiltering = AnisotropicFiltering.Disable;
			break;
		case AnisotropicFiltering.Enable:
			cached_anisotropicFiltering = AnisotropicFiltering.Disable;
			break;
		case AnisotropicFiltering.ForceEnable:
			cached_anisotropicFiltering = AnisotropicFiltering.Enable;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_anisotropicFiltering:" + cached_anisotropicFiltering + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.anisotropicFiltering = cached_anisotropicFiltering;
		} else {
			toApplyChanges = true;
		}
		UpdateAnisotropicFilteringLabel();
	}
	
	/// <summary>
	/// Steps up the same order and stays at ForceEnable.
	/// </summary>
	private void IncrementAnisotropicFiltering() {
		SetCustomQualitySettings();
		switch (cached_anisotropicFiltering) {
		case AnisotropicFiltering.Disable:
			cached_anisotropicFiltering = AnisotropicFiltering.Enable;
			break;
		case AnisotropicFiltering.Enable:
			cached_anisotropicFiltering = AnisotropicFiltering.ForceEnable;
			break;
		case AnisotropicFiltering.ForceEnable:
			cached_anisotropicFiltering = AnisotropicFiltering.ForceEnable;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_anisotropicFiltering:" + cached_anisotropicFiltering + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.anisotropicFiltering = cached_anisotropicFiltering;
		} else {
			toApplyChanges = true;
		}
		UpdateAnisotropicFilteringLabel();
	}
	
	/// <summary>
	/// The label is the enum member name, such as "ForceEnable"; the buttons are hidden at either
	/// end.
	/// </summary>
	private void UpdateAnisotropicFilteringLabel() {
		anisotropicFiltering_decrementButton.IsVisible = cached_anisotropicFiltering != AnisotropicFiltering.Disable;
		anisotropicFiltering_incrementButton.IsVisible = cached_anisotropicFiltering != AnisotropicFiltering.ForceEnable;
		
		if (anisotropicFiltering_label != null) {
			anisotropicFiltering_label.Text = Enum.GetName(typeof(AnisotropicFiltering), cached_anisotropicFiltering);
		}
	}
	
	#endregion
	
	#region ANTI ALISING
	
	/// <summary>
	/// Sample counts step 8 to 4 to 2 to 0 and stay at 0. Values outside the cases, such as 1, only
	/// log and are kept.
	/// </summary>
	private void DecrementAntiAliasing() {
		SetCustomQualitySettings();
		switch (cached_antiAliasing) {
		case 0: // "Disabled"
			cached_antiAliasing = 0;
			break;
		case 2: // "2X Multi Sampling"
			cached_antiAliasing = 0;
			break;
		case 4: // "4X Multi Sampling"
			cached_antiAliasing = 2;
			break;
		case 8: // "8X Multi Sampling"
			cached_antiAliasing = 4;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_antiAliasing:" + cached_antiAliasing + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.antiAliasing = cached_antiAliasing;
		} else {
			toApplyChanges = true;
		}
		UpdateAntiAliasingLabel();
	}
	
	/// <summary>
	/// Steps 0 to 2 to 4 to 8 and stays at 8, e.g. 4 becomes 8.
	/// </summary>
	private void IncrementAntiAliasing() {
		SetCustomQualitySettings();
		switch (cached_antiAliasing) {
		case 0: // "Disabled"
			cached_antiAliasing = 2;
			break;
		case 2: // "2X Multi Sampling"
			cached_antiAliasing = 4;
			break;
		case 4: // "4X Multi Sampling"
			cached_antiAliasing = 8;
			break;
		case 8: // "8X Multi Sampling"
			cached_antiAliasing = 8;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_antiAliasing:" + cached_antiAliasing + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.antiAliasing = cached_antiAliasing;
		} else {
			toApplyChanges = true;
		}
		UpdateAntiAliasingLabel();
	}
	
	/// <summary>
	/// 0 shows "Disabled" and others show "2X" to "8X"; an unknown count logs and shows an empty
	/// label.
	/// </summary>
	private void UpdateAntiAliasingLabel() {
		antiAliasing_decrementButton.IsVisible = cached_antiAliasing > 0;
		antiAliasing_incrementButton.IsVisible = cached_antiAliasing < 8;
		string strLabel = string.Empty;
		
		if (antiAliasing_label != null) {
			switch (cached_antiAliasing) {
			case 0: // "Disabled"
				strLabel = "Disabled";
				break;
			case 2: // "2X Multi Sampling"
				strLabel = "2X";
				break;
			case 4: // "4X Multi Sampling"
				strLabel = "4X";
				break;
			case 8: // "8X Multi Sampling"
				strLabel = "8X";
				break;
			default:
				Debug.LogError("FGUIVideoSettings: case missing [cached_antiAliasing:" + cached_antiAliasing + "]");
				break;
			}
			antiAliasing_label.Text = strLabel;
		}
	}
	#endregion
	
	#region SHADOW PROJECTION
	
	/// <summary>
	/// Only CloseFit and StableFit are stepped between; stepping down from CloseFit stays there.
	/// </summary>
	private void DecrementShadowProjection() {
		SetCustomQualitySettings();
		switch (cached_shadowProjection) {
		case ShadowProjection.CloseFit:
			cached_shadowProjection = ShadowProjection.CloseFit;
			break;
		case ShadowProjection.StableFit:
			cached_shadowProjection = ShadowProjection.CloseFit;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_shadowProjection:" + cached_shadowProjection + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.shadowProjection = cached_shadowProjection;
		} else {
			toApplyChanges = true;
		}
		UpdateShadowProjectionLabel();
	}
	
	/// <summary>
	/// Stepping up from StableFit stays at StableFit.
	/// </summary>
	private void IncrementShadowProjection() {
		SetCustomQualitySettings();
		switch (cached_shadowProjection) {
		case ShadowProjection.CloseFit:
			cached_shadowProjection = ShadowProjection.StableFit;
			break;
		case ShadowProjection.StableFit:
			cached_shadowProjection = ShadowProjection.StableFit;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_shadowProjection:" + cached_shadowProjection + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.shadowProjection = cached_shadowProjection;
		} else {
			toApplyChanges = true;
		}
		UpdateShadowProjectionLabel();
	}
	
	/// <summary>
	/// The label is the enum member name; each button is hidden at its end of the two values.
	/// </summary>
	private void UpdateShadowProjectionLabel() {
		shadowProjection_decrementButton.IsVisible = cached_shadowProjection != ShadowProjection.CloseFit;
		shadowProjection_incrementButton.IsVisible = cached_shadowProjection != ShadowProjection.StableFit;
		
		if (shadowProjection_label != null) {
			shadowProjection_label.Text = Enum.GetName(typeof(ShadowProjection), cached_shadowProjection);
		}
	}
	#endregion
	
	#region SHADOW CASCADES
	
	/// <summary>
	/// Cascade counts step 4 to 2 to 1 and stay at 1; 3 is not a case and only logs.
	/// </summary>
	private void DecrementShadowCascade() {
		SetCustomQualitySettings();
		switch (cached_shadowCascades) {
		case 1: // "NO_CASCADES"
			cached_shadowCascades = 1;
			break;
		case 2: // "TWO_CASCADES"
			cached_shadowCascades = 1;
			break;
		case 4: // "FOUR_CASCADES"
			cached_shadowCascades = 2;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_shadowCascades:" + cached_shadowCascades + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.shadowCascades = cached_shadowCascades;
		} else {
			toApplyChanges = true;
		}
		UpdateShadowCascadeLabel();
	}
	
	/// <summary>
	/// Steps 1 to 2 to 4 and stays at 4.
	/// </summary>
	private void IncrementShadowCascade() {
		SetCustomQualitySettings();
		switch (cached_shadowCascades) {
		case 1: // "NO_CASCADES"
			cached_shadowCascades = 2;
			break;
		case 2: // "TWO_CASCADES"
			cached_shadowCascades = 4;
			break;
		case 4: // "FOUR_CASCADES"
			cached_shadowCascades = 4;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_shadowCascades:" + cached_shadowCascades + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.shadowCascades = cached_shadowCascades;
		} else {
			toApplyChanges = true;
		}
		UpdateShadowCascadeLabel();
	}
	
	/// <summary>
	/// The buttons are hidden at 1 and 4; the label names the cascade count.
	/// </summary>
	private void UpdateShadowCascadeLabel() {
		shadowCascade_decrementButton.IsVisible = cached_shadowCascades > 1;
		shadowCascade_incrementButton.IsVisible = cached_shadowCascades < 4;
		string strLabel = string.Empty;
		
		if (shadowCascade_label != null) {
			switch (cached_shadowCascades) {
			case 1: // "NO_CASCADES"
				strLabel = "No Cascades";
				break;
			case 2: // "TWO_CASCADES"
				strLabel = "Two Cascades";
				break;
			case 4: // "FOUR_CASCADES"
				strLabel = "Four Cascades";
				break;
			default:
				Debug.LogError("FGUIVideoSettings: case missing [cached_shadowCascades:" + cached_shadowCascades + "]");
				break;
			}
			
			shadowCascade_label.Text = strLabel;
		}
	}
    #endregion
	
	#region SHADOW DISTANCE
	
	/// <summary>
	/// The slider is written only during a full refill; the label shows the float's default text,
	/// e.g. 150.5 shows "150.5".
	/// </summary>
	private void UpdateShadowDistanceLabel(bool alsoUpdateSlider) {
		if (alsoUpdateSlider) {
			shadowDistance_slider.Value = cached_shadowDistance;
			shadowDistance_slider.Invalidate();
		}
		shadowDistance_label.Text = cached_shadowDistance.ToString();
	}
	#endregion
	
	#region BLEND WEIGHTS
	
	/// <summary>
	/// Order is OneBone, TwoBones, FourBones; stepping down from OneBone stays there.
	/// </summary>
	private void DecrementBlendWeights() {
		SetCustomQualitySettings();
		switch (cached_blendWeights) {
		case BlendWeights.OneBone:
			cached_blendWeights = BlendWeights.OneBone;
			break;
		case BlendWeights.TwoBones:
			cached_blendWeights = BlendWeights.OneBone;
			break;
		case BlendWeights.FourBones:
			cached_blendWeights = BlendWeights.TwoBones;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_blendWeights:" + cached_blendWeights + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.blendWeights = cached_blendWeights;
		} else {
			toApplyChanges = true;
		}
		UpdateBlendWeightsLabel();
	}
	
	/// <summary>
	/// Steps up the same order and stays at FourBones.
	/// </summary>
	private void IncrementBlendWeights() {
		SetCustomQualitySettings();
		switch (cached_blendWeights) {
		case BlendWeights.OneBone:
			cached_blendWeights = BlendWeights.TwoBones;
			break;
		case BlendWeights.TwoBones:
			cached_blendWeights = BlendWeights.FourBones;
			break;
		case BlendWeights.FourBones:
			cached_blendWeights = BlendWeights.FourBones;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_blendWeights:" + cached_blendWeights + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.blendWeights = cached_blendWeights;
		} else {
			toApplyChanges = true;
		}
		UpdateBlendWeightsLabel();
	}
	
	/// <summary>
	/// The label is the enum member name; the buttons are hidden at OneBone and FourBones.
	/// </summary>
	private void UpdateBlendWeightsLabel() {
		blendWeights_decrementButton.IsVisible =  cached_blendWeights != BlendWeights.OneBone;
		blendWeights_incrementButton.IsVisible = cached_blendWeights != BlendWeights.FourBones;
		
		if (blendWeights_label != null) {
			blendWeights_label.Text = Enum.GetName(typeof(BlendWeights), cached_blendWeights);
		}
	}
    #endregion
	
	#region VSYNC
	
	/// <summary>
	/// The sync count steps 2 to 1 to 0 and stays at 0; other counts only log.
	/// </summary>
	private void DecrementVSync() {
		SetCustomQualitySettings();
		switch (cached_vSyncCount) {
		case 0:
			cached_vSyncCount = 0;
			break;
		case 1:
			cached_vSyncCount = 0;
			break;
		case 2:
			cached_vSyncCount = 1;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_vSyncCount:" + cached_vSyncCount + "]");
			break;
		}
		
		if (applyChangesImmediately) {
			QualitySettings.vSyncCount = cached_vSyncCount;
		} else {
			toApplyChanges = true;
		}
		UpdateVSynLabel();
	}
	
	/// <summary>
	/// Steps 0 to 1 to 2 and stays at 2.
	/// </summary>
	private void IncrementVSync() {
		SetCustomQualitySettings();
		switch (cached_vSyncCount) {
		case 0:
			cached_vSyncCount = 1;
			break;
		case 1:
			cached_vSyncCount = 2;
			break;
		case 2:
			cached_vSyncCount = 2;
			break;
		default:
			Debug.LogError("FGUIVideoSettings: case missing [cached_vSyncCount:" + cached_vSyncCount + "]");
			break;
		}
		
		
		if (applyChangesImmediately) {
			QualitySettings.vSyncCount = cached_vSyncCount;
		} else {
			toApplyChanges = true;
		}	
		UpdateVSynLabel();
	}
	
	/// <summary>
	/// The buttons are hidden at 0 and 2; an unknown count logs and shows an empty label.
	/// </summary>
	private void UpdateVSynLabel() {
		vSync_decrementButton.IsVisible = cached_vSyncCount > 0;
		vSync_incrementButton.IsVisible = cached_vSyncCount < 2;
		string strLabel = string.Empty;
		
		if (vSync_label != null) {
			switch (cached_vSyncCount) {
			case 0:
				strLabel = "Don't Sync";
				break;
			case 1:
				strLabel = "Every VBlack";
				break;
			case 2:
				strLabel = "Every Second VBlack";
				break;
			default:
				Debug.LogError("FGUIVideoSettings: case missing [cached_vSyncCount:" + cached_vSyncCount + "]");
				break;
			}
			vSync_label.Text = strLabel;
		}
	}
	#endregion
	
	#region LOD BIAS
	
	/// <summary>
	/// With true, the slider is also set from the cache; the label shows the float as text, e.g.
	/// 1.25.
	/// </summary>
	private void UpdateLodBiasLabel(bool alsoUpdateSlider) {
		if (alsoUpdateSlider) {
			lodBias_slider.Value = cached_lodBias;
			lodBias_slider.Invalidate();
		}
		lodBias_label.Text = cached_lodBias.ToString();
	}

    #endregion

    #region MAXIMUM LOD LEVEL

    /// <summary>
    /// Same pattern for the integer maximum LOD level, whose slider takes its value as a float.
    /// </summary>
    private void UpdateMaximumLODLevelLabel(bool alsoUpdateSlider)
    {
        if (alsoUpdateSlider)
        {
            maximumLODLevel_slider.Value = cached_maximumLODLevel;
            maximumLODLevel_slider.Invalidate();
        }
        maximumLODLevel_label.Text = cached_maximumLODLevel.ToString();
    }
    #endregion
	
	#region SCENARIO DETAIL
	
	/// <summary>
	/// Clamped to the last entry of scenarioDetailLevels. Sets the pending flag, and the change
	/// requires a restart once applied.
	/// </summary>
	public void ScenarioDetailIncrease() {
		// With three entries, stepping up from 2 gives 3, which is clamped back to 2; the flags
		// are still raised.
		cachedScenarioDetail++;
		if (cachedScenarioDetail >= scenarioDetailLevels.Length) {
			cachedScenarioDetail = scenarioDetailLevels.Length - 1;
		}
		toApplyChanges = true;
		applicationMustBeReboot = true;
		UpdateScenarioDisplayLabel();
	}
	
	/// <summary>
	/// Clamped at 0; like the increase, it raises the pending and restart flags even when the value
	/// did not move.
	/// </summary>
	public void ScenarioDetailDecrease() {
		cachedScenarioDetail--;
		if (cachedScenarioDetail < 0) {
			cachedScenarioDetail = 0;
		}
		toApplyChanges = true;
		applicationMustBeReboot = true;
		UpdateScenarioDisplayLabel();
	}
	
	/// <summary>
	/// Clamps a too-high index, such as one loaded from MainController.qualitySettingId, before
	/// showing its label.
	/// </summary>
	public void UpdateScenarioDisplayLabel() {
		if (cachedScenarioDetail >= scenarioDetailLevels.Length) {
			cachedScenarioDetail = scenarioDetailLevels.Length - 1;
		}
		scenarioDetail_label.Text = scenarioDetailLevels[cachedScenarioDetail];
	}
	
	#endregion
	
	#region RESIZE LISTENER
	
	/// <summary>
	/// Stops any running poll first, so only one ResolutionChangeCheck runs at a time.
	/// </summary>
	private void StartResolutionChangeCheckCoroutine() {
		StopResolutionChangeCheckCoroutine();
		ResolutionChangeCoroutine = StartCoroutine("ResolutionChangeCheck");
	}
	
	/// <summary>
	/// Safe to call when no poll is running, because the handle is checked and cleared.
	/// </summary>
	private void StopResolutionChangeCheckCoroutine() {
		if(ResolutionChangeCoroutine != null) {
			StopCoroutine(ResolutionChangeCoroutine);
			ResolutionChangeCoroutine = null;
		}
	}
	
	/// <summary>
	/// Polls the window size every resolutionCoroutineWaitTime seconds, measured in scaled time by
	/// WaitForSeconds. A change calls OnResolutionChanged with the old and new sizes, and the new
	/// size becomes the baseline for the next poll.
	/// </summary>
	IEnumerator ResolutionChangeCheck() {
		this.lastScreenWidth = FGVS_SCREEN_WIDTH;
		this.lastScreenHeight = FGVS_SCREEN_HEIGHT;
		while(true) {
			if (this.lastScreenWidth != FGVS_SCREEN_WIDTH ||
			    this.lastScreenHeight != FGVS_SCREEN_HEIGHT) {
				// Window size changed
				
				OnResolutionChanged(new Vector2 (lastScreenWidth, lastScreenHeight), new Vector2(FGVS_SCREEN_WIDTH, FGVS_SCREEN_HEIGHT));
				
				this.lastScreenWidth = FGVS_SCREEN_WIDTH;
				this.lastScreenHeight = FGVS_SCREEN_HEIGHT;
			}
			yield return new WaitForSeconds(resolutionCoroutineWaitTime);
		}
	}
	
	/// <summary>
	/// Rebuilds only the resolution list and the full screen checkbox. The cached size is left
	/// alone, so a pending resolution pick survives the change.
	/// </summary>
	public void OnResolutionChanged(Vector2 previousResolution, Vector2 currentResolution) {		
		InitializeResolutionDropdown();
		UpdateFullScreenCheckbox();
		InvalidateGUI();
	}
	
	#endregion
}
