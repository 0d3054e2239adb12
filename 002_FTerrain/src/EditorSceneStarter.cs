/*
 * Spawns the configured prefabs when a scene starts with no input controller yet, unless overrideL
 * is set, and then caches the scene's SceneControllerGame. Two helpers load a game mode and a
 * player vehicle. Each prefers the selections stored in FGameData and falls back to the inspector
 * fields.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EditorSceneStarter : MonoBehaviour {

	public GameObject[] objectsToInstantiate;

	/// <summary>
	/// A null or empty value makes HandleGameMode load the mode for the currently open scene.
	/// </summary>
	public string gameModeScene = null;
	public string gameModeName;
	public int gameModeTrack;
	public string startVehicle;
	public bool overrideL = false;

	public SceneController sceneController;

	private GameObject tmpV;


	void Awake(){		
		if(MainController.inputController == null && !overrideL)
			InstantiateObjects();
			
		sceneController = FindObjectOfType<SceneControllerGame>();		
	}
	
	void OnDestroy(){
		sceneController = null;
	}
	

	public void InstantiateObjects(){
		// A null array or null entries are skipped.
		if(objectsToInstantiate != null)
		for( int i = 0; i < objectsToInstantiate.Length; i++ ){
			if(objectsToInstantiate[i] != null)
				Instantiate(objectsToInstantiate[i]);
		}
	}
	
	void HandleGameMode(){

		if(FGameData.actualGameMode == null){
			if(gameModeScene != null && gameModeScene.Length > 0)
				MainController.gameModeHandler.LoadGameMode(gameModeScene, gameModeName, gameModeTrack);
			else
				MainController.gameModeHandler.LoadGameModeForActualScene(gameModeName, gameModeTrack);
		}
		else{
			Debug.Log("GameController.gameModeResource");
			MainController.gameModeHandler.LoadGameMode(FGameData.actualScenario.scenarioScene, FGameData.actualGameMode.name, FGameData.actualTrack.id);
		}
		
	}
	
	void HandleVehicle(){

		// The startVehicle fallback runs only when the handler exists, the local player has no
		// vehicle and no vehicleToLoad name is set.
		if(FGameData.actualVehicle != null){
			tmpV = MainController.vehicleHandler.LoadPlayerVehicle(FGameData.actualVehicle);
			tmpV.SendMessage("SetMainColor", FGameData.actualPlayerVehicleColor);
		}
		else if(MainController.vehicleHandler != null && MainController.localPlayer.actualVehicle == null)
		if(MainController.vehicleToLoad == null || MainController.vehicleToLoad.Length == 0)
		MainController.vehicleHandler.LoadPlayerVehicle(startVehicle);
	}


}
