/*
 * Cargo mission mode whose status bar shows battery, health, elapsed time, remaining time and an
 * addon slot. Both timer displays are fed from the shared game timer. On completion it records the
 * elapsed time as the Total Time score. Its helpers print non-empty messages to the console or to
 * a comic bubble.
 */
using UnityEngine;

public class FGameModeMissionCargo : FGameModeMission 
{
	public override void Awake (){
		base.Awake ();
	}
	
	public override void GUISetup ()
	{
		//GUI SETUP
		GameController.sceneGUIController.SetupStatusBar(new FGUIStatusDisplayType[]{
			FGUIStatusDisplayType.Battery,
			FGUIStatusDisplayType.Health,
			FGUIStatusDisplayType.TimeElapsed,
			FGUIStatusDisplayType.TimeRemaining,
			FGUIStatusDisplayType.Addon});
		GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeElapsed, GameController.timer);
		GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeRemaining, GameController.timer);
	}
	
	public override void GameModeCompletedBy (FPlayer player){
		FGameModePlayer gmp = GetGMPlayer(player);
		// Players not registered in this mode are ignored, so the base completion is not called
		// for them.
		if(gmp != null){
			SetScore(gmp, "Total Time", GameController.timer.elapsedTime);
			base.GameModeCompletedBy(player);
		}		
	}
	
	public void PrintConsoleMessage (string msg){
		if(! string.IsNullOrEmpty(msg)){
			FConsole.LogGameMode(msg);
			GameController.sceneGUIController.UpdateMessageConsole(msg);
		}
	}
	
	/// <summary>
	/// Bubbles are always shown under the author name CargoMission for 5 s. Null or empty messages
	/// show nothing.
	/// </summary>
	public void PrintBubbleMessage (string msg){
		string authr = "CargoMission";
		float tm = 5f;
		if(! string.IsNullOrEmpty(msg)){
			GameController.sceneGUIController.comicBubble.ShowBubble(msg, authr, tm, null);
		}
	}
}
