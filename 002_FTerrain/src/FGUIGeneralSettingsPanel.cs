/*
 * Runs a tabbed settings screen whose bar buttons switch between audio, video, controls, scenario,
 * difficulty and vehicle sub-panels. ShowPanel decides which tab buttons are active from the
 * enable flags and global game state, then opens the requested or remembered tab, falling back to
 * audio. Each Open method closes the other tabs, gives its button the focus text colour and
 * records the tab in actualPanel, while the Close methods restore the stored colour. Leaving the
 * video tab goes through VideoPanelHandler, which lets the video panel finish closing before the
 * queued action in currentDelegate runs. Hiding the screen saves audio, video and controls
 * settings when AutoSaveOnExit is set.
 */
using UnityEngine;

public class FGUIGeneralSettingsPanel : FGUIPersistantBasePanel {
	/// <summary>
	/// ShowPanel resets this to false each time the screen opens.
	/// </summary>
	public static bool requiresMemoryClear = false;
	/// <summary>
	/// Tab currently shown; it survives between openings, so with ReopenLastPanel the screen
	/// returns to it.
	/// </summary>
	public GeneralSettingsSubPanel 	actualPanel;
	
	public dfButton	Button_Audio;
	public dfButton	Button_Video;
	public dfButton	Button_Controls;
	public dfButton	Button_Difficulty;
	public dfButton	Button_Scenario;
	public dfButton	Button_Vehicle;
	
	public FGUIAudioSettings 	audioSettingsPanel;
	public FGUIVideoSettings 	videoSettingsPanel;
	public FGUIControlsSettings controlsSettingsPanel;
	public FGUISettings_Scenario scenarioSettingsPanel;
	public FGUISettings_Difficulty difficultySettingsPanel;
	public FGUISettings_Vehicle	vehicleSettingsPanel;
	
	public FGUIBasePanel		videoSettingsPanel_android;
	
	public dfPanelFlowLayout 	barButtonsPanel;
	public dfScrollPanel 		settingsScrollPanel;
	
	public bool						ReopenLastPanel 	= true;
	public GeneralSettingsSubPanel 	startPanel 			= GeneralSettingsSubPanel.audio;
	
	public bool AutoSaveOnExit = true;
	/// <summary>
	/// Unfocused button text colour restored by every Close method; Awake replaces the inspector
	/// value with Button_Audio's own colour when that button exists.
	/// </summary>
	public Color buttonsTextColor = Color.gray;
	
	/// <summary>
	/// Action queued by VideoPanelHandler; VideoSettingsPanelIsClosed runs it once and then clears
	/// it.
	/// </summary>
	public FGUIGeneralSettingsDelegate currentDelegate;
	
	/// <summary>
	/// Tab enable flags: Awake sets them all true and ShowCustomPanel(bool...) overwrites them, and
	/// they persist, so a later plain ShowPanel keeps the last restriction.
	/// </summary>
	bool _audioEnable = false;
	bool _videoEnable = false;
	bool _controlsEnable = false;
	
	bool _scenarioEnable = false;
	bool _difficultyEnable = false;
	bool _vehicleEnable = false;
	
	
	[HideInInspector]
	public GeneralSettingsSubPanel _panelToShowWhenOpen;
	bool	_controlPanelIsOpen = false;
	
	
	
	/// <summary>
	/// When this global flag is false the video button is hidden and SaveAllSettings skips the
	/// video save.
	/// </summary>
	bool VideoSettingsPanelIsEnable()
	{
		return MainController.hasQualitySettingsPanelEnable ? true : false;
	}
	
	
	public override void Awake ()
	{
		base.Awake ();
		
		// The first three sub-panels are hidden through control, falling back to dfPanel; the last
		// three expose only dfControl.
		if(audioSettingsPanel!=null ){
			if(audioSettingsPanel.control!=null) {
				audioSettingsPanel.control.IsVisible = false;
			}
			else if(audioSettingsPanel.dfPanel!=null){
				audioSettingsPanel.dfPanel.IsVisible = false;
			}
		}
		
		if(videoSettingsPanel!=null ){
			if(videoSettingsPanel.control!=null) {
				videoSettingsPanel.control.IsVisible = false;
			}
			else if(videoSettingsPanel.dfPanel!=null){
				videoSettingsPanel.dfPanel.IsVisible = false;
			}
		}
		
		if(controlsSettingsPanel!=null ){
			if(controlsSettingsPanel.control!=null) {
				controlsSettingsPanel.control.IsVisible = false;
			}
			else if(controlsSettingsPanel.dfPanel!=null){
				controlsSettingsPanel.dfPanel.IsVisible = false;
			}
		}
		
		if(scenarioSettingsPanel!=null && scenarioSettingsPanel.dfControl!=null) 	{scenarioSettingsPanel.dfControl.IsVisible = false;}
		if(difficultySettingsPanel!=null && difficultySettingsPanel.dfControl!=null) {difficultySettingsPanel.dfControl.IsVisible = false;}
		if(vehicleSettingsPanel!=null && vehicleSettingsPanel.dfControl!=null)		 {vehicleSettingsPanel.dfControl.IsVisible = false;}
		
		if(Button_Audio != null) { buttonsTextColor = Button_Audio.TextColor; }
		
		_audioEnable 		= true;
		_videoEnable 		= true;
		_controlsEnable 	= true;
		_scenarioEnable 	= true;
		_difficultyEnable 	= true;
		_vehicleEnable 		= true;
	}
	
	
	/// <summary>
	/// Rejects a call with every flag false, leaving the flags unchanged and the screen closed; the
	/// "Try" flags are further gated in ShowPanel, so passing true does not guarantee that the tab
	/// appears.
	/// </summary>
	public void ShowCustomPanel(bool audioEnable=true,	bool videoTryEnable=true, bool controlsEnable=true,bool vehicleEnable=true,
								 bool scenarioTryEnable=true,  bool difficultyTryEnable=true) {
		
		if( audioEnable==false &&
			videoTryEnable==false &&
			controlsEnable==false &&
			scenarioTryEnable==false &&
			difficultyTryEnable==false && 
			vehicleEnable==false) {
			
			Debug.LogWarning("FGUIGeneralSettingsPanel - ShowCustomPanel(): No TRUE paramenters. Return. ");
			return;
		}
		
		_audioEnable 		= audioEnable;
		_videoEnable 		= videoTryEnable;
		_controlsEnable 	= controlsEnable;
		_scenarioEnable 	= scenarioTryEnable;
		_difficultyEnable 	= difficultyTryEnable;
		_vehicleEnable 		= vehicleEnable;
		
		ShowPanel();
	}
	
	/// <summary>
	/// The requested tab opens only if it is enabled and visible; otherwise ShowPanel falls back to
	/// audio.
	/// </summary>
	public void ShowCustomPanel(GeneralSettingsSubPanel panelToShowWhenOpen = GeneralSettingsSubPanel.none) {
		_panelToShowWhenOpen = panelToShowWhenOpen;
		ShowPanel();
	}
	
	
	public override void ShowPanel()
	{
		if(videoSettingsPanel!=null) {videoSettingsPanel.StopLoadingAnimation();}
		requiresMemoryClear = false;
		
		// Tabs are closed before the base panel shows, so no earlier highlight or sub-panel
		// carries over.
		CloseAudioSettingsPanel();
		CloseVehicleySettingsPanel();
		CloseControlSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseScenarioySettingsPanel();
		
		base.ShowPanel();
		
		// Precedence is explicit override, then startPanel when ReopenLastPanel is off, then the
		// last actualPanel; e.g. ReopenLastPanel false, startPanel audio and override controls
		// gives controls.
		if(ReopenLastPanel==false) 							{actualPanel = startPanel;}
		if(_panelToShowWhenOpen != GeneralSettingsSubPanel.none) {actualPanel = _panelToShowWhenOpen;}
		
		// Guards the audio fallback below so that it opens only when no tab matched.
		bool panelOpened = false;
		
		if(Button_Audio!=null)
		{
			Button_Audio.gameObject.SetActive(_audioEnable);
			if(_audioEnable && 
				panelOpened == false && 
				actualPanel  == GeneralSettingsSubPanel.audio) 
			{
				OpenAudioSettingsPanel();
				panelOpened = true;
			}
			else if(_audioEnable == false) {
				Debug.LogWarning("::::: FGUIGeneralSettingsPanel - Audio Panel should be always enabled  :::::");
			}
		}
		else {Debug.LogWarning("::::: FGUIGeneralSettingsPanel - Audio Panel should be always enabled  :::::");}
		
		if(Button_Video!=null)
		{
			// The global video flag overrides _videoEnable: the button stays hidden even when
			// video was requested.
			if(VideoSettingsPanelIsEnable()==false) {
				Button_Video.gameObject.SetActive(false);
			}
			else {
			
				Button_Video.gameObject.SetActive(_videoEnable);
				if(_videoEnable && 
					panelOpened == false && 
					this.actualPanel == GeneralSettingsSubPanel.video) 
				{
					OpenVideoSettingsPanel();
					panelOpened = true;
				}
			}
		}
		
		if(Button_Controls!=null)
		{
			Button_Controls.gameObject.SetActive(_controlsEnable);
			if(_controlsEnable && 
				panelOpened == false && 
				this.actualPanel == GeneralSettingsSubPanel.controls) 
			{
				OpenControlSettingsPanel();	
				panelOpened = true;
			}
		}
		
		if(Button_Scenario!=null)
		{
			// The scenario tab also needs a WeatherController instance, so activeSelf below
			// reflects both conditions.
			Button_Scenario.gameObject.SetActive(_scenarioEnable && WeatherController._instance != null);
			
			if( Button_Scenario.gameObject.activeSelf && 
				panelOpened == false && 
				this.actualPanel == GeneralSettingsSubPanel.scenario) 
			{
				OpenScenarioSettingsPanel();
				panelOpened = true;
			}
		}
		
		if(Button_Difficulty!=null)
		{
			// The difficulty tab also needs a difficulty mode other than None.
			Button_Difficulty.gameObject.SetActive( _difficultyEnable && 
													MainController.actualDifficulty != FDifficultyMode.None);
			
			
			if( Button_Difficulty.gameObject.activeSelf && 
				panelOpened == false && 
				this.actualPanel == GeneralSettingsSubPanel.difficulty) 
			{
				OpenDifficultySettingsPanel();
				panelOpened = true;
			}
		}
		
		if(Button_Vehicle!=null)
		{
			Button_Vehicle.gameObject.SetActive( _vehicleEnable); 
			
			if( Button_Vehicle.gameObject.activeSelf && 
				panelOpened == false && 
				this.actualPanel == GeneralSettingsSubPanel.vehicle) 
			{
				OpenVehicleSettingsPanel();
				panelOpened = true;
			}
		}
		
		
		// Fallback: if actualPanel names a hidden tab (e.g. scenario with no WeatherController),
		// audio opens instead, provided audio is enabled.
		if(_audioEnable && panelOpened==false) {
			OpenAudioSettingsPanel();
			panelOpened = true;
		}
		
		_panelToShowWhenOpen = 	GeneralSettingsSubPanel.none; 
		
		// With no tab opened the screen hides at once, and that HidePanel also triggers the
		// auto-save.
		if(panelOpened == false) {
			
			Debug.LogWarning("FGUIGeneralSettingsPanel - ShowPanel(): Nothing to display. Return.");
			HidePanel();
			return;
		}
		
		if(barButtonsPanel!=null)
		{
			// Re-layout so the bar closes the gaps left by buttons that were just deactivated.
			barButtonsPanel.PerformLayout();
		}
	}
	
	public override void HidePanel()
	{
		base.HidePanel();
		// Saving runs after the base hide, on every hide path including the empty-screen case in
		// ShowPanel.
		if(AutoSaveOnExit) {SaveAllSettings();}
	}
	
	void ButtonHandler_Close()
	{
		// Routed through VideoPanelHandler so an open video tab finishes its own close before the
		// other tabs close and the screen hides.
		VideoPanelHandler(__ButtonHandler_Close);
	}
	
	void __ButtonHandler_Close() {
		
		CloseAudioSettingsPanel();
		CloseControlSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseScenarioySettingsPanel();
		CloseVehicleySettingsPanel();
		
		HidePanel();
	}
	
	void ButtonHandler_Controls()
	{
		// A click on the tab already shown is ignored; otherwise the switch is deferred until the
		// video panel has closed.
		if(actualPanel!=GeneralSettingsSubPanel.controls)
		{
			VideoPanelHandler(__ButtonHandler_Controls);
		}
	}
	
	/// <summary>
	/// Deferred body run by VideoSettingsPanelIsClosed; the same pattern is used for each tab
	/// below, with the scroll reset so the new content starts at the top.
	/// </summary>
	void __ButtonHandler_Controls() {
		
		OpenControlSettingsPanel();
		if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
	}
	
	void ButtonHandler_Audio()
	{
		if(actualPanel!=GeneralSettingsSubPanel.audio)
		{
			VideoPanelHandler(__ButtonHandler_Audio);
		}
	}
	
	void __ButtonHandler_Audio() {
		
		OpenAudioSettingsPanel();
		if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
	}
	
	void ButtonHandler_Video()
	{
		// Entering the video tab needs no close handshake, so it opens directly.
		if(actualPanel!=GeneralSettingsSubPanel.video)
		{
			OpenVideoSettingsPanel();
		}
	}
	
	void ButtonHandler_Difficulty()
	{
		if(actualPanel!=GeneralSettingsSubPanel.difficulty)
		{
			VideoPanelHandler(__ButtonHandler_Difficulty);
		}
	}
	
	void __ButtonHandler_Difficulty() {
		
		this.OpenDifficultySettingsPanel();
		if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
	}
	
	void ButtonHandler_Scenario()
	{
		if(actualPanel!=GeneralSettingsSubPanel.scenario)
		{
			VideoPanelHandler(__ButtonHandler_Scenario);
		}
	}
	
	void __ButtonHandler_Scenario()
	{
		OpenScenarioSettingsPanel();
		if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
	}
	
	void ButtonHandler_Vehicle()
	{
		if(actualPanel!=GeneralSettingsSubPanel.vehicle)
		{
			VideoPanelHandler(__ButtonHandler_Vehicle);
		}
	}
	
	void __ButtonHandler_Vehicle()
	{
		OpenVehicleSettingsPanel();
		if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
	}
	
	
	//
	// AUDIO Panel
	//
	void OpenAudioSettingsPanel()
	{
		// The video panel is not closed here; when switching through VideoPanelHandler it has
		// already been hidden.
		CloseControlSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseScenarioySettingsPanel();
		CloseVehicleySettingsPanel();
		
		if(Button_Audio!=null){
			Button_Audio.TextColor = Button_Audio.FocusTextColor;
		}
		if(audioSettingsPanel!=null){
			audioSettingsPanel.ShowPanel();
		}
		// Set even when audioSettingsPanel is missing, so the tab counts as shown.
		actualPanel = GeneralSettingsSubPanel.audio;
	}
	
	void CloseAudioSettingsPanel()
	{	
		if(Button_Audio!=null){
			Button_Audio.TextColor = (Color32)buttonsTextColor;
		}
		
		if(audioSettingsPanel!=null){
			audioSettingsPanel.HidePanel();
		}
	}
	
	
	//
	// VIDEO Panel
	//
	void OpenVideoSettingsPanel()
	{
		CloseAudioSettingsPanel();
		CloseControlSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseScenarioySettingsPanel();
		CloseVehicleySettingsPanel();
		
		if(Button_Video!=null){
			Button_Video.TextColor = Button_Video.FocusTextColor;
		}
		
		// Android uses a separate video panel; actualPanel becomes video only if the platform's
		// panel exists, otherwise the previous tab value stays although all tabs were closed.
		if(MainController.actualPlatform == RuntimePlatform.Android)
		{
			if(videoSettingsPanel_android!=null) {
				videoSettingsPanel_android.ShowPanel();
				actualPanel = GeneralSettingsSubPanel.video;
				if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
			}
		}
		else {
			
			if(videoSettingsPanel!=null){
				videoSettingsPanel.ShowPanel();
				actualPanel = GeneralSettingsSubPanel.video;
				if(settingsScrollPanel!=null) {settingsScrollPanel.ScrollToTop();}
				videoSettingsPanel.InvalidateGUI();
			}
		}
	}
	
	void VideoPanelHandler(FGUIGeneralSettingsDelegate theDelegate)
	{
		// A null argument keeps any action already queued.
		if(theDelegate != null) { currentDelegate = theDelegate; }
		
		// Only the non-Android video panel gets the asynchronous ClosePanel; in every other case
		// the close callback runs immediately.
		if(actualPanel == GeneralSettingsSubPanel.video && videoSettingsPanel != null)
		{
			videoSettingsPanel.ClosePanel(VideoSettingsPanelIsClosed);
		}
		else {
			VideoSettingsPanelIsClosed();
		}
	}
	
	void VideoSettingsPanelIsClosed()
	{
		// Desktop uses HideOnly and Android uses HidePanel on its own panel.
		if(MainController.actualPlatform == RuntimePlatform.Android) {
			if(videoSettingsPanel_android!=null) {
				videoSettingsPanel_android.HidePanel();
			}
		}else {
			if(videoSettingsPanel!=null) {
				videoSettingsPanel.HideOnly();
			}
		}
		
		// The action is cleared after it runs, so each queued action runs once.
		if(currentDelegate != null) 
		{
			currentDelegate.Invoke(); 
			currentDelegate = null;
		}
		
		// The video button colour is reset after the new tab has been opened by the delegate.
		if(Button_Video!=null){
			Button_Video.TextColor = (Color32)buttonsTextColor;
		}
	}
	
	
	
	//
	// CONTROLS Panel
	//
	void OpenControlSettingsPanel()
	{
		CloseAudioSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseScenarioySettingsPanel();
		CloseVehicleySettingsPanel();
		
		if(Button_Controls!=null){
			Button_Controls.TextColor = Button_Controls.FocusTextColor;
		}
		if(controlsSettingsPanel!=null){
			controlsSettingsPanel.ShowPanel();
		}
		this.actualPanel = GeneralSettingsSubPanel.controls;
	}
	
	void CloseControlSettingsPanel()
	{	
		if(Button_Controls!=null){
			Button_Controls.TextColor = (Color32)buttonsTextColor;
		}
		
		// The controls sub-panel is hidden only while it is the current tab. Because Open methods
		// call Close before updating actualPanel, switching from controls to audio still sees
		// controls and hides it; the button colour is reset in every case.
		if(controlsSettingsPanel!=null 
			
			&& actualPanel == GeneralSettingsSubPanel.controls
			
		){
			controlsSettingsPanel.HidePanel();
		}
	}
	
	
	//
	// DIFFICULTY Panel
	//
	void OpenDifficultySettingsPanel()
	{
		CloseAudioSettingsPanel();
		CloseControlSettingsPanel();
		CloseScenarioySettingsPanel();
		CloseVehicleySettingsPanel();
		
		if(Button_Difficulty!=null){
			Button_Difficulty.TextColor = Button_Difficulty.FocusTextColor;
		}
		if(difficultySettingsPanel!=null){
			difficultySettingsPanel.ShowPanel();
		}
		this.actualPanel = GeneralSettingsSubPanel.difficulty;
	}
	
	void CloseDifficultySettingsPanel()
	{	
		if(Button_Difficulty!=null){
			Button_Difficulty.TextColor =(Color32)buttonsTextColor;
		}
		
		if(difficultySettingsPanel!=null){
			difficultySettingsPanel.HidePanel();
		}
	}
	
	
	//
	// SCENARIO Panel
	//
	void OpenScenarioSettingsPanel()
	{
		CloseAudioSettingsPanel();
		CloseControlSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseVehicleySettingsPanel();
		
		if(Button_Scenario!=null){
			Button_Scenario.TextColor = Button_Scenario.FocusTextColor;
		}
		if(scenarioSettingsPanel!=null){
			scenarioSettingsPanel.ShowPanel();
		}
		this.actualPanel = GeneralSettingsSubPanel.scenario;
	}
	
	void CloseScenarioySettingsPanel()
	{	
		if(Button_Scenario!=null){
			Button_Scenario.TextColor = (Color32)buttonsTextColor;
		}
		
		if(scenarioSettingsPanel!=null){
			scenarioSettingsPanel.HidePanel();
		}
	}
	
	
	//
	// VEHICLE Panel
	//
	void OpenVehicleSettingsPanel()
	{
		CloseAudioSettingsPanel();
		CloseControlSettingsPanel();
		CloseDifficultySettingsPanel();
		CloseScenarioySettingsPanel();
		
		if(Button_Vehicle!=null){
			Button_Vehicle.TextColor = Button_Vehicle.FocusTextColor;
		}
		if(vehicleSettingsPanel!=null){
			vehicleSettingsPanel.ShowPanel();
		}
		this.actualPanel = GeneralSettingsSubPanel.vehicle;
	}
	
	void CloseVehicleySettingsPanel()
	{	
		if(Button_Vehicle!=null){
			Button_Vehicle.TextColor = (Color32)buttonsTextColor;
		}
		
		if(vehicleSettingsPanel!=null){
			vehicleSettingsPanel.HidePanel();
		}
	}
	
	
	
	
	//
	// Save and Load
	//
	
	public void SaveAllSettings()
	{
		// Video settings are saved only when the global video flag is on; audio and controls are
		// always attempted.
		SaveAudioSettings();
		
		if(VideoSettingsPanelIsEnable()==true) {SaveVideoSettings();}
		
		SaveControlsSettings();
	}
	
	public void SaveAudioSettings()
	{
		// Audio prefs are saved through the static audio controller, so no sub-panel reference is
		// needed.
		FMainAudioController.SaveAllPrefs();
	}
	
	public void SaveVideoSettings()
	{
		if(videoSettingsPanel != null) {
			videoSettingsPanel.Save();
		}
		 else {
			Debug.LogWarning("FGUIGeneralSettingsPanel - videoSettingsPanel IS NULL, function Save() DO NOTHING");
		}
	}
	
	public void SaveControlsSettings()
	{
		if(controlsSettingsPanel != null) {
			controlsSettingsPanel.Save();
		}
		 else {
			Debug.LogWarning("FGUIGeneralSettingsPanel - controlsSettingsPanel IS NULL, function Save() DO NOTHING");
		}
	}
	
	//
	// Load
	//
	public void LoadAllSettings()
	{
		// Unlike saving, the video load is not gated by the global video flag; it runs whenever
		// the panel is assigned.
		LoadAudioSettings();
		
		LoadVideoSettings();
		
		LoadControlsSettings();
		
	}
	
	public void LoadAudioSettings()
	{
		// General volume prefs are loaded before the remaining audio prefs.
		FMainAudioController.LoadGeneralVolumePrefs();
		FMainAudioController.LoadAllPrefs();
	}
	
	public void LoadVideoSettings()
	{
		if(videoSettingsPanel != null) {videoSettingsPanel.Load();}
	}
	
	public void LoadControlsSettings()
	{
		// Controls are loaded through the global input controller rather than the controls
		// sub-panel.
		if(MainController.inputController != null) {MainController.inputController.LoadUserConfig();}
	}
}
