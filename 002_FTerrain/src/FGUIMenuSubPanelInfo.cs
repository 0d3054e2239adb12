/*
 * Pairs a menu sub-panel with its icon: Activate tints the icon green and shows the panel, Disable
 * tints it white and hides it, and null parts are skipped.
 */
using UnityEngine;

[System.Serializable]
public class FGUIMenuSubPanelInfo
{
	public string name;
	public int id;
	public FGUIBasePanel panel;
	public dfSprite icon;
	public Vector2 mainPanelSize;

	
	public void Activate()
	{
		if(icon != null)
		{
			icon.Color = Color.green;
		}
		
		if(panel!=null)
		{
			panel.ShowPanel();
		}
	}

	public void Disable()
	{
		if(icon != null)
		{
			icon.Color = Color.white;
		}
		
		if(panel!=null)
		{
			panel.HidePanel();
		}
	}

}
