using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;

/// <summary>
/// Input controller.
/// Registers input from different sources (platform) and gives Pulsed and Axis abstraction.
///  
/// </summary>
public class FInputController : MonoBehaviour 
{
	private const string FINPUT_PCMAIN_CONFIGURATION_NAME="PC Main";
	
	/// <summary>
	/// Stops chat inputs
	/// </summary>
	public static bool chatInputLock;

	#region Input Platform
	public InputPlatformType inputType;
	[HideInInspector]
	public int inputTypeID;
	public bool accelerometerControls;
	public bool accelerometerActive;
	public bool accelerometerCamera;
	public FAccelerometerHandler accelHandler;	
	public AccelMainMode accelMainMode;
	public AccelModeX accelModeX;
	public AccelModeY accelModeY;

	#endregion
	
	#region Configurations
	public string defaultInputConfiguration;
	#endregion
	
	#region inputs 
	//Used to "clone" the sate of all inputs on a player, for serving them on the click raycast to cmd entites.
	public FInputChannel[] inputs;
	//Input blockage
	public bool inputLock = false;	//Cameras and commands POV
	public bool playerInputLock = false;	//gameplay
	#endregion

	#region debug
	public bool inputDebug = false;
	public string[] connectedJoysticks;
	public FDebugGUITicket debugGUIDelegate;
	#endregion
	
	/// <summary>
	/// Joystick calibration on Pc only. For evoid inputs with, and without throttle on the same axis
	/// </summary>
	#region joystick calibration
	/// <summary>
	/// For storing known joysticks that need calibration, dual axis throttleType
	/// </summary>
	public JoyNameAssociator[] joystickAssociations;
	/// <summary>
	/// after calibration, saves the result
	/// </summary>
	public ThrottleType actualThrottleType;
	/// <summary>
	/// The required type for the actual joystick, also save/load
	/// </summary>
	public ThrottleType joystickThrottleType;
	#endregion

	/// <summary>
	/// Round joystick helps to feel the rounded joystick while Square one is easy
	/// to create a full scale value
	/// </summary>
	/// <value>The round joystick compensator.</value>
	public float roundJoystickCompensator=1.33f;

	public GameObject pcInputManageObj;
	public GameObject touchFingerManagerObj;

	#region local player inputs
	/// <summary>
	/// Indicates this inputController should give the inputs to the local Player or not(attached on player , ..)
	/// </summary>
	public bool localPlayerInputs=false;
	#endregion

	#region Dependant Classes
	// Accelerometer support
	public Action<bool> onAccellerometerControlsStatusChange;
	public Action<bool> onAccellerometerToggle;
	
	public Action<AccelModeX> onAccellerometerXModeChange;
	public Action<AccelModeY> onAccellerometerYModeChange;
	public Action<bool> onAccellerometerCameraStatusChange;

	
	public Action<AccelMainMode> onAccelMainModeChange;
	#endregion
	
	
	#region Public Vars
	/// <summary>
	/// The Input configurations found by this input controller, other than the PC Main and MOBILE configurations
	/// </summary>
	public string[] inputConfigurations;
	
	public bool totalInputLock = false; 
	#endregion
	
	protected float deltaTime;
	protected bool camRotL;
	protected float camRotDt;

	bool eventsRegistered=false;
	private bool selectConfig;
	public bool handleKeyboardInfoPanel;
	private int tmpJid;

	/// <summary>
	/// Builds the rate list as the given rates plus one trailing custom slot, so with three rates
	/// the array holds four and index 3 is the custom rate. UpdateCustomInputRate runs first so
	/// that slot holds the stored or default values.
	/// </summary>
	public void SetupInputRates(FInputRCRates[] rts)
	{
		// rts must not be null. Its length sets how many rates NextInputRate cycles through.
		currentInputRates = new FInputRCRates[rts.Length+1];
		UpdateCustomInputRate();
		for (int i = 0; i < currentInputRates.Length; i++) 
		{
			if(i==currentInputRates.Length-1)
			{
				currentInputRates[i]=customInputrate;
			}
			else
			{
				currentInputRates[i] = rts[i];
			}
		}
	}

	/// <summary>
	/// Updates the custom input rate from the stored values of the actual vehicle, or the defaults.
	/// </summary>
	public void UpdateCustomInputRate()
	{
		// Each axis falls back to its default on its own, so a vehicle with only some keys saved
		// gets a mix of saved and default values.
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_bI_s",true,true))
		{
			customInputrate.rollRate = FPlayerPrefs.GetFloat(string.Concat( FGameData.actualVehicle.name,"_bI_s"),true,true);
		}
		else
		{
			customInputrate.rollRate= defaultCustomInputRate.rollRate;
		}
		
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_pI_s",true,true))
		{
			customInputrate.pitchRate = FPlayerPrefs.GetFloat(string.Concat( FGameData.actualVehicle.name,"_pI_s"),true,true);
		}
		else
		{
			customInputrate.pitchRate = defaultCustomInputRate.pitchRate;
		}
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_yI_s",true,true))
		{
			customInputrate.yawRate = FPlayerPrefs.GetFloat(string.Concat( FGameData.actualVehicle.name,"_yI_s"),true,true);
		}
		else
		{	
			customInputrate.yawRate = defaultCustomInputRate.yawRate;
		}
		
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_tI_s",true,true))
		{
			customInputrate.throttleRate = FPlayerPrefs.GetFloat(string.Concat( FGameData.actualVehicle.name,"_tI_s" ),true,true);
		}
		else
		{
			customInputrate.throttleRate=defaultCustomInputRate.throttleRate;
		}
	}
	
	
	/// <summary>
	/// Filled by SetupInputRates. NextInputRate indexes this array, so it must be set before a rate
	/// change is requested.
	/// </summary>
	public FInputRCRates[] currentInputRates;
	public FInputRCRates customInputrate;
	public FInputRCRates defaultCustomInputRate;
	
	public FInputRCRates[] defaultInputRates;
	
	public static string F_CUSTOM_INPUT_CONFIGURATION_NAME="Custom";
	public Action<FInputRCRates> onInputRateApplied;
	
	//Also used as id for selection
	public enum InputRateType
	{
		Low=0,
		Med=1,
		High=2,
		Custom=3
	}//InputRateType

	/// <summary>
	/// Saves the inputrates as playerprefs.
	/// </summary>
	/// <remarks>keys are actualVehicleName+"_XX_s" where:
	/// XX= pI = Pitch, bI = Bank, yI = Yaw, tI = Throttle
	/// </remarks> 
	public void SaveCustomInputRate()
	{
		// Reads the values the user set on the channels, so it must run after they have been
		// changed. It both saves them under the vehicle name and mirrors them into
		// customInputrate.
		FInputChannel ch = GetInput(InputId.Pitch);
		FPlayerPrefs.SetFloat(string.Concat(FGameData.actualVehicle.name, "_pI_s"),ch.userSensibility,true,true,LorsaVex.GameDatumMergeCondition.Always );
		customInputrate.pitchRate = ch.userSensibility;
		
		ch = GetInput(InputId.Bank);
		FPlayerPrefs.SetFloat(string.Concat(FGameData.actualVehicle.name, "_bI_s"),ch.userSensibility,true,true,LorsaVex.GameDatumMergeCondition.Always );
		customInputrate.rollRate = ch.userSensibility;
		
		ch = GetInput(InputId.Yaw);
		FPlayerPrefs.SetFloat(string.Concat(FGameData.actualVehicle.name, "_yI_s"),ch.userSensibility,true,true,LorsaVex.GameDatumMergeCondition.Always );
		customInputrate.yawRate = ch.userSensibility;
		
		ch = GetInput(InputId.Throttle);
		FPlayerPrefs.SetFloat(string.Concat(FGameData.actualVehicle.name, "_tI_s"),ch.userSensibility,true,true,LorsaVex.GameDatumMergeCondition.Always );
		customInputrate.throttleRate = ch.userSensibility;
	}
	
	/// <summary>
	/// Sets the input rate applying the required rates
	/// </summary>
	/// <param name="nm">Nm.</param>
	public void SetInputRate( FInputController.InputRateType nm )
	{
		// Matches by type, not by position, and applies only the first match. If no rate has that
		// type, nothing changes.
		if (currentInputRates != null) 
		{
			for (int i = 0; i < currentInputRates.Length; i++) 
			{
				if(currentInputRates[i].type == nm)
				{
					ApplyInputRate(currentInputRates[i]);
					break;
				}
			}
		}
	}
	private int cInputrate=0;
	/// <summary>
	/// Changes the current input rate to the next in the array
	/// </summary>
	public void NextInputRate()
	{
		// cInputrate only ever increases here, so the negative branch is never reached from this
		// method.
		cInputrate++;
		if(cInputrate>=currentInputRates.Length)
		{
			cInputrate=0;
		}
		else if(cInputrate<0)
		{
			cInputrate=currentInputRates.Length-1;			
		}
		ApplyInputRate(currentInputRates[cInputrate]);
	}
	
	/// <summary>
	/// Applies the input rate to the Pitch, Bank, Yaw and Throttle inputs
	/// </summary>
	/// <param name="rt">Rt.</param>
	protected void ApplyInputRate(FInputRCRates rt)
	{
		// Keeps the cycle index in step with the applied rate. This relies on the enum value
		// equalling the rate's position in currentInputRates.
		cInputrate = (int)rt.type;
		FInputChannel ch = GetInput(InputId.Pitch);
		ch.userSensibility = rt.pitchRate;

		ch = GetInput(InputId.Bank);
		ch.userSensibility = rt.rollRate;

		ch = GetInput(InputId.Yaw);
		ch.userSensibility = rt.yawRate;

		ch = GetInput(InputId.Throttle);
		ch.userSensibility = rt.throttleRate;
		// Listeners are told only after all four channels have been updated.
		if(onInputRateApplied!=null)
		{
			onInputRateApplied(rt);
		}
	}
	
	/// <summary>
	/// Sets up the inputs for the inputController
	/// </summary>
	/// <remarks> Inputs must have same id positions as InputId </remarks>
	public void SetupInputs()
	{
		//for each input... correspding to the different InputId values set
		inputs = new FInputChannel[Enum.GetValues(typeof(InputId)).Length];
		// Each channel index equals its InputId value. GetInput and SetInput index by the enum
		// cast, so InputId values must run 0..N-1 with no gaps.
		for (int i = 0; i < inputs.Length; i++) 
		{
			inputs[i] = new FInputChannel(i);
		}
		inputs[(int)InputId.Bank].name = "Bank";
		inputs[(int)InputId.Pitch].name = "Pitch";
		// This name ends in a space, so GetAxis("Yaw") and GetButton("Yaw") will not find this
		// channel.
		inputs[(int)InputId.Yaw].name = "Yaw ";
		inputs[(int)InputId.Throttle].name = "Throttle";
	}
	
	public void SavePlayerprefs()
	{
	}
	

	public void LoadPlayerPrefs()
	{
		// Tilt settings are only loaded on devices that report an accelerometer. Otherwise the
		// serialized values stay as they are.
		if(MainController.hasAccellerometer)
		{
			if(FPlayerPrefs.HasKey("AccXM",true,true))
			{
				SetAccelerometerXMode((AccelModeX)FPlayerPrefs.GetInt("AccXM" , true,true));
			}
			if(FPlayerPrefs.HasKey("AccYM",true,true))
			{
				SetAccelerometerYMode((AccelModeY)FPlayerPrefs.GetInt("AccYM",true,true));
			}
			if(FPlayerPrefs.HasKey("AccCNT",true,true))
			{
				accelerometerControls = FPlayerPrefs.GetBool("AccCNT",true,true);
			}
			if(FPlayerPrefs.HasKey("AccCAM",true,true))
			{
				accelerometerCamera = FPlayerPrefs.GetBool("AccCAM",true,true);
			}
			if(FPlayerPrefs.HasKey("AccMM",true,true))
			{
				// The main mode is applied last. It calls SetAccelerometerControlsStatus and
				// SetAccelerometerCameraStatus, which overwrite the AccCNT and AccCAM values
				// loaded just above.
				SetAccelerometerMainMode((AccelMainMode)FPlayerPrefs.GetInt("AccMM",true,true));
			}
		}
	}

	/// <summary>
	/// Sets this input controller to some platform type 
	/// </summary>
	/// <param name="type">1 = Joystick, 2 = 3axis joystick, 0 = Keyboard</param>
	public void SetInputType(int type)
	{
		// Only 0, 1 and 2 are accepted. Anything else is logged and the current type is left
		// unchanged.
		if(type<0 || type>2)
		{
			Debug.LogError("FInputController - SetInputType(" +type + ") FAILED!");
			return;
		}
		else
		{
			inputTypeID=type;
			switch(type)
			{
				case 0:
					inputType=InputPlatformType.Keyboard;
					joystickThrottleType=ThrottleType.Gravity;
					// The Throttle channel must exist, so SetupInputs has to have run before this.
					inputs[(int)InputId.Throttle].joyAdditiveAxis=false;
				break;
				case 1:
					inputType=InputPlatformType.Joystick;
					SetJoystickType(ThrottleType.Gravity);
				break;
				case 2:
					inputType=InputPlatformType.Joystick;
					SetJoystickType(ThrottleType.NoGravity);
				break;
			}//switch type
		}//id OK
	}//SetInputType

	/// <summary>
	/// Toggles the accelerometer.
	/// </summary>
	public void ToggleAccelerometer(bool st)
	{
		// The event fires even when the state did not change, so listeners may be called with the
		// same value again.
		if(st!=accelerometerActive)
		{
			accelerometerActive=st;
		}
		//Fire event 
		if(onAccellerometerToggle!=null)
		{
			onAccellerometerToggle(accelerometerActive);
		}
	}//swithAccelerometer
	
	/// <summary>
	/// Sets the accelerometer controls status, also sets the graphic behaviour for the accelerometer controls
	/// </summary>
	/// <param name="st">active state</param>
	public void SetAccelerometerControlsStatus(bool st)
	{
		// The value is only written to prefs when it actually changes. Listeners are notified
		// every time.
		bool storeSt = !(accelerometerControls == st);
		accelerometerControls=st;
		
		if(storeSt)
		{
			FPlayerPrefs.SetBool("AccCNT",accelerometerControls,true,true,LorsaVex.GameDatumMergeCondition.Always);
		}
		
		if(onAccellerometerControlsStatusChange!=null)
			onAccellerometerControlsStatusChange(st);
		//set the direction mode of accelerometer
		SetAccelerometerXMode(accelModeX);
		SetAccelerometerYMode(accelModeY);
	}//SetAccelerometerControlsStatus
	
	/// <summary>
	/// Sets the accelerometer camera status. Also sets the graphics behaviour
	/// </summary>
	/// <param name="st">State.</param>
	public void SetAccelerometerCameraStatus(bool st)
	{
		bool storeSt = !(st == accelerometerCamera);
		accelerometerCamera=st;
		if(storeSt)
		{
			FPlayerPrefs.SetBool("AccCAM",accelerometerCamera,true,true,LorsaVex.GameDatumMergeCondition.Always);
		}
		
		if(onAccellerometerCameraStatusChange!=null)
			onAccellerometerCameraStatusChange(accelerometerCamera);
	}//SetAccelerometerCameraStatus
	
	/// <summary>
	/// Sets the accelerometer main mode.
	/// None, Controls or Camera
	/// </summary>
	/// <param name="md">FAccelMainMode instance</param>
	public void SetAccelerometerMainMode(AccelMainMode md)
	{
		// The main mode decides both flags, so Controls and Camera are never active together when
		// set through this method.
		bool storeSt = !(md == accelMainMode);
		accelMainMode=md;
		switch(md)
		{
			case AccelMainMode.None:
				SetAccelerometerControlsStatus(false);
				SetAccelerometerCameraStatus(false);
			break;
			case AccelMainMode.Controls:
				SetAccelerometerControlsStatus(true);
				SetAccelerometerCameraStatus(false);
			break;
			case AccelMainMode.Camera:
				SetAccelerometerControlsStatus(false);
				SetAccelerometerCameraStatus(true);
			break;
		}//switch md
		
		if(storeSt)
		{
			FPlayerPrefs.SetInt("AccMM",(int)accelMainMode,true,true,LorsaVex.GameDatumMergeCondition.Always);
		}
		
		if(onAccelMainModeChange!=null)
			onAccelMainModeChange(accelMainMode);
	}//SetAccelerometerMainMode
	
	/// <summary>
	/// Sets the accelerometer x mode.
	/// </summary>
	/// <param name="md">Md.</param>
	public virtual void SetAccelerometerXMode(AccelModeX md)
	{
		bool storeSt = !(md == accelModeX);
		accelModeX=md;
		if(storeSt)
		{
			FPlayerPrefs.SetInt("AccXM",(int)accelModeX,true,true,LorsaVex.GameDatumMergeCondition.Always);
		}
		//AccelHandler modifies
		switch(md)
		{
			case AccelModeX.Yaw:
				// Yaw forces a positive X multiplier and Bank forces a negative one. Calling
				// either mode repeatedly leaves the sign the same rather than flipping it back and
				// forth.
				accelHandler.axisDirMultiplers.x = Mathf.Abs(accelHandler.axisDirMultiplers.x);
				break;
			case  AccelModeX.Bank:
				if(accelHandler.axisDirMultiplers.x>0)
				{
					accelHandler.axisDirMultiplers.x = -accelHandler.axisDirMultiplers.x;
				}
				break;
		}
		if(onAccellerometerXModeChange!=null)
			onAccellerometerXModeChange(accelModeX);
	}//
	
	/// <summary>
	/// Sets the accelerometer y mode.
	/// </summary>
	/// <param name="md">Md.</param>
	public virtual void SetAccelerometerYMode(AccelModeY md)
	{
		bool storeSt = !(md == accelModeY);
		accelModeY=md;		
		if(storeSt)
		{
			FPlayerPrefs.SetInt("AccYM",(int)accelModeY,true,true,LorsaVex.GameDatumMergeCondition.Always);
		}
		
		if(onAccellerometerYModeChange!=null)
			onAccellerometerYModeChange(accelModeY);
	}//


	//--------------	DEBUG		 ---------------------------//
	
	public void DebugGUISetup()
	{
		debugGUIDelegate = new FDebugGUITicket();
		debugGUIDelegate.name = "Input Controller";
		debugGUIDelegate.active = true;
		debugGUIDelegate.onGUIDelegate = new FDebugGUITicket.OnGUIDelegate(COnGUI);
		if(GameController.debugGUIController!=null)
			GameController.debugGUIController.RegisterDebugSpace(debugGUIDelegate);
	}

	public virtual void COnGUI()
	{		
		if(!inputDebug)
			return;
		//First make sure joysticks are checked
		if(GUILayout.Button("CheckForJoystick"))
		{
			CheckControlConfigurations();
		}

		DebugChannels();
	}

	public void DebugChannels()
	{
		for (int i = 0; i < inputs.Length; i++) 
		{
			if(inputs[i]!=null && inputs[i].debug)
			{
				GUILayout.Label(""+inputs[i].name + "   val= " + inputs[i].fValue);
			}
		}
	}
	
	public void ConfigurationSelectionGUI()
	{

	}//ConfigurationSelectionGUI

	/// <summary>
	/// Writes the InputManager's current bindings to UserInputConfig.fiXml in persistentDataPath.
	/// </summary>
	public void SaveActualConfiguration()
	{
		using(FileStream file = File.Create(Application.persistentDataPath + "/UserInputConfig.fiXml"))
		{
			new System.Xml.Serialization.XmlSerializer(typeof(List<TeamUtility.IO.AxisConfiguration>)).Serialize(file, TeamUtility.IO.InputManager.CurrentConfiguration.axes);
		}
	}
	
	/// <summary>
	/// Puts the bindings saved by SaveActualConfiguration back into the InputManager's current
	/// configuration; without a saved file the bindings stay as they are.
	/// </summary>
	public void LoadUserConfig()
	{
		string path = Application.persistentDataPath + "/UserInputConfig.fiXml";
		if(!File.Exists(path)) return;
		using(FileStream file = File.OpenRead(path))
		{
			TeamUtility.IO.InputManager.CurrentConfiguration.axes = (List<TeamUtility.IO.AxisConfiguration>)new System.Xml.Serialization.XmlSerializer(typeof(List<TeamUtility.IO.AxisConfiguration>)).Deserialize(file);
		}
	}//devInputConfig

	public void LoadDefaultConfig()
	{
		
	}
	private void SaveDefaultConfig()
	{
	

	}//SaveLastFixedConfiguration

	public void CheckDefaultConfig()
	{
	}
	
	public void AddKeyConfiguration()
	{
	}
	
	public void RemoveKeyConfiguration()
	{
	}
	
	public void CheckControlConfigurations()
	{

	}
	
	private void CheckConfigurationValidity()
	{
		LoadUserConfig();
	}

	public void SetInputManagerConfiguration(string config)
	{

	}//setInputManagerconfiguration

	public void SetJoystickIdForAxis(int jId)
	{

	}//
	
	/// <summary>
	/// Sets the joystick type, either 2 or 3 axis joystick
	/// </summary>
	/// <param name="tp">Tp.</param>
	public void SetJoystickType(ThrottleType tp)
	{
		joystickThrottleType = tp;
		
		// The switch is on the calibrated actualThrottleType, not on tp. An additive throttle axis
		// is only turned on when the calibrated type is NoGravity and the requested type is
		// Gravity.
		switch (actualThrottleType) 
		{
			case ThrottleType.Gravity:
				inputs[(int)InputId.Throttle].joyAdditiveAxis = false;
			break;
			case ThrottleType.NoGravity:	
				switch (tp) 
				{
					case ThrottleType.Gravity:
						inputs[(int)InputId.Throttle].joyAdditiveAxis = true;
						break;
					case ThrottleType.NoGravity:
						inputs[(int)InputId.Throttle].joyAdditiveAxis = false;						
						break;
				}//switch tp
				break;
		}//switch actual
	}//
	

	
	/// <summary>
	/// Gets a new array with a copy of every input.
	/// </summary>
	/// <returns>The input copy safe.</returns>
	public FInputChannel[] GetAllInputsCopy(bool copyCallbacks)
	{
		FInputChannel[] copy = new FInputChannel[inputs.Length];
		for (int i = 0; i < inputs.Length; i++) 
		{
			// Each channel is rebuilt through the copy constructor. copyCallbacks decides whether
			// the copies also carry the input callbacks.
			copy[i] = new FInputChannel(inputs[i],copyCallbacks);
		}
			
		return copy;
	}//InputCopySafe

	#region unity callbacks
	public virtual void OnLevelWasLoaded()
	{
		Setup();	
	}

	public virtual void Start()
	{
		RegisterEvents();
	}//Start


	public virtual void OnDestroy()
	{
		DeRegisterEvents();
	}//OnDestroy	
	#endregion

	#region Event Management
	void RegisterEvents()
	{
		// Guards against adding the same handlers twice, which would make each one run twice.
		if(eventsRegistered)
		{
			return;
		}
		FLoginManager.evt_PlayerLoggedIn += PlayerLoggedIn;
		// Needs inputs to be set up already. The handler channels are cached so DeRegisterEvents
		// removes them from the same instances.
		screenshotInputChannel = GetInput(InputId.Screeenshot);
		if( screenshotInputChannel != null)
		{
			screenshotInputChannel.onInput += OnScreenshotInput;
		}			
		helpInputCh = GetInput(InputId.Help);
		if(helpInputCh!=null)
		{
			helpInputCh.onInput += OnHelpInput;
		}
		inputRateCh= GetInput(InputId.ControlRate);
		if(inputRateCh!=null)
		{
			inputRateCh.onInput += OnControlRateInput;
		}
		eventsRegistered=true;
	}

	void DeRegisterEvents()
	{
		if(!eventsRegistered)
		{
			return;
		}
		FLoginManager.evt_PlayerLoggedIn -= PlayerLoggedIn;

		if(screenshotInputChannel!=null)
		{
			screenshotInputChannel.onInput -= OnScreenshotInput;
		}
		
		if(helpInputCh!=null)
		{
			helpInputCh.onInput -= OnHelpInput;
		}
		if(inputRateCh!=null)
		{
			inputRateCh.onInput -= OnControlRateInput;
		}
		eventsRegistered=false;
	}
	#endregion
	
	public void PlayerLoggedIn()
	{
		LoadPlayerPrefs();
		CheckConfigurationValidity();
		SetupLocalPlayerInputs();
	}

	public virtual void Awake()
	{
		// Registers this as the global controller before scene setup, because the setup code
		// reaches back through MainController.
		MainController.inputController = this;
		Setup();
		// The PC input manager object is only kept when the input type is Keyboard.
		if(pcInputManageObj!=null && inputType != InputPlatformType.Keyboard )
		{
			Destroy(pcInputManageObj);
		}
	}	
	
	
	private void Setup()
	{
		//On Game scene let the gamecontroller know that this "controller" is up 
		switch(MainController.actualSceneType)
		{
		case FSceneType.MainMenu:
			MenuSceneSetup();
			break;
		case FSceneType.GameScene:
			StartCoroutine( GameSceneSetup() );
			break;
		case FSceneType.LoaderScene:
			break;
		}//switch
	}//Setup
	
	public virtual void MenuSceneSetup()
	{
	}//MenuSceneSetup
	
	/// <summary>
	/// Game scene setup, wait until local vehicle is created, take action
	/// </summary>
	public IEnumerator GameSceneSetup()
	{
		// Waits one frame at a time until the local player exists. The inputs cannot be handed
		// over before then.
		while(GameController.localPlayer==null)
		{
			yield return null;
		}

		LoadPlayerPrefs();
		SetupLocalPlayerInputs();
	}//GamescneSetup
	

	/// <summary>
	/// Sets up the local player inputs.
	/// </summary>
	public virtual void SetupLocalPlayerInputs()
	{
		if(GameController.localPlayer != null && localPlayerInputs)
		{
			// Passes the same array, not a copy, so the player sees live channel values.
			GameController.localPlayer.inputs = inputs;
		}
	}


	
	void Update()
	{
		// Raw input is read before UpdateInputs, so mixes in subclasses work on this frame's
		// values.
		GetInputs();
		//Need to apply inputMixes
		UpdateInputs();
	}





	public void ClearSaveDataFiles()
	{
		Debug.Log("Clearing Input Manager SaveData File ...");
		
		string[] sFiles = {
			Application.persistentDataPath+"/DefaultInputConfig.fiXml",
			Application.persistentDataPath+"/UserInputConfig.fiXml",
			Application.persistentDataPath+"/input_config.xml"//the old one.
		};
		
		foreach(var fPath in sFiles)
		{
			if(System.IO.File.Exists(fPath))
			{
				System.IO.File.Delete(fPath);
				Debug.Log ("File `" + fPath+" deleted");
			}
			else
			{
				Debug.Log ("File `" + fPath+" not exists");
			}
		}
	}//ClearSaveDataFiles
	

	public void ToggleTotalInputLock(bool st)
	{
		totalInputLock = st;
	}//ToggleInputLock

	#region input callbacks
	private float screenshotRate = 0.1f;
	private void GetInputs()
	{
		// A total lock skips every platform read, but UpdateInputs still runs.
		if(totalInputLock)
			return;
		
		switch(inputType)
		{
			case InputPlatformType.Keyboard:
				GetKeyboardInput();
			break;
			case InputPlatformType.Touch:
				GetTouchInput();
			break;
			case InputPlatformType.Joystick:
				GetJoystickInput();
			break;
		}//switch inputplatform
	}//GetInputs
	



	private FInputChannel helpInputCh;
	private FInputChannel inputRateCh;
	private FInputChannel screenshotInputChannel;
	private float nextScreenshotTime;

	void OnHelpInput(float vl)
	{
		
		if(vl>0)
		{
			MainController.persistantGUI.ToggleKeyboardInfoPanel();
		}
	}

	void OnScreenshotInput(float vl)
	{
		if(vl>0)
		{
			TakeScreenshot();
		}
	}	

	void OnControlRateInput(float vl)
	{
		// The rate key is ignored while chat has input, so typing does not change rates.
		if(chatInputLock)
			return;

		if(vl>0 && MainController.actualSceneType == FSceneType.GameScene)
		{
    		NextInputRate();
    	}
	}
	#endregion	

	#region Keyboard
	/// <summary>
	/// Special OnGui for getting keydown/up events on PC, because Unity makes it imposible to know 
	/// when a key goes up...
	/// </summary>
	void DOnGUI()
	{
		if(inputType == InputPlatformType.Keyboard)
		{
			CheckKeyInput(Event.current);
		}
	}

	/// <summary>
	/// Checks the key input, when current event is a keyboard action and id`s match the actual inputChannel 
	/// </summary>
	/// <param name="e">Current Event</param>
	protected virtual void CheckKeyInput(Event e)
	{
		// One timestamp is taken for the whole event so every matching channel records the same
		// time.
		float rtSince = Time.realtimeSinceStartup;
		for (int i = 0; i < inputs.Length; i++) 
		{
			if(inputs[i].active && inputs[i].getKeyOnPc)
			{
				if(e.type==EventType.KeyDown && e.keyCode == inputs[i].inputKey)
				{
					inputs[i].CKeyUpdate(true,rtSince);
				}
				else if(e.type==EventType.KeyUp && e.keyCode == inputs[i].inputKey)
				{
					inputs[i].CKeyUpdate(false,rtSince);					
				}
			}
		}
	}
	
	/// <summary>
	/// Gets the keys at Update. 
	/// </summary>
	protected virtual void GetKeyboardInput()
	{
		if(inputLock)
			return;
		
		GetAxisInputKeyboard();
		GetButtonInputKeyboard();
	}//GetKeys
	#endregion

	/// <summary>
	/// Updates the inputs.
	/// </summary>
	public virtual void UpdateInputs()
	{

	}//UpdateInputs

	#region touch
	/// <summary>
	/// Gets the touch input.
	/// </summary>
	protected virtual void GetTouchInput()
	{
		if(inputLock)
			return;
		// Tilt only drives channels when the main mode is Controls and tilt controls are enabled.
		if(accelMainMode == AccelMainMode.Controls && accelerometerControls)
		{
			deltaTime = Time.unscaledDeltaTime;
			switch(accelModeX)
			{
				case AccelModeX.Bank:
					// deltaTime is refreshed above from the unscaled frame time, as on the
					// joystick path.
					inputs[(int)InputId.Bank].CAxisUpdate(accelHandler.GetXInput(),deltaTime);	
				break;
				case AccelModeX.Yaw:
					inputs[(int)InputId.Yaw].CAxisUpdate(accelHandler.GetXInput(),deltaTime);	
				break;
			}
			switch(accelModeY)
			{
				case AccelModeY.Pitch:
					inputs[(int)InputId.Pitch].CAxisUpdate(accelHandler.GetZInput(),deltaTime);
				break;
			}
		}
	}//GetTouchInput
	#endregion
	
	/// <summary>
	/// Gets the joystick input.
	/// </summary>
	public virtual void GetJoystickInput() 
	{
		if(inputLock)
			return;
		GetAxisInputJoystick();
		GetButtonInputKeyboard();
	}//GetJoystickInput
	
	#region AxisAndButtons
	/// <summary>
	/// Gets the button input.
	/// </summary>
	public virtual void GetButtonInputKeyboard()
	{
	}//GetButtonInput
	
	/// <summary>
	/// Gets the axis input.
	/// </summary>
	public virtual void GetAxisInputKeyboard()
	{			
	}//GetInput
	


	/// <summary>
	/// Gets the axis input on Joystick. Take into account the Throttle type of Axis
	/// 2 axis joystick / 3 axis joystick.
	/// </summary>
	public virtual void GetAxisInputJoystick()
	{
		deltaTime = Time.unscaledDeltaTime;
	}//GetAxisInput
	
	public virtual void GetMouseScrollWheel()
	{
	}//GetMouseScrollWheel
	
	/// <summary>
	/// Sets the input value by Id. Same as a value placed by Input Platform / configuration
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="vl">Vl.</param>
	public virtual void SetInput(InputId id,float vl)
	{
		// Ids outside the range are ignored silently. Ids inside the range are assumed to have a
		// channel.
		if((int)id < inputs.Length)
		{
			inputs[(int)id].SetValue(vl);
		}
	}//SetInput


	/// <summary>
	/// Sets the switch input.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="st">If set to <c>true</c> st.</param>
	public virtual void SetInput(InputId id,bool st)
	{
		if((int)id<inputs.Length)
		{
			inputs[(int)id].ForceSwitch(st);
		}
	}//SetInput


	/// <summary>
	/// Gets the axis. For react instance support from classes other than the unity
	/// Agnostic input abstraction. Thus, when asking for GetAxis strings are placed in axis ids 
	/// </summary>
	/// <returns>The axis.</returns>
	/// <param name="aN">Name of the axis.</param>
	public virtual float GetAxis( string aN)
	{
		for (int i = 0; i < inputs.Length; i++) 
		{
			// Returns the first channel with this exact name, or 0 if none matches.
			if(inputs[i].name == aN)			
			{
				return inputs[i].GetValue();
			}
		}
		
		return 0.0f;
	}//GetAxis

	/// <summary>
	/// Configurable mouse wheel axis name.
	/// </summary>
	public string mouseWheelAxisName="mouse_axis_2";
	public float mouseWheelMultiplier = 1;
	/// <summary>
	/// Gets the unity`s defined wheel scroll.
	/// </summary>
	/// <returns>The wheel scroll.</returns>
	public virtual float GetWheelScroll()
	{
		if(string.IsNullOrEmpty(mouseWheelAxisName))
		{
			// An empty axis name is reset to the default before it is read.
			mouseWheelAxisName="mouse_axis_2";
		}
		return Input.GetAxis(mouseWheelAxisName) * mouseWheelMultiplier;
	}
	
	/// <summary>
	/// Gets the button. By Name input identificator
	/// </summary>
	/// <returns><c>true</c>, if button was gotten, <c>false</c> otherwise.</returns>
	/// <param name="aN">Name of the Axis</param>
	public virtual bool GetButton( string aN)
	{
		for (int i = 0; i < inputs.Length; i++) 
		{
			if(inputs[i].name == aN)			
			{
				return inputs[i].GetBoolValue();
			}
		}
		
		return false;
	}//GetButton
	/// <summary>
	/// Do it as Unity, return true only once when key is pressed, if not return false
	/// </summary>
	/// <returns><c>true</c>, if button up was gotten, <c>false</c> otherwise.</returns>
	/// <param name="aN">A n.</param>
	public virtual bool GetButtonUp( string aN)
	{

		return false;
	}//GetButton


	public virtual bool GetButtonDown( string aN)
	{
		return false;
	}//GetButtonDown


	/// <summary>
	/// Gets the input channel for this inputcontroller, basic inputs (Bank + Pitch + Yaw + throttle) and complex channels have
	/// and id value but this id does not corresponds to any other action, like CockpitMode, Use this Maps 
	/// </summary>
	/// <returns>The input.</returns>
	/// <param name="id">Identifier.</param>
	public virtual FInputChannel GetInput(InputId id)
	{
		if(inputs.Length > (int)id)
		{
			return inputs[(int)id];
		}
		else
		{
			Debug.LogError("InputController GetInput()    Asked For Input " + id + " but there is none [id:"+ (int)id+"] [#inputs:" + inputs.Length+"]");
			// Returns a detached channel instead of null, so callers do not throw. Values written
			// to it have no effect on the controller.
			return  new FInputChannel() ;
		}
	}//GetInput
	
	/// <summary>
	/// Axis01s the clamp.
	/// </summary>
	/// <returns>The clamp.</returns>
	/// <param name="vl">Vl.</param>
	public float Axis01Clamp(float vl)
	{
		// Maps the range -1..1 onto 0..1, for example -1 to 0, 0 to 0.5 and 1 to 1. It does not
		// clamp, so 3 becomes 2.
		return (vl+1f) * 0.5f;
	}//Axis01Clamp
	
	#endregion

	/// <summary>
	/// Sets the axis deadzone.
	/// </summary>
	/// <param name="vl">Vl.</param>
	public virtual void SetAxisDeadzone(float vl)
	{

	}//SetAxisDeadzone

	/// <summary>
	/// Takes a screenshot.
	/// </summary>
	private void TakeScreenshot()
	{	
		// Limits captures to one every screenshotRate seconds (0.1s) of real time, so holding the
		// key does not fire one every frame.
		if(Time.realtimeSinceStartup > nextScreenshotTime)
		{
			nextScreenshotTime = Time.realtimeSinceStartup + screenshotRate;
			// The file name uses the time rounded to one decimal, which the 0.1s limit keeps
			// distinct.
			Application.CaptureScreenshot("RCP3_screenshot_"+FTools.RoundFloat(Time.realtimeSinceStartup,1)+".png");
		}
	}//TakeScreenshot

	public virtual void UpdateAxisConfigurationInfo()
	{				

	}//UpdateAxisConfigurationInfo
}//class
