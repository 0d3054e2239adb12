/*
 * Edits one TeamUtility axis configuration. CActivate binds a configuration to the row, the Scan
 * methods start InputManager key or joystick-axis scans, and the scan handlers write the captured
 * key or axis into that configuration and refresh the labels. The dead-zone slider and the
 * joystick buttons also write straight into the configuration. scanLock stops Scan and
 * ScanAlternative from starting while a scan is pending; a scan result clears it, or ResetScanLock
 * does, invoked scanLockResetTime seconds after the scan starts. CActivate must run before any
 * scan or joystick change, since those read actualConfig.
 */
using UnityEngine;
using TeamUtility.IO;

public class FGUI_SingleInputMap : MonoBehaviour {

	public dfControl dfControl;
	public dfLabel positiveDisplay;
	public dfLabel negativeDisplay;
	public dfLabel altPositiveDisplay;

	public bool isAxis;
	
	public AxisConfiguration actualConfig;

	public int wantedJoystickId;
	public dfLabel wantedJoystickId_display;
	public string[] joyNames;

	public dfPanel deadZonePanel;
	public dfSlider deadZoneSlider;
	public dfLabel deadZoneDisplay;
	/// <summary>
	/// Seconds passed as the scan timeout; ResetScanLock also runs after this delay.
	/// </summary>
	public float scanLockResetTime=3f;
	public bool scanLock;



	public bool keyIsPositive;
	public bool keyIsAlternative;

	private bool eventsRegistered;


	public dfPanel joystickSelector;


	/// <summary>
	/// The eventsRegistered flag keeps the dead-zone handler from being added or removed twice.
	/// </summary>
	private void RegisterEvents(){
		if(eventsRegistered){
			return;
		}else{
			eventsRegistered=true;
		}
		if(deadZoneSlider!=null){
			deadZoneSlider.ValueChanged+=DeadZoneValueChange;
		}
	}
	
	
	private void DeRegisterEvents(){
		if(!eventsRegistered){
			return;
		}else{
			eventsRegistered=false;
		}
		if(deadZoneSlider!=null){
			deadZoneSlider.ValueChanged-=DeadZoneValueChange;
		}
	}


	public void Awake(){
		if(dfControl==null){
			dfControl=GetComponent<dfControl>();
		}

		RegisterEvents();
	}

	/// <summary>
	/// Slider moves write the dead zone straight into the bound configuration.
	/// </summary>
	public void DeadZoneValueChange(dfControl cnt,float vl){
		this.actualConfig.deadZone=vl;
		UpdateDeadZoneDisplay();
	}

	private void UpdateDeadZoneDisplay(){
		if(actualConfig==null || deadZoneDisplay==null){
			if(deadZoneDisplay!=null){
				deadZoneDisplay.Text="0.00";
			}
			return;
		}

		// Rounded to two places, so 0.256 shows as 0.26; with no configuration the label reads
		// 0.00.
		deadZoneDisplay.Text=string.Empty+System.Math.Round((double)actualConfig.deadZone,2);
	}

	private void UpdateDeadZoneSlider(){
		if(actualConfig!=null && deadZoneSlider!=null){
			deadZoneSlider.Value=actualConfig.deadZone;
			deadZoneSlider.IsVisible=true;
		}else{
			if(deadZoneSlider!=null){
				deadZoneSlider.IsVisible=false;
			}
		}

	}

	/// <summary>
	/// Joystick names are fetched only for analog axes, and the joystick index starts from the
	/// configuration's own.
	/// </summary>
	public void CActivate(bool isAx,AxisConfiguration actualAxis){
		dfControl.IsVisible=true;
		actualConfig=actualAxis;

		isAxis=isAx;

		if(actualConfig!=null && actualConfig.type==InputType.AnalogAxis){
			joyNames=Input.GetJoystickNames();
		}



		wantedJoystickId=actualAxis.joystick;

		UpdateDeadZoneSlider();

		UpdateDisplay(true);

	}

	public void DeActivate(){
		dfControl.IsVisible=false;

	}
	

	/// <summary>
	/// Wraps past the last joystick: with two names, 1 goes to 0.
	/// </summary>
	public void JoystickIdPlus(){

		wantedJoystickId++;
		if(wantedJoystickId>=joyNames.Length){
			wantedJoystickId=0;
		}

		UpdateJoyId();
		
	}

	public void JoystickIdMinus(){

		wantedJoystickId--;

		// Below zero wraps to the last name. With no names, Length-1 is -1, so the second check
		// clamps to 0.
		if(wantedJoystickId<0){
			wantedJoystickId=(joyNames.Length-1);
		}
		if(wantedJoystickId<0){
			wantedJoystickId=0;
		}

		UpdateJoyId();

	}

	/// <summary>
	/// Labels the joystick by name, or as Joystick N when the name is missing or empty, then writes
	/// the index into the configuration.
	/// </summary>
	public void UpdateJoyId(){



		if(wantedJoystickId_display!=null){
			if(joyNames!=null && wantedJoystickId<joyNames.Length && !string.IsNullOrEmpty(joyNames[wantedJoystickId])){
				wantedJoystickId_display.Text=joyNames[wantedJoystickId];
			}else{
				wantedJoystickId_display.Text="Joystick "+wantedJoystickId;
			}
		}

		actualConfig.joystick=wantedJoystickId;
	}


	public void ResetScanLock(){
		scanLock=false;
		cScanStop=false;
	}



	public void Scan(){
		if(scanLock){
			Debug.LogError("Scan is LOCK");
			return;
		}

		Debug.Log("Scan "+isAxis);


		// Cancelling the earlier timer keeps it from releasing this new lock early.
		CancelInvoke("ResetScanLock");
		if(isAxis){

			// Analog axes scan the chosen joystick for an axis. A digital axis starts no scan but
			// still takes the lock.
			switch(actualConfig.type){
			case TeamUtility.IO.InputType.AnalogAxis:
				InputManager.StartJoystickAxisScan(new AxisScanHandler(HandleJoystickScanResult),wantedJoystickId,scanLockResetTime,null,new object[]{actualConfig.name});

				break;

			case TeamUtility.IO.InputType.DigitalAxis:

				break;
			}


		} else {
			// Scan records a primary positive key. The args carry the axis name and the positive
			// flag that HandleKeyScanResult reads back.
			keyIsPositive=true;
			keyIsAlternative=false;
			
			InputManager.StartKeyScan(new KeyScanHandler(HandleKeyScanResult),scanLockResetTime,null,new object[] { actualConfig.name,true });


		}
		Invoke("ResetScanLock",scanLockResetTime);
		scanLock=true;

	}

	public void ScanPositive(){

		if(scanLock){
			Debug.LogError("Scan is LOCK");
			return;
		}

		CancelInvoke("ResetScanLock");
		InputManager.StartKeyScan(new KeyScanHandler(HandleKeyScanResult),scanLockResetTime,null,new object[] { actualConfig.name,true });
		
		Invoke("ResetScanLock",scanLockResetTime);

	}

	public void ScanNegative(){

		if(scanLock){
			Debug.LogError("Scan is LOCK");
			return;
		}

		CancelInvoke("ResetScanLock");
		// False as the second argument makes the result set the negative key.
		InputManager.StartKeyScan(new KeyScanHandler(HandleKeyScanResult),scanLockResetTime,null,new object[] { actualConfig.name,false });
	
		Invoke("ResetScanLock",scanLockResetTime);
		
	}


	public void ScanAlternative(){
		Debug.Log("ScanAlternative");
		if(scanLock){
			Debug.LogError("Scan is LOCK");
			return;
		}

		CancelInvoke("ResetScanLock");
		// Axes get no alternative binding here; only keys scan into altPositive.
		if(isAxis){

			Debug.Log("ScanAlternative - isAxis - DO NOTHING");

		} else {
			keyIsPositive=true;
			keyIsAlternative=true;

			InputManager.StartKeyScan(new KeyScanHandler(HandleKeyScanResult),scanLockResetTime,null,new object[] { actualConfig.name,true });
			
			
		}
		Invoke("ResetScanLock",scanLockResetTime);
		scanLock=true;
		
	}






	public void UpdateDisplay(bool st){

		if(actualConfig==null){
			positiveDisplay.Text="_Input error_";
			if(altPositiveDisplay!=null){
				altPositiveDisplay.Text=positiveDisplay.Text;
			}
			return;
		}

		if(positiveDisplay!=null){
			// An analog axis shows its joystick and axis numbers; everything else shows the
			// positive key.
			if(isAxis && (actualConfig.type==InputType.AnalogAxis)){
				positiveDisplay.Text="Joystick "+actualConfig.joystick+" axis "+actualConfig.axis;
			}else{
				positiveDisplay.Text=string.Empty+actualConfig.positive;
			}
		}

		if(negativeDisplay!=null){
			negativeDisplay.Text=string.Empty+actualConfig.negative;
		}
		
		

		
		if(altPositiveDisplay!=null){
			altPositiveDisplay.Text=string.Empty+actualConfig.altPositive;
		}

		UpdateDeadZoneDisplay();
		// UpdateJoyId also writes wantedJoystickId back into the configuration.
		UpdateJoyId();

	}


	#region Scan Result Handlers
	private bool HandleJoystickScanResult(int axisId, params object[] args)
	{
		Debug.Log("HandleJoystickScanResult = "+axisId);
		scanLock=false;
		CancelInvoke("ResetScanLock");
		// The axis is bound on wantedJoystickId, the joystick the scan was started on.
		actualConfig.SetAnalogAxis(wantedJoystickId, axisId);
		UpdateDisplay(true);

		return true;
	}
	
	private bool HandleKeyScanResult(KeyCode key, params object[] args)
	{
		Debug.Log("HandleKeyScanResult = "+key);
		scanLock=false;
		CancelInvoke("ResetScanLock");


		
		if (!IsValidKeyboardKey(key))
		{
			UpdateDisplay(false);
			keyIsAlternative=false;
			return false;
		}

		// args[1] is the positive flag packed by the scan starters.
		bool positive = (bool)args[1];

		if (key != KeyCode.None && actualConfig != null) {
			SetKey(actualConfig, key, positive);
		}

		UpdateDisplay(true);
		// keyIsAlternative is cleared after each result, so ScanAlternative affects a single scan.
		keyIsAlternative=false;
		
		return true;
	}
	#endregion
	
	private bool IsValidKeyboardKey(KeyCode key)
	{
		return true;
	}
	
	#region Private Methods
	/// <summary>
	/// Backspace clears the binding. For example, with positive false and keyIsAlternative true,
	/// Backspace sets altNegative to None.
	/// </summary>
	private void SetKey(AxisConfiguration axisConfig, KeyCode key, bool positive)
	{
		if (positive)
		{
			if(keyIsAlternative){
				axisConfig.altPositive = (key == KeyCode.Backspace) ? KeyCode.None : key;
			}else{
				axisConfig.positive = (key == KeyCode.Backspace) ? KeyCode.None : key;
			}
		}
		else{
			if(keyIsAlternative){
				axisConfig.altNegative = (key == KeyCode.Backspace) ? KeyCode.None : key;
			}else{
				axisConfig.negative = (key == KeyCode.Backspace) ? KeyCode.None : key;
			}
		}
	}
	private bool cScanStop;
	#endregion
}
