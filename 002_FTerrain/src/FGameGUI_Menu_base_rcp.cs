using UnityEngine;

/// <summary>
/// Base of the 3D-poster menu panels: while shown, the menu controller's general Next and Back
/// buttons drive this panel and its section title is shown in the top bar.
/// </summary>
public class FGameGUI_Menu_base_rcp : FGUIMenuPanelBase
{
	public string sectionName;
	public Color sectionColor = Color.white;

	public override void ShowPanel()
	{
		if(actualStatus) return;

		base.ShowPanel();

		FGameGUIControllerMenu_rcp rcpMenu = menuController as FGameGUIControllerMenu_rcp;

		if(rcpMenu != null)
		{
			rcpMenu.onNextButton = Next;
			rcpMenu.onPrevButton = Prev;
			rcpMenu.ToggleBackButton(prevPanel != null);

			if(!string.IsNullOrEmpty(sectionName))
				rcpMenu.UpdateMenuSectionLabel(sectionName, sectionColor);
		}
	}

	public override void HidePanel()
	{
		base.HidePanel();

		// Only the panel that holds the buttons lets them go, so a panel already shown keeps them.
		FGameGUIControllerMenu_rcp rcpMenu = menuController as FGameGUIControllerMenu_rcp;

		if(rcpMenu != null && rcpMenu.actualPanel == this)
		{
			rcpMenu.onNextButton = null;
			rcpMenu.onPrevButton = null;
		}
	}
}
