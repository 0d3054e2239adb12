/*
 * Drives the on-screen trim and sensitivity editor for two touch joysticks and stores input
 * settings per vehicle. Toggle steps actualStatus through FGUITrimInterfaceType. Any state other
 * than None shows four axis screens bound to the joysticks' inputs. Stepping past the last value
 * saves the trim values and returns to None. LoadSettings runs at start if an account exists, and
 * again whenever account data loads or the local player spawns. It installs the vehicle's input
 * rates and restores the saved rate choice and four trim values, all under keys built from the
 * vehicle name. Rate changes reported by the input controller update the rate button and are
 * saved.
 */
using UnityEngine;
using LorsaVex;

public class FGUITrimInterfaceController : MonoBehaviour
{
	public	TouchJoystickArea[]		connectedJoysticks;
	public	dfLabel					statusDisplay;	
	public 	FGUITrimAxis[]			horizontalTrimScreens;
	public 	FGUITrimAxis[]			verticalTrimScreens;
	
	public FGUITrimInterfaceType	actualStatus;
	
	/// <summary>
	/// Holds the number of FGUITrimInterfaceType names and is set in Start. Toggle compares against
	/// it, so Toggle only works correctly after Start.
	/// </summary>
	int 							enumLength; 
	
	public dfButton					inputRateButton;
	FInputController				inputController;
	
	FInputChannel					inputRateInputCh;
	FInputController.InputRateType	actualInputRateType;
	
	
	public void OnEnable()
	{
		GetInputController();
	}

	private void GetInputController()
	{
		inputController			= MainController.inputController;
		// Removing before adding keeps the handler registered once, even though both OnEnable and
		// Start call this method.
		inputController.onInputRateApplied -= InputRateChange;
		inputController.onInputRateApplied += InputRateChange;
	}

	public void Start()
	{
		statusDisplay.gameObject.SetActive(false);
		
		DisableAll();
		enumLength = System.Enum.GetNames(typeof(FGUITrimInterfaceType)).Length;
		
		FAccountsManager.onAccountDataLoaded -= LoadSettings;
		// The same remove-then-add pattern keeps LoadSettings subscribed only once to each event.
		FAccountsManager.onAccountDataLoaded += LoadSettings;
		
		GameController.onLocalPlayerSpawned -= LoadSettings;
		GameController.onLocalPlayerSpawned += LoadSettings;

		GetInputController();
		// If no account is loaded yet, the onAccountDataLoaded event triggers the load later.
		if(FAccountsManager.sharedManager.CurrentAccount != null)
		{
			LoadSettings();
		}
	}

	public void OnDestroy()
	{
		GameController.onLocalPlayerSpawned -= LoadSettings;
	
		FAccountsManager.onAccountDataLoaded -= LoadSettings;
	
		if(inputController!=null)
			inputController.onInputRateApplied -= InputRateChange;
	}
	
#region Input Rate
	public void InputRateChange(FInputRCRates rt)
	{
		actualInputRateType		= rt.type;
		int v = (int) actualInputRateType;
		
		// The rate choice is saved per vehicle under its name followed by "_ir_", the same key
		// LoadSettings reads.
		FPlayerPrefs.SetInt(""+ FGameData.actualVehicle.name + "_ir_",v, true, LorsaVex.GameDatumMergeCondition.Always);
		
		switch(actualInputRateType)
		{
		case (FInputController.InputRateType.Custom):
			inputRateButton.Text = "C";
			inputRateButton.TextColor = Color.white;
			break;
		case (FInputController.InputRateType.High):
			inputRateButton.Text = "3";
			inputRateButton.TextColor = Color.red;
			break;
		case (FInputController.InputRateType.Med):
			inputRateButton.Text = "2";
			inputRateButton.TextColor = Color.yellow;
			break;
		case (FInputController.InputRateType.Low):
			inputRateButton.Text = "1";
			inputRateButton.TextColor = Color.green;
			break;
		}
		
		// All four axis screens are refreshed after every rate change.
		horizontalTrimScreens[0].UpdateDisplay();
		horizontalTrimScreens[1].UpdateDisplay();

		verticalTrimScreens[0].UpdateDisplay();
		verticalTrimScreens[1].UpdateDisplay();
	}
	
	
	
	public void SwitchInputRate()
	{
		inputController.NextInputRate();
	}
	
	public void SetupAndShow()
	{
		// Screen index matches joystick index. Horizontal screens bind a joystick's X input and
		// holder, and vertical screens bind its Y.
		horizontalTrimScreens[0].Show(connectedJoysticks[0].inputX ,connectedJoysticks[0].holderX, actualStatus);
		horizontalTrimScreens[1].Show(connectedJoysticks[1].inputX ,connectedJoysticks[1].holderX, actualStatus);
		
		verticalTrimScreens[0].Show(connectedJoysticks[0].inputY ,connectedJoysticks[0].holderY, actualStatus);
		verticalTrimScreens[1].Show(connectedJoysticks[1].inputY ,connectedJoysticks[1].holderY, actualStatus);
		
		// Removing before adding keeps repeated calls to Show from stacking InputModified
		// handlers.
		horizontalTrimScreens[0].cInputSetted -= InputModified;
		horizontalTrimScreens[1].cInputSetted -= InputModified;		
		verticalTrimScreens[0].cInputSetted -= InputModified;
		verticalTrimScreens[1].cInputSetted -= InputModified;
		
		
		horizontalTrimScreens[0].cInputSetted += InputModified;
		horizontalTrimScreens[1].cInputSetted += InputModified;
		
		verticalTrimScreens[0].cInputSetted += InputModified;
		verticalTrimScreens[1].cInputSetted += InputModified;
	}
	
	public void InputModified(FGUITrimAxis axis)
	{
		switch(actualStatus)
		{
		// In sensitivity mode any edit saves the custom rate and selects the Custom rate. Trim
		// edits need nothing here, because SaveSettings stores all trims when Toggle cycles past
		// the last mode.
		case(FGUITrimInterfaceType.Sensibility):
			inputController.SaveCustomInputRate();
			
			inputController.SetInputRate(FInputController.InputRateType.Custom);

			break;
		case(FGUITrimInterfaceType.Trim):
			break;
		}
	}
	

#endregion
	
	public void Toggle()
	{
		// Casting the int forward assumes the enum values run consecutively from 0. Once the value
		// reaches enumLength, the trims are saved and the state resets to None.
		actualStatus = (FGUITrimInterfaceType) ((int)actualStatus+1);
		
		if((int)actualStatus >= enumLength)
		{
			SaveSettings();
			actualStatus = FGUITrimInterfaceType.None;
		}
		
		Toggle(actualStatus);
	}
	
	public void LoadSettings()
	{
		if((FGameData.actualVehicle == null) || MainController.inputController == null)
			return;
		
		if(inputController==null) GetInputController();
		
		
		// Rates are set up only when the local player has a vehicle, but trim loading below runs
		// either way.
		if(MainController.localPlayer.actualVehicle != null)
		{
			FVehicleInputRates inputRates = MainController.localPlayer.actualVehicle.gameObject.GetComponent<FVehicleInputRates>();
			
			// The array is ordered low, medium, high. A vehicle without an FVehicleInputRates
			// component uses the controller's default rates instead.
			FInputRCRates[] defaultManeuverabilityInputRates = new FInputRCRates[3];
			
			if(inputRates != null)
			{
				defaultManeuverabilityInputRates [0] 	= inputRates.lowRate;
				defaultManeuverabilityInputRates [1] 	= inputRates.medRate;
				defaultManeuverabilityInputRates [2] 	= inputRates.highRate;
			}
			else
			{
				defaultManeuverabilityInputRates = inputController.defaultInputRates;
			}
			
			inputController.SetupInputRates(defaultManeuverabilityInputRates);
		
			//setup input rate
			if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_ir_",true))
			{
				Debug.Log("IR HAS KEY = "+ (FInputController.InputRateType) FPlayerPrefs.GetInt(""+ FGameData.actualVehicle.name + "_ir_", true));
				inputController.SetInputRate((FInputController.InputRateType) FPlayerPrefs.GetInt(""+ FGameData.actualVehicle.name + "_ir_",true));
			}
			else
			{
				Debug.Log("IR NO KEY = ");
				inputController.SetInputRate(FInputController.InputRateType.Low);
			}
		}
		
		#region Trim
		
		FInputChannel bank 		= MainController.inputController.GetInput(InputId.Bank);
		FInputChannel pitch 	= MainController.inputController.GetInput(InputId.Pitch);
		FInputChannel yaw 		= MainController.inputController.GetInput(InputId.Yaw);
		FInputChannel throttle 	= MainController.inputController.GetInput(InputId.Throttle);
		
		// Each trim channel loads from its own key or resets to 0, so a vehicle with no saved trim
		// does not keep the previous vehicle's values.
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_bI_t",true, true))
			bank.trimValue 		= FPlayerPrefs.GetFloat(""+ FGameData.actualVehicle.name + "_bI_t",true, true);
		else
			bank.trimValue		= 0;
		
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_pI_t",true, true))
			pitch.trimValue 	= FPlayerPrefs.GetFloat(""+ FGameData.actualVehicle.name + "_pI_t",true, true);
		else
			pitch.trimValue		= 0;
		
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_yI_t",true, true))
			yaw.trimValue 		= FPlayerPrefs.GetFloat(""+ FGameData.actualVehicle.name + "_yI_t",true, true);
		else
			yaw.trimValue		= 0;
		
		if(FPlayerPrefs.HasKey(""+ FGameData.actualVehicle.name + "_tI_t",true, true))
			throttle.trimValue 	= FPlayerPrefs.GetFloat(""+ FGameData.actualVehicle.name + "_tI_t",true, true);
		else
			throttle.trimValue	= 0;
		
		
		Debug.Log("FGUITrimInterfaceController   LoadSettings()");
		
		#endregion
	}
	
	public void SaveSettings()
	{
		FInputChannel bank 		= MainController.inputController.GetInput(InputId.Bank);
		FInputChannel pitch 	= MainController.inputController.GetInput(InputId.Pitch);
		FInputChannel yaw 		= MainController.inputController.GetInput(InputId.Yaw);
		FInputChannel throttle 	= MainController.inputController.GetInput(InputId.Throttle);
		
		// These keys must match the ones LoadSettings reads exactly, or saved trims are never
		// found.
		FPlayerPrefs.SetFloat(""+ FGameData.actualVehicle.name + "_bI_t",bank.trimValue,true,true, LorsaVex.GameDatumMergeCondition.Always);
		FPlayerPrefs.SetFloat(""+ FGameData.actualVehicle.name + "_pI_t",pitch.trimValue,true,true, LorsaVex.GameDatumMergeCondition.Always);
		FPlayerPrefs.SetFloat(""+ FGameData.actualVehicle.name + "_yI_t",yaw.trimValue,true,true, LorsaVex.GameDatumMergeCondition.Always);
		FPlayerPrefs.SetFloat(""+ FGameData.actualVehicle.name + "_tI_t",throttle.trimValue,true,true, LorsaVex.GameDatumMergeCondition.Always);
		
		Debug.Log("FGUITrimInterfaceController   SaveSettings()");
	}
	
	#region VisualConfig
	private void Toggle(FGUITrimInterfaceType st)
	{
		// This switch reads the field actualStatus rather than the parameter, and the only shown
		// caller passes that same value. None brings back the addon buttons and hides the screens,
		// and every other mode hides the addon buttons.
		switch (actualStatus)
		{
			case (FGUITrimInterfaceType.None):
				GameController.sceneGUIController.ToggleAddonButtons(true);
				DisableAll();
			break;
			
			default:
				GameController.sceneGUIController.ToggleAddonButtons(false);
				Show();
			break;
		}
	}

	public void Show()
	{
		SetupAndShow();
		statusDisplay.gameObject.SetActive(true);
		// The status label shows the enum name of the current mode.
		statusDisplay.Text = actualStatus.ToString();
	}

	public void DisableAll()
	{
		statusDisplay.gameObject.SetActive(false);
		
		horizontalTrimScreens[0].CDisable();
		horizontalTrimScreens[1].CDisable();

		verticalTrimScreens[0].CDisable();
		verticalTrimScreens[1].CDisable();
		
	}
	
	public void SetMode(FGUITrimInterfaceType md)
	{
		horizontalTrimScreens[0].SetMode(md);
		horizontalTrimScreens[1].SetMode(md);
		
		verticalTrimScreens[0].SetMode(md);
		verticalTrimScreens[1].SetMode(md);
	}
	
	#endregion
	
	
}
