/*
 * Sub-panel that shows the controls settings group and sizes its controller to fit the child
 * panels that apply. Showing first sets the controller height to zero and hides the input map. It
 * then shows the accelerometer panel only when the device has an accelerometer, and the control
 * mode panel only when a handler is found, adding each shown panel's height. Hiding closes all
 * three children, then the base panel, then saves the input map configuration. The visibility
 * handler is subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;

public class FGUIControlsSettings : FGUIGeneralSubPanel {
	
		public dfControl controller; // - used to get the panel size  and show hide the panel 
#region Fields
		/**
		 *  controlModePanel - panel to handle control modes
		 * 
		 */
		public ControlMode_panel controlModePanel;
		public FGUIGeneralSubPanel accelerometerSettings;
		public FGUIInputMapPanel inputMapPanel;
		

		GameObject controlsSettingsPanelGO;

		dfControl dfControlsSettingsPanel;	// panel with controls
		
		/// <summary>
		/// Keeps VisibleChange from being added or removed more than once on repeated calls.
		/// </summary>
		bool eventsRegistered = false; // it is an indication if events were registered

#endregion
		void RegisterEvents(){
			
			if(eventsRegistered)
				return;

			controller.IsVisibleChanged += VisibleChange;
			eventsRegistered = true;
		}
		void DeRegisterEvents(){
			if(!eventsRegistered)
				return;
			controller.IsVisibleChanged -= VisibleChange;
			
			eventsRegistered = false;
			
		}
		override public void Start () {
			
			base.Start();
			RegisterEvents();
		}

		public void OnDestroy(){
			DeRegisterEvents();
		}
#region Open close
		override public void ShowPanel(){
			base.ShowPanel();
			// Height restarts at zero so repeated shows don't keep growing; e.g. an accelerometer
			// panel of 100 plus a control mode panel of 80 gives 180.
			controller.Size = new Vector2( controller.Size.x, 0);
			if(inputMapPanel != null)
				inputMapPanel.HidePanel();
			
			if(accelerometerSettings != null )
			{
				if(MainController.hasAccellerometer)
				{
					accelerometerSettings.ShowPanel();
					if(accelerometerSettings.dfPanel != null){
						accelerometerSettings.dfPanel.ZOrder = 0;
						controller.Size = new Vector2( controller.Size.x,  controller.Size.y + accelerometerSettings.dfPanel.Size.y );
					}
				}
				else
					accelerometerSettings.HidePanel();
			}
			if(controlModePanel != null)
			{
				if(controlModePanel.FindFRCControlModeHandler())
				{
					controlModePanel.ShowPanel();
					if(controlModePanel.dfPanel != null){
						controlModePanel.dfPanel.ZOrder = 0;
						controller.Size = new Vector2( controller.Size.x, controller.Size.y + controlModePanel.dfPanel.Size.y);
					}
				}
				else
					controlModePanel.HidePanel();
			}
			
			
			
		}
		
		override public void HidePanel(){
			
			if(controlModePanel != null)
				controlModePanel.HidePanel();
			
			if(accelerometerSettings != null )
				accelerometerSettings.HidePanel();
			
			if(inputMapPanel != null)
				inputMapPanel.HidePanel();
			
			base.HidePanel();
			// Runs after hiding, so input map changes are written whenever the panel closes.
			Save();
		}
#endregion
		public void Save()
		{
			if(inputMapPanel != null)
				inputMapPanel.SaveConfiguration();
		}
#region events handlers
		public void VisibleChange(dfControl cnt, bool st){
			if(st)
				ReadValues();
		}
		
		
		public void ReadValues()
		{
			
		}
#endregion
}
