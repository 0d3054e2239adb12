/*
 * Holds a caption and a visual style for a menu button and turns them into DFGUI button objects.
 * GetButtonInstance maps the style to a prefab name under the Resources path GameGUI/DFGUI,
 * instantiates a new copy and writes the caption into its dfButton when one is present. GetButton
 * maps the style to the same name but looks up an object with that name already in the scene and
 * sets its caption instead.
 */
using UnityEngine;







public class FMenuButton
{


	public string text;
	
	
	public enum FButtonType
	{
		RoundButton,
		RectButton,
		AlphaButton,
		/// <summary>
		/// Round has the same value as RoundButton, so either name selects the Button_Round prefab
		/// in both switches.
		/// </summary>
		Round = RoundButton
	}
	public FButtonType type;
	GameObject prefabGO;
	/// <summary>
	/// New buttons use the rectangular style with the caption "Button" until the fields are set.
	/// </summary>
	public FMenuButton()
	{
		text = "Button";
		type = FButtonType.RectButton;
		
	}
	
	
	
	public GameObject GetButtonInstance( )
	{

		string prefabString = null;
		switch(type)
		{
		case FButtonType.RoundButton:
			prefabString = "Button_Round";
			break;
			
			
		case FButtonType.RectButton:
			prefabString = "Button_Rect";
			break;
		case FButtonType.AlphaButton:
			prefabString = "Button_Alpha";
			break;			
		}


		
		GameObject btnPrefab = Resources.Load<GameObject>("GameGUI/DFGUI/"+(string)prefabString);
		GameObject btn = (GameObject)MonoBehaviour.Instantiate(btnPrefab);
		
		
		
		dfButton lbl= (dfButton)btn.GetComponent(typeof(dfButton));
		
		if(lbl)
		{
			lbl.Text = text;
		}
		
		return btn;
	}
	
	
	public void RemoveButtonInstance()
	{
		Resources.UnloadAsset(prefabGO);
	}
	
	
	
	public dfButton GetButton()
	{
		string prefabString = null;
		switch(type)
		{
		case FButtonType.RoundButton:
			prefabString = "Button_Round";
			break;
			
			
		case FButtonType.RectButton:
			prefabString = "Button_Rect";
			break;
		case FButtonType.AlphaButton:
			prefabString = "Button_Alpha";
			break;			
		}
		
		GameObject btn = GameObject.Find(prefabString);
		dfButton lbl= (dfButton)btn.GetComponent(typeof(dfButton));

		if(lbl)
		{
			lbl.Text = text;
		}
		return lbl;
		
		
	}
	
}
