/*
 * Runs a scripted flying tutorial as a game mode. A chain of step methods, started from Update, by
 * Invoke or by accept-window callbacks, sets cState, and Update polls the pitch, roll, yaw and
 * throttle channels to decide when the next step fires. ShowStartGUI must run first, because it
 * stores the GUI controller and panel that FinalizePreGameModeStart and the steps use; PublicStart
 * then holds the plane kinematic and starts the chain with Step1. posReceived and negReceived
 * latch stick extremes, and guiLock keeps Update from advancing while a window or camera move is
 * pending. Until Step601 hands the camera to the vehicle, Update eases the cameras toward
 * currentCameraTarget.
 */
using UnityEngine;

public class FGameMode_Tutorial1_rcp : FGameMode_rcp
{
	// VARIABLES /////////
	public enum Tutorial1State
	{
		/// <summary>
		/// Phases polled by the switch in Update; a state with no case there, such as None, leaves
		/// Update doing only the camera easing.
		/// </summary>
		WaitingPitch,
		WaitingRoll,
		WaitingYaw,
		WaitingThrottle,
		WaitingLandingGear,
		WaitingTurnOff,
		WaitingTakeOffConfirm1,
		WaitingTakeOffConfirm2,
		WaitingLeftRoll,
		WaitingLeftRoll2,
		WaitingRightRoll,
		WaitingRightRoll2,
		WaitingLeftRudder,
		WaitingRightRudder,
		None
	}


	public FCameraTarget[] cameraPositions;
	/// <summary>
	/// Camera waypoints picked by index 0 to 5 as the steps progress, so the array needs at least
	/// six entries.
	/// </summary>
	public Transform[] cameraPositions_tr;

	private FGameGUIControllerRC guiController;

	FGUI_GameGUIPanel gameGUIPanel;

	/// <summary>
	/// Steps set this to None during transitions, so input is ignored until the next waiting state
	/// is set.
	/// </summary>
	private Tutorial1State cState;

	FInputChannel pitchInput;
	FInputChannel rollInput;
	FInputChannel yawInput;
	FInputChannel throttleInput;

	/// <summary>
	/// Progress marker the steps write as step.substep, for example 4.2 while the rudder check
	/// runs.
	/// </summary>
	public float currentStep;

	public FGameCamera cam;
	public Camera overlayGUICam;
	/// <summary>
	/// Transforms moved together by UpdateCamerasPosition; built in FinalizePreGameModeStart from
	/// the game camera and, if assigned, the overlay GUI camera.
	/// </summary>
	public Transform[] cameras;

	/// <summary>
	/// Groups chosen by index in ToggleGUIOverlay.
	/// </summary>
	public GameObject[] overlayGUI_groups;

	public Transform currentCameraTarget;

	/// <summary>
	/// When true, Update stops easing the cameras; set once the camera is within 0.1 of its target,
	/// or by Step601 when the camera controller takes over.
	/// </summary>
	private bool camMoveLock;
	/// <summary>
	/// Latches set once the watched axis has passed the positive or negative threshold, so the two
	/// extremes may be reached in different frames; each waiting step clears them before use.
	/// </summary>
	private bool posReceived;
	private bool negReceived;
	/// <summary>
	/// While true, Update still latches input but does not advance; set during camera moves and
	/// cleared by accept-window callbacks or a delayed UnlockGUI.
	/// </summary>
	private bool guiLock;

	/// <summary>
	/// Per-second factors multiplied by Time.deltaTime for the camera slerp in Update.
	/// </summary>
	public float movLerp = 2;
	public float rotLerp = 1;

	/// <summary>
	/// Take-off speed in kph shown in the Step601 hint; arcade physics shows half of it.
	/// </summary>
	public float takeOffSpeed = 30;
	/// <summary>
	/// Height thresholds compared with seaHeight scaled by 0.1 in Update.
	/// </summary>
	public float targetHeight_tekeoff1 = 15;
	public float targetHeight_tekeoff2 = 40;

	// METHODS //////////


	protected override void FinalizePreGameModeStart()
	{
		// Relies on guiController and gameGUIPanel already stored by ShowStartGUI; hides every
		// panel corner and both stick graphics so the steps can reveal them one at a time.
		base.FinalizePreGameModeStart();

		guiController.ToggleGameGUI(true);
		gameGUIPanel.topLeft.IsVisible = false;
		gameGUIPanel.topRight.IsVisible = false;
		gameGUIPanel.bottomLeft.IsVisible = false;
		gameGUIPanel.bottomCenter.IsVisible = false;
		gameGUIPanel.bottomRight.IsVisible = false;
		gameGUIPanel.leftStick.ToggleGraphics(false);
		gameGUIPanel.rightStick.ToggleGraphics(false);

		GameController.cameraController.SetCamera(0);
		cam = GameController.cameraController.actualCamera;

		cam.hasTarget = false;

		// Add overlay cam to list
		if(overlayGUICam!=null)
		{
			cameras = new Transform[2];
			cameras[0]=cam.transform;
			cameras[1]=overlayGUICam.transform;
		}
		else
		{
			cameras = new Transform[1];
			cameras[0]=cam.transform;
		}

		MainController.OnDifficultyModeChange(FDifficultyMode.Advanced,false);
		MainController.inputController.SetInputRate(FInputController.InputRateType.Low);

		// Set Battery fallback
		if(GameController.localPlayer.actualVehicle != null)
		{
			// Removing before adding keeps at most one subscription if this method runs more than
			// once on the same vehicle.
			GameController.localPlayer.actualVehicle.battery.onBatteryDepleted -= BatteryDepleted;
			GameController.localPlayer.actualVehicle.battery.onBatteryDepleted += BatteryDepleted;
		}

		ToggleGUIOverlay(-1);
		// Snaps the cameras onto waypoint 0 and then targets it, so the easing in Update starts
		// already at rest and locks at once.
		UpdateCamerasPosition(cameraPositions_tr[0].position,cameraPositions_tr[0].rotation);
		SetCameraTarget(cameraPositions_tr[0]);

		// Channels read every frame by Update; they must be fetched before any waiting state is
		// set.
		pitchInput = MainController.inputController.GetInput(InputId.Pitch);
		rollInput = MainController.inputController.GetInput(InputId.Bank);
		yawInput = MainController.inputController.GetInput(InputId.Yaw);
		throttleInput = MainController.inputController.GetInput(InputId.Throttle);

		// None keeps Update idle until Step101 sets the first waiting state.
		cState = Tutorial1State.None;
	}

	void BatteryDepleted()
	{
		// Unsubscribes first so the warning shows once; accepting it calls Retry through
		// BatteryDepletedAcceptCallback.
		GameController.localPlayer.actualVehicle.battery.onBatteryDepleted -= BatteryDepleted;
		MainController.persistantGUI.ShowAcceptWindow(BatteryDepletedAcceptCallback,"Battery depleted","Hum.... no more battery. Tutorial will restart with a new battery. In Free Flight you can activate Cold Fusion battery from the settings menu",true);
	}
	
	void BatteryDepletedAcceptCallback(int vl)
	{
		// The int from the accept window is ignored; any answer restarts the mode.
		GameController.gameMode.Retry();
	}

	public override void ShowStartGUI ()
	{

		// Must run before FinalizePreGameModeStart, which reads both fields; the as-cast leaves
		// gameGUIPanel null if the main panel is not an FGUI_GameGUIPanel.
		guiController = GameController.sceneGUIController;
		gameGUIPanel = guiController.gameGUIMainPanel as FGUI_GameGUIPanel;


		guiController.pauseMenu.gameModeStartMode = false;
		// All input stays locked until Step101 releases it, so the sticks cannot act during the
		// intro.
		MainController.inputController.ToggleTotalInputLock(true);
		StartCoroutine(GameController.gameMode.PreGameModeStart());

	}

	public override void PublicStart ()
	{

		base.PublicStart();

		if(MainController.persistantGUI!=null)
		{
			MainController.persistantGUI.HideLoadingScreen();
			MainController.persistantGUI.HideLogoScreen();
		}



		// Keeping the rigidbody kinematic holds the plane still through the ground steps; Step601
		// releases it.
		localGMPlayer.vehicle.this_rigidbody.isKinematic= true;

		GameController.sceneGUIController.comicBubble.ShowBubble("Welcome Pilot ! \n We will now learn the basic controls of your RC Plane",null,4);

		// Both sticks start fully locked; each step unlocks just the axis it teaches.
		gameGUIPanel.rightStick.lockX=true;
		gameGUIPanel.rightStick.lockY=true;
		gameGUIPanel.leftStick.lockX=true;
		gameGUIPanel.leftStick.lockY=true;

		// Invoke finds the method by name, so renaming a step method breaks the chain without a
		// compile error; the 4 s delay matches the welcome bubble's duration.
		Invoke("Step1",4);

	}

	public void SetCameraTarget(Transform tr)
	{
		// Re-setting the same target is ignored, so a settled camera stays locked.
		if(tr==currentCameraTarget)
			return;

		currentCameraTarget=tr;
		// Clearing the lock lets Update resume easing toward the new target.
		camMoveLock=false;

	}

	public void UpdateCamerasPosition(Vector3 tgt_pos, Quaternion tgt_rot)
	{
		// Update Cameras position
		for(int i=0; i<cameras.Length;i++)
		{
			if(cameras[i]!=null)
			{
				cameras[i].position = tgt_pos;
				cameras[i].rotation = tgt_rot;
			}
		}
	}


	public override void Update()
	{
		base.Update();

		// Steps and camera movement wait until the base mode reports the game started.
		if(!gameStarted)
			return;


		// CAMERA TUTORIAL

		switch(cState)
		{
		case Tutorial1State.None:
			break;
		// Advances only after pitch has passed above 0.9 and below -0.9, in either order, and
		// after the accept window has cleared guiLock.
		case Tutorial1State.WaitingPitch:


			if(!posReceived && pitchInput.fValue > 0.9f)
				posReceived=true;

			if(!negReceived && pitchInput.fValue < -0.9f)
				negReceived=true;
			
			if(negReceived && posReceived && !guiLock)
				Step2();

			break;
		case Tutorial1State.WaitingRoll:

			if(!posReceived && rollInput.fValue > 0.9f)
				posReceived=true;

			if(!negReceived && rollInput.fValue < -0.9f)
				negReceived=true;

			if(negReceived && posReceived && !guiLock)
				Step3();


			break;
		case Tutorial1State.WaitingYaw:

			if(!posReceived && yawInput.fValue > 0.9f)
				posReceived=true;
			
			if(!negReceived && yawInput.fValue < -0.9f)
				negReceived=true;
			
			if(negReceived && posReceived && !guiLock)
				Step4();

			break;
		case Tutorial1State.WaitingThrottle:

			// Throttle needs only the top extreme, above 0.9.
			if(!posReceived && throttleInput.fValue > 0.9f)
				posReceived=true;
			
			if(posReceived && !guiLock)
				Step42();

			break;
		case Tutorial1State.WaitingLandingGear:


			// Repeats the yaw check of WaitingYaw, this time to teach gear steering.
			if(!posReceived && yawInput.fValue > 0.9f)
				posReceived=true;
			
			if(!negReceived && yawInput.fValue < -0.9f)
				negReceived=true;
			
			if(negReceived && posReceived && !guiLock)
				Step5();
			
			break;
		case Tutorial1State.WaitingTurnOff:

			// Here posReceived means throttle fell below 0.05, the engine-off position.
			if(!posReceived && throttleInput.fValue < 0.05f)
				posReceived=true;
			
			if(posReceived && !guiLock)
				Step51();

			break;
		case Tutorial1State.WaitingTakeOffConfirm1:

			// seaHeight is scaled by 0.1 first, so with targetHeight_tekeoff1 = 15 the step fires
			// once seaHeight exceeds 150.
			if(!guiLock && (localGMPlayer.vehicle.seaHeight * 0.1f) > targetHeight_tekeoff1)
				Step61();

			break;
		case Tutorial1State.WaitingTakeOffConfirm2:
			
			if(!guiLock && (localGMPlayer.vehicle.seaHeight * 0.1f) > targetHeight_tekeoff2)
				Step612();
			
			break;
		case Tutorial1State.WaitingLeftRoll:
			
			// Lower 0.5 threshold, and one positive roll input is enough.
			if(!posReceived && rollInput.fValue > 0.5f)
				posReceived=true;
			
			if(posReceived && !guiLock)
				Step8();

			break;
		case Tutorial1State.WaitingLeftRoll2:
			
			// Both conditions must hold in the same frame: roll above 0.5 together with pitch
			// below -0.5.
			if(!posReceived && rollInput.fValue > 0.5f && pitchInput.fValue < -0.5f)
				posReceived=true;
			
			if(posReceived && !guiLock)
				Step9();
			
		break;
		case Tutorial1State.WaitingRightRoll2:
			
			// Mirror of the previous check, with roll below -0.5.
			if(!posReceived && rollInput.fValue < -0.5f && pitchInput.fValue < -0.5f)
				posReceived=true;
			
			if(posReceived && !guiLock)
				Step10_0();
			
		break;
		}

		if(!camMoveLock)
		{
			// t = movLerp * Time.deltaTime, e.g. 2 * 0.016 = 0.032 at 60 fps, so the camera closes
			// part of the remaining gap each frame and eases in without landing exactly.
			Vector3 newPos = Vector3.Slerp(cam.transform.position, currentCameraTarget.position, movLerp * Time.deltaTime);
			Quaternion newRot = Quaternion.Slerp(cam.transform.rotation, currentCameraTarget.rotation, rotLerp * Time.deltaTime);

			UpdateCamerasPosition(newPos,newRot);
			
			// Hence this 0.1 cut-off, which locks the camera instead of slerping forever; only the
			// game camera is measured, and the overlay camera follows the same values.
			if(Vector3.Distance(cam.transform.position, currentCameraTarget.position)  < 0.1f)
				camMoveLock = true;
		}


	}


	// GUI OVERLAY	
	void ToggleGUIOverlay(int id)
	{


		if(overlayGUI_groups!=null)
		{
			for(int i=0; i<overlayGUI_groups.Length;i++)
			{
				// Activates only the group at index id; -1 or any other out-of-range id hides them
				// all.
				overlayGUI_groups[i].SetActive(i == id);
			}
		}

	}

	void UnlockGUI ()
	{
		// Scheduled by name from Step41.
		guiLock=false;
	}

	/// <summary>
	/// Takes the single int that accept-window callbacks such as BatteryDepletedAcceptCallback
	/// receive.
	/// </summary>
	void UnlockGUI(int vl)
	{
		guiLock=false;
	}

	// STEPS //////////////////////////////////////////////////
	

	void Step1()
	{

		// Teaching steps share a pattern: set a waypoint, lock, wait 2.5 s for the camera to
		// travel, then a ...01 method resets the latches, sets the waiting state and shows an
		// accept window whose callback clears guiLock.
		SetCameraTarget(cameraPositions_tr[1]);
		cState = Tutorial1State.None;
		guiLock=true;
		posReceived=false;
		negReceived=false;

		Invoke("Step101",2.5f);
	}
	
	void Step101()
	{

		posReceived=false;
		negReceived=false;

		ToggleGUIOverlay (0);

		cState = Tutorial1State.WaitingPitch;

		// First point at which player input is accepted.
		MainController.inputController.ToggleTotalInputLock(false);
		
		gameGUIPanel.rightStick.ToggleGraphics(true);
		gameGUIPanel.rightStick.ToggleYAxisInfoDisplay(true,"Pitch");
		
		// guiLock stays true until this window is accepted and Step11 runs.
		guiController.comicBubble.ShowAcceptWindow("Pitch","Vertical axis of the right stick controls the elevator, allowing you to pitch up or down",Step11);
		gameGUIPanel.rightStick.lockY=false;
		currentStep = 1;
		

	}

	void Step11()
	{
		guiLock=false;

		GameController.sceneGUIController.comicBubble.ShowBubble("Move the elevator up and down to proceed",null);
		currentStep=1.1f;
	}

	void Step2()
	{


		gameGUIPanel.rightStick.ToggleYAxisInfoDisplay(false);
		GameController.sceneGUIController.comicBubble.ForceHideBubble();

		guiLock=true;
		currentStep = 2;
		
		SetCameraTarget(cameraPositions_tr[2]);
		Invoke("Step201",2.5f);


	}

	void Step201()
	{

		posReceived=false;
		negReceived=false;

		cState = Tutorial1State.WaitingRoll;
		ToggleGUIOverlay (1);

		gameGUIPanel.rightStick.lockX=false;
		gameGUIPanel.rightStick.ToggleXAxisInfoDisplay(true,"Roll");

		guiController.comicBubble.ShowAcceptWindow("Roll","Horizontal axis of the right stick controls the ailerons, wich will control vehicle roll",Step21);

	}

	void Step21()
	{
		guiLock=false;

		currentStep=2.2f; 
		GameController.sceneGUIController.comicBubble.ShowBubble("Move the stick left and right to proceed",null);
	}

	void Step3 ()
	{
		ToggleGUIOverlay( -1);
		gameGUIPanel.rightStick.ToggleXAxisInfoDisplay(false);
		GameController.sceneGUIController.comicBubble.ForceHideBubble();
		guiLock=true;

		SetCameraTarget(cameraPositions_tr[3]);
		Invoke("Step301",2.5f);
	}

	void Step301()
	{
		posReceived=false;
		negReceived=false;

		currentStep = 3;
		cState = Tutorial1State.WaitingYaw;
		gameGUIPanel.leftStick.ToggleGraphics(true);
		gameGUIPanel.leftStick.ToggleXAxisInfoDisplay(true,"Yaw");
		ToggleGUIOverlay(2);

		gameGUIPanel.leftStick.lockX=false;
		guiController.comicBubble.ShowAcceptWindow("Yaw","Horizontal axis of the left stick controls the rudder, wich controls yaw",Step31);


	}

	void Step31()
	{
		guiLock=false;
		
		GameController.sceneGUIController.comicBubble.ShowBubble("Move the left stick left and right to proceed",null);
		currentStep=3.1f;
		
	}

	void Step4 ()
	{

		ToggleGUIOverlay(-1);
		gameGUIPanel.leftStick.ToggleXAxisInfoDisplay(false,"Yaw");
		GameController.sceneGUIController.comicBubble.ForceHideBubble();
		guiLock=true;
		
		SetCameraTarget(cameraPositions_tr[4]);
		Invoke("Step401",2.5f);

	}

	void Step401()
	{

		posReceived=false;
		negReceived=false;

		currentStep = 4;
		// guiLock is still true from Step4; Step41 releases it one second after the window is
		// accepted.
		cState = Tutorial1State.WaitingThrottle;
		gameGUIPanel.leftStick.lockY=false;
		gameGUIPanel.leftStick.ToggleYAxisInfoDisplay(true,"Throttle");
		guiController.comicBubble.ShowAcceptWindow("Throttle","Vertical axis of the left stick controls your engine",Step41);
	}

	void Step41()
	{
		currentStep=4.1f;
		GameController.sceneGUIController.comicBubble.ShowBubble("Raise the left stick to increase engine power");
		Invoke("UnlockGUI",1);
	}

	void Step42()
	{
		gameGUIPanel.leftStick.ToggleYAxisInfoDisplay(false,"Throttle");
		gameGUIPanel.leftStick.ToggleXAxisInfoDisplay(true,"Rudder");

		posReceived=false;
		negReceived=false;

		// No camera move here, so the landing-gear check starts at once.
		guiLock=false;
		currentStep=4.2f;
		cState = Tutorial1State.WaitingLandingGear;	
		GameController.sceneGUIController.comicBubble.ShowBubble("Together with the rudder, the horizontal axis controls landing gear steering. Move the yaw stick left and right");


	}

	void Step5 ()
	{
		GameController.sceneGUIController.comicBubble.ForceHideBubble();

		gameGUIPanel.leftStick.ToggleXAxisInfoDisplay(false,"Throttle");

		cState = Tutorial1State.None;

		// guiLock is left false here; the None state alone blocks advancing until Step501 sets
		// WaitingTurnOff 2.5 s later.
		guiLock=false;
		SetCameraTarget(cameraPositions_tr[5]);
		Invoke("Step501",2.5f);
	}

	void Step501()
	{

		posReceived=false;
		negReceived=false;

		currentStep = 5;
		cState = Tutorial1State.WaitingTurnOff;	
		gameGUIPanel.leftStick.ToggleYAxisInfoDisplay(true,"Throttle");
		GameController.sceneGUIController.comicBubble.ShowBubble("Great, now lower back the stick to turn off the engine and complete pre-flight checks");

	}

	void Step51()
	{

		gameGUIPanel.leftStick.ToggleYAxisInfoDisplay(false,"Throttle");
		currentStep=5.1f;
		// Stays locked through the two status windows; Step601 clears it.
		guiLock=true;
		cState = Tutorial1State.None;
		GameController.sceneGUIController.comicBubble.ForceHideBubble();
		Invoke("Step511",0.5f);
	}

	void Step511()
	{
		guiController.comicBubble.ShowAcceptWindow("Status Bar","On the top left of corner the status bar will display important information such as battery/gas levels, damage, game mode timing and score",Step52);
		gameGUIPanel.topLeft.IsVisible=true;
	}

	void Step52()
	{
		Invoke("Step521",0.5f);
	}

	void Step521()
	{
		gameGUIPanel.topRight.IsVisible=true;
		// Altitude is shown as height above sea, matching the wording of the Step611 hint.
		guiController.heightDisplay.heightType=FGUIHeightDisplay.FGUIHeightDisplayType.Sea;

		guiController.comicBubble.ShowAcceptWindow("Top Right","On the top right of corner you'll find Pause, Respawn and Camera mode buttons.  Speed and current altitude are below.",Step6); 

	}

	void Step6()
	{

		guiLock=true;

		Invoke("Step601",1);
		



	}

	void Step601()
	{
		// Stops the tutorial camera easing for good; from here the camera controller follows the
		// vehicle.
		camMoveLock=true;

		GameController.cameraController.SetTarget(localGMPlayer.vehicle.cameraInfos);
		
		currentStep = 6;
		guiLock=false;

		posReceived=false;
		negReceived=false;

		// Zeroes both the stick and the throttle channel so the engine is off when physics is
		// enabled.
		gameGUIPanel.leftStick.y_input  = 0;
		throttleInput.SetValue(0);
		
		localGMPlayer.vehicle.this_rigidbody.isKinematic = false;

		cState = Tutorial1State.WaitingTakeOffConfirm1;	

		// takeOffSpeed is in kph and converted to the player's unit; with the default 30, arcade
		// physics shows 15 kph converted and rounded to two decimals.
		if(MainController.arcadePhysics)
		{
			GameController.sceneGUIController.comicBubble.ShowBubble("Gently raise the left stick up to gain speed and use the horizontal axis of left stick to make sure you stay straight.\nWhen you hit "+FTools.RoundFloat(FUnitConverter.GeneralSpeedConvert(takeOffSpeed /2,SpeedUnits.kph,MainController.wantedSpeedUnit,false),2)+MainController.wantedSpeedUnit+"  drop the right stick down to take off");
		}
		else
		{
			GameController.sceneGUIController.comicBubble.ShowBubble("Gently raise the left stick up to gain speed and use the horizontal axis of left stick to make sure you stay straight.\nWhen you hit "+FTools.RoundFloat(FUnitConverter.GeneralSpeedConvert(takeOffSpeed,SpeedUnits.kph,MainController.wantedSpeedUnit,false),2)+MainController.wantedSpeedUnit+"  drop the right stick down to take off");
		}



	}

	void Step61()
	{
		guiLock=true;
		cState = Tutorial1State.None;
		GameController.sceneGUIController.comicBubble.ForceHideBubble();
		Invoke("Step611",1);

	}

	void Step611 ()
	{

		guiLock=false;

		posReceived=false;
		negReceived=false;

		// Converted from meters only for display; the check in Update uses the raw value.
		GameController.sceneGUIController.comicBubble.ShowBubble("great job!. Now go up to a height of "+FTools.RoundFloat(FUnitConverter.GeneralMeasureConvert(targetHeight_tekeoff2,MeasureUnits.Meter,MainController.wantedMeasureUnit,false),2)+MainController.wantedMeasureUnit+"  (above sea level) of altitude to proceed");
		cState = Tutorial1State.WaitingTakeOffConfirm2;	
		

	}

	void Step612 ()
	{
		guiLock=true;
		cState = Tutorial1State.None;
		GameController.sceneGUIController.comicBubble.ForceHideBubble();

		// Accepting this window continues with Step7.
		guiController.comicBubble.ShowAcceptWindow("Speed and Height","Tap the speed and height indicators to switch between the various modes",Step7);


	}

	void Step7()
	{
		// Update cannot advance for one second; Step701 clears the lock.
		guiLock=true;

		posReceived=false;
		negReceived=false;
		GameController.sceneGUIController.comicBubble.ShowBubble("Ok, now that we are high and safe we will learn some basic maneuvers.\n Use the right stick horizontal axis (Ailerons) to gently roll left");
		cState = Tutorial1State.WaitingLeftRoll;	
		gameGUIPanel.rightStick.ToggleXAxisInfoDisplay(true,"Roll");
		currentStep=7;

		Invoke("Step701",1);

	}

	void Step701()
	{
		guiLock=false;
	}

	void Step8()
	{
		// From here the steps follow each other straight away, without camera moves or accept
		// windows.
		guiLock=false;

		posReceived=false;
		negReceived=false;
		GameController.sceneGUIController.comicBubble.ShowBubble("You can perform a tight turn by applying aileron and elevator input together. \n Use both the horizontal and vertical axis of the right stick to turn left");
		cState = Tutorial1State.WaitingLeftRoll2;
		gameGUIPanel.rightStick.ToggleYAxisInfoDisplay(true,"Pitch");
		currentStep=8;
	}

	void Step9 ()
	{
		guiLock=false;

		posReceived=false;
		negReceived=false;
		GameController.sceneGUIController.comicBubble.ShowBubble("Fantastic, now perform a tight curve towards the right, and remember to always keep an eye on your height from the ground");
		cState = Tutorial1State.WaitingRightRoll2;	

	}

	void Step10_0 ()
	{
		
		guiLock=false;

		posReceived=false;
		negReceived=false;
		GameController.sceneGUIController.comicBubble.ForceHideBubble();
		gameGUIPanel.rightStick.ToggleXAxisInfoDisplay(false);
		gameGUIPanel.rightStick.ToggleYAxisInfoDisplay(false);
		cState = Tutorial1State.None;	
		gameGUIPanel.topRight.IsVisible=false; 

		// The message depends on the physics mode; both windows continue to Step11_0.
		if(MainController.arcadePhysics)
			guiController.comicBubble.ShowAcceptWindow("Physics Mode","Currently you are flying with arcade physics, the flight model is semi realistic but with a few tweaks towards gameplay. Try out realistic once you feel confident with the controls. ",Step11_0);
		else
			guiController.comicBubble.ShowAcceptWindow("Difficulty Mode","Currently you are flying with electronic stabilization which will help you keep the plane stable, you can switch stabilization mode from the settings menu reachable trough the gears icon in the pause menu.",Step11_0);




	}

	void Step11_0()
	{
		GameController.sceneGUIController.comicBubble.ShowBubble("Great Job Pilot you have completed the first flight school lesson ! You are now certified for flying in RC Plane 3",null,8);
		// The 8 s delay matches the bubble's duration before the completion is reported.
		Invoke("Step12_0",8);
	}

	void Step12_0()
	{
		GameModeCompletedBy(localGMPlayer.player);
	}

	// DISPOSAL //////////////


	public override void OnDestroy()
	{
		// Hide pending GUI, not cleared after coroutine is destroyed
		if(GameController.sceneGUIController!=null)
			GameController.sceneGUIController.comicBubble.ForceHideAll();

		// Unsubscribing stops BatteryDepleted from calling Retry once this mode is gone.
		if(GameController.localPlayer!=null && GameController.localPlayer.actualVehicle!=null)
			GameController.localPlayer.actualVehicle.battery.onBatteryDepleted -= BatteryDepleted;

		// Reset Scene Gui
		if(gameGUIPanel!=null)
		{
			// Restores the corners and axis labels the tutorial hid, for whatever scene GUI
			// follows.
			gameGUIPanel.topLeft.IsVisible=true;
			gameGUIPanel.topRight.IsVisible=true;
			gameGUIPanel.bottomLeft.IsVisible=true;
			gameGUIPanel.bottomCenter.IsVisible=true;
			gameGUIPanel.bottomRight.IsVisible=true;

			if(gameGUIPanel.leftStick != null)
			{
				gameGUIPanel.leftStick.ToggleXAxisInfoDisplay(false);
				gameGUIPanel.leftStick.ToggleYAxisInfoDisplay(false);

			}

			if(gameGUIPanel.rightStick != null)
			{
				gameGUIPanel.rightStick.ToggleXAxisInfoDisplay(false);
				gameGUIPanel.rightStick.ToggleYAxisInfoDisplay(false);
				
			}
		}

		base.OnDestroy();
	}
}
