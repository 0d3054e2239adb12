/*
 * Wraps FGUIBasePanel's show and hide with two opt-in calls to MainController.persistantGUI,
 * OnOtherGUIHide and the view counter, both made before the base method runs.
 */
using UnityEngine;

public class FGUIPersistantBasePanel : FGUIBasePanel
{
	public bool handleBlackPanel;
	public bool handleOtherGUIHideEvent;

	public override void ShowPanel()
	{
		if(handleOtherGUIHideEvent)
		{
			MainController.persistantGUI.OnOtherGUIHide(true);
		}
		
		if(handleBlackPanel)
		{
			MainController.persistantGUI.AddViewCounter(this);
		}
		base.ShowPanel();
	}
	
	public override void HidePanel()
	{
		if(handleOtherGUIHideEvent)
		{
			MainController.persistantGUI.OnOtherGUIHide(false);
		}
		
		if(handleBlackPanel)
		{
			MainController.persistantGUI.RemoveViewCounter(this);
		}
		base.HidePanel();
	}
}
