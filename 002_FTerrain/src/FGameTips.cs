using UnityEngine;

/// <summary>
/// The game's loading-screen tips (MainController.tips, set in Awake like the other persistent
/// managers). GetNextTip goes round the enabled tips, taking the one shown the fewest times.
/// </summary>
public class FGameTips : MonoBehaviour
{
	public FGameTip[] tips;

	int lastTipId = -1;

	public void Awake()
	{
		MainController.tips = this;
	}

	public void OnDestroy()
	{
		if(MainController.tips == this)
			MainController.tips = null;
	}

	/// <summary>
	/// Never returns null: with no enabled tip an empty one is returned, so the panel shows nothing.
	/// </summary>
	public FGameTip GetNextTip()
	{
		int best = -1;

		if(tips != null)
		{
			// Searching from the tip after the last one makes equal counts go round in order.
			for(int n = 1; n <= tips.Length; n++)
			{
				int i = (lastTipId + n) % tips.Length;

				if(tips[i] == null || tips[i].disabled)
					continue;

				if(best < 0 || tips[i].displayedCount < tips[best].displayedCount)
					best = i;
			}
		}

		if(best < 0)
			return new FGameTip();

		lastTipId = best;
		return tips[best];
	}
}
