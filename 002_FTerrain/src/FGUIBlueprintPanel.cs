/*
 * Pushes a title and description into a dfLabel and a Unity UI Text, so either or both may be
 * wired; unassigned targets are skipped.
 */
using UnityEngine;

public class FGUIBlueprintPanel : MonoBehaviour 
{
	public UnityEngine.UI.Text unityTitle;
	public UnityEngine.UI.Text unityDescription;

	public dfLabel dfTitle;
	public dfLabel dfDescription;


	public void SetTitle(string tl)
	{
		if(dfTitle!=null)
		{
			dfTitle.Text = tl;
		}

		if(unityTitle!=null)
		{
			unityTitle.text = tl;
		}

	}

	public void SetDescription(string vl)
	{
		if(dfDescription!=null)
		{
			dfDescription.Text = vl;
		}
		
		if(unityDescription!=null)
		{
			unityDescription.text = vl;
		}

	}

}
