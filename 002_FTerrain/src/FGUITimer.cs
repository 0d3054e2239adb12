using UnityEngine;

/// <summary>
/// HUD timer of the status bar: shows the elapsed or the remaining time of a game timer (FTimer),
/// by statusType (TimeElapsed or TimeRemaining), refreshed every frame while set up.
/// </summary>
public class FGUITimer : MonoBehaviour
{
	public FGUIStatusDisplayType statusType = FGUIStatusDisplayType.TimeElapsed;

	public dfLabel timeDisplay;

	public string timeFormatter = "{2:D2}:{1:D2}:{0:D3}";

	public FTimer timer;
	public bool active;

	public void TimerSetup(bool st, FTimer tm)
	{
		active = st;
		timer = tm;

		UpdateDisplay();
	}

	public void Update()
	{
		if(active)
		{
			UpdateDisplay();
		}
	}

	public void UpdateDisplay()
	{
		if(timer == null || timeDisplay == null)
		{
			return;
		}

		float vl = statusType == FGUIStatusDisplayType.TimeRemaining ? Mathf.Max(0f, timer.remainingTime) : timer.elapsedTime;

		timeDisplay.Text = FUnitConverter.GetFormattedTimeFromSeconds(vl, timeFormatter);
	}
}
