/*
 * Trigger that, when communicated, shows a text message on the console, as a comic bubble or as a
 * pop-up window, and can optionally point or toggle the navigation arrow.
 */
using UnityEngine;

public class FGUIMessageTrigger : FTrigger 
{
	public string messageToDisplay;
	public FGUIMessageType displayType;
	public FConsole.MessageType consoleMessageType = FConsole.MessageType.General;
	public float timeToDisplay = 4;
	private float nextCommTime;
	public float commRate = 1;
	
	public bool handleNavArrow;
	public bool wantedNavArrowStatus;
	public Transform wantedNavArrowTarget;
	
	public override void Communicate (GameObject go)
	{
		if(Time.time < nextCommTime)
		{
			return;
		}
		// With commRate 1, a call at 10.2 s blocks further calls until 11.2 s. Blocked calls also
		// skip the base trigger's messages.
		nextCommTime = Time.time + commRate;
		base.Communicate (go);
		switch(displayType)
		{
		case FGUIMessageType.None:
			break;
		case FGUIMessageType.Console:
			FConsole.Log(consoleMessageType, messageToDisplay);
			break;
		case FGUIMessageType.Bubble:
			if(GameController.sceneGUIController != null)
			{
				GameController.sceneGUIController.comicBubble.ShowBubble(messageToDisplay, string.Empty, timeToDisplay, null);
			}
			break;
		case FGUIMessageType.PopUp:
			if(MainController.persistantGUI != null)
			{
				MainController.persistantGUI.ShowAcceptWindow(null, string.Empty, messageToDisplay, true, null);
			}
			break;
		}
		
		
		
		if(handleNavArrow && GameController.sceneGUIController != null)
		{
			// Without a target the arrow keeps its current one, and only its visibility is set.
			if(wantedNavArrowTarget != null)
			{
				GameController.sceneGUIController.navArrow.SetTarget(wantedNavArrowTarget.gameObject);
				
			}
			GameController.sceneGUIController.NavArrow(wantedNavArrowStatus);
		}
	}
}
