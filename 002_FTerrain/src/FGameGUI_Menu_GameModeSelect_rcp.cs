/*
 * Game mode selection panel built on the generic item-select panel. GetData fills itemList with
 * the modes for the current multiplayer setting. SetDataItem chooses what follows: a mode with a
 * single level sets that level and moves on to the vehicle panel, and other modes go to the track
 * panel. DisplayItem blocks further display calls and locks the menu GUI, shows the first
 * scoreboard when there is one, picks a camera position and loads the poster asynchronously;
 * DisplayItemAsync sets the texture and releases both locks. The difficulty buttons set physics
 * through MainController and recolour.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class FGameGUI_Menu_GameModeSelect_rcp : FGameGUI_Menu_ItemSelect_rcp 
{
	public Material posterMaterial;

	/// <summary>
	/// Set by DisplayItem and cleared only in DisplayItemAsync, so a new selection made while a
	/// poster loads is ignored.
	/// </summary>
	bool displayLock = false;

	public FGUIBasePanel vehiclePanel;
	public FGameGUI_Menu_TrackSelectPanel_rcp trackPanel;

	public FGameGUI_Menu_ULeaderboardPanel_rcp scoreboardPoster;

	public FGameModeInfo actualGameMode;
	
	public FMenuCameraTargetInfo withScoreboardCameraPosition;

	public GameObject leaderboardZoomButton;
	
	public void ClearDisplay()
	{
		posterMaterial.mainTexture = null;

		if(actualItem != null)
		{
			actualItem.UnloadDisplay();
		}
	}
	
	public override void Next()
	{
		base.Next();
	}

	bool levelDisplayed = false;

	public override void ShowPanel()
	{
		base.ShowPanel();

		// Subscribed while shown; HidePanel(bool) removes it.
		MainController.onArcadeModeSet += ArcadeModeChange;
	}

	public override void HidePanel(bool customPref = false)
	{
		base.HidePanel(customPref);

		MainController.onArcadeModeSet -= ArcadeModeChange;
	}

	public override void GetData()
	{
		// Cast to the base item type so the generic base panel can handle the list.
		itemList = FGameData.instance.GetGameModes(FDataSortType.None, MainController.multiplayerMode).Cast<FGameItemBase>().ToList();

		HandleData();
	}

	public override void SetDataItem()
	{
		base.SetDataItem();
		
		FGameModeInfo wGM = actualItem as FGameModeInfo;
		
		if(wGM != null)
		{
			List<FGameModeLevelInfo> wLevels = wGM.GetLevels();
			
				if(wLevels.Count <= 1)
				{
					//Just set the first level and reference levelpanel target as next
					FGameData.SetTrack(wLevels[0]);
					trackPanel.DisplayLevel(wLevels[0]);
					
					// The track is already chosen here, so this panel's Next goes straight to the
					// vehicle panel.
					nextPanel = vehiclePanel;
					levelDisplayed = true;
				}
				else
				{
					levelDisplayed = false;
					nextPanel = trackPanel;
				}
		}
	}

	public override void DisplayItem(FGameItemBase item)
	{
		if(displayLock) return;
		displayLock = true;

		base.DisplayItem(item);
		
		ClearDisplay();
		
		actualGameMode = item as FGameModeInfo;

		// Default camera, replaced by the scoreboard camera when the mode has scoreboards.
		currentCameraPosition = menuCameraPosition;
		
		if(scoreboardPoster != null && actualGameMode.scoreboards != null && actualGameMode.scoreboards.Length > 0)
		{
			scoreboardPoster.DisplayScores(actualGameMode.scoreboards[0]);

			currentCameraPosition = withScoreboardCameraPosition;
			
			//Zoom in leaderboard display
			leaderboardZoomButton.SetActive(true);
		}
		else if(scoreboardPoster)
		{
			// Null clears the poster's scores.
			scoreboardPoster.DisplayScores(null);
			
			leaderboardZoomButton.SetActive(false);
		}
		
		SetMenuCameraPosition(currentCameraPosition, true);

		GameController.menuGUIController.LockGUI();
		
		// The GUI stays locked until the callback gets the loaded poster.
		actualItem.LoadDisplayAsyncSimple(DisplayItemAsync);

		//Set difficulty buttons colors
		SetArcadeModeGraphics(MainController.arcadePhysics);
	}

	public void DisplayItemAsync(Object obj)
	{
		posterMaterial.mainTexture = obj as Texture;
		
		displayLock = false;

		GameController.menuGUIController.UnLockGUI();
	}

	public override void HidePanel()
	{
		base.HidePanel();
		
		leaderboardZoomButton.SetActive(false);
	}


	//DIFFICULTY SETUP
	public dfButton arcadeModeButton;
	public dfButton realisticModeButton;

	public Color selectedDifficultyPresetsButtonsColor;
	public Color defaultDifficultyPresetsButtonsColor;

	void ArcadeModeButton()
	{
		SetArcadeModeGraphics(true);
		
		MainController.SetArcadePhysics(true);
	}

	void RealisticModeButton()
	{
		SetArcadeModeGraphics(false);
		
		MainController.SetArcadePhysics(false);
	}

	void ArcadeModeChange(bool st)
	{
		SetArcadeModeGraphics(st);
	}
	
	void SetArcadeModeGraphics(bool st)
	{
		if(Debug.isDebugBuild) Debug.Log("SetArcadeModeGraphics " + st);

		if(st)
		{
			if(arcadeModeButton != null)
			{
				arcadeModeButton.NormalBackgroundColor = selectedDifficultyPresetsButtonsColor;
				arcadeModeButton.FocusBackgroundColor = selectedDifficultyPresetsButtonsColor;
				// Hover uses the same selected colour, so the pressed difficulty stays marked
				// while hovered.
				arcadeModeButton.HoverBackgroundColor = arcadeModeButton.FocusBackgroundColor;
			}
			if(realisticModeButton != null)
			{
				realisticModeButton.NormalBackgroundColor = defaultDifficultyPresetsButtonsColor;
				realisticModeButton.FocusBackgroundColor = defaultDifficultyPresetsButtonsColor;
				realisticModeButton.HoverBackgroundColor = defaultDifficultyPresetsButtonsColor;
			}
		}
		else
		{
			if(arcadeModeButton != null)
			{
				arcadeModeButton.NormalBackgroundColor = defaultDifficultyPresetsButtonsColor;
				arcadeModeButton.FocusBackgroundColor = defaultDifficultyPresetsButtonsColor;
				arcadeModeButton.HoverBackgroundColor = defaultDifficultyPresetsButtonsColor;
			}
			if(realisticModeButton != null)
			{
				realisticModeButton.NormalBackgroundColor = selectedDifficultyPresetsButtonsColor;
				realisticModeButton.FocusBackgroundColor = selectedDifficultyPresetsButtonsColor;
				realisticModeButton.HoverBackgroundColor = selectedDifficultyPresetsButtonsColor;
			}
		}
	}
}
