using UnityEngine;

/// <summary>
/// Loads and starts the game mode of the running game scene (MainController.gameModeHandler, set in
/// Awake like the other persistent managers). The scene controller asks for a scenario's mode and
/// level (SceneControllerGame.HandleGameMode); the level's prefab (its main resource, else the
/// mode's) is loaded from the scenario's gameModeRootPath and instantiated as actualGameModeLevel,
/// its game timer's timeout is tied to GameModeTimeExpired, and the scene controller's
/// SetupGameModeStarter runs its MainSetup. Asking again for the same level (retry, restart) loads a
/// fresh instance, a new round. NextLevel goes on to the next level of the mode.
/// </summary>
public class FGameModeHandler : MonoBehaviour
{
	public FGameMode actualGameModeLevel;
	FGameModeLevelInfo actualLevelInfo;

	FGameItemBase loadedResourceItem;

	public void Awake()
	{
		MainController.gameModeHandler = this;
		MainController.onWillLoadScene += WillLoadScene;
	}

	public void OnDestroy()
	{
		MainController.onWillLoadScene -= WillLoadScene;

		if(MainController.gameModeHandler == this)
			MainController.gameModeHandler = null;
	}

	/// <summary>
	/// scene is a scenario's name or its scene name.
	/// </summary>
	public void LoadGameMode(string scene, string gameModeName, int track)
	{
		FScenarioInfo sc = FindScenario(scene);
		if(sc == null)
		{
			Debug.LogError("FGameModeHandler LoadGameMode: no scenario for " + scene);
			return;
		}

		LoadGameMode(sc, gameModeName, track);
	}

	/// <summary>
	/// The mode of the chosen scenario, or of the scenario whose scene is loaded.
	/// </summary>
	public void LoadGameModeForActualScene(string gameModeName, int track)
	{
		FScenarioInfo sc = FGameData.actualScenario;

		if(sc == null)
			sc = FindScenario(Application.loadedLevelName);

		if(sc == null)
		{
			Debug.LogError("FGameModeHandler LoadGameModeForActualScene: no scenario for scene " + Application.loadedLevelName);
			return;
		}

		LoadGameMode(sc, gameModeName, track);
	}

	public FGameMode LoadGameMode(FScenarioInfo sc, string gameModeName, int track)
	{
		FGameModeInfo gm = sc.GetGameMode(gameModeName);
		if(gm == null)
			return null;

		// The chosen track is the level asked for when it belongs to this mode, even before the
		// levels have their ids from Setup.
		FGameModeLevelInfo lv = null;
		if(FGameData.actualTrack != null && FGameData.actualTrack.id == track && gm.levels != null && System.Array.IndexOf(gm.levels, FGameData.actualTrack) >= 0)
			lv = FGameData.actualTrack;
		else
			lv = gm.GetTrack(track);

		if(lv == null)
		{
			Debug.LogError("FGameModeHandler LoadGameMode: game mode " + gameModeName + " has no level " + track);
			return null;
		}

		if(FGameData.actualScenario != sc)
			FGameData.SetScenario(sc);
		if(FGameData.actualGameMode != gm)
			FGameData.SetGameMode(gm);
		if(FGameData.actualTrack != lv)
			FGameData.SetTrack(lv);
		// The level's scenario settings are current also when the menu already set the track.
		MainController.scenarioSettings = lv.scenarioSettings;

		UnloadActual();

		FGameMode mode = InstantiateMode(sc, gm, lv);
		if(mode == null)
		{
			Debug.LogError("FGameModeHandler LoadGameMode: could not load game mode " + gameModeName + " level " + lv.name);
			return null;
		}

		actualGameModeLevel = mode;
		actualLevelInfo = lv;

		if(mode.gameTimer == null)
			mode.gameTimer = new FTimer();
		mode.gameTimer.SetTimeoutAction(mode.GameModeTimeExpired);

		StartGameMode();

		return actualGameModeLevel;
	}

	FGameMode InstantiateMode(FScenarioInfo sc, FGameModeInfo gm, FGameModeLevelInfo lv)
	{
		FGameItemBase item = null;
		if(lv.mainResource != null && !string.IsNullOrEmpty(lv.mainResource.resourceName))
			item = lv;
		else if(gm.mainResource != null && !string.IsNullOrEmpty(gm.mainResource.resourceName))
			item = gm;

		if(item == null)
		{
			// A scene opened on its own can hold its game mode already.
			if(GameController.gameMode != null)
				return GameController.gameMode;
			return null;
		}

		GameObject prefab = item.LoadMain(sc.gameModeRootPath);
		if(prefab == null)
			return null;

		loadedResourceItem = item;
		GameController.gameModeResource = sc.gameModeRootPath + "/" + item.mainResource.resourceName;

		GameObject go = Instantiate(prefab);
		FGameMode mode = go.GetComponent<FGameMode>();

		if(mode == null)
		{
			Debug.LogError("FGameModeHandler: resource " + GameController.gameModeResource + " has no FGameMode");
			Destroy(go);
		}
		return mode;
	}

	/// <summary>
	/// Has the scene controller set up the loaded mode once the vehicle is spawned
	/// (SceneControllerGame.SetupGameModeStarter).
	/// </summary>
	void StartGameMode()
	{
		if(GameController.sceneController != null)
			GameController.sceneController.SendMessage("SetupGameModeStarter");
		else
			Debug.LogError("FGameModeHandler: no game scene controller to start the game mode");
	}

	void UnloadActual()
	{
		// At once: the fresh copy's network view takes the mode's id, which a view still held keeps.
		// The round's timer counts outside the mode: it ends with the mode, as the mode's own
		// coroutines do (FGameMode.OnDestroy), so the old round's timeout never fires.
		if(actualGameModeLevel != null && actualGameModeLevel.gameTimer != null)
			actualGameModeLevel.gameTimer.TimerReset();
		if(actualGameModeLevel != null)
			DestroyImmediate(actualGameModeLevel.gameObject);

		actualGameModeLevel = null;
		actualLevelInfo = null;

		if(loadedResourceItem != null)
			loadedResourceItem.UnloadMain();
		loadedResourceItem = null;
	}

	void WillLoadScene()
	{
		UnloadActual();
	}

	/// <summary>
	/// The enabled level after the chosen one in its game mode; null after the last.
	/// </summary>
	public FGameModeLevelInfo GetNextLevel()
	{
		if(FGameData.actualGameMode == null || FGameData.actualTrack == null)
			return null;

		System.Collections.Generic.List<FGameModeLevelInfo> lvs = FGameData.actualGameMode.GetLevels();
		int id = lvs.IndexOf(FGameData.actualTrack);

		if(id >= 0 && id + 1 < lvs.Count)
			return lvs[id + 1];

		return null;
	}

	/// <summary>
	/// Loads the next level when it is unlocked and purchased (the end panel offers to buy it
	/// otherwise); after the last level goes back to the main menu.
	/// </summary>
	public void NextLevel()
	{
		FGameModeLevelInfo next = GetNextLevel();

		if(next == null)
		{
			MainController.LoadMainMenu();
			return;
		}

		if(!next.IsAvailable())
		{
			Debug.LogWarning("FGameModeHandler NextLevel: " + next.name + " is not available");
			return;
		}

		FGameData.SetTrack(next);
		MainController.scenarioSettings = next.scenarioSettings;

		MainController.LoadGame();
	}

	FScenarioInfo FindScenario(string nm)
	{
		if(FGameData.instance == null || FGameData.instance.scenarios == null || string.IsNullOrEmpty(nm))
			return null;

		FScenarioInfo[] scs = FGameData.instance.scenarios;

		for(int i = 0; i < scs.Length; i++)
		{
			if(scs[i] != null && scs[i].name == nm)
				return scs[i];
		}
		for(int i = 0; i < scs.Length; i++)
		{
			if(scs[i] != null && scs[i].scenarioScene == nm)
				return scs[i];
		}
		return null;
	}
}
