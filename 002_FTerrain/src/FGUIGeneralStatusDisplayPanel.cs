/*
 * Shows a status message with an optional abort button and a loading animation. ShowPanelForTime
 * and the HidePanel(string, float) overload display text and then hide the panel after a delay
 * through FMonoTools.FInvoke, while the long ShowPanel overload stays up and stores an abort
 * callback. AbortButton reports true to that callback and hides, and every hide clears the
 * callback.
 */
using UnityEngine;
using System;

public class FGUIGeneralStatusDisplayPanel : FGUIPersistantBasePanel {
	
	public dfLabel			contentDisplay;
	public dfButton			abortButton;
	public FGUIBasePanel	loadingAnimation;
	
	Action<bool> abortCallback;
	
	public override void HidePanel ()
	{
		base.HidePanel();
		loadingAnimation.HidePanel();
		abortCallback = null;
	}
	
	public void HidePanel(string hideText, float time) {
	
		UpdatePanel(hideText);
		abortButton.IsVisible = false;
		
		FMonoTools.FInvoke(this.HidePanel, time);
	}
	
	public void ShowPanelForTime(string content, float time) {
		
		abortButton.IsVisible = false;
		
		UpdatePanel(content);
		ShowPanel();
		loadingAnimation.HidePanel();
		
		FMonoTools.FInvoke(this.HidePanel, time);
	}
	
	public void ShowPanel(string content, bool showAbort, string buttonText, Action<bool> abCallback = null, bool hideLoadingAnimation = false) {
		
		// The animation shows unless the caller asks to hide it.
		if(hideLoadingAnimation == false) {loadingAnimation.ShowPanel();}
		
		abortCallback = abCallback;
		
		
		abortButton.IsVisible = showAbort;
		
		UpdatePanel(content, buttonText);
		
		
		ShowPanel();
	}
	
	
	public void UpdatePanel(string content, string buttonContent = null) {
		
		contentDisplay.Text   = content;
		
		// A null or empty button text leaves the abort button's current label.
		if(buttonContent!=null   &&  !string.IsNullOrEmpty(buttonContent)) {
			
			FGUIButton.SetText(this.abortButton, buttonContent);
		}
	}
	
	public void AbortButton() {
		
		if(abortCallback!=null) {
			abortCallback(true);	
		}
		
		HidePanel();
	}
}
