using UnityEngine;

/// <summary>
/// In-game loading panel with a custom message (FGameGUIControllerRC.ToggleGeneralLoadingScreen).
/// </summary>
public class FGUIGeneralLoadingPanel : FGUIBasePanel
{
	public dfLabel messageLabel;

	public void ShowCustomPanel(string txt)
	{
		if(messageLabel != null)
		{
			messageLabel.Text = txt;
		}

		ShowPanel();
	}
}
