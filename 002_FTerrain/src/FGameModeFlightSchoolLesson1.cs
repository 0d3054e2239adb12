/*
 * Scripted tutorial mode that teaches Mode2 stick controls one axis at a time. PreGameModeStart
 * locks and hides both touch sticks. PublicStart then starts a chain of timed Invoke calls that
 * show bubbles and unlock axes: Step0, then Step1, and after checkpoint 0, ShowPitch, Tip2 and
 * Tip3. OnDestroy unlocks the sticks again. Progress is written to the account stat TutorialState:
 * 1 on start, 2 on completion.
 */
using UnityEngine;
using System.Collections;

public class FGameModeFlightSchoolLesson1 : FGameMode 
{
	FRCControlModeHandler controlModeHandler;
	TouchJoystickArea leftStick;
	TouchJoystickArea rightStick;
	
	bool yawDisplayed;
	
	public override IEnumerator PreGameModeStart (){
		
		// A FRCControlModeHandler must exist in the scene, since both sticks are cached from it
		// for every later step.
		controlModeHandler = FindObjectOfType(typeof(FRCControlModeHandler)) as FRCControlModeHandler;
		
		leftStick   = controlModeHandler.leftStick;
		rightStick  = controlModeHandler.rightStick;
		
		controlModeHandler.SetControlMode(FRCControlMode.Mode2);

		leftStick.lockX = true;
		leftStick.lockY = true;
		rightStick.lockX = true;
		rightStick.lockY = true;

		leftStick.ToggleGraphics(false);
		rightStick.ToggleGraphics(false);
		
		// The sticks are locked and hidden before the base start-up coroutine runs and is awaited.
		yield return StartCoroutine(base.PreGameModeStart());
	}
	
	public override void OnDestroy (){
		base.OnDestroy();
		// Unity's object bool check skips sticks that were never cached or are already destroyed,
		// for example when the mode ends before PreGameModeStart ran.
		if(leftStick){
			leftStick.lockX = false;
			leftStick.lockY = false;
		}
		if(rightStick){
			rightStick.lockX = false;
			rightStick.lockY = false;
		}
	}
	
	public override void PublicStart (){
		base.PublicStart ();
		GameController.sceneGUIController.comicBubble.ShowBubble("We will learn the basic controls Height, Yaw and Pitch in Mode2",string.Empty, 5f, null);

		leftStick.ToggleGraphics(false);
		rightStick.ToggleGraphics(false);
		
		GameController.sceneGUIController.NavArrow(false);
		
		// The stat write is skipped when there is no account manager or no current account.
		if(FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null){
			FAccountsManager.sharedManager.CurrentAccount.SetStat("TutorialState", 1L, LorsaVex.GameDatumMergeCondition.IfBigger, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope.Game);
		}
		// Step0 fires 6 s later, after this 5 s bubble has closed. Step0 calls Step1 after the
		// same gap.
		Invoke("Step0", 6f);
	}
	
	public void Step0(){
		GameController.sceneGUIController.comicBubble.ShowBubble("Raise the left stick sligthly and bring it back down to turn on your vehicle",string.Empty, 5f, null);
		leftStick.ToggleGraphics(true);
		leftStick.lockX = true;
		// Only the vertical throttle axis is freed here. Yaw stays locked until checkpoint 0 is
		// reached.
		leftStick.lockY = false;
		Invoke("Step1", 6f);
	}
	
	public void Step1(){
		// If checkpoint 0 was reached during the 6 s wait, the throttle hint is skipped so it does
		// not replace the yaw instruction.
		if(!yawDisplayed)
			GameController.sceneGUIController.comicBubble.ShowBubble("Left stick vertical Axis controls the throttle, now raise it to take off",string.Empty, 5f, null);
	}
		
	public override void CheckpointReached (FGameModeCheckpoint ck, FPlayer player, int id)
	{
		base.CheckpointReached (ck, player, id);	
		// Id 0 unlocks yaw and starts the pitch chain: ShowPitch after 6 s, Tip2 7 s later, Tip3 6
		// s after that. Id 1 only shows a hint, and id 2 does nothing.
		if(id == 0){
			leftStick.lockX = false;
			yawDisplayed = true;
			GameController.sceneGUIController.comicBubble.ShowBubble("To control Yaw, move the stick left and right.",string.Empty, 4f, null);
			Invoke("ShowPitch",6f);
			
		}else if(id == 1){
			//height
			GameController.sceneGUIController.comicBubble.ShowBubble("Height, Yaw and Pitch are the most important controls, use them to fly trought the checkpoints",string.Empty, 5f, null);
		}else if(id == 2){
			
		}
	}
	
	public void ShowPitch(){
		rightStick.ToggleGraphics(true);
		rightStick.lockY = false;
		GameController.sceneGUIController.comicBubble.ShowBubble("Use the right stick vertical axis to control PITCH and move forward and backwards",string.Empty, 5f, null);
		Invoke("Tip2", 7f);
	}
	
	private void Tip2 (){
		GameController.sceneGUIController.NavArrow(true);
		GameController.sceneGUIController.comicBubble.ShowBubble("Follow the compass to pass through the checkpoints and complete the lesson",string.Empty, 5f, null);
		Invoke("Tip3",6f); 
	}
	private void Tip3 (){
		GameController.sceneGUIController.comicBubble.ShowBubble("Right Stick horizontal axis controls bank on vehicles that support it.",string.Empty, 5f, null);
		// Once this runs after the checkpoint 0 chain, no axis of either stick is locked any more.
		rightStick.lockX = false;
	}
	
	public override void LocalPlayerCompletedGameMode (){
		base.LocalPlayerCompletedGameMode();
		
		if(FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null){
			// A value of 2 marks the lesson as completed for the current account.
			FAccountsManager.sharedManager.CurrentAccount.SetStat("TutorialState", 2L, LorsaVex.GameDatumMergeCondition.IfBigger, LorsaVex.GDBSetMode.Overwrite, LorsaVex.GameDatumScope.Game);
		}
	}


}
