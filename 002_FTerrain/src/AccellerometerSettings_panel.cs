/*
 * Binds the accelerometer settings controls to the input controller's accelerometer handler. The
 * status checkbox turns accelerometer input on or off and dims the options panel, and the slider
 * sets sensitivity. Two checkbox pairs choose the X-axis mode and what the accelerometer drives;
 * each pair stays mutually exclusive because clearing one box calls the partner's setter with
 * true. ShowSubPanel loads the current modes from the input controller into the boxes, CUpdate
 * refreshes the slider, and Update moves a thumb to show live tilt while the accelerometer is on.
 */
using UnityEngine;

/// <summary>
/// Handles the GUI for accelerometer settings subpanel
/// </summary>
public class AccellerometerSettings_panel : FGUIGeneralSubPanel
{
	public dfCheckbox accelerometerStatus;			// Accellerometer Status
	public dfSlider	sensibilitySlider;				// Sensibility slider
	
	public dfControl accelDisplayPanel;
	public dfControl actualAccelDisplayThumb;

	public dfCheckbox bankMode;						// X Accell axis as bank
	public dfCheckbox yawMode;						// X Accell axis as yaw
	public dfCheckbox accelControlsMode;			// Acell controls vehicle
	public dfCheckbox accelCameraMode;				// Acell controls camera

	public dfPanel mainPanel;
	/// <summary>
	/// Set only by AccelStatusChange; gates the live thumb drawing in Update.
	/// </summary>
	bool accelOn;
	bool eventsRegistered;
	
	public override void Awake ()
	{
		base.Awake ();

		if(eventsRegistered)return;

		if(accelerometerStatus != null)
		{
			accelerometerStatus.CheckChanged += AccelStatusChange;
		}

		if(sensibilitySlider != null)
		{
			sensibilitySlider.ValueChanged += AccelSensChange;
		}



		// Modes
		if(bankMode != null)
		{
			bankMode.CheckChanged += SetBankMode;
		}

		if(yawMode != null)
		{
			yawMode.CheckChanged += SetYawMode;
		}

		if(accelControlsMode != null)
		{
			accelControlsMode.CheckChanged += SetAccelControlsMode;
		}

		if(accelCameraMode != null)
		{
			accelCameraMode.CheckChanged += SetAccelCameraMode;
		}
	}

	public override void OnDestroy()
	{
		if(!eventsRegistered)return;

		if(accelerometerStatus != null)
		{
			accelerometerStatus.CheckChanged -= AccelStatusChange;
		}

		if(sensibilitySlider != null)
		{
			sensibilitySlider.ValueChanged -= AccelSensChange;
		}


		// Modes
		if(bankMode != null)
		{
			bankMode.CheckChanged -= SetBankMode;
		}
		
		if(yawMode != null)
		{
			yawMode.CheckChanged -= SetYawMode;
		}
		
		if(accelControlsMode != null)
		{
			accelControlsMode.CheckChanged -= SetAccelControlsMode;
		}
		
		if(accelCameraMode != null)
		{
			accelCameraMode.CheckChanged -= SetAccelCameraMode;
		}
	}


	public void Update(){

		if (accelOn) {
						Vector3 actualPos = actualAccelDisplayThumb.RelativePosition;
						// Centers the thumb, then offsets it by half the panel per unit of input,
						// with the sign inverted: with panel Width 200, thumb Width 20 and X input
						// 0.5, x = 100 - 50 - 10 = 40, while input 0 gives 90, the thumb centered.
						actualPos.x = accelDisplayPanel.Width / 2 - MainController.inputController.accelHandler.GetXInput () * (accelDisplayPanel.Width /2) - actualAccelDisplayThumb.Width/2;
						actualPos.y = accelDisplayPanel.Height / 2 - MainController.inputController.accelHandler.GetZInput () * (accelDisplayPanel.Height /2)- actualAccelDisplayThumb.Height/2;
						actualAccelDisplayThumb.RelativePosition = actualPos;
				}
	}

	


	void AccelSensChange (dfControl cnt, float value)
	{
		// The slider value is divided by 100 for the handler and CUpdate multiplies it back, so a
		// slider value of 75 stores 0.75.
		MainController.inputController.accelHandler.SetSensibility(value / 100f);
	}

	void AccelStatusChange (dfControl cnt, bool st)
	{
		accelOn = st;

		// Turning on re-applies the main mode already flagged on the input controller, checking
		// controls before camera and falling back to controls when neither is set.
		if(st)
		{
			mainPanel.IsEnabled = true;
			mainPanel.Opacity = 1;

			// Control the main vehicle controls
			if(MainController.inputController.accelerometerControls)
			{
				SetAccelControlsMode(null, true);
			
			}else if(MainController.inputController.accelerometerCamera)
			{
				SetAccelCameraMode(null, true);
			
			}else
			{
				// Default status is controlling the vehicle controls
				SetAccelControlsMode(null, true);
			}
		}else
		{
			// Turning off clears the main mode and leaves the options visible but disabled at 0.3
			// opacity.
			MainController.inputController.SetAccelerometerMainMode(AccelMainMode.None);

			if(mainPanel != null)
			{
				mainPanel.IsEnabled = false;
				mainPanel.Opacity = 0.3f;
			}
		}


	}


	/// <summary>
	/// Calibrate button
	/// </summary>
	public void CalibrateButton()
	{
		MainController.inputController.accelHandler.CalibrateAccelerometer();
	}

	/// <summary>
	/// Update this instance every n seconds
	/// </summary>
	public override void CUpdate ()
	{
		base.CUpdate ();
		
		if(sensibilitySlider != null)
		{
			// Pulls the handler's current sensitivity back onto the slider, so changes made
			// elsewhere show up when the panel refreshes.
			sensibilitySlider.Value = MainController.inputController.accelHandler.sensibility * 100;
		}
	}

	public override void ShowPanel ()
	{
		base.ShowPanel ();
		
		// Call the CUpdate function

		CUpdate();

	}

	public override void ShowSubPanel ()
	{
		base.ShowSubPanel ();

		// Any other X mode leaves both checkboxes untouched.
		switch(MainController.inputController.accelModeX)
		{
		case AccelModeX.Bank:
			SetBankMode(null, true);
			break;
		case AccelModeX.Yaw:
			SetYawMode(null, true);
			break;
		}


		// The accelerometer counts as on when the main mode is Controls or Camera; the state is
		// applied first and then mirrored into the status checkbox.
		AccelStatusChange(null, MainController.inputController.accelMainMode ==  AccelMainMode.Controls || MainController.inputController.accelMainMode ==  AccelMainMode.Camera);

		accelerometerStatus.IsChecked = MainController.inputController.accelMainMode ==  AccelMainMode.Controls || MainController.inputController.accelMainMode ==  AccelMainMode.Camera;
	}

	public override void HideSubPanel ()
	{
		base.HideSubPanel ();
	}


	public void SetBankMode (dfControl cnt, bool st)
	{
		// Clearing bank hands off to SetYawMode with true, which selects yaw and does not call
		// back, so the pair ends with one box checked either way.
		if (!st)
		{
			SetYawMode(null, !st);
		} else
		{
			MainController.inputController.SetAccelerometerXMode(AccelModeX.Bank);
		}

		// Assigns only when the value differs, so the box that raised the event is not set again
		// to the same state.
		if(bankMode.IsChecked != st)bankMode.IsChecked = st;
		yawMode.IsChecked = !st;
	}

	public void SetYawMode (dfControl cnt, bool st)
	{
		if (!st)
		{
			SetBankMode(null, !st);
		}
		else
		{
			MainController.inputController.SetAccelerometerXMode(AccelModeX.Yaw);
		}
		
		if(yawMode != null && yawMode.IsChecked != st)yawMode.IsChecked = st;
		if(bankMode != null)bankMode.IsChecked = !st;
	}

	public void SetAccelControlsMode(dfControl cnt, bool st)
	{
		if(!st)
		{
			SetAccelCameraMode(null, !st);
		}else
		{
			MainController.inputController.SetAccelerometerMainMode(AccelMainMode.Controls);
		}

		if(accelControlsMode.IsChecked != st)accelControlsMode.IsChecked = st;
		accelCameraMode.IsChecked = !st;
	}

	public void SetAccelCameraMode(dfControl cnt, bool st)
	{
		// Clearing camera always falls back to controls mode, keeping exactly one of the two boxes
		// checked.
		if(!st)
		{
			SetAccelControlsMode(null, true);
		}else
		{
			MainController.inputController.SetAccelerometerMainMode(AccelMainMode.Camera);
		}

		if(accelCameraMode.IsChecked != st)accelCameraMode.IsChecked = st;
		accelControlsMode.IsChecked = !st;
	}
}
