/*
 * Settings tab panel that brings the pause panel back and saves audio preferences when it closes.
 */
using UnityEngine;

public class SettingsPanelMain : FGUITabbedPanel
{	
	public FGUIBasePanel pausePanel;
	public dfControl	 mainSettingsPanel;
	
	public override void ShowPanel()
	{
		base.ShowPanel();
	}
	
		public void ShowInputMap()
	{
	}
	
	public void ShowMainSettings()
	{
		ActivateTabSubPanel(0);
		mainSettingsPanel.IsVisible = true;
	}
	
	public override void HidePanel()
	{
		base.HidePanel();
		pausePanel.ShowPanel();
		FMainAudioController.SaveAllPrefs();
	}
	
	/// <summary>
	/// True takes the full close path; false saves preferences and hides without reopening the
	/// pause panel.
	/// </summary>
	public override void HidePanel(bool customPref)
	{
		if (customPref)
		{
			HidePanel();
		}
		else
		{
			FMainAudioController.SaveAllPrefs();	
			base.HidePanel();
		}
	}
}
