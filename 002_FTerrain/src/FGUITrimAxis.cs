using UnityEngine;

/// <summary>
/// Trim widget of one stick axis (FGUITrimInterfaceController). In Trim mode the buttons move the
/// channel's trimValue, in Sensibility mode its userSensibility; every change raises cInputSetted.
/// </summary>
public class FGUITrimAxis : MonoBehaviour
{
	public event System.Action<FGUITrimAxis> cInputSetted;

	public dfControl control;
	public dfLabel valueDisplay;
	public dfLabel modeDisplay;

	public float trimStep = 0.01f;
	public float maxTrim = 0.3f;

	public float sensibilityStep = 0.05f;
	public Vector2 sensibilityRange = new Vector2(0.1f, 1.5f);

	/// <summary>
	/// When set, the widget is placed on the stick holder it is shown for, plus positionOffset.
	/// </summary>
	public bool placeOnHolder;
	public Vector3 positionOffset;

	public FInputChannel input;
	public Transform holder;
	public FGUITrimInterfaceType mode;

	public void Awake()
	{
		if(control == null)
		{
			control = GetComponent<dfControl>();
		}
	}

	public void Show(FInputChannel inp, Transform hld, FGUITrimInterfaceType md)
	{
		input = inp;
		holder = hld;

		if(placeOnHolder && holder != null)
		{
			transform.position = holder.position + positionOffset;
		}

		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		if(control != null)
		{
			control.IsVisible = true;
		}

		SetMode(md);
	}

	public void CDisable()
	{
		if(control != null)
		{
			control.IsVisible = false;
		}
	}

	public void SetMode(FGUITrimInterfaceType md)
	{
		mode = md;

		if(modeDisplay != null)
		{
			modeDisplay.Text = md.ToString();
		}

		UpdateDisplay();
	}

	/// <summary>
	/// Trim is shown in percent of the full axis (0.05 shows "5"), sensibility in percent ("100%").
	/// </summary>
	public void UpdateDisplay()
	{
		if(input == null || valueDisplay == null)
		{
			return;
		}

		switch(mode)
		{
		case FGUITrimInterfaceType.Trim:
			valueDisplay.Text = string.Empty + Mathf.RoundToInt(input.trimValue * 100f);
			break;
		case FGUITrimInterfaceType.Sensibility:
			valueDisplay.Text = string.Empty + Mathf.RoundToInt(input.userSensibility * 100f) + "%";
			break;
		default:
			valueDisplay.Text = string.Empty;
			break;
		}
	}

	// Button callbacks
	public void Increase()
	{
		Modify(1f);
	}

	public void Decrease()
	{
		Modify(-1f);
	}

	public void Modify(float dir)
	{
		if(input == null)
		{
			return;
		}

		switch(mode)
		{
		case FGUITrimInterfaceType.Trim:
			input.trimValue = Mathf.Clamp(FTools.RoundFloat(input.trimValue + trimStep * dir, 3), -maxTrim, maxTrim);
			break;
		case FGUITrimInterfaceType.Sensibility:
			input.userSensibility = Mathf.Clamp(FTools.RoundFloat(input.userSensibility + sensibilityStep * dir, 3), sensibilityRange.x, sensibilityRange.y);
			break;
		default:
			return;
		}

		UpdateDisplay();

		if(cInputSetted != null)
		{
			cInputSetted(this);
		}
	}
}
