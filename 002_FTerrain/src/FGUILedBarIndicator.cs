using UnityEngine;

/// <summary>
/// LED-bar gauge (engine rpm, height limit): lights round(value * leds) LEDs, coloured by the
/// value's status band when bands are set.
/// </summary>
public class FGUILedBarIndicator : FStatusDisplay
{
	public dfSprite[] leds;

	public bool hideOffLeds = true;
	public Color32 onColor = new Color32(0, 255, 0, 255);
	public Color32 offColor = new Color32(60, 60, 60, 255);

	public int litLeds = -1;

	public override void UpdateStatus(float vl)
	{
		vl = Mathf.Clamp01(vl);
		base.UpdateStatus(vl);

		if(leds == null)
		{
			return;
		}

		int n = Mathf.RoundToInt(vl * leds.Length);
		tmpStat = GetStatusInfo(vl);

		// Redrawn only when the number of LEDs or the colour band changes.
		if(n == litLeds && tmpStat == lastStatus)
		{
			return;
		}

		litLeds = n;
		lastStatus = tmpStat;

		Color32 c = lastStatus != null ? lastStatus.color : onColor;

		for(int i = 0; i < leds.Length; i++)
		{
			if(leds[i] == null) continue;

			bool on = i < n;
			if(hideOffLeds)
			{
				leds[i].IsVisible = on;
			}
			leds[i].Color = on ? c : offColor;
		}
	}
}
