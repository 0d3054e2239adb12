using System;

/// <summary>
/// A tip shown on the loading screen (FGUILoadingPanel): its title and text; Displayed counts the
/// showings so FGameTips can prefer the tips seen least.
/// </summary>
[Serializable]
public class FGameTip
{
	public string name;
	public string text;
	public bool disabled;

	[NonSerialized]
	public int displayedCount;

	public void Displayed()
	{
		displayedCount++;
	}
}
