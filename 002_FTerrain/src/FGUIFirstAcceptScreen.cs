/*
 * Shows a first screen with a delayed exit. In the loader scene, the continue button appears after
 * continueButtonWaitTime seconds. In any other scene type, the screen dismisses itself after the
 * same delay. ContinueButtonPressed loads the main menu only from the loader scene, then hides the
 * panel.
 */
using UnityEngine;

public class FGUIFirstAcceptScreen : FGUIPersistantBasePanel {
	
	public dfControl continueButton;
	
	public float continueButtonWaitTime 	 = 5;
	
	public override void Start() {
		
		base.Start();
		
		if( continueButton != null ) continueButton.IsVisible = false;
		
		// Both delayed calls go through Invoke by method name, so the named methods must keep
		// these exact names.
		if( MainController.sceneController.sceneType == FSceneType.LoaderScene )
			Invoke( "EnableContinueButton", continueButtonWaitTime );
		
		else Invoke( "ContinueButtonPressed", continueButtonWaitTime );
		
	}
	
	private void EnableContinueButton() {
		
		if( continueButton != null ) continueButton.IsVisible = true;
		
	}
	
	public void ContinueButtonPressed() {
		
		if( MainController.sceneController.sceneType == FSceneType.LoaderScene )
			MainController.LoadMainMenu();
		
		HidePanel();
		
	}
	
}
