/*
 * Steers the player through landingStrips in order. PublicStart targets the first entry, and each
 * landing on the current target moves to the next. A move adds the previous strip's timeToAdd to
 * the game timer, points the scene target at the new strip's vehicle home and moves the sign
 * highlight there. Landing on the last strip completes the mode for that player. The current
 * target is kept both as a LandingStripInfo and as its found home, so the old sign can be switched
 * off before the new home is looked up.
 */
using UnityEngine;
using System;

public class FGameMode_Airbus : FGameMode_rcp {
	
	[System.Serializable]
	public class LandingStripInfo{
		public string name;
		public float timeToAdd=0;
	}
	public LandingStripInfo[] landingStrips;
	public LandingStripInfo targetLandingStrip=null;
	protected bool targetIsFinalLandingStrip;

	FVehicleHomeLandingStrip targethome=null;
	
	public FGeneralSoundEmitter emitter;
	
	public override void PublicStart (){
	    base.PublicStart();
		// Needs at least one entry in landingStrips, because element 0 is read directly.
		SetTargetLandingStrip(landingStrips[0].name);
	}
	
	public override void GUISetup ()
	{
		FGUIStatusDisplayType[] displayTypes = new FGUIStatusDisplayType[] {FGUIStatusDisplayType.Battery, FGUIStatusDisplayType.Health, FGUIStatusDisplayType.TimeElapsed,FGUIStatusDisplayType.TimeRemaining};
		
		if(GameController.sceneGUIController != null && GameController.sceneGUIController.statusBar != null){
			GameController.sceneGUIController.SetupStatusBar(displayTypes);
			GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeElapsed, GameController.timer);
			GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeRemaining , GameController.timer);
		}
	}
	
	/// <summary>
	/// Uses the first entry whose name matches. An unknown name changes nothing.
	/// </summary>
	public virtual void SetTargetLandingStrip (string nm)
	{	
		if(landingStrips !=null){
			for(int i=0; i < landingStrips.Length ; i++){
				if(landingStrips[i].name==nm){
					SetTargetLandingStrip(i);
					break;
				} 
			}	
		}
	}
	
	public virtual void SetTargetLandingStrip (int id)
	{
		if(landingStrips!=null){
			if(id >= 0 && id < landingStrips.Length){
				targetLandingStrip = landingStrips[id];
				
				// Example: moving to index 1 adds landingStrips[0].timeToAdd to the remaining
				// time, while targeting index 0 adds nothing. The time is added on every call with
				// an id of 1 or more.
				if(id >=1){
					gameTimer.AddRemainingTime(landingStrips[id -1].timeToAdd);
				}
				
				// The old home's sign is switched off before targethome is replaced, so only the
				// current strip's sign stays in target mode.
				if(targethome!=null && targethome.airstripSign!=null){
				    targethome.airstripSign.ToggleTargetMode(false);
				}
				
				// If no home has this name, or it is not a landing strip, targethome becomes null
				// and the scene target is left as it was.
				targethome = GameController.vehicleHomesController.GetVehicleHome(targetLandingStrip.name) as FVehicleHomeLandingStrip;
				
				if(targethome!=null){
				    GameController.SetTarget(targethome.gameObject);
				    if(targethome.airstripSign!=null){
					    targethome.airstripSign.ToggleTargetMode(true);
					}
				}
			}
			else{
				// An out-of-range id is only logged, and the current target stays.
				Debug.LogError("FGameMode_Airbus  SetTargetLandingStrip ("+id+")" );
			}
		}
	}
	
	
	/// <summary>
	/// Returns the index of the first entry with a matching name, or -1 when nothing matches or
	/// landingStrips is null.
	/// </summary>
	public virtual int GetLandingStripId (string nm)
	{
		int id=-1;	
		if(landingStrips !=null){
			for(int i=0; i < landingStrips.Length ; i++){
				if(landingStrips[i].name==nm){
					id  = i;
					return id;
				} 
			}	
		}
		return id;
	}
	
	
	/// <summary>
	/// Advances only when bs is the current target, with no bubble or sound. If the target is the
	/// last strip, the new id equals Length, so the index overload logs an error.
	/// </summary>
	public virtual void SkipLandingAtBase (FVehicleHome bs)
	{	
		if(targetLandingStrip!=null && targetLandingStrip.name==bs.name){
				int currentid = GetLandingStripId(targetLandingStrip.name);
				if(currentid!=-1){
					currentid++;
					SetTargetLandingStrip(currentid);
				}
		}
	}
	
	public override void GameModeCompletedBy (FPlayer player)
	{		
		FGameModePlayer gmPl = GetGMPlayer(player);
		// AI control is switched on before the completed check, so a repeat call still hands over
		// to the AI but records nothing more.
		gmPl.ToggleAI(true);
		if(gmPl.hasCompletedGM){
			return;
		}
		
		SetScore(gmPl , "Total Time" , GameController.timer.elapsedTime);
		
		if(gmPl.mainTimer!=null){
		    gmPl.mainTimer.TimerReset();
		}
		
		base.GameModeCompletedBy (player);
	}
	
	public override void VehicleAtBase (FVehicleHome bs , VehicleController vehicle)
	{
		base.VehicleAtBase (bs , vehicle );
		// A home whose gameModeAvailable is false triggers the base time-expired handling, and the
		// target checks below still run.
		if(!bs.gameModeAvailable){
			base.GameModeTimeExpired ();
		}
		
		if(targetLandingStrip!=null && targetLandingStrip.name==bs.name){
				int currentid = GetLandingStripId(targetLandingStrip.name);
				if(currentid!=-1){
					currentid++;
					// Example: with three strips, landing on index 2 gives currentid 3, which
					// equals Length, so the mode completes instead of retargeting.
					if(currentid>=landingStrips.Length){ 
						GameModeCompletedBy(vehicle.player);
					}else{
						SetTargetLandingStrip(currentid);
						
						GameController.sceneGUIController.comicBubble.ShowBubble   (  "Great! Now head to the next air strip" , null , 5f , null );
						if(emitter!=null){
							emitter.RemotePlay();
						}
					}
				}
		}
	}
}
