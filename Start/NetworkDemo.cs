using System.Linq;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The demo run of two programs on this machine (--script --host, then --script --join, with the
	/// master server stand-in running): each chooses Multiplayer, the Death Match and its level and
	/// plays; on the start panel the host connects with Fast and, finding no match, hosts; the other
	/// connects with Fast (or --advanced: the server list) and joins. In the lobby each sees both
	/// players and the other's chat line, and presses Start/Ready; the match loads on both, both
	/// play; the host flies while the other watches its vehicle and hears its microphone; the other
	/// crashes twice, loses and asks for a rematch with the end panel's Retry, which drops the session
	/// on both and starts a fresh round on each (--advanced: it leaves, the host finds itself alone);
	/// both go back to the menu and quit.
	/// </summary>
	public static partial class DemoScript
	{
		public const string WingmanName = "Wingman";

		public static bool RunHost(int frames)
		{
			return RunSteps(frames, () =>
			{
				Login();
				ChooseAndPlay(GameCatalogue.Duel, "MultiplayerButton");
				HostMatch();
				Lobby("hello from " + PilotName, WingmanName);
				bool rematch = false;
				FNetworkEvents.onRematch += () => rematch = true;
				Fly(10f);
				FGameMode match = GameController.gameMode;
				Wait("the other player to leave or ask for a rematch", () => rematch || FNetwork.players.Count == 1, 300f);
				if (rematch)
				{
					FreshRound(match, "rematch answered");
				}
				else
				{
					Say("alone in the match");
				}
			});
		}

		public static bool RunJoin(int frames, bool advanced)
		{
			return RunSteps(frames, () =>
			{
				Login(WingmanName);
				ChooseAndPlay(GameCatalogue.Duel, "MultiplayerButton");
				JoinMatch(advanced);
				Lobby("hello from " + WingmanName, PilotName);
				WatchOther(PilotName, 8f);
				if (advanced)
				{
					Leave();
				}
				else
				{
					AskRematch();
				}
			});
		}

		public static FGUIPauseMenu StartPanel()
		{
			Wait("the game scene", () => MainController.actualSceneType == FSceneType.GameScene && GameController.sceneGUIController != null);
			FGUIPauseMenu start = GameController.sceneGUIController.pauseMenu;
			Wait("the game mode's start panel", () => start.gameModeStartMode && start.actualStatus);
			return start;
		}

		/// <summary>
		/// The start panel's connect button, then Fast or Advanced in the Find Match window.
		/// </summary>
		static void FindMatch(bool advanced)
		{
			Click(StartPanel().multiplayerConnectButton);
			FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
			answering = false;
			Wait("the find match window", () => window.actualStatus);
			Say("window '" + window.titleLabel.Text + "': " + window.mainLabel.Text);
			Click(advanced ? window.generalButton : window.acceptButton);
			answering = true;
		}

		public static void HostMatch()
		{
			FindMatch(false);
			FUnityNetHostController host = Object.FindObjectOfType<FUnityNetHostController>();
			Wait("hosting", () => host != null && host.IsHosting && FNetwork.IsServer, 30f);
			Say("no match found: hosting, listed on the master server");
		}

		public static void JoinMatch(bool advanced)
		{
			FindMatch(advanced);
			if (advanced)
			{
				FUnityNetServerList list = Object.FindObjectOfType<FUnityNetServerList>();
				Wait("the server list", () => list.hostList.Items.Length > 0, 30f);
				Say("servers: " + string.Join(", ", list.hostList.Items));
				Click(list.transform.Find("JoinButton").GetComponent<dfButton>());
			}
			Wait("joining", () => FNetwork.Running && !FNetwork.IsServer, 30f);
			Say("joined " + FNetwork.ServerPlayer?.Name);
		}

		public static FGUINetMatchLobby MatchLobby
		{
			get { return MainController.persistantGUI.GetComponentInChildren<FGUINetMatchLobby>(); }
		}

		public static string[] LobbyRows()
		{
			return MatchLobby.scrollPlayerListPanel.GetComponentsInChildren<FGUINetMatchLobbyPlayerListElement>().Select(r => r.label_name.Text + "|" + r.label_status.Text).ToArray();
		}

		/// <summary>
		/// In the lobby: both players listed, a chat line each way, then Start/Ready.
		/// </summary>
		public static void Lobby(string line, string other)
		{
			FGUINetMatchLobby lobby = MatchLobby;
			Wait("both players in the lobby", () => lobby.actualStatus && LobbyRows().Length == 2, 300f);
			Say("lobby: " + string.Join(", ", LobbyRows()));
			lobby.txtBox_message.Text = line;
			Click(lobby.button_sendMessage);
			Wait("the other player's chat line", () => lobby.fGUIConsoleBase.textDisplay.Text.Contains(other + ": "), 60f);
			Say("lobby console: " + lobby.fGUIConsoleBase.textDisplay.Text.Replace("\n", " / "));
			Click(lobby.button_startGame);
			// The match's start panel counts down to a networked start.
			Wait("the match to load", () => FNetwork.Status >= FNetStatus.ConnectedDataSetup && MainController.actualSceneType == FSceneType.GameScene
				&& GameController.sceneGUIController != null && GameController.sceneGUIController.pauseMenu.networkReadyTimerLabel.IsVisible, 120f);
			Say("match loaded: " + FGameData.actualScenario + " / " + FGameData.actualGameMode + " / " + FGameData.actualTrack + ", " + GameController.sceneGUIController.pauseMenu.networkReadyTimerLabel.Text);
		}

		/// <summary>
		/// Plays the match, and watches the other player's vehicle and listens to the voice speaker.
		/// </summary>
		public static void WatchOther(string other, float seconds)
		{
			FGUIPauseMenu start = StartPanel();
			Click(start.playButton);
			Wait("the game mode start", () => GameController.gameMode.gameStarted, 120f);
			FPlayer remote = null;
			Wait("the other player's vehicle", () => (remote = GameController.players.Find(p => p != null && !p.isLocal && p.PlayerName == other)) != null && remote.actualVehicle != null, 30f);
			AudioSource speaker = Object.FindObjectOfType<FNetVoipSpeaker>().GetComponent<AudioSource>();
			float[] heard = new float[1024];
			float loudest = 0f;
			for (int s = 1; s <= seconds; s++)
			{
				Frames(1f);
				speaker.GetOutputData(heard, 0);
				loudest = Mathf.Max(loudest, heard.Max(Mathf.Abs));
				Say(string.Format("t+{0}s {1} at {2}, score {3}, colour {4}; voice level {5:0.00}", s, remote.PlayerName, remote.actualVehicle.this_transform.position, remote.score, remote.chosenColor, loudest));
			}
		}

		/// <summary>
		/// Loses the Death Match by crashing twice (the HUD's reset button), then asks for a rematch
		/// with the end panel's Retry.
		/// </summary>
		public static void AskRematch()
		{
			FGameMode match = GameController.gameMode;
			FGameModeStat deaths = match.GetGMPlayer(GameController.localPlayer).GetScore("Deaths");
			for (int i = 0; i < 2; i++)
			{
				Wait("the vehicle ready", () => GameController.localPlayer.actualVehicle.actualHealth > 0f && GameController.sceneGUIController.gameGUIStatus, 60f);
				Click(Button("GameGUI/UI Root/GameGUIPanel/ResetButton"));
			}
			FGUIGameEndPanel end = GameController.sceneGUIController.gameEndPanel;
			Wait("the end panel", () => end.actualStatus && end.secondPanel.IsVisible, 30f);
			Say("end panel '" + end.firstPanelTitle.Text + "', deaths " + deaths.value);
			Click(end.leftButton.GetComponent<dfControl>());
			FreshRound(match, "rematch asked");
		}

		/// <summary>
		/// A rematch drops the session; the game mode starts a fresh round at its start panel.
		/// </summary>
		static void FreshRound(FGameMode match, string what)
		{
			FGUIPauseMenu start = GameController.sceneGUIController.pauseMenu;
			Wait("a fresh round", () => !FNetwork.Running && GameController.gameMode != match && start.gameModeStartMode && start.actualStatus, 60f);
			Say(what + ": the session is dropped, a fresh round of " + GameController.gameMode.name);
			Click(start.playButton);
			Wait("the fresh round's start", () => GameController.gameMode.gameStarted);
		}

		/// <summary>
		/// The pause panel's disconnect button, and yes to the warning.
		/// </summary>
		public static void Leave()
		{
			Click(Button("GameGUI/UI Root/GameGUIPanel/PauseButton"));
			FGUIPauseMenu pause = GameController.sceneGUIController.pauseMenu;
			Wait("the pause menu", () => GameController.gamePaused && pause.actualStatus);
			answering = false;
			Click(pause.multiplayerDISConnectButton);
			FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
			Wait("the disconnect warning", () => window.actualStatus);
			Say("window '" + window.titleLabel.Text + "': " + window.mainLabel.Text);
			Click(window.acceptButton);
			answering = true;
			Wait("the disconnect", () => !FNetwork.Running);
			Say("left the match");
			Click(pause.playButton);
		}
	}
}
