/*
 * Shows the first-login choice panel and adapts it to whether a social platform is active. Without
 * one, the platform button is hidden and the panel shrinks to noSocialPlatformPanelHeight. With
 * one, the label reads "Use <name>" and the panel returns to the height it had when first shown.
 * The button handlers hide the panel and hand off to FLoginManager or the fast-register panel.
 */
using UnityEngine;

public class FGUIFirstLoginPanel : FGUIPersistantBasePanel {
	
	public const string offlineText	 = "Tap the account button on the top left corner of the main menu to create an online account, sync all your progress and take full advantage of RC Heli 3 network features.";
	
	public dfButton socialPlatformButton;
	
	public dfLabel socialPlatformlabel;
	
	private float defaultPanelHeight;
	
	public float noSocialPlatformPanelHeight	 = 300;
	
	public override void ShowPanel() {
		
		// The layout is adjusted before the base class shows the panel.
		InternalShowPanel();
		
		base.ShowPanel();
		
	}
	
	public void InternalShowPanel() {
		
		// Caches the first height read as the default. This runs before any shrink, so later shows
		// can restore the original size.
		if( this.dfControl != null && defaultPanelHeight == 0 ) defaultPanelHeight = this.dfControl.Size.y;
		
		if( !FSocialPlatform.ActiveSocialPlatform ) {
			
			DisableSocialPlatformButton();
			
		} else {
			
			// The button is configured only when both the label and the button are assigned.
			if( socialPlatformlabel != null && socialPlatformButton != null ) {
			
				socialPlatformlabel.Text = "Use " + FSocialPlatform.ActiveSocialPlatform.HumanReadableName + "\nto create an Account";
				
				socialPlatformButton.IsInteractive		 = true;
				socialPlatformButton.enabled			 = true;
				socialPlatformButton.IsVisible			 = true;
				
				if( this.dfControl != null ) {
					
					if( this.dfControl.Size.y != defaultPanelHeight )
						this.dfControl.Height = defaultPanelHeight;
					
				}
				
			}
			
		}
		
	}
	
	private void DisableSocialPlatformButton() {
		
		socialPlatformButton.IsInteractive		 = false;
		socialPlatformButton.enabled			 = false;
		
		socialPlatformButton.IsVisible			 = false;
		
		if( this.dfControl != null ) this.dfControl.Height = noSocialPlatformPanelHeight;
			
	}
	
	public void SocialPlatformButton() {
		
		HidePanel();
		
		FLoginManager.instance.LoginThroughSocialPlatform();
		
	}
	
	public void OfflineMode() {
		
		HidePanel();
		
		MainController.persistantGUI.ShowFastRegisterPanel( FAccountsManager.sharedManager.offlineMode );
		
	}
	
	public void FinalOfflineMode( int vl ) {
		
		// Any value passed in leads to going offline.
		FLoginManager.instance.GoOffline();
		
	}
	
	public void LoginButton() {
		
		HidePanel();
		
		FLoginManager.instance.ManageLoginPanel();
		
	}
	
}
