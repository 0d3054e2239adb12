/*
 * A serializable event that, when triggered, sends its configured messages, activates its listed
 * game objects, and can log a console line and show a comic bubble. DeTrigger deactivates the same
 * objects. Setup stores the owning game mode.
 */
using UnityEngine;

[System.Serializable]
public class FGameModeEvent{
	public string name;
	public FGeneralObjMessageHandler messagesOnTrigger;
	public FGameMode gameMode;
	public string consoleMsg;
	public string bubbleMsg;
	public string bubbleAuthor;
	public float bubbleTime = 5f;
	public GameObject[] gameObjects;
	
	public bool triggered;
	public bool oneTimeOnly;
	public int requiresEventId = -1;
	
	public void Setup(FGameMode cnt){
		gameMode = cnt;
	}
	
	public void Trigger(){
		// With oneTimeOnly set, every call after the first returns here. Otherwise the event
		// repeats its effects on each call.
		if(oneTimeOnly && triggered)
			return;
		if(!triggered)
			triggered = true;
		//messages
		messagesOnTrigger.Communicate();
		
		HandleGameObject(true);
		
		//show the console info
		if(consoleMsg != null && consoleMsg.Length > 0){
			FConsole.LogGameMode(consoleMsg);
		}
		
		if(bubbleMsg != null && bubbleMsg.Length > 0){
			GameController.sceneGUIController.comicBubble.ShowBubble(bubbleMsg, bubbleAuthor, bubbleTime, null);
		}
	}
	
	public void DeTrigger(){
		HandleGameObject(false);
	}
	
	/// <summary>
	/// Null entries in the array are skipped, so one missing object does not stop the rest from
	/// switching.
	/// </summary>
	public void HandleGameObject(bool st){
		if(gameObjects == null || gameObjects.Length == 0)
			return;
		
		for(int i = 0; i < gameObjects.Length; i++){
			if(gameObjects[i] != null){
				gameObjects[i].SetActive(st);
			}
		}
	}
	
}
