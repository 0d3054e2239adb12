using UnityEngine;
using System.Collections;

/// <summary>
/// Base of the main-menu GUI controller: waits for the scene, shows the first menu panel, locks the
/// menu input while items load, and starts the game with the current FGameData choices.
/// </summary>
public class FGameGUIControllerMenu : FGameGUIController
{
	public FGUIBasePanel startPanel;
	public FGUIBasePanel actualPanel;

	public StreamableAsset[] streamableAssets;
	public FPlaylistManager playlistManager;
	public GameObject oculusCursor;
	public dfControl adBanner;

	public string defaultScenarioSelection;

	/// <summary>
	/// Demo mode skips the menu: the fast choices are set and the game loads at once.
	/// </summary>
	public bool demoMode;
	public string fastScenarioSetup;
	public string fastGameModeSetup;
	public string fastGameModeTrack;
	public string fastVehicleSetup;

	int lockCount;

	public override void Awake()
	{
		base.Awake();

		GameController.menuGUIController = this;
	}

	public override void Start()
	{
		base.Start();

		StartCoroutine(MainSceneSetup());
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		if(GameController.menuGUIController == this) GameController.menuGUIController = null;
	}

	public virtual IEnumerator MainSceneSetup()
	{
		MainSetupGUI();
		PublicMainSetup();

		yield break;
	}

	/// <summary>
	/// The persistent loading and logo screens go away and the first panel shows.
	/// </summary>
	public void MainSetupGUI()
	{
		if(MainController.persistantGUI != null)
		{
			MainController.persistantGUI.HideLoadingScreen();
			MainController.persistantGUI.HideLogoScreen();
		}

		if(startPanel != null) startPanel.ShowPanel();
	}

	public virtual void PublicMainSetup()
	{
		if(demoMode) LoadGame();
	}

	public virtual void LoadGame()
	{
		MainController.LoadGame();
	}

	/// <summary>
	/// Locks nest: the menu takes input again after as many UnLockGUI calls.
	/// </summary>
	public void LockGUI()
	{
		lockCount++;
		SetInputEnabled(false);
	}

	public void UnLockGUI()
	{
		if(lockCount > 0) lockCount--;
		if(lockCount == 0) SetInputEnabled(true);
	}

	void SetInputEnabled(bool st)
	{
		dfInputManager input = dfManager != null ? dfManager.GetComponent<dfInputManager>() : null;
		if(input != null) input.enabled = st;
	}

	/// <summary>
	/// The web banner finished loading (or timed out) and can show.
	/// </summary>
	public void AdLoaded()
	{
		if(adBanner != null) adBanner.IsVisible = true;
	}

	/// <summary>
	/// The cursor shows only while an Oculus headset is present.
	/// </summary>
	public void SetOculusCursorVisibility(GameObject cursor, bool st)
	{
		if(cursor != null) cursor.SetActive(st && FOculusHandler.OculusIsPresent());
	}
}
