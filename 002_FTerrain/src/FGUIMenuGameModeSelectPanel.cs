/*
 * Lets the player pick a game mode from a dropdown, and then a level within that mode, saving both
 * choices in FPlayerPrefs under keys built from the panel type. GetData fills the dropdown from
 * game data sorted by priority and calls SetGameMode. SetGameMode builds the level list, either
 * straight from the mode or from the saved sub mode when the mode has sub game mode entries. It
 * then syncs the dropdown, starts loading the mode's display asset and restores the saved level
 * index. DisplayItem shows a level, toggles the settings and leaderboard buttons and streams
 * screenshots into shared materials through a coroutine. SetDataItem writes the chosen mode, level
 * and scenario settings into global game data and saves the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FGUIMenuGameModeSelectPanel : FGUIMainMenuDataSelectionPanel
{
	/// <summary>
	/// Its open, close and selection events are attached in Awake and removed in OnDestroy.
	/// </summary>
	public dfDropdown gameModeSelectDropDown;
	public FGameModeInfo actualGameMode;

	public List<FGameModeInfo> gameModes;
	FGameModeLevelInfo actualLevel;
	public int gameModeId;
	public string[] gameModeNames;

	public string wantedScenarioName;

	public dfControl settingsButton;
	public dfControl leaderboardButton;

	public Material[] levelScreenshots;
	public Texture2D defaultLevelScreenshot;

	/// <summary>
	/// Guards RegisterEvents and DeRegisterEvents, so each handler is added or removed at most once
	/// even when either method is called again.
	/// </summary>
	bool eventsRegistered = false;
	//---------------------------------------------------------------
	SubGameModeInfo[] actualSubGameModeInfos;
	/// <summary>
	/// Index of the chosen sub mode in actualSubGameModeInfos. SetGameMode leaves it unchanged when
	/// no sub mode matches the saved name.
	/// </summary>
	int subGmId;
	public Color subGMSelectedColor = Color.green;
	public Color subGMUnSelectedColor = Color.white;
	/// <summary>
	/// Buttons are matched to sub modes by index. SetupSubSelectionPanel hides any button past the
	/// number of sub modes.
	/// </summary>
	public dfButton[] subGMPanelButtons;
	public dfControl subGMPanel;

	public System.Action onGameModeChanged;
	public System.Action onScreenshotReset;

	//events-------------------------------------------------------------
	private void RegisterEvents()
	{
		if(eventsRegistered)
		{ return; }

		gameModeSelectDropDown.DropdownOpen += DropdownOpen;
		gameModeSelectDropDown.DropdownClose += DropdownClose;
		gameModeSelectDropDown.SelectedIndexChanged  += GameModeChange;

		eventsRegistered = true;
	}
	
	private void DeRegisterEvents()
	{
		if(!eventsRegistered)
		{ return; }
		
		gameModeSelectDropDown.DropdownOpen -= DropdownOpen;
		gameModeSelectDropDown.DropdownClose -= DropdownClose;
		gameModeSelectDropDown.SelectedIndexChanged  -= GameModeChange;

		eventsRegistered = false;
	}

	//override functions------------------------------------------
	public override void Awake()
	{
		base.Awake();
		RegisterEvents();
	}
	
	public override void OnDestroy()
	{
		DeRegisterEvents();
		// Unloads the display and the level screenshots before any running screenshot coroutine is
		// stopped.
		AllClear();
		StopAllCoroutines();
		base.OnDestroy();
	}

	//--------------------------------------------------------------
	public void OnGameModeChanged()
	{
		if (onGameModeChanged != null)
		{
			onGameModeChanged();
		}
	}

	public void OnScreenshotReset()
	{
		if (onScreenshotReset != null)
		{
			onScreenshotReset();
		}
	}

	//--------------------------------------------------------------
	public override void ShowPanel ()
	{
		// A scenario must be set before the base panel is shown. The wanted scenario name is tried
		// first, then the first scenario in FGameData.
		if(FGameData.actualScenario == null)
		{
			if(!string.IsNullOrEmpty(wantedScenarioName))
			{ FGameData.SetScenario(wantedScenarioName); }
			else
			{
				FGameData.SetScenario(FGameData.instance.scenarios[0]);
			}
		}

		base.ShowPanel();
	}

	//--------------------------------------------------------------
	public virtual void SaveSelection()
	{
		SaveGameModeSelection();
		SaveLevelSelection();
	}

	public void SaveGameModeSelection()
	{
		if(actualGameMode != null)
		{
			// The key is "p_" plus the panel type, so each panel type keeps its own saved mode
			// name.
			FPlayerPrefs.SetString("p_" + type.ToString(), actualGameMode.name, true);
		}
	}

	public void LoadGameModeSelection()
	{
		// Falls back to index 0 when nothing is saved or when the saved name is no longer in
		// gameModes, because FindId then returns a negative index.
		string savedName = FPlayerPrefs.GetString("p_" + type.ToString(), true);

		if(!string.IsNullOrEmpty(savedName))
		{
			gameModeId = FindId(gameModes.Cast<FGameItemBase>().ToList(), savedName);
			
			if(gameModeId >= 0)
			{ return; }
		}

		gameModeId = 0;
	}

	//-------------------------------------------------------
	public void SaveLevelSelection()
	{
		if(actualItem != null)
		{
			// The key joins the panel type and the current mode name, so each game mode remembers
			// its own level.
			FPlayerPrefs.SetString("p_" + type.ToString() + "g_" + actualGameMode.name, actualItem.name, true);
		}
	}

	public void LoadLevelSelection()
	{
		string savedName = FPlayerPrefs.GetString("p_" + type.ToString() + "g_" + actualGameMode.name, true);

		// Falls back to the first level when nothing is saved, the saved level is not found or
		// there is no list.
		if(!string.IsNullOrEmpty(savedName) && itemList != null)
		{
			selectedId = FindId(itemList.Cast<FGameItemBase>().ToList(), savedName);

			if(selectedId >= 0)
			{ return; }
		}

		selectedId = 0;
	}

	public override void LoadSavedItemId()
	{
		// Restores saved choices only when no game mode is set globally. Otherwise GetData has
		// already selected FGameData.actualGameMode.
		if(FGameData.actualGameMode == null)
		{
			LoadGameModeSelection();
			SetGameMode(gameModeId);
			LoadLevelSelection();
			SelectedID(selectedId);
		}
	}

	//------------------------------
	//data management
	//-----------------------------------------
	public override void GetData ()
	{
		gameModes = MainController.gameData.GetGameModes(FDataSortType.Priority, false).Cast<FGameModeInfo>().ToList();
		
		if(FGameData.actualGameMode != null)
		{
			// A global mode that is missing from the sorted list falls back to index 0.
			gameModeId = FindGameModeId(FGameData.actualGameMode.name);
			
			if(gameModeId == -1)
			{ 
				UnityEngine.Debug.Log("Shit gamemode id is -1"); 
				gameModeId = 0;
			}
		}
		else
		{ gameModeId = 0; }
		
		
		gameModeNames = new string[gameModes.Count];
		for (int i = 0; i < gameModes.Count; i++) 
		{
			gameModeNames[i] = gameModes[i].name;
		}
		
		// Names are added in gameModes order, so a dropdown index is the same as gameModeId.
		gameModeSelectDropDown.Items = gameModeNames;
		
		
		SetGameMode(gameModeId);
	}
	//---------------------------------------------------
	void GameModeChange(dfControl cnt, int id)
	{
		// Picking the current index again does nothing. This also absorbs the event raised when
		// UpdateGameModesDropdown sets SelectedIndex after SetGameMode has already updated
		// gameModeId.
		if(gameModeId != id)
		{
			SetGameMode(id);
			// The new mode's saved level is loaded and then displayed.
			LoadLevelSelection();
			SelectedID(selectedId);
		}
	}
	/// <summary>
	/// Linear search by name. Returns -1 for a null or empty list or when no name matches.
	/// </summary>
	public int FindGameModeId(string nm)
	{
		if(gameModes != null && gameModes.Count > 0)
		{
			for (int i = 0; i < gameModes.Count; i++) 
			{
				if(gameModes[i].name == nm)
				{
					return i;
				}
			}
		}
		
		return -1;
	}

	//-------------------------------------------------------
	public void SetGameMode(int id)
	{ 
		// An id past the end wraps to 0. For example, id 5 with 3 modes selects mode 0.
		if(id >= gameModes.Count)
		{ id = 0; }

		if(gameModes[id] != null)
		{
			gameModeId = id;
			
			// Keeps the outgoing mode so that ClearGameModeDisplay can unload its display once the
			// new mode is set.
			if(actualGameMode != null)
			{ prevGameMode = actualGameMode; }

			actualGameMode = gameModes[id];

			if(actualGameMode.isSubGameMode)
			{ UnityEngine.Debug.LogError("HUM, should not have this here... dita scippate all'agricoltura..."); }
			else if(actualGameMode.SubGameModeInfo != null && actualGameMode.SubGameModeInfo.Length > 0)
			{
				actualSubGameModeInfos = actualGameMode.SubGameModeInfo;
				// The sub mode is saved per mode name. With nothing saved, the first sub mode's
				// gameModeToLoad is used.
				string savedSLoad = FPlayerPrefs.GetString("M" + actualGameMode.name + "_SG_", true);

				if(string.IsNullOrEmpty(savedSLoad))
				{
					savedSLoad = actualSubGameModeInfos[0].gameModeToLoad;
				}

				// Finds the sub mode whose gameModeToLoad equals the saved value. With no match,
				// subGmId keeps its earlier value.
				for(int i = 0; i < actualSubGameModeInfos.Length; i++)
				{ 
					if(actualSubGameModeInfos[i].gameModeToLoad == savedSLoad)
					{ 	
						subGmId = i;
						break;
					}
				}

				SetupSubSelectionPanel();

				// This fills itemList with the levels of the chosen sub mode.
				SetGMSubSelection(subGmId);
			}
			else
			{
				actualSubGameModeInfos = null;

				SetupSubSelectionPanel();
				// A mode without sub modes takes its levels directly.
				itemList = actualGameMode.GetLevels(false).Cast<FGameItemBase>().ToList();
			}


			//if there are still no levels, return..
			if(itemList == null)
			{
				UnityEngine.Debug.LogError("Hum... no levels for this game mode..");
				// A negative id stands for no selection.
				SelectedID(-1);

				return;
			}
			//------------------------------

			UpdateGameModesDropdown();
			// The dropdown is synced first. Then the mode display loads, HandleData rebuilds the
			// item data from itemList, and the saved level index goes into selectedId. Callers
			// such as GameModeChange then display that index with SelectedID.
			DisplayGameMode();
			HandleData();
			LoadLevelSelection();
		}
	}

	/// <summary>
	/// Shows the sub mode panel only when there are sub modes, and labels button i with sub mode i.
	/// For example, with 3 sub modes and 5 buttons, buttons 0–2 are shown and buttons 3–4 are
	/// hidden.
	/// </summary>
	public void SetupSubSelectionPanel()
	{
		//check for multiple..
		if(actualSubGameModeInfos != null && actualSubGameModeInfos.Length > 0)
		{
			subGMPanel.IsVisible = true;

			for(int i = 0; i < subGMPanelButtons.Length; i++)
			{
				if(i < actualSubGameModeInfos.Length)
				{
					subGMPanelButtons[i].IsVisible = true;
					subGMPanelButtons[i].Text = actualSubGameModeInfos[i].selectionName;
				}
				else
				{
					subGMPanelButtons[i].IsVisible = false;
				}
			}
		}
		else
		{
			subGMPanel.IsVisible = false;
		}
	}

	/// <summary>
	/// Overload for UI callbacks that pass a float. It rounds the value (1.6 becomes 2), switches
	/// the sub mode and then selects the first level of the new list.
	/// </summary>
	public void SetGMSubSelection(float idf)
	{
		SetGMSubSelection(Mathf.RoundToInt(idf));
		SelectedID(0);
	}

	public void SetGMSubSelection(int id)
	{
		subGmId = id;

		string levelLoad = string.Empty;


		if(id < actualSubGameModeInfos.Length)
		{
			levelLoad = actualSubGameModeInfos[id].gameModeToLoad;
		}

		//override levels ref of the actual gamemode to avoid troubles
		actualGameMode.levels = MainController.gameData.GetGameMode(levelLoad).GetLevels(false).ToArray();

		// Both the parent mode's levels array, set just above, and itemList come from the sub
		// mode. Code that reads actualGameMode.levels therefore sees the sub mode's levels.
		itemList =  MainController.gameData.GetGameMode(levelLoad).GetLevels(false).Cast<FGameItemBase>().ToList();
		

		UpdateSubSelectionPanel(subGmId);
	}

	/// <summary>
	/// Gives the button at id the selected color in its normal and focus states, and gives every
	/// other visible button the unselected color. Hidden buttons are left as they are.
	/// </summary>
	public void UpdateSubSelectionPanel(int id)
	{
		if(id < actualSubGameModeInfos.Length)
		{
			for(int i = 0; i < subGMPanelButtons.Length; i++)
			{
				//if loaded gm is the selected..
				if(i == id)
				{
					subGMPanelButtons[i].NormalBackgroundColor = subGMSelectedColor;
					subGMPanelButtons[i].FocusBackgroundColor = subGMSelectedColor;
				}
				else
				{
					if(subGMPanelButtons[i].IsVisible)
					{
						subGMPanelButtons[i].NormalBackgroundColor = subGMUnSelectedColor;
						subGMPanelButtons[i].FocusBackgroundColor = subGMUnSelectedColor;
					}
				}
			}
		}
	}

	//gamemode display
	GameObject gameModeDisplay;
	FGameItemBase prevGameMode;
	/// <summary>
	/// Set by DisplayGameMode while an asynchronous display load is pending.
	/// </summary>
	bool displayGMLock;
	bool selLock;

	public void DisplayGameMode()
	{
		// Blocks a second display load while one is still pending; the lock is released in
		// DisplayGameModeAsync, or at once when there is no display resource.
		if(displayGMLock)
		{ return; }

		if(actualGameMode == null)
		{ return; }

		displayGMLock = true;

		// Removes the previous display before the new load starts, so only one mode display exists
		// at a time.
		ClearGameModeDisplay();

		if(actualGameMode.displayResource.resourceName != null)
		{
			// The GUI stays locked until DisplayGameModeAsync unlocks it.
			GameController.menuGUIController.LockGUI();
			actualGameMode.LoadDisplayAsync(DisplayGameModeAsync);
		}
		else
		{ displayGMLock = false; }
	}

	
	/// <summary>
	/// Load callback. The loaded object goes to menuBlueprintGUI.SetPanel, which places an
	/// instance. The instance is stored so ClearGameModeDisplay can remove and destroy it later.
	/// </summary>
	public void DisplayGameModeAsync(UnityEngine.Object obj)
	{
		if(obj == null)
		{
			UnityEngine.Debug.LogError("Hum... SHIT ERROR !!");
		}

		gameModeDisplay = MainController.menuBlueprintGUI.SetPanel(obj as GameObject);
		GameController.menuGUIController.UnLockGUI();

		displayGMLock = false;
	}

	/// <summary>
	/// Removes and destroys the placed instance, then unloads the previous mode's display.
	/// prevGameMode is unloaded only when an instance existed.
	/// </summary>
	public void ClearGameModeDisplay()
	{
		if(gameModeDisplay != null)
		{
			if(MainController.menuBlueprintGUI != null)
			{ MainController.menuBlueprintGUI.RemovePanel(gameModeDisplay); }

			GameObject.Destroy(gameModeDisplay);

			if(prevGameMode != null)
			{
				//might cause problems..
				prevGameMode.UnloadDisplay();
				prevGameMode = null;
			}
		}
	}

	//----------------------
	public void AllClear()
	{
		// Besides the shown instance, this unloads the current mode's display and the current
		// level's screenshots.
		ClearGameModeDisplay();

		if(actualGameMode != null)
		{
			actualGameMode.UnloadDisplay();
		}

		ClearScreenshots();
	}

	//----------------------
	public void UpdateGameModesDropdown()
	{
		// SelectedIndex is written only when gameModeId is a valid index into the dropdown items.
		if(gameModeSelectDropDown != null &&  
		   gameModeSelectDropDown.Items.Length > gameModeId &&
		   gameModeId >= 0)
		{
			gameModeSelectDropDown.SelectedIndex = gameModeId;
		}
		else
		{
			UnityEngine.Debug.LogError("FGUIMenuGameModeSelectPanel UpdateGameModesDropdown  ERROR", this);
		}
	}

	//------------------------------
	//handling info coming from the selected item
	//-------------------------------------------
	//--------------------------------------------------------
	public override void HandleNoItemDisplay ()
	{
		itemNameDisp.Text = "No Item";
		itemDescription.Text = "No item";
	}

	public override void DisplayItem (FGameItemBase item)
	{
		// Must run before actualLevel is replaced, because ClearScreenshots unloads the
		// screenshots of the level it still holds.
		ClearScreenshots();
		
		actualLevel = item as FGameModeLevelInfo;


		base.DisplayItem (item);


		// item is treated as FGameModeLevelInfo. The settings button appears only when that level
		// allows custom settings.
		if(((FGameModeLevelInfo)item).scenarioSettings.allowCustomSettings)
		{
			settingsButton.IsVisible = true;
		}
		else
		{
			settingsButton.IsVisible = false;
		}

		// The leaderboard button appears only when the level has at least one score.
		if(((FGameModeLevelInfo)actualItem).scores != null && ((FGameModeLevelInfo)actualItem).scores.Length > 0)
		{
			leaderboardButton.IsVisible = true;
		}
		else
		{
			leaderboardButton.IsVisible = false;
		}

		// Runs over several frames while screenshots load. StopAllCoroutines in OnDestroy halts
		// it.
		StartCoroutine("DisplayScreenshots");

		ActivateSubPanel(0);

		OnGameModeChanged();
	}

	//leaderboards
	public void ShowLeaderboards()
	{
		FGameModeLevelInfo level = (FGameModeLevelInfo)actualItem;

		// The scoreboard title is the mode name and the level name separated by a space.
		MainController.persistantGUI.ShowScoreboardPanel(actualGameMode.name + " " + level.name, 
		                                                 level.scores.Cast<FGameModeStat>().ToList());
	}

	//---------------------------------
	//data output
	//---------------------------------
	public override void SetDataItem ()
	{
		// Mode and track are stored before the scenario settings, and the selection is saved last.
		MainController.gameData.SetItem(FGameDataType.GameMode, actualGameMode);
		MainController.gameData.SetItem(FGameDataType.Track, actualItem);
		
		
		//hum, unfortunately, due to the "scenario" oriented FGameData functuons, i can't use the clean generic function
		MainController.scenarioSettings = ((FGameModeLevelInfo)actualItem).scenarioSettings;

		SaveSelection();
	}

	//------------
	//screenshots
	public void ClearScreenshots()
	{
		if(actualLevel != null)
		{
			actualLevel.UnloadScreenshots();
		}
	}
	
	//
	public IEnumerator DisplayScreenshots()
	{
		// Fills each shared material slot in turn. Slot i gets the level's screenshot i once its
		// asynchronous load finishes, checked once per frame. Slots beyond the level's list get
		// the default texture. For example, 4 slots and 2 level screenshots give loaded images in
		// slots 0–1 and the default in slots 2–3.
		if(selectedId >= 0)
		{
			// Subscribers are told to reset before any texture is replaced.
			OnScreenshotReset();

			for(int i = 0; i < levelScreenshots.Length; i++)
			{
					//if the level defines the screenshots, use, else use the default ones
					if(actualLevel.levelScreenshots != null &&
						i < actualLevel.levelScreenshots.Length)
					{
						actualLevel.levelScreenshots[i].LoadAsync();

						while(actualLevel.levelScreenshots[i].loaded == null)
						{
							yield return null;
						}
						
						levelScreenshots[i].mainTexture = actualLevel.levelScreenshots[i].loaded as Texture2D;
					}
					else
					{
						levelScreenshots[i].mainTexture = defaultLevelScreenshot;
					}
			}
		}
		else
		{ yield break; }
	}

	public override void Next ()
	{
		// Returns to the first sub panel before moving to another item.
		ActivateSubPanel(0);

		base.Next ();
	}

	public override void Prev ()
	{
		ActivateSubPanel(0);

		base.Prev ();
	}

	//------------
}
