/*
 * Drives the in-game panel that works both as the pause menu and, when gameModeStartMode is set,
 * as the pre-round start screen with a mission briefing. ShowPanel switches the scene GUI to the
 * pause state and fills the user, score, rank, track and vehicle labels. It also adds scene and
 * game-mode info lines, points the map camera at mapPosition, and shows the connect or disconnect
 * button. HidePanel and _Play undo this and return to the game GUI. Static login, network,
 * difficulty and spawn events registered in Awake keep the labels current. Once a networked match
 * is ready, a once-per-second countdown runs and ends by calling PlayButton; leaderboard answers
 * arrive later through GlobalBestReceived and RankReceived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FGUIPauseMenu : FGUIBasePanel
{
		public FGUITabbedPanel settingsPanel;
		public dfControl playButton;
		public dfLabel playButton_label;
		public dfButton vehicleResetButton;
		public FPlaylistManager menuMusic;
		public dfLabel actualUserLabel;
		public dfLabel gameModeNameLabel;
		public dfLabel scoreLabel;
		public dfLabel rankLabel;
		public dfButton difficultyButton;
		public dfPanel PlayButtonsPanel;
		public dfButton vehicleButton;
		/// <summary>
		/// Widths for PlayButtonsPanel: 388 when a connect or disconnect button shares the row, 284
		/// when only single-player buttons show; only the x size changes, the height is kept.
		/// </summary>
		protected float playButtonsPanelMultiplayerWidth = 388f;
		protected float playButtonsPanelSinglePlayerWidth = 284f;
		public dfControl multiplayerStuffPanel;
		public dfButton multiplayerDISConnectButton;
		public dfButton multiplayerConnectButton;
		/// <summary>
		/// Set true by ShowGameModeStartPanel; until then, login and account-switch events do not
		/// refresh the panel.
		/// </summary>
		protected bool alreadyShown = false;
		public FGUIMissionPanel missionPanel;
		/// <summary>
		/// Length of the network start countdown in whole seconds; zero or less skips the loop, so
		/// PlayButton runs at once.
		/// </summary>
		public int automaticNetworkReadyTimeout = 30;
		public dfScrollPanel gameInfoScrollPanel;
		public dfLabel gameInfoTitle;
		public FGUISimpleDataDisplayLine globalRecord_disp;
		public string networkCountdown_text1 = "Starting in";
		public string networkCountdown_text2 = "seconds";
		public List<FGUISimpleDataDisplayLine> gameDataDisplayLines;
		public FGUISimpleDataDisplayLine gameDataLine_prototype;
		public Rect mapPosition;
		public dfLabel networkReadyTimerLabel;
		public dfTextureSprite mapSprite;
		/// <summary>
		/// Handle of the running countdown coroutine, or null; StopNetReadyCountdown uses it to
		/// stop that same instance, and StartNetReadyCountdown checks it so a second one is never
		/// started.
		/// </summary>
		private IEnumerator netReadyCo;
		
		private List<FSingleDataInfo> allInfos;
		
		protected bool ggs = false;
		/// <summary>
		/// True while the panel is the pre-round start screen rather than a pause; it makes _Play
		/// start the game mode and makes ShowPanel start the network countdown.
		/// </summary>
		public bool gameModeStartMode;
		
		private FNetPlayerScore tmpScore;
		
		
		public dfSprite userIcon;
		private FGUIUserScore userMainScore;
		private List<LorsaVex.Ranking> lastRanks;
		
		
		public override void Awake()
		{
				base.Awake();
				// The handlers are attached to static events, so OnDestroy removes each one again;
				// every subscription here has a matching removal there.
				RegisterEvents();
				
		}
		
		private void OnDestroy()
		{
				DeRegisterEvents();
		}
		
		private void RegisterEvents()
		{
				FLoginManager.evt_PlayerLoggedIn += PlayerLogIn;
				FLoginManager.evt_AccountSwitched += AccountSwitch;
				FNetworkEvents.onMatchLoadedAndReadyToStart += HandleonReadyToStartNetworkMatch;
				FNetworkEvents.onDisconnected += HandleOnDisconnected;
				MainController.onDifficultyModeChange += OnDifficultyModeChange;
				GameController.onLocalPlayerSpawned += OnLocalPlayerSpawned;
				
		}
		
		private void DeRegisterEvents()
		{
				
				FLoginManager.evt_PlayerLoggedIn -= PlayerLogIn;
				FLoginManager.evt_AccountSwitched -= AccountSwitch;
				FNetworkEvents.onMatchLoadedAndReadyToStart -= HandleonReadyToStartNetworkMatch;
				FNetworkEvents.onDisconnected -= HandleOnDisconnected;
				MainController.onDifficultyModeChange -= OnDifficultyModeChange;
				GameController.onLocalPlayerSpawned -= OnLocalPlayerSpawned;
		}
		
		public void OnLocalPlayerSpawned()
		{
				if(vehicleButton != null)
				{
						vehicleButton.Text = FGameData.actualVehicle.name;
				}
		}
		
		private void OnDifficultyModeChange(FDifficultyMode id)
		{
				if(difficultyButton != null)
				{
						// The label is built from MainController.actualDifficulty; the event's id
						// argument is not read.
						difficultyButton.Text = "Difficulty: " + MainController.actualDifficulty.ToString();
				}
		}
		
		
		private void HandleonReadyToStartNetworkMatch()
		{
				// A ready match starts the automatic countdown and swaps the connect button for
				// the disconnect button.
				StartNetReadyCountdown();
				ShowDisconnectButton();
		}
		
		
		private void HandleOnDisconnected(FNetStatus inStatus)
		{
				// The status is ignored: any disconnect stops the countdown and offers the connect
				// button again.
				HandleOnDisconnected();
		}
		
		private void HandleOnDisconnected()
		{
				StopNetReadyCountdown();
				ShowConnectButton();
		}
		
		private void StartNetReadyCountdown()
		{
				// Stopping first clears netReadyCo, so the null check below passes and a new
				// countdown restarts from the full timeout instead of running alongside the old
				// one.
				StopNetReadyCountdown();
				
				if(multiplayerStuffPanel != null)
				{
						multiplayerStuffPanel.IsVisible = true;
				}
				
				
				if(networkReadyTimerLabel != null)
				{
						networkReadyTimerLabel.IsVisible = true;
				}
				
				if(netReadyCo == null)
				{
						// Storing the iterator lets StopCoroutine stop this exact instance later.
						StartCoroutine(netReadyCo = NetworkReadyCountDown());
				}
		}
		
		
		private void StopNetReadyCountdown()
		{
				if(networkReadyTimerLabel != null)
				{
						networkReadyTimerLabel.IsVisible = false;
				}
				
				if(netReadyCo != null)
				{
						StopCoroutine(netReadyCo);
						netReadyCo = null;
				}
		}
		
		private IEnumerator NetworkReadyCountDown()
		{
				// Example: with the default of 30, the label reads 30, 29 … 1, one second apart
				// with a sound on each tick, and PlayButton runs about 30 seconds after the start.
				int timeout = automaticNetworkReadyTimeout;
				while(timeout>0)
				{
						if(networkReadyTimerLabel != null)
						{
								networkReadyTimerLabel.Text = string.Format(networkCountdown_text1 + " {0} " + networkCountdown_text2,timeout);
						}
						else
						{
								Debug.Log(string.Format("Starting in {0} seconds",timeout));
						}
						
						GuiSoundController.PlayClip("CntFX");
						// The wait runs as a nested coroutine; once netReadyCo is stopped, this
						// loop never resumes.
						yield return StartCoroutine(FTools.FWaitForSeconds(1f));
						timeout--;
				}
				
				if(networkReadyTimerLabel != null)
				{
						networkReadyTimerLabel.IsVisible = false;
				}
				
				if(multiplayerStuffPanel != null)
				{
						multiplayerStuffPanel.IsVisible = false;
				}
				
				// At zero the game starts as if Play were pressed, including the online-only check
				// in PlayButton.
				PlayButton();
		}
		
		private void AccountSwitch(FAccountBase acc)
		{
				PlayerLogIn();
		}
		
		private void PlayerLogIn()
		{
				// The refresh is delayed by 0.1 seconds through FMonoTools.FInvoke, and it is
				// skipped entirely before the start panel has been shown once.
				if(alreadyShown)
				{
						FMonoTools.FInvoke(UpdatePanel, 0.1f);
				}
		}
		
		private void ProcessGameData()
		{
				// allInfos starts empty on every call, with or without scene display info.
				allInfos = new List<FSingleDataInfo>();
				
				// Scene-level entries come first and are copied as they are, null elements
				// included; game-mode entries follow, with nulls skipped.
				if(GameController.sceneController != null && GameController.sceneController.displayInfo != null)
				{
						if(gameInfoTitle != null)
						{
								gameInfoTitle.Text = string.Empty + GameController.sceneController.displayInfo.sceneName;
						}
						
						if(GameController.sceneController.displayInfo.data != null)
						{
								for(int i = 0; i < GameController.sceneController.displayInfo.data.Length; i++)
								{
										allInfos.Add(GameController.sceneController.displayInfo.data[i]);
								}
						}
				}
				
				if(GameController.gameMode != null)
				{
						FSingleDataInfo[] infos = GameController.gameMode.GetDisplayInfos();
						
						if(infos != null)
						{
								for(int i = 0; i < infos.Length; i++)
								{
										if(infos[i] != null)
										{
												allInfos.Add(infos[i]);
										}
								}
						}
				}
				
				if(gameDataLine_prototype != null)
				{
						// With no entries at all, the existing lines are left in place and nothing
						// is rebuilt.
						if(allInfos != null && allInfos.Count > 0)
						{
								if(gameDataDisplayLines != null)
								{
										for(int i = 0; i < gameDataDisplayLines.Count; i++)
										{
												if(gameDataDisplayLines[i] != null)
												{
														// Destroyed lines stay in the list; Unity's
														// overloaded null comparison treats them as null, so
														// later passes skip them.
														Destroy(gameDataDisplayLines[i].gameObject);
												}
										}
								}
								
								// Instantiate copies the active state, so the template is switched
								// on only while copies are made and switched off again after,
								// which keeps the template itself hidden.
								gameDataLine_prototype.gameObject.SetActive(true);
								
								for(int i = 0; i < allInfos.Count; i++)
								{
										GameObject tmpGO = Instantiate(gameDataLine_prototype.gameObject) as GameObject;
										
										FGUISimpleDataDisplayLine dispLn = tmpGO.GetComponent<FGUISimpleDataDisplayLine>();
										
										if(dispLn != null)
										{
												gameInfoScrollPanel.AddControl(dispLn.mainControl);
												// The index passed to Setup is the entry's position
												// in allInfos: scene entries first, then game-mode
												// entries.
												dispLn.Setup(allInfos[i],i);
												
												gameDataDisplayLines.Add(dispLn);
												
										}
										
								}
								gameDataLine_prototype.gameObject.SetActive(false);
						}
				}
				
				if(gameInfoScrollPanel != null)
				{
						// Layout is redone on every pass so the scroll panel fits whatever lines
						// now exist.
						gameInfoScrollPanel.PerformLayout();
				}
				
				if(globalRecord_disp != null && GameController.gameMode.GetMainScore() != null)
				{
						// Requests one entry, starting at 0, from the all-time board for the main
						// score; the placeholder set next stays until GlobalBestReceived replaces
						// it.
						FScoreboardManager.GetHighScores(GameController.gameMode.GetMainScore().leaderboardId, 0, 1, FDTTimeScope.All, GlobalBestReceived);
						globalRecord_disp.Setup(new FSingleDataInfo("--","--",0), 1);
				}
		}
		
		
		private void GlobalBestReceived(string id, List<LorsaVex.Ranking> ls)
		{
				if(globalRecord_disp != null)
				{
						// Only a non-empty list replaces the placeholder; ls[0] is taken as the
						// best entry, and its alias is shown beside its score, converted to a
						// float and formatted with the main score's scoreType.
						if(ls != null && ls.Count > 0)
						{
								FGameModeStat tmpStat = new FGameModeStat();
								
								tmpStat.scoreType = GameController.gameMode.GetMainScore().scoreType;
								tmpStat.value = FGameModeStat.ConvertScoreToFloat(ls[0].score);
								
								
								globalRecord_disp.Setup(new FSingleDataInfo(ls[0].userAlias,tmpStat.GetFormatted(),0),-1);
						}
				}
				
		}
		
		/// <summary>
		/// Order matters: the GUI status becomes PausePanel and the game GUI is hidden before the
		/// data is filled, and the connection buttons are hidden before the network branch below
		/// may show one of them.
		/// </summary>
		public override void ShowPanel()
		{
				base.ShowPanel();
				
				if(networkReadyTimerLabel != null)
				{
						networkReadyTimerLabel.IsVisible = false;
				}
				
				if(playButton_label != null)
				{
						if(!gameModeStartMode)
						{
								playButton_label.Text = "Resume";
						}
						else
						{
								playButton_label.Text = "Play";
						}
				}
				
				if(FGameData.actualTrack != null)
				{
						gameModeNameLabel.Text = FGameData.actualTrack.name;
				}
				
				// Records the game GUI status at the moment the panel opens.
				ggs = GameController.sceneGUIController.gameGUIStatus;
				
				difficultyButton.Text = "Difficulty: " + MainController.actualDifficulty.ToString();
				
				GameController.sceneGUIController.SetGUIStatus(FGameGUIControllerRC.GUIStatus.PausePanel);
				GameController.sceneGUIController.ToggleGameGUI(false);
				
				HideConnectionButtons();
				
				UpdatePanel();
				
				ProcessGameData();
				
				// The map shows only when the mode has a map and the map camera exists; a mode
				// without a map clears the sprite's texture.
				if(GameController.sceneGUIController.camera_map != null && GameController.sceneGUIController.gameModeHasMap)
				{
						GameController.sceneGUIController.camera_map.ToggleMap(true);
						GameController.sceneGUIController.camera_map.SetCamera(mapPosition, FGameMapMode.Complete, true);
						
						if(mapSprite != null)
						{
								mapSprite.Texture = GameController.sceneGUIController.camera_map.currentRenderTexture;
						}
						else
						{
								Debug.LogError("FGUIPauseMenu - ShowPanel(): mapSprite is NULL");
						}
						
						
				}
				else if(!GameController.sceneGUIController.gameModeHasMap)
				{
						if(mapSprite != null)
						{
								mapSprite.Texture = null;
						}
				}
				
				// Online, the disconnect button shows, and on the start screen the countdown
				// starts too; offline, a track that allows multiplayer gets the connect button,
				// while other tracks keep the buttons hidden by HideConnectionButtons.
				if(FNetwork.Running)
				{
						
						ShowDisconnectButton();
						if(gameModeStartMode)
						{
								StartNetReadyCountdown();
						}
				}
				else if(FGameData.actualTrack.availableInMultiplayer || FGameData.actualTrack.multiplayerType > 0)
				{
						ShowConnectButton();
				}
		}
		
		/// <summary>
		/// Resets to the single-player layout: the multiplayer panel and both buttons are hidden,
		/// and the play row narrows to playButtonsPanelSinglePlayerWidth.
		/// </summary>
		private void HideConnectionButtons()
		{
				if(multiplayerStuffPanel != null)
				{
						multiplayerStuffPanel.IsVisible = false;
				}
				
				if(multiplayerConnectButton != null)
				{
						multiplayerConnectButton.IsVisible = false;
				}
				
				if(multiplayerDISConnectButton != null)
				{
						multiplayerDISConnectButton.IsVisible = false;
				}
				
				if(PlayButtonsPanel != null)
				{
						PlayButtonsPanel.Size = new Vector2(playButtonsPanelSinglePlayerWidth,PlayButtonsPanel.Size.y);
				}
		}
		
		private void ShowDisconnectButton()
		{
				// The multiplayer panel turns visible even when the track check below fails; only
				// the buttons and the row width depend on the track.
				if(multiplayerStuffPanel != null)
				{
						multiplayerStuffPanel.IsVisible = true;
				}
				
				if(FGameData.actualTrack != null)
				{
						if(FGameData.actualTrack.availableInMultiplayer || FGameData.actualTrack.multiplayerType > 0)
						{
								if(multiplayerDISConnectButton != null)
								{
										multiplayerDISConnectButton.IsVisible = true;
								}
								
								if(multiplayerConnectButton != null)
								{
										multiplayerConnectButton.IsVisible = false;
								}
								
								if(PlayButtonsPanel != null)
								{
										PlayButtonsPanel.Size = new Vector2(playButtonsPanelMultiplayerWidth,PlayButtonsPanel.Size.y);
								}
						}
				}
				
		}
		
		private void ShowConnectButton()
		{
				// Same steps as ShowDisconnectButton, with the two buttons' visibility swapped.
				if(multiplayerStuffPanel != null)
				{
						multiplayerStuffPanel.IsVisible = true;
				}
				
				if(FGameData.actualTrack != null)
				{
						if(FGameData.actualTrack.availableInMultiplayer || FGameData.actualTrack.multiplayerType > 0)
						{
								if(multiplayerDISConnectButton != null)
								{
										multiplayerDISConnectButton.IsVisible = false;
								}
								
								if(multiplayerConnectButton != null)
								{
										multiplayerConnectButton.IsVisible = true;
								}
								
								if(PlayButtonsPanel != null)
								{
										PlayButtonsPanel.Size = new Vector2(playButtonsPanelMultiplayerWidth,PlayButtonsPanel.Size.y);
								}
						}
				}
		}
		
		public override void HidePanel()
		{
				// Stopping the countdown first keeps it from calling PlayButton after the panel
				// has closed.
				StopNetReadyCountdown();
				
				if(GameController.sceneGUIController.camera_map != null && GameController.sceneGUIController.gameModeHasMap)
				{
						GameController.sceneGUIController.camera_map.ToggleMap(false);
				}
				
				GameController.sceneGUIController.SetGUIStatus(FGameGUIControllerRC.GUIStatus.None);
				
				
				
				base.HidePanel();
		}
		
		
		/// <summary>
		/// Opens the panel as the start screen: the briefing is set up first, then the panel is
		/// shown, the scene GUI is told it is paused, and the start-mode flags are set.
		/// </summary>
		public void ShowGameModeStartPanel()
		{
				SetupMissionPanel();
				
				ShowPanel();
				
				GameController.sceneGUIController.OnPauseGUI(true);
				ggs = true;
				
				// Needed because ShowPanel picked its label from gameModeStartMode before that
				// flag is set to true below.
				if(playButton_label != null)
				{
						playButton_label.Text = "Play";
				}
				gameModeStartMode = true;
				
				alreadyShown = true;
		}
		
		
		/// <summary>
		/// Refreshes everything that depends on the logged-in account and the chosen vehicle; it is
		/// also the target of the delayed refresh after a login or account switch.
		/// </summary>
		public void UpdatePanel()
		{
				ProcessUserAndScore();
				
				UpdateMissionPanel();
				
				if(FGameData.actualTrack != null)
				{
						gameModeNameLabel.Text = FGameData.actualTrack.name;
				}
				
				if(FGameData.actualVehicle != null)
				{
						vehicleButton.Text = FGameData.actualVehicle.name;
				}
				else
				{
						vehicleButton.Text = "No Vehicle";
				}
		}
		
		private void CheckConnectionIcon()
		{
				// Colour code: grey with no account, yellow for an offline account, green for any
				// other connection type.
				if(FAccountsManager.sharedManager.CurrentAccount != null)
				{
						if(FAccountsManager.sharedManager.CurrentAccount.ConnectionType == FAccountsManager.ConnStatus.Offline && userIcon != null)
						{
								userIcon.Color = Color.yellow;
						}
						else if(userIcon != null)
						{
								userIcon.Color = Color.green;
						}
				}
				else if(userIcon != null)
				{
						userIcon.Color = Color.grey;
				}
		}
		
		
		/// <summary>
		/// Fills the alias and connection colour, then the score: a zero main score shows --, and a
		/// mode with no usable main score shows -- 3. Any other value is sent for ranking and
		/// answered in RankReceived; until then the rank reads RNK -- and the score label keeps its
		/// earlier text.
		/// </summary>
		protected virtual void ProcessUserAndScore()
		{
				if(FAccountsManager.sharedManager.CurrentAccount != null)
				{
						actualUserLabel.Text =  FAccountsManager.sharedManager.CurrentAccount.UserAlias;
						
						CheckConnectionIcon();
				}
				else
				{
						Debug.LogWarning("FGUIPauseMenu - ProcessUserAndScore() FAILED  because actual logged in account is null");
				}
				
				
				if(GameController.gameMode == null)
				{
						Debug.LogError("gameMode is null");
				}
				
				rankLabel.Text = "RNK --";
				
				if(GameController.gameMode != null && GameController.gameMode.scores != null
				   && GameController.gameMode.scores.Length > 0 && GameController.gameMode.scores[GameController.gameMode.mainScoreId].netScoreInfo != null)
				{
						tmpScore = GameController.gameMode.scores[GameController.gameMode.mainScoreId].netScoreInfo;
						
						if(tmpScore.Value == 0)
						{
								scoreLabel.Text = "--";
								Debug.Log("NO score, no rank! tmpScore val: " + tmpScore.Value);
						}
						else
						{
								FScoreboardManager.GetRanking(GameController.gameMode.scores[GameController.gameMode.mainScoreId].leaderboardId,tmpScore.Value,FDTTimeScope.All,RankReceived);
						}
				}
				else
				{
						Debug.Log("No scores to handle in actual game mode");
						scoreLabel.Text = "-- 3";
				}
				
		}
		
		
		
		/// <summary>
		/// Callback for GetRanking; the answer can arrive after the panel has closed, which the
		/// check below covers.
		/// </summary>
		public void RankReceived(string id, FNetPlayerScore sc, List<LorsaVex.Ranking> ls)
		{
				//if the game object is disabled returns
				if(gameObject == null || !gameObject.activeSelf)
				{
						return;
				}
				
				
				if(FAccountsManager.sharedManager.CurrentAccount == null)
				{
						Debug.LogError("FAccountsManager.sharedManager.CurrentAccount(FLoginManager actualAccount) is null");
						return;
				}
				
				// The whole list is kept, but only entries whose userId matches the current
				// account update the labels; if several match, the last one's values stay on
				// screen.
				lastRanks = ls;
				
				if(ls != null)
				{
						
						Debug.LogWarning("<<<<<<<<<<<<<<<<<Rank Received>>>>>>>>>>>>>>>>>>> ! " + ls.Count);
						for (int i = 0; i < ls.Count; i++)
						{
								if(ls[i].userId == FAccountsManager.sharedManager.CurrentAccount.UserID)
								{
										
										Debug.LogWarning("score " + ls[i].score + " rank " + ls[i].rank);
										
										// The entry is wrapped with the main score's scoreType,
										// which FGUIUserScore uses to give the rank and score
										// text.
										userMainScore = new FGUIUserScore(ls[i],true,GameController.gameMode.scores[GameController.gameMode.mainScoreId].scoreType);
										UpdateUserScoreDisplay(userMainScore);
								}
						}
				}
		}
		
		private void UpdateUserScoreDisplay(FGUIUserScore sc)
		{
				rankLabel.Text = "RNK " + sc.rank;
				
				scoreLabel.Text = sc.score;
		}
		
		/// <summary>
		/// With mission infos, the briefing is shown with AllInfosRead as the callback for when it
		/// has been read; with none, the mission panel is hidden.
		/// </summary>
		protected virtual void SetupMissionPanel()
		{
				if(missionPanel != null)
				{
						if(GameController.gameMode.missionInfos != null && GameController.gameMode.missionInfos.Length>0)
						{
								missionPanel.ShowInfos(FGameData.actualGameMode.name,FGameData.actualTrack.name,GameController.gameMode.missionInfos,AllInfosRead);
						}
						else
						{
								missionPanel.HidePanel();
						}
				}
				
		}
		
		/// <summary>
		/// When true, AllInfosRead shows playButton and clears the flag, so this happens at most
		/// once per setting.
		/// </summary>
		bool waitingForInfoRead = false;
		//called when all the informations of the mission panel have been read by the user
		void AllInfosRead()
		{
				if(waitingForInfoRead)
				{
						waitingForInfoRead = false;
						playButton.Show();
				}
				
				// Read on the start panel, the briefing starts the round as Play does, through the
				// mode's MissionInfosRead (its start after the briefing, or its own start view).
				if(gameModeStartMode)
				{
						LeaveStartMode();
						GameController.sceneGUIController.SetGUIStatus(FGameGUIControllerRC.GUIStatus.GameGUI);
						GameController.sceneGUIController.ToggleGameGUI(true);
						GameController.gameMode.MissionInfosRead();
				}
		}
		
		/// <summary>
		/// Hook for subclasses, called on every UpdatePanel; empty here.
		/// </summary>
		protected virtual void UpdateMissionPanel()
		{
		}
		
		public void ScoreboardButton()
		{
				if(GameController.gameMode.scores.Length == 0)
				{
						Debug.Log("PauseMenu no scores for current game mode..");
						return;
				}
				
				
				// Each stat gets its value from its network score through ConvertScoreToFloat; a
				// missing network score is logged and that value is left as it was.
				FGameModeStat[] mainScores = new FGameModeStat[GameController.gameMode.scores.Length];
				
				for (int i = 0; i < mainScores.Length; i++)
				{
						mainScores[i] = GameController.gameMode.scores[i];
						
						if(GameController.gameMode.scores[i].netScoreInfo != null)
						{
								mainScores[i].value  = FGameModeStat.ConvertScoreToFloat(GameController.gameMode.scores[i].netScoreInfo.Value);
						}
						else
						{
								Debug.LogError("ScoreboardButto scores[" + i + "] "+ mainScores[i].name + "netScoreInfo is NULL ! ");
						}
				}
				
				// The title joins the mode and track names, e.g. mode A and track B give "A / B";
				// the panel receives gameMode.scores as a list.
				MainController.persistantGUI.ShowScoreboardPanel(FGameData.actualGameMode.name + " / " + FGameData.actualTrack.name,GameController.gameMode.scores.ToList<FGameModeStat>());
		}
		
		public void AccountButton()
		{
				MainController.persistantGUI.ShowAccountPanel();
		}
		
		public virtual void MainMenuButton()
		{
				MainController.persistantGUI.ShowAcceptWindow(ReturnToMainMenuCallback,"RC Heli 3","Return to Main Menu. Proceed ?");
		}
		
		/// <summary>
		/// Answer from the accept window: 1 loads the main menu, while 0 or any other value does
		/// nothing.
		/// </summary>
		public void ReturnToMainMenuCallback(int i)
		{
				switch(i)
				{
				case 0://NO
						break;
				case 1://SI
						GameController.sceneGUIController.LoadMainMenu();
						break;
				}
		}
		
		public void VehicleResetButton()
		{
				GameController.sceneGUIController.ResetVehicle();
				// The reset also closes the menu through PlayButton, along with its start-mode and
				// online checks.
				PlayButton();
		}
		
		public virtual void SettingsButton()
		{
				MainController.persistantGUI.ShowGeneralSettingsPanel();
		}
		
		public void SettingsButton_DRONEGP()
		{
				SettingsButton();
		}
		
		public void DifficultyButton()
		{
				MainController.persistantGUI.ShowGeneralSettingsCustomPanel(GeneralSettingsSubPanel.difficulty);
		}
		
		public void VehicleButton()
		{
				MainController.persistantGUI.ShowGeneralSettingsCustomPanel(GeneralSettingsSubPanel.vehicle);
		}
		
		/// <summary>
		/// On the start screen of an online-only track with FNetwork.Status below Connected, Play
		/// opens matchmaking instead of starting; Disabled and Both tracks, and any pause, go
		/// straight to _Play.
		/// </summary>
		public void PlayButton()
		{
				if(gameModeStartMode && FGameData.actualTrack != null)
				{
						switch(FGameData.actualTrack.multiplayerType)
						{
						case FGameItemMultiplayerType.Disabled:
								break;
						case FGameItemMultiplayerType.Both:
								break;
						case FGameItemMultiplayerType.OnlineOnly:
								if(FNetwork.Status < FNetStatus.Connected)
								{
										MultiplayerButton();
										return;
								}
								break;
						}
				}
				
				
				_Play();
		}
		
		/// <summary>
		/// Three cases, checked in order: the start screen leaves start mode and runs the mode's
		/// PreGameModeStart as a coroutine on this object; a paused game goes through
		/// GameController.PauseTrigger; otherwise the panel is just hidden. In every case the game
		/// GUI is restored afterwards.
		/// </summary>
		public virtual void _Play()
		{
				
				if(gameModeStartMode)
				{
						LeaveStartMode();
						StartCoroutine(GameController.gameMode.PreGameModeStart());
				}
				else if(GameController.gamePaused )
				{
						GameController.PauseTrigger();
						
				}
				else
				{
						HidePanel();
				}
				
				GameController.sceneGUIController.SetGUIStatus(FGameGUIControllerRC.GUIStatus.GameGUI);
				
				GameController.sceneGUIController.ToggleGameGUI(true);
		}
		
		/// <summary>
		/// Clears start mode after hiding, so later openings of this panel behave as a pause menu.
		/// </summary>
		void LeaveStartMode()
		{
				HidePanel();
				GameController.sceneGUIController.OnPauseGUI(false);
				gameModeStartMode = false;
		}
		
		public virtual void RetryButton()
		{
				// The loading screen comes first, then the game is unpaused, so Retry always runs
				// on an unpaused game.
				MainController.persistantGUI.ShowLoadingScreen();
				
				if(GameController.gamePaused)
				{
						GameController.UnPauseGame();
				}
				
				GameController.gameMode.Retry();
		}
		
		public void SettingsMenu()
		{
				
		}
		
		
		
		
		
		/// <summary>
		/// Online, asks the player to confirm leaving the match, or disconnects at once when there
		/// is no persistent GUI; offline, it enters matchmaking.
		/// </summary>
		public virtual void MultiplayerButton()
		{
				if(FNetwork.Running)
				{
						if(MainController.persistantGUI != null)
						{
								MainController.persistantGUI.ShowAcceptWindow(disconnectDelegate,"Warning","You are about to disconnect from the current match");
						}
						else
						{
								disconnectDelegate(1);
						}
				}
				else
				{
						FNetGUIController.MatchMakingEntryPoint();
				}
		}
		
		/// <summary>
		/// Choice 1 only calls FNetwork.Disconnect; the panel's buttons and countdown change in
		/// HandleOnDisconnected.
		/// </summary>
		protected void disconnectDelegate(int choice)
		{
				switch(choice)
				{
				case 0://NO
						break;
				case 1://SI
						FNetwork.Disconnect();
						break;
				}
		}
		
		
}
