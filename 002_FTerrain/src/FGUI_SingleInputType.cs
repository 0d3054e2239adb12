/*
 * Edits one input axis configuration through a GUI panel, switching it between a key button, a
 * joystick-axis button, a digital axis and an analog axis. CUpdate is the entry point: it stores
 * the configuration, hides the four mapping panels, subscribes the sensitivity slider, then shows
 * the mapping panel that fits the axis type through one of the Set methods. The analog and digital
 * checkboxes act as a pair whose handlers call the same Set methods, and clearing one checks the
 * other. The slider holds a factor that is multiplied by defJoySens before it is written to the
 * axis, and the factor is kept in tmpSens between mode changes.
 */
using UnityEngine;
using TeamUtility.IO;

public class FGUI_SingleInputType : MonoBehaviour
{
	public FGUI_SingleInputController controller;

	public FGUI_SingleInputMap simpleButtonMap_panel;
	public FGUI_SingleInputMap analogAxisMap_panel;
	public FGUI_SingleInputMap digitalAxisMap_panel;
	public FGUI_SingleInputMap advancedButtonMap_panel;

	public dfPanel thisPanel;

	public dfCheckbox analogAxis_checkox;
	public dfCheckbox digitalAxis_checkox;

	public AxisConfiguration actualAxis;
	public InputType actualType;

	public dfControl axisOptionsPanel;
	public dfSlider sensSlider;
	public dfCheckbox invertCheckbox;

	// default settings
	public float defButtonKeySens = 3f;
	public float defKeyGravity = 500f;

	public float defJoySens = 1f;
	public float defJoyDeadZone = 0.05f;

	/// <summary>
	/// Slider factor, not the raw sensitivity; with defJoySens 1 and the slider at 0.5 the axis
	/// sensitivity becomes 0.5.
	/// </summary>
	float tmpSens = 1f;

	public FGUI_SingleInputMap actualInputMapPanel;

	public bool isAxis = false;

	//----------------- register events 
	bool eventRegistered = false;

	/// <summary>
	/// The slider subscription has its own flag because CUpdate adds it, while Awake adds the
	/// checkbox handlers.
	/// </summary>
	bool sensSReg = false;

	void Awake()
	{
		// Guard keeps the three checkbox handlers from being added twice.
		if(eventRegistered == true)
			return;

		eventRegistered = true;

		invertCheckbox.CheckChanged += new PropertyChangedEventHandler<bool>(HandleCheckChanged);

		analogAxis_checkox.CheckChanged += new PropertyChangedEventHandler<bool>(AnalogAxisCheckboxChange);

		digitalAxis_checkox.CheckChanged += new PropertyChangedEventHandler<bool>(DigitalAxisCheckboxChange);
	}

	void OnDestroy ()
	{
		// Runs before the flag check, so the slider handler is removed even when the checkbox
		// handlers were never added.
		DeRegisterAxisControls();

		if(eventRegistered == false)
			return;

		eventRegistered = false;

		invertCheckbox.CheckChanged -= new PropertyChangedEventHandler<bool>(HandleCheckChanged);

		analogAxis_checkox.CheckChanged -= new PropertyChangedEventHandler<bool>(AnalogAxisCheckboxChange);
		
		digitalAxis_checkox.CheckChanged -= new PropertyChangedEventHandler<bool>(DigitalAxisCheckboxChange);

	}

	void HandleCheckChanged(dfControl control, bool value)
	{
		if(control == null)
			return;

		// Other controls raising this event are ignored; only the invert box changes the axis.
		if(control == (dfControl)invertCheckbox )
		{
			InvertAxis(value);
		}
	}
	
	void AnalogAxisCheckboxChange(dfControl control, bool value)
	{
		// In button mode a checked analog box means a button read from a joystick axis; in axis
		// mode it selects an analog axis.
		if( value == true)
		{
			if( isAxis == false)
			{
				AdvancedButtonUpdate(true);
			}
			else
			{
				SetAnalogAxis();
			}
		}
		else
		{
			if( isAxis == true)
				SetDigitalAxis();
			
			// Keeps one box of the pair checked whenever this one is cleared.
			digitalAxis_checkox.IsChecked = true;
		}
	}
	
	void DigitalAxisCheckboxChange(dfControl control, bool value)
	{
		if( value == true)
		{
			if( isAxis == false)
			{
				AdvancedButtonUpdate(false);
			}
			else
			{
				SetDigitalAxis();
			}
		}
		else
		{
			if( isAxis == true)
				SetAnalogAxis();
			
			analogAxis_checkox.IsChecked = true;
		}
	}

	public void DisableAllMappings()
	{
		advancedButtonMap_panel.DeActivate();
		simpleButtonMap_panel.DeActivate();
		analogAxisMap_panel.DeActivate();
		digitalAxisMap_panel.DeActivate();
	}

	/// <summary>
	/// isAx picks button mode or axis mode; in axis mode actualConfig must not be null, because its
	/// type is read before any null check.
	/// </summary>
	public void CUpdate(bool isAx,AxisConfiguration actualConfig)
	{
		isAxis = isAx;
		DisableAllMappings();

		actualAxis = actualConfig;

		// Subscribed before the mode setters run, so slider changes already write into the new
		// axis.
		RegisterAxisControls();
		
		if(isAxis == false)
		{
			thisPanel.IsVisible = true;
			SetAdvancedButton();
		}
		else
		{
			thisPanel.IsVisible = true;
 
			// Axis types other than digital and analog match no case, and only the panel is shown.
			switch(actualConfig.type)
			{
			case InputType.DigitalAxis:
				digitalAxis_checkox.IsChecked = true;
				SetDigitalAxis();
				break;
			case InputType.AnalogAxis:
				// The slider starts from the axis's own sensitivity, so opening keeps it.
				tmpSens = actualConfig.sensitivity / defJoySens;
				analogAxis_checkox.IsChecked = true;
				SetAnalogAxis();
				break;
			}
		}

		if(actualAxis != null)
			invertCheckbox.IsChecked = actualAxis.invert;
		else
			Debug.LogError("FGUI_SingleInputType - actualAxis == null");
	}

	public void Activate()
	{
		thisPanel.IsVisible = true;
	}

	public void DeActivate()
	{
		thisPanel.IsVisible = false;
	}

	public void RegisterAxisControls()
	{
		// Without this check, repeated CUpdate calls would stack the same handler.
		if(sensSReg == true)
			return;

		sensSlider.ValueChanged += new PropertyChangedEventHandler<float>(SensitivityValueChange);

		sensSReg = true;
	}

	public void DeRegisterAxisControls()
	{
		if(sensSReg == false)
			return;
		
		sensSlider.ValueChanged -= new PropertyChangedEventHandler<float>(SensitivityValueChange);
		
		sensSReg = false;
	}

	public void SensitivityValueChange(dfControl origin,float vl)
	{
		// Kept so that a later SetAnalogAxis or UpdateAxisOptions restores the same slider factor.
		tmpSens = vl;

		if(actualAxis != null)
			actualAxis.sensitivity = vl * defJoySens;
		else
			Debug.LogError("Sensitivity Value Change FAILED");
	}

	public void InvertAxis(bool invert)
	{

		if(actualAxis != null)
			actualAxis.invert = invert;
		else
			Debug.LogError("Invert Axis FAILED");
	}

	public void AdvancedButtonUpdate(bool axMode)
	{
		if(axMode == true) // axis
		{
			SetAdvancedButtonToAxis();

			digitalAxis_checkox.IsChecked = false;
		}
		else // simple button
		{
			SetAdvancedButtonToButton();
			
			analogAxis_checkox.IsChecked = false;
		}
	}

	public void SetAdvancedButtonToAxis()
	{

		// Fixed values for a joystick-driven button: 0.1 dead zone, sensitivity 1 and no gravity;
		// actualAxis must not be null.
		actualAxis.type = InputType.AnalogAxis;
		actualAxis.deadZone = 0.1f;
		actualAxis.sensitivity = 1f;
		actualAxis.gravity = 0f;

		// Marks the controller's input channel as a joystick-axis button;
		// SetAdvancedButtonToButton clears the mark.
		controller.inputChannel.isJoyAxisButton = true;

		advancedButtonMap_panel.CActivate(true,actualAxis);

		UpdateAxisOptions(true);

		if(advancedButtonMap_panel.joystickSelector != null)
			advancedButtonMap_panel.joystickSelector.IsVisible = true;
	}

	public void SetAdvancedButtonToButton()
	{
		actualAxis.type = InputType.Button;
		actualAxis.sensitivity = defButtonKeySens;
		actualAxis.gravity = defKeyGravity;
		actualAxis.deadZone = 0f;

		advancedButtonMap_panel.CActivate(false,actualAxis);

		UpdateAxisOptions(false);

		if(advancedButtonMap_panel.joystickSelector != null)
			advancedButtonMap_panel.joystickSelector.IsVisible = false;

		controller.inputChannel.isJoyAxisButton = false;
	}

	public void SetAdvancedButton()
	{
		if(actualAxis != null)
		{
			// Button defaults are applied first, and the analog branch then overwrites them
			// through SetAdvancedButtonToAxis; types other than Button and AnalogAxis keep only
			// these defaults.
			actualAxis.sensitivity = defButtonKeySens;
			actualAxis.gravity = defKeyGravity;
			actualAxis.deadZone = 0f;

			if( actualAxis.type == InputType.Button)
			{
				digitalAxis_checkox.IsChecked = true;
				analogAxis_checkox.IsChecked = false;
				
				SetAdvancedButtonToButton();
			}
			else if( actualAxis.type == InputType.AnalogAxis)
			{
				
				SetAdvancedButtonToAxis();
				
				digitalAxis_checkox.IsChecked = false;
				analogAxis_checkox.IsChecked = true;
			}
		}
		else
		{
			Debug.LogError("SetAdvancedButton  actualAxis is NULL");
		}
		
		// Set even when actualAxis is null, so the advanced panel counts as the current one.
		actualInputMapPanel = advancedButtonMap_panel;
		
		analogAxisMap_panel.DeActivate();
		digitalAxisMap_panel.DeActivate();
		simpleButtonMap_panel.DeActivate();
	}

	public void SetSimpleButton()
	{
		UpdateAxisOptions(false);


		if(actualAxis != null)
		{
			actualAxis.sensitivity = defButtonKeySens;
			actualAxis.gravity = defKeyGravity;
			actualAxis.deadZone = 0f;
		}

		simpleButtonMap_panel.CActivate(isAxis,actualAxis);

		actualInputMapPanel = simpleButtonMap_panel;
		
		analogAxisMap_panel.DeActivate();
		digitalAxisMap_panel.DeActivate();
		advancedButtonMap_panel.DeActivate();
	}

	public void SetAnalogAxis()
	{
		// Keeps the axis's current joystick and axis index; the lines below then set sensitivity,
		// gravity and type.
		actualAxis.SetAnalogAxis( actualAxis.joystick,actualAxis.axis );
		
		UpdateAxisOptions(true);

		// Slider value times the base joystick sensitivity, as in SensitivityValueChange, so
		// repeated calls give the same result.
		actualAxis.sensitivity = tmpSens * defJoySens;

		actualAxis.gravity = 0f;
		actualAxis.deadZone = actualAxis.deadZone;
		actualAxis.type = InputType.AnalogAxis;

		analogAxisMap_panel.CActivate(isAxis,actualAxis);
		
		actualInputMapPanel = analogAxisMap_panel;
		
		simpleButtonMap_panel.DeActivate();
		digitalAxisMap_panel.DeActivate();
		advancedButtonMap_panel.DeActivate();
		

		// Clearing the digital box keeps the pair exclusive.
		digitalAxis_checkox.IsChecked = false;
	}

	public void SetDigitalAxis()
	{
		UpdateAxisOptions(true);

		// A digital axis keeps its existing sensitivity and gravity; only the dead zone is reset.
		actualAxis.sensitivity = actualAxis.sensitivity;
		actualAxis.gravity = actualAxis.gravity;
		actualAxis.deadZone = 0f;
		actualAxis.type = InputType.DigitalAxis;

		analogAxisMap_panel.DeActivate();
		simpleButtonMap_panel.DeActivate();
		advancedButtonMap_panel.DeActivate();

		digitalAxisMap_panel.CActivate(isAxis,actualAxis);

		actualInputMapPanel = digitalAxisMap_panel;

		analogAxis_checkox.IsChecked = false;
	}

	/// <summary>
	/// True shows the invert and sensitivity controls and loads them from actualAxis and tmpSens,
	/// so actualAxis must not be null; false only hides them and leaves their values.
	/// </summary>
	public void UpdateAxisOptions(bool st)
	{
		if(st == true)
		{
			axisOptionsPanel.IsVisible = true;
			invertCheckbox.IsChecked = actualAxis.invert;
			sensSlider.Value = tmpSens;
		}
		else
		{
			axisOptionsPanel.IsVisible = false;
		}
	}
}
