using UnityEngine;

/// <summary>
/// Base of the HUD status gauges (battery, health, signal, score): keeps the last value and maps a
/// value to a colour band. Subclasses draw it (FStatusDisplayDF, FStatusDisplayTPAnim).
/// </summary>
public class FStatusDisplay : MonoBehaviour
{
	/// <summary>
	/// A colour band: used for values from minValue up to the next band's minValue.
	/// </summary>
	[System.Serializable]
	public class StatusInfo
	{
		public float minValue;
		public Color32 color = new Color32(255, 255, 255, 255);
	}

	public StatusInfo[] statusInfos;

	public dfLabel textDisplay;

	public float actualStatus;

	protected StatusInfo lastStatus;
	protected StatusInfo tmpStat;

	public virtual void UpdateStatus(float vl)
	{
		actualStatus = vl;
	}

	public virtual void UpdateText(string txt)
	{
		if(textDisplay != null)
		{
			textDisplay.Text = txt;
		}
	}

	/// <summary>
	/// The band with the highest minValue not above vl; a value below every band gets the lowest
	/// band. Null only when no bands are set.
	/// </summary>
	public StatusInfo GetStatusInfo(float vl)
	{
		StatusInfo best = null;
		StatusInfo lowest = null;

		if(statusInfos != null)
		{
			for(int i = 0; i < statusInfos.Length; i++)
			{
				if(statusInfos[i] == null) continue;

				if(lowest == null || statusInfos[i].minValue < lowest.minValue) lowest = statusInfos[i];

				if(statusInfos[i].minValue <= vl && (best == null || statusInfos[i].minValue > best.minValue))
				{
					best = statusInfos[i];
				}
			}
		}

		return best != null ? best : lowest;
	}
}
