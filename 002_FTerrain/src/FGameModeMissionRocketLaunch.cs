/*
 * Rocket-launch mission that replaces the normal start with a cinematic intro. After mission infos
 * are read, it hides the game GUI and points a cinematic camera at the launch site. A launch
 * button, added to the mission panel on first run, waits for the player. GameplayStart fades to
 * black, restores the gameplay camera and GUI, and runs PreGameModeStart. BalmerShootScene is a
 * timed cutscene that locks input, shows the shooting, disables the heli, plays an explosion and
 * completes the mode for the local player.
 */
using UnityEngine;
using System.Collections;

public class FGameModeMissionRocketLaunch : FGameModeMission 
{
	
	//member vars
	public Transform cameraLaunchPosition;
	public FCameraTargetInfo launchCameraTarget;
	public dfControl launchButton;
	public Vector2 launchButtonGUIPosition;
	
	public Transform payloadTarget;
	
	public FCameraTargetInfo balmerCameraTarget;
	public Transform balmerShootingCameraPosition;
	public GameObject heliExplosion;
	public GameObject balmerMessageReceiver;
	
	public FCameraTargetInfo finalHeliCameraTarget;
	public Transform finalHeliCameraPos;
	
	public override IEnumerator FirstRunSetup ()
	{
		yield return StartCoroutine(base.FirstRunSetup());
		
		// On first run the GUI controller may not exist yet, so this polls once per frame until it
		// does before adding the launch button.
		while(GameController.sceneGUIController == null){
			yield return null;
		}
		
		GameController.sceneGUIController.missionGUIMainPanel.AddControl(launchButton, false, launchButtonGUIPosition);
	}
	
	protected override void OnRetry ()
	{
		base.OnRetry ();
		// A retry leaves the cinematic view, shows the game GUI and removes controls added to the
		// mission panel, such as the launch button.
		GameController.cameraController.CinematicCamera(false);
		GameController.sceneGUIController.ToggleGameGUI(true);
		GameController.sceneGUIController.missionGUIMainPanel.ClearAddedControls();
	}
	
	public override void MissionInfosRead ()
	{
		base.MissionInfosRead ();
		//show custom gui
		GameController.sceneGUIController.ToggleGameGUI(false);
		GameController.sceneGUIController.ToggleMissionGUI(true);
		GameController.cameraController.CinematicCameraSetup(cameraLaunchPosition.position, launchCameraTarget, true);
		GameController.cameraController.CinematicCamera(true);
	}
	
	/// <summary>
	/// PublicStart is left empty without calling the base, so gameplay begins only through
	/// GameplayStart.
	/// </summary>
	public override void PublicStart ()
	{
		//override
	}
	
	public void LaunchRocket(){
		
	}
	
	//call after mission infos read() to go to gameplay
	public void GameplayStart (){
		StartCoroutine(GameplayCoroutine());
	}
	
	public IEnumerator GameplayCoroutine(){
		//smooth out the transition
		GameController.sceneGUIController.CrossFadeBlack(1f, 0.5f);
		// Waits 0.5 s so the camera and GUI switch happens during the black fade.
		yield return StartCoroutine(FTools.FWaitForSeconds(0.5f));
		GameController.cameraController.CinematicCamera(false);
		GameController.sceneGUIController.ToggleGameGUI(true);
		
		GameController.sceneGUIController.NavArrow(true);
		
		yield return StartCoroutine(PreGameModeStart());
	}
	
	public void CargoHooked(){
		GameController.sceneGUIController.UpdateMessageConsole("Now bring the payload back home !");
		
		// The mode music fades out once the payload is hooked.
		gameModeMusic.FadeOut();
	}
	
	public IEnumerator BalmerShootScene(){
		
		((ElectricHeliController)GameController.localPlayer.actualVehicle).stabilizer.SetDifficultyMode(FDifficultyMode.Beginner);
		
		// Player input stays locked for the rest of the cutscene.
		MainController.inputController.playerInputLock = true;
		
		GameController.sceneGUIController.CrossFadeBlack(1f, 0.5f);
		yield return StartCoroutine(FTools.FWaitForSeconds(0.5f));
		
		gameModeMusic.PlaySingleTrack("Cinematic Music", 1);
		//disable game GUI
		GameController.sceneGUIController.ToggleGameGUI(false);
		//camera
		GameController.cameraController.CinematicCameraSetup(balmerShootingCameraPosition.position, balmerCameraTarget, true);
		GameController.cameraController.CinematicCamera(true);
		
		yield return StartCoroutine(FTools.FWaitForSeconds(1.5f));
		GameController.sceneGUIController.comicBubble.ShowBubble("OUT of my property !!!","balmer", 6f, null);
		yield return StartCoroutine(FTools.FWaitForSeconds(2f));
		
		balmerMessageReceiver.SendMessage("StartShooting");
		
		yield return StartCoroutine(FTools.FWaitForSeconds(5f));
		
		GameController.sceneGUIController.CrossFadeBlack(1f, 0.5f);
		yield return StartCoroutine(FTools.FWaitForSeconds(0.5f));
		
		//disable the heli
		GameController.localPlayer.actualVehicle.DisableVehicle();
		
		// The final shot targets the explosion object, framed from the launch camera position.
		finalHeliCameraTarget.targetTransform = heliExplosion.transform;
		GameController.cameraController.CinematicCameraSetup(cameraLaunchPosition.position, finalHeliCameraTarget, true);
		FDamage heliDamage = new FDamage();
		heliDamage.damage = 1000;
		
		yield return StartCoroutine(FTools.FWaitForSeconds(0.7f));
		
		heliExplosion.SetActive(true);
		heliExplosion.SendMessage("Play");
		
		yield return StartCoroutine(FTools.FWaitForSeconds(2f));
		
		GameController.sceneGUIController.comicBubble.ShowBubble("What the fuck !","me", 5f, null);
			
		yield return StartCoroutine(FTools.FWaitForSeconds(5f));
		
		// After about 17.2 s of waits (0.5 + 1.5 + 2 + 5 + 0.5 + 0.7 + 2 + 5), the mode is
		// completed for the local player.
		GameModeCompleted(localGMPlayer.player);
	}
	
	public IEnumerator HeliDown(){
		yield break;
	}
}
