/*
 * Runs the second flying lesson as a chain of steps. ShowStartGUI caches the GUI panels and locks
 * input. FinalizePreGameModeStart resets panels, input rate and difficulty, and PublicStart holds
 * the plane kinematic and shows the first bubble. Each step either starts the next one through a
 * bubble's accept callback or an Invoke by method name, or sets cState so that Update polls stick
 * inputs, height or landing and calls the next step once the condition holds. The flags
 * posReceived, negReceived and guiLock are shared by every waiting step: the step clears the two
 * received flags, and Update advances only while guiLock is false.
 */
using UnityEngine;

public class FGameMode_Tutorial2_rcp : FGameMode_rcp
{
    #region CONSTRUCTOR
    #endregion

    #region REFERENCES
    /// <summary>
    /// Selects which condition Update polls. None means nothing is polled and the lesson is driven
    /// by timers or callbacks.
    /// </summary>
    public enum Tutorial2State
    { 
        None,
        WaitingThrottleOff,
        WaitingComplexRollLeft,
        WaitingLanding,
        WaitingLandingHeight2,
        ControlRateSwitch
    }
    #endregion

    /// <summary>
    /// Runs after the base pre-start. It relies on guiController and gameGUIPanel having been
    /// cached by ShowStartGUI, so ShowStartGUI must run first.
    /// </summary>
    protected override void FinalizePreGameModeStart()
    {

        base.FinalizePreGameModeStart();

        guiController.ToggleGameGUI(true);

        // Passing -1 matches no index, so every checkpoint and overlay group is switched off.
        ToggleTutorialCheckpoint(-1);
        ToggleGUIOverlay(-1);

        landingStrip = GameController.vehicleHomesController.GetVehicleHome(landingStripName) as FVehicleHomeLandingStrip;

        MainController.OnDifficultyModeChange(FDifficultyMode.Advanced, false);

        MainController.inputController.SetInputRate(FInputController.InputRateType.Low);

        // These panels stay hidden until the lesson reveals them: bottomCenter in Step1, and
        // bottomLeft and bottomRight in Step601.
        this.gameGUIPanel.bottomCenter.IsVisible = false;
        this.gameGUIPanel.bottomLeft.IsVisible = false;
        this.gameGUIPanel.bottomRight.IsVisible = false;

        if(GameController.localPlayer.actualVehicle != null)
        {
            // Removing before adding keeps a repeated call from subscribing the handler twice.
            GameController.localPlayer.actualVehicle.battery.onBatteryDepleted -= BatteryDepleted;
            GameController.localPlayer.actualVehicle.battery.onBatteryDepleted += BatteryDepleted;
        }

        // The channels are fetched once here and read every frame by Update. Update dereferences
        // them, so this must run before the state leaves None.
        pitchInput = MainController.inputController.GetInput(InputId.Pitch);
        rollInput = MainController.inputController.GetInput(InputId.Bank);
        yawInput = MainController.inputController.GetInput(InputId.Yaw);
        throttleInput = MainController.inputController.GetInput(InputId.Throttle);

        cState = Tutorial2State.None;

    }

    /// <summary>
    /// Unsubscribes itself first so the window is shown only once per depletion. Accepting the
    /// window restarts the mode through Retry.
    /// </summary>
    void BatteryDepleted()
    {
        GameController.localPlayer.actualVehicle.battery.onBatteryDepleted -= BatteryDepleted;
        MainController.persistantGUI.ShowAcceptWindow(new FGUIWindowDelegate(BatteryDepletedAcceptCallback), "Battery depleted", "Hum.... no more battery. Tutorial will restart with a new battery. In Free Flight you can activate Cold Fusion battery from the settings menu", true, null);
    }

    void BatteryDepletedAcceptCallback(int vl)
    {
        GameController.gameMode.Retry();
    }

    /// <summary>
    /// Caches the GUI controller and panel used by all later steps and locks all input until Step01
    /// releases it. It starts PreGameModeStart on GameController.gameMode rather than on this
    /// instance.
    /// </summary>
    public override void ShowStartGUI()
    {

        guiController = GameController.sceneGUIController;
        gameGUIPanel = guiController.gameGUIMainPanel as FGUI_GameGUIPanel;

        guiController.pauseMenu.gameModeStartMode = false;

        MainController.inputController.ToggleTotalInputLock(true);

        StartCoroutine(GameController.gameMode.PreGameModeStart());

    }

    public override void PublicStart()
    {
        base.PublicStart();

        if (MainController.persistantGUI != null)
        {
            MainController.persistantGUI.HideLoadingScreen();
            MainController.persistantGUI.HideLogoScreen();
        }

        // The plane is held kinematic until the player lowers the throttle and Step04 releases it.
        localGMPlayer.vehicle.this_rigidbody.isKinematic = true;

        // Accepting this window runs Step01, which unlocks both sticks that are locked just below.
        GameController.sceneGUIController.comicBubble.ShowAcceptWindow("Lesson 2", "Hello Pilot, \n In this lesson we will take off, learn the basics of navigation and even attempt a landing. \n Goog luck pilot ! ", Step01);
        this.gameGUIPanel.rightStick.lockX = true;
        this.gameGUIPanel.rightStick.lockY = true;
        this.gameGUIPanel.leftStick.lockX = true;
        this.gameGUIPanel.leftStick.lockY = true;

    }

    /// <summary>
    /// Activates only the checkpoint whose index equals id. For example, id 2 with seven entries
    /// leaves only entry 2 active. Later steps index up to 6, so the array needs at least seven
    /// entries.
    /// </summary>
    public void ToggleTutorialCheckpoint(int id)
    {
        for (int a = 0; a < tutorial_checkpoints.Length; a++)
            tutorial_checkpoints[a].SetActive(a==id);
    }

    /// <summary>
    /// Setting the same target again returns early, so camMoveLock is cleared only when the target
    /// actually changes.
    /// </summary>
    public void SetCameraTarget(Transform tr)
    {
        if (tr == currentCameraTarget)
            return;

        currentCameraTarget = tr;
        camMoveLock = false;

    }

    /// <summary>
    /// Moves every non-null camera transform to the same pose. Null slots are skipped.
    /// </summary>
    public void UpdateCamerasPosition(Vector3 tgt_pos, Quaternion tgt_rot)
    {
        for (int a = 0; a < cameras.Length; a++)
        {
            if (cameras[a] != null)
            {
                cameras[a].position = tgt_pos;
                cameras[a].rotation = tgt_rot;
            }
        }
    }

    /// <summary>
    /// base.Update also finishes terrain loading and updates players, so it runs even before the
    /// game has started. The state checks run only after that.
    /// </summary>
    public override void Update()
    {
        base.Update();

        if (!gameStarted)
            return;

        switch (cState)
        {
            case Tutorial2State.None:
                // do nothing
                break;
            // The roll above 0.5, pitch below -0.5 and yaw above 0.3 must all hold in the same
            // frame. Once seen, posReceived latches, so the sticks may be released before guiLock
            // clears.
            case Tutorial2State.WaitingComplexRollLeft:
                if (!posReceived)
                {
                    if (rollInput.fValue > 0.5f && pitchInput.fValue < -0.5f && yawInput.fValue > 0.3f)
                        posReceived = true;
                }

                if (posReceived && !guiLock)
                    Step101();

                break;
            // inputRateChangeReceived is set by InputRateChanged. Step101 moves the state to None,
            // so it is called once.
            case Tutorial2State.ControlRateSwitch:

                if (inputRateChangeReceived && !guiLock)
                    Step101();

                break;
            // Height is seaHeight scaled by FUnitConverter.scale_multiplier. With the default
            // targetHeight_landing2 of 25, the scaled height must drop below 25.
            case Tutorial2State.WaitingLandingHeight2:
                if (!posReceived)
                    if (localGMPlayer.vehicle.seaHeight * FUnitConverter.scale_multiplier < targetHeight_landing2)
                        posReceived = true;

                if(posReceived && !guiLock)
                {
                    Step602();
                }

                break;
            // Needs landingStrip, which FinalizePreGameModeStart looks up by landingStripName.
            // Step7 sets the state to None, so landing is reported once.
            case Tutorial2State.WaitingLanding:
                if (!posReceived)
                    if (landingStrip.isVehicleLanded(localGMPlayer.vehicle))
                        posReceived = true;

                if (posReceived && !guiLock)
                {
                    Step7();
                }

                break;
                
            // Throttle below 0.08 counts as off. negReceived latches, so a later throttle rise
            // does not undo it.
            case Tutorial2State.WaitingThrottleOff:
                if (!negReceived)
                    if (throttleInput.fValue < 0.08f)
                        negReceived = true;

                if (negReceived && !guiLock)
                {
                    Step04();
                }

                break;
              

        }

    }

    #region PRIVATE MEMBERS

    /// <summary>
    /// Both are assigned in ShowStartGUI, and almost every step dereferences gameGUIPanel.
    /// </summary>
    private FGameGUIControllerRC guiController;
    private FGUI_GameGUIPanel gameGUIPanel;

    public float movLerp = 2.0f;
    public float rotLerp = 1.0f;
    public float takeOffSpeed = 30.0f;
    /// <summary>
    /// Heights are in meters. The bubbles convert them to MainController.wantedMeasureUnit, and
    /// Update compares targetHeight_landing2 against the scaled sea height.
    /// </summary>
    public float targetHeight_landing1 = 38.0f;
    public float targetHeight_landing2 = 25.0f;
    public float targetHeight_tekeoff2 = 40.0f;
    public float targetHeight_cruise = 50.0f;

    public FCameraTarget[] cameraPositions;
    public Transform[] cameraPositions_tr;

    /// <summary>
    /// Indexed directly by steps 0 to 6 through ToggleTutorialCheckpoint and
    /// GameController.SetTarget.
    /// </summary>
    public GameObject[] tutorial_checkpoints;

    Tutorial2State cState;

    FInputChannel pitchInput;
    FInputChannel rollInput;
    FInputChannel yawInput;
    FInputChannel throttleInput;

    /// <summary>
    /// Set to 1 by Step101 and to 2 by Step2 and Step201.
    /// </summary>
    public float currentStep;

    #region CAMERAS
    public FGameCamera cam;
    public Camera overlayGUICam;
    public Transform[] cameras;
    public GameObject[] overlayGUI_groups;
    public Transform currentCameraTarget;
    #endregion

    public string       landingStripName;
    public FVehicleHomeLandingStrip landingStrip;

    bool camMoveLock;
    /// <summary>
    /// posReceived and negReceived latch a detected condition until the next waiting step clears
    /// them. guiLock blocks Update from advancing while a bubble or timer is pending.
    /// </summary>
    bool posReceived;
    bool negReceived;
    bool guiLock;
    bool inputRateChangeReceived;

    #endregion

    /// <summary>
    /// Same one-active rule as ToggleTutorialCheckpoint, but a null array is tolerated.
    /// </summary>
    void ToggleGUIOverlay(int id)
    {
        if (overlayGUI_groups != null)
        {
            for (int a = 0; a < overlayGUI_groups.Length; a++)
                overlayGUI_groups[a].SetActive(a == id);
        }
    }

    void UnlockGUI()
    {
        guiLock = false;
    }

    /// <summary>
    /// Same as UnlockGUI but takes an int, matching the window callback signature used by
    /// BatteryDepletedAcceptCallback.
    /// </summary>
    void UnlockGUI(int vl)
    {
        guiLock = false;
    }

    #region CONTENT

    /// <summary>
    /// Releases the input lock set in ShowStartGUI and activates checkpoint 0. Step0101 is invoked
    /// by its name string, so renaming it silently breaks the chain.
    /// </summary>
    void Step01()
    {
        MainController.inputController.ToggleTotalInputLock(false);
        this.gameGUIPanel.rightStick.lockX = false;
        this.gameGUIPanel.rightStick.lockY = false;
        this.gameGUIPanel.leftStick.lockX = false;
        this.gameGUIPanel.leftStick.lockY = false;
        this.ToggleTutorialCheckpoint(0);
        Invoke("Step0101", 1);
    }

    void Step0101()
    {
        guiController.comicBubble.ShowAcceptWindow("Take Off", "Use what you have learned in the first lesson to take off and reach the first checkpoint", Step02);
    }

    /// <summary>
    /// guiLock stays true for one second so Update cannot advance before Step03 shows the
    /// instruction and clears it.
    /// </summary>
    void Step02()
    {
        posReceived = false;
        negReceived = false;
        this.guiLock = true;
        this.cState = Tutorial2State.WaitingThrottleOff;


        Invoke("Step03", 1.0f);
    }

    void Step03()
    {
        GameController.sceneGUIController.comicBubble.ShowBubble("Lower the throttle stick to begin");
        this.guiLock = false;
    }


    /// <summary>
    /// Ends the throttle wait and lets physics act on the plane.
    /// </summary>
    void Step04()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        this.guiLock = true;
        this.cState = Tutorial2State.None;

        localGMPlayer.vehicle.this_rigidbody.isKinematic = false;

    }

    /// <summary>
    /// Subscribes InputRateChanged with remove-then-add to avoid duplicates. guiLock blocks Update
    /// for 0.5 s until Step1001 runs.
    /// </summary>
    void Step1()
    {
        ToggleTutorialCheckpoint(-1);

        inputRateChangeReceived = false;
        this.cState = Tutorial2State.ControlRateSwitch;

        MainController.inputController.onInputRateApplied -= InputRateChanged;
        MainController.inputController.onInputRateApplied += InputRateChanged;

        this.guiLock = true;

        this.posReceived = false;
        this.negReceived = false;


        FGUITipController.TimedToggleTip("InputRates", -1);

        GameController.sceneGUIController.comicBubble.ShowBubble("You can switch control rates to change the reactivity of your plane.\nYou have 3 presets of increasing sensitivity of the controls and vehicle reaction.\nTap the button and reach control rate setting 3 to proceed.");
        this.gameGUIPanel.bottomCenter.IsVisible = true;
        this.gameGUIPanel.topRight.IsVisible = false;

        Invoke("Step1001", 0.5f);

    }

    void Step1001()
    {
        this.guiLock = false;
    }

    /// <summary>
    /// Only InputRateType.High sets the flag. Other rates leave it unchanged.
    /// </summary>
    void InputRateChanged(FInputRCRates ir)
    {
        if(ir.type == FInputController.InputRateType.High)
            inputRateChangeReceived = true;
    }

    /// <summary>
    /// Unsubscribes from rate changes and resets the state. After 7 s, Step102 shows checkpoint 1,
    /// matching the 7 s bubble and tip.
    /// </summary>
    void Step101()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        GameController.sceneGUIController.comicBubble.ShowBubble("You can also customize your control rates using the sensibility interface. From there you can also customize your vehicle trim usefull when electronic stabilization is turned off ",null, 7);
        FGUITipController.TimedToggleTip("TrimSensibility", 7);
        MainController.inputController.onInputRateApplied -= InputRateChanged;


        posReceived = false;
        negReceived = false;
        cState = Tutorial2State.None;
        currentStep = 1;

        Invoke("Step102", 7);

    }

    void Step102()
    {
        ToggleTutorialCheckpoint(1);
        GameController.SetTarget(tutorial_checkpoints[1]);
        this.gameGUIPanel.topRight.IsVisible = true;
        GameController.sceneGUIController.comicBubble.ShowBubble("You compass will display your current target direction and current wind direction (red arrow).\n Use the green dot on the compass to allign with the heading of your target.\nReach next checkpoint to proceed");
    }

    /// <summary>
    /// Hides the bubble, then Step201 shows checkpoint 2 after one second.
    /// </summary>
    void Step2()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        currentStep = 2;

        Invoke("Step201", 1);
    }

    void Step201()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        ToggleTutorialCheckpoint(2);
        GameController.SetTarget(tutorial_checkpoints[2]);
        GameController.sceneGUIController.comicBubble.ShowBubble("Bring your throttle to about 50% to achieve a normal cruise speed and reach next checkpoint",null, 4.0f);
        FGUITipController.TimedToggleTip("LookBackButton", 7);
        this.guiLock = true;
        currentStep = 2;
    }

    void Step3()
    {
        Invoke("Step301", 0.5f);
    }
    void Step301()
    {
        ToggleTutorialCheckpoint(3);
        GameController.SetTarget(tutorial_checkpoints[3]);
        // Converts targetHeight_cruise from meters to the user's unit, rounds it to two decimals
        // and appends the unit name.
        GameController.sceneGUIController.comicBubble.ShowBubble("Head for the next checkpoint\nBring your altitude (above sea level) to around " + FTools.RoundFloat(FUnitConverter.GeneralMeasureConvert(targetHeight_cruise, MeasureUnits.Meter, MainController.wantedMeasureUnit, false), 2) + MainController.wantedMeasureUnit, null, 5);
    
    }

    void Step4()
    {
        Invoke("Step401", 0.5f);
        
    }

    void Step401()
    {
        ToggleTutorialCheckpoint(4);
        GameController.SetTarget(tutorial_checkpoints[4]);
        GameController.sceneGUIController.comicBubble.ShowBubble("Head for the next checkpoint\nlower your throttle to about 25%",null, 4.0f);
    }

    /// <summary>
    /// Each of these steps waits 0.5 s before the next checkpoint appears through the Invoke by
    /// name.
    /// </summary>
    void Step5()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        Invoke("Step501", 0.5f);
    }

    void Step501()
    {
        ToggleTutorialCheckpoint(5);
        GameController.SetTarget(tutorial_checkpoints[5]);
        GameController.sceneGUIController.comicBubble.ShowBubble("Head for the next checkpoint\n bring your height to around " + FTools.RoundFloat(FUnitConverter.GeneralMeasureConvert(targetHeight_landing1, MeasureUnits.Meter, MainController.wantedMeasureUnit, false), 2) + MainController.wantedMeasureUnit);
    }


    /// <summary>
    /// Overlay group 0 is shown here. Step601 then arms the landing height wait with guiLock
    /// cleared.
    /// </summary>
    void Step6()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        ToggleGUIOverlay(0);
        Invoke("Step601", 0.5f);
    }


    void Step601()
    {
        ToggleTutorialCheckpoint(6);
        GameController.SetTarget(tutorial_checkpoints[6]);
        this.gameGUIPanel.bottomLeft.IsVisible = true;
        this.gameGUIPanel.bottomRight.IsVisible = true;
        GameController.sceneGUIController.comicBubble.ShowBubble("Follow the approach path.\nLower the FLAPS (bottom left corner button) to achieve a lower stall speed and more gentle touch down.\n Your throttle should be around 10% at this stage");

        cState = Tutorial2State.WaitingLandingHeight2;
        guiLock = false;

        posReceived = false;
        negReceived = false;
    }

    /// <summary>
    /// Locks and stops polling, then Step603 arms the landing wait after one second.
    /// </summary>
    void Step602()
    {
        guiLock = true;
        cState = Tutorial2State.None;

        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        Invoke("Step603", 1.0f);
    }

    /// <summary>
    /// Clearing the target and posReceived before switching to WaitingLanding keeps the earlier
    /// height result from counting as a landing.
    /// </summary>
    void Step603()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();

        FGUITipController.TimedToggleTip("LandingGears", 7);
        GameController.sceneGUIController.comicBubble.ShowBubble("Use your elevator to slow down you descent. Be carefull not to stall.");

        guiLock = false;
        
        posReceived = false;
        GameController.SetTarget(null);

        cState = Tutorial2State.WaitingLanding;
    }

    /// <summary>
    /// Stops polling first. The congratulation window appears after one second, and accepting it
    /// completes the mode for the local player.
    /// </summary>
    void Step7()
    {
        Invoke("Step701", 1.0f);
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        cState = Tutorial2State.None;
    }
    void Step701()
    {
        GameController.sceneGUIController.comicBubble.ForceHideBubble();
        GameController.sceneGUIController.comicBubble.ShowAcceptWindow("Congratulations !", "Great job you have completed this lesson. Practice in free flight landings with different stabilization settings, wind conditions and runway length", Step702);
    }

    void Step702()
    {
        GameModeCompletedBy(localGMPlayer.player);
    }

    #endregion

    #region CLEANUP

    /// <summary>
    /// Undoes the lesson's GUI changes: it hides bubbles, drops the battery handler, makes all five
    /// panels visible and turns off the stick axis info. The base cleanup runs last.
    /// </summary>
    public override void OnDestroy()
    {

        if(GameController.sceneGUIController != null)
        {
            GameController.sceneGUIController.comicBubble.ForceHideAll();
        }

        if (GameController.localPlayer != null && GameController.localPlayer.actualVehicle != null)
            GameController.localPlayer.actualVehicle.battery.onBatteryDepleted -= BatteryDepleted;

        if (gameGUIPanel != null)
        {
            this.gameGUIPanel.topLeft.IsVisible = true;
            this.gameGUIPanel.topRight.IsVisible = true;
            this.gameGUIPanel.bottomLeft.IsVisible = true;
            this.gameGUIPanel.bottomCenter.IsVisible = true;
            this.gameGUIPanel.bottomRight.IsVisible = true;
            if (gameGUIPanel.leftStick != null)
            {
                gameGUIPanel.leftStick.ToggleXAxisInfoDisplay(false);
                gameGUIPanel.leftStick.ToggleYAxisInfoDisplay(false);
            }
            if (gameGUIPanel.rightStick != null)
            {
                gameGUIPanel.rightStick.ToggleXAxisInfoDisplay(false);
                gameGUIPanel.rightStick.ToggleYAxisInfoDisplay(false);
            }
        }

        base.OnDestroy();

    }

    #endregion

}
