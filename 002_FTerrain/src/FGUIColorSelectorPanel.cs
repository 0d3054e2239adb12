/*
 * Lets the player pick a vehicle colour from a row of preset buttons or from three RGB sliders,
 * and forwards the result to a vehicle preview. actualColor is the colour sent out, customColor
 * holds the slider value, and customColorSelected decides which one UpdateActualColor uses.
 * ShowPanel resets the flags and matches the player's saved colour against the presets, falling
 * back to the custom path. The custom button toggles the slider panel against the optional livery
 * panel, and the slider handlers only take effect once Start has registered them.
 */
using UnityEngine;

public class FGUIColorSelectorPanel : FGUIBasePanel {

	public dfSlider redSlider;
	public dfSlider greenSlider;
	public dfSlider blueSlider;

	public Color[] defaultColors;
	public dfButton[] defaultColorButtons;

	public dfButton customColorButton;
	public dfSprite customColorIcon;

	public FGUIBasePanel liveryPanel;

	public GameObject targetGO;
	public string targetMessage;

	public Color customColor;
	public Color actualColor;

	public FGUIBasePanel mainVehiclePanel;
    public FGUIVehicleSelectPanel fGUIVehicleSelectPanel;

    public FGUIBasePanel customColorSlidersPanel;

	private bool eventsRegistered;

	public bool customColorSelected;
	public bool customColorPanelDisplayed;
	private bool canShowLiveries;

	public override void Awake () 
	{
		base.Awake();
	}

	private void RegisterEvents()
	{
		if (eventsRegistered)
			return;

		redSlider.ValueChanged += RedValueChanged;
		greenSlider.ValueChanged += GreenValueChanged;
		blueSlider.ValueChanged += BlueValueChanged;
		
		customColorButton.IsVisibleChanged += SaveColor;

	
		eventsRegistered = true;
	}


	private void DeRegisterEvents()
	{
		if (!eventsRegistered)
			return;
		redSlider.ValueChanged -= RedValueChanged;
		greenSlider.ValueChanged -= GreenValueChanged;
		blueSlider.ValueChanged -= BlueValueChanged;
		
		customColorButton.IsVisibleChanged -= SaveColor;

		eventsRegistered = false;
	}


    public void SetActualColor(Color color)
    {
        Debug.Log("FGUIColorSelectorPanel - SetActualColor()");

        // Matching uses Color equality over all four channels, alpha included; a saved colour that
        // matches no preset goes down the custom path.
        for (int i = 0; i < defaultColors.Length; i++)
        {
            if(defaultColors[i] == color)
            {
                ColorButton(i);
                return;
            }
        }

        // When called from ShowPanel, customColorPanelDisplayed has just been cleared, so
        // CustomColorButton opens the slider panel.
        customColorSelected = true;

        customColor = color;

        CustomColorButton();
    }


	public void OnDestroy()
	{
		DeRegisterEvents();
	}

	public void SetTarget(GameObject tgt)
	{
		targetGO = tgt;
	}

	public override void ShowPanel () 
	{
        Debug.Log("FGUIColorSelectorPanel - ShowPanel()");

        base.ShowPanel();

        // Here the livery panel is shown only when a main vehicle panel is also set, whereas
        // ColorButton shows it whenever it exists.
        if (mainVehiclePanel != null && liveryPanel != null)
        {
            liveryPanel.ShowPanel();
        }

        customColorSelected = false;
        customColorPanelDisplayed = false;
        
        customColorSlidersPanel.HidePanel();

        SetActualColor(MainController.localPlayer.chosenColor);
    }

	// Use this for initialization
	public override void Start () 
	{
		base.Start();
		
		// Needs at least one preset colour; an empty defaultColors array throws here.
		actualColor = defaultColors[0];

		// On a length mismatch the buttons keep their own colours and receive no index, but
		// UpdateSliders and the event registration below still run.
		if(defaultColorButtons.Length != defaultColors.Length)
		{
			Debug.LogError("FGUIColorSelectorPanel colors and buttons have different lengths");
		}
		else
		{
			for(int i = 0; i < defaultColors.Length; i++)
			{
				defaultColorButtons[i].NormalBackgroundColor = defaultColors[i];
				defaultColorButtons[i].PressedBackgroundColor = defaultColors[i];
				defaultColorButtons[i].HoverBackgroundColor = defaultColors[i];
				defaultColorButtons[i].FocusBackgroundColor = defaultColors[i];
				// Sends each button its array index through SetMessageValue; a button without that
				// method is ignored.
				defaultColorButtons[i].gameObject.SendMessage("SetMessageValue", i, SendMessageOptions.DontRequireReceiver);
			}
		}

		UpdateSliders();

		RegisterEvents();
	}

	/// <summary>
	/// The float id is truncated, so 2.7 selects preset 2; an id outside the array throws.
	/// </summary>
	public void ColorButton(float id)
	{
        Debug.Log("FGUIColorSelectorPanel - ColorButton()");
        actualColor = defaultColors[(int)id];
		customColorSelected = false;
		customColorPanelDisplayed = false;
		customColorSlidersPanel.HidePanel();
		UpdateActualColor();

        if (liveryPanel != null)
        {
            liveryPanel.ShowPanel();
        }
	}

	/// <summary>
	/// Works as a toggle: the first call opens the sliders and hides the liveries, and the second
	/// closes them, restores the liveries and writes the player's stored colour back.
	/// </summary>
	public void CustomColorButton()
	{
        
        Debug.Log("FGUIColorSelectorPanel - CustomColorButton()");
        actualColor = customColor;
		customColorSelected = true;
		
		if(!customColorPanelDisplayed)
		{
            Debug.Log("\t Show custom color slider panel");

            customColorPanelDisplayed = true;
			customColorSlidersPanel.ShowPanel();
            if (liveryPanel != null)
            {
                liveryPanel.HidePanel();
            }
		}
		else
		{
			customColorPanelDisplayed = false;
			customColorSlidersPanel.HidePanel();
            if (liveryPanel != null)
            {
                Debug.Log("\t Show livery panel");
                liveryPanel.ShowPanel();
            }
            Color col = MainController.localPlayer.chosenColor;

            Debug.Log("\t SET COLOR WITH ALPHA ZERO (" + col.r + ", " + col.g + ", " + col.b + ")");
            // Only the alpha changes to 0; the RGB comes from the player's current chosen colour,
            // not from customColor.
            MainController.localPlayer.SetColor(new Color(col.r, col.g, col.b, 0f));

        }

		UpdateActualColor();
		UpdateSliders();
	}

	public void UpdateSliders()
	{
		// Sliders use a 0 to 100 scale, so a channel of 0.25 sets its slider to 25; the value
		// handlers divide by 100 to map back.
		redSlider.Value = customColor.r*100;
		greenSlider.Value = customColor.g*100;
		blueSlider.Value = customColor.b*100;

	}

	public void UpdateActualColor()
	{
        Debug.Log("FGUIColorSelectorPanel - UpdateActualColor()");

        if (customColorSelected)
        {
            actualColor = customColor;
            // Alpha is forced to 1 only on the colour sent out; customColor keeps its own alpha,
            // and the custom button takes it unchanged.
            actualColor.a = 1;
            customColorButton.NormalBackgroundColor = customColor;
            customColorButton.PressedBackgroundColor = customColor;
            customColorButton.HoverBackgroundColor = customColor;
            customColorButton.FocusBackgroundColor = customColor;
        }

        UpdateCustomColorIcon();

        if (mainVehiclePanel != null)
        {
            // With a main vehicle panel the colour goes out by SendMessage, otherwise it goes
            // directly to the vehicle select panel; if neither is set, nothing receives it.
            mainVehiclePanel.gameObject.SendMessage("UpdateVehicleDisplay", actualColor, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            if (fGUIVehicleSelectPanel != null) //se e showroom
            {
                fGUIVehicleSelectPanel.UpdateVehicleDisplay(actualColor);
            }
        }
    }

    private void UpdateCustomColorIcon()
    {
        if (customColorIcon != null)
        {
            // The icon gets the inverse grey of the custom colour's average: (1,1,1) gives 0,
            // which is black, while (0.2,0.4,0.6) averages 0.4 and gives grey 0.6.
            float m = 1 - (customColor.r + customColor.g + customColor.b) / 3.0f;

            Color col = Color.white;

            col.r = m;
            col.g = m;
            col.b = m;
            col.a = 1f;

            customColorIcon.Color = col;
        }
    }


	public void RedValueChanged (dfControl cnt, float value)
	{
		// Any slider edit switches to the custom colour, even if a preset was active, and pushes
		// the update at once.
		customColor.r = value/100;
		customColorSelected = true;
		UpdateActualColor();
	}

	
	public void GreenValueChanged (dfControl cnt, float value)
	{
		customColor.g = value/100;
		customColorSelected = true;
		UpdateActualColor();
	}

	
	public void BlueValueChanged (dfControl cnt, float value)
	{
		customColor.b = value/100;
		customColorSelected = true;
		UpdateActualColor();
	}
	

	public void SaveColor(dfControl cnt, bool st)
	{
	}
}
