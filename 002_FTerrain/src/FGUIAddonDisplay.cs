using UnityEngine;

/// <summary>
/// HUD display of the selected vehicle addon: its icon and a label (ammo, cargo count...).
/// </summary>
public class FGUIAddonDisplay : MonoBehaviour
{
	public dfControl control;
	public dfSprite icon;
	public dfLabel label;

	public void Setup(FVehicleAddonGUISettings settings, string txt)
	{
		if(icon != null && settings != null)
		{
			if(settings.atlas != null) icon.Atlas = settings.atlas;
			if(!string.IsNullOrEmpty(settings.spriteName)) icon.SpriteName = settings.spriteName;
			if(settings.size != Vector2.zero) icon.Size = settings.size;
		}

		if(control != null)
		{
			control.IsVisible = true;
		}

		UpdateLabel(txt);
	}

	public void UpdateLabel(string txt)
	{
		if(label != null)
		{
			label.Text = txt;
		}
	}
}
