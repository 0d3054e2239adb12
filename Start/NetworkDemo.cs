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
	/// play; the host flies at the other, waiting at its home, and shoots it down with its gun while
	/// the other watches its vehicle and hears its microphone; the kill counts on both; the other
	/// crashes once more, loses and asks for a rematch with the end panel's Retry, which drops the
	/// session on both and starts a fresh round on each (--advanced: it leaves, the host finds itself
	/// alone); both go back to the menu and quit.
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
				ShootDown(PlayMatch(WingmanName));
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
				FPlayer pilot = PlayMatch(PilotName);
				WatchOther(pilot, 8f);
				ShotDown(pilot);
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
			// On a client the server's player is known once its first player packet has come in.
			Wait("joining", () => FNetwork.Running && FNetwork.ServerPlayer != null && !FNetwork.IsServer, 30f);
			Say("joined " + FNetwork.ServerPlayer.Name);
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
		/// Plays the match (the start panel's Play); the other player, once its vehicle is in.
		/// </summary>
		public static FPlayer PlayMatch(string other)
		{
			Click(StartPanel().playButton);
			Wait("the game mode start", () => GameController.gameMode.gameStarted, 120f);
			FPlayer remote = null;
			Wait("the other player's vehicle", () => (remote = GameController.players.Find(p => p != null && !p.isLocal && p.PlayerName == other)) != null && remote.actualVehicle != null, 30f);
			return remote;
		}

		/// <summary>
		/// Watches the other player's vehicle and listens to the voice speaker.
		/// </summary>
		public static void WatchOther(FPlayer remote, float seconds)
		{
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
		/// Flies at the other player's vehicle, waiting at its home, with the sticks: rudder and
		/// elevator keep the nose on it, in a shallow dive at a fifth of the power, so that two clips
		/// go off in the gun's range; the addon trigger is pressed while it is in the sights. Past it,
		/// or once it is shot down, climbs away.
		/// </summary>
		public static void ShootDown(FPlayer other)
		{
			FGameModeStat deaths = GameController.gameMode.GetGMPlayer(other).GetScore("Deaths");
			VehicleController vc = GameController.localPlayer.actualVehicle;
			FWeaponBase gun = ((FVehicleAddonWeapon)vc.addonController.currentAddon).weapon;
			FInputController input = MainController.inputController;
			bool trigger = false, away = false;
			Vector2 held = Vector2.zero;
			// The motor arms on a throttle move; full power to take off.
			input.SetInput(InputId.Throttle, 0f);
			Frames(0.5f);
			input.SetInput(InputId.Throttle, 1f);
			Frames(2f);
			Wait("shooting down " + other.PlayerName, () =>
			{
				VehicleController target = other.actualVehicle;
				if (deaths.value > 0f || target == null)
				{
					return deaths.value > 0f;
				}
				Vector3 to = target.this_transform.position - gun.fireMouths[0].position;
				float d = to.magnitude;
				away = away || d < 200f;
				input.SetInput(InputId.Throttle, away ? 1f : -0.6f);
				// Far off, the aim is above it (some 40 m up from 2 km); the shells fly 600.
				Steer(vc, gun, away ? Climb(vc) : to + Vector3.up * Mathf.Max(0f, (d - 600f) * 0.03f), !away && d < 570f, ref trigger, ref held);
				return false;
			}, 90f);
			input.SetInput(InputId.Throttle, 1f);
			float climbed = Time.time + 3f;
			Wait("climbing away", () =>
			{
				Steer(vc, gun, Climb(vc), false, ref trigger, ref held);
				return Time.time > climbed;
			});
			input.SetInput(InputId.Yaw, 0f);
			input.SetInput(InputId.Pitch, 0f);
			Say("shot down " + other.PlayerName + ": " + Scores());
		}

		/// <summary>
		/// The nose to a direction (with what is left of the error summed up near it); the trigger
		/// pressed for a frame while the shot would hit (its miss under 4 across and 1.2 up or down)
		/// and the gun is ready: a held trigger drains the battery.
		/// </summary>
		static void Steer(VehicleController vc, FWeaponBase gun, Vector3 to, bool fire, ref bool trigger, ref Vector2 held)
		{
			FInputController input = MainController.inputController;
			Vector3 aim = vc.this_transform.InverseTransformDirection(to);
			Vector2 off = new Vector2(Mathf.Atan2(aim.x, aim.z), Mathf.Atan2(aim.y, new Vector2(aim.x, aim.z).magnitude)) * Mathf.Rad2Deg;
			held = Mathf.Abs(off.x) < 2f && Mathf.Abs(off.y) < 2f ? held + off * Time.deltaTime : Vector2.zero;
			Vector3 spin = vc.this_transform.InverseTransformDirection(vc.this_rigidbody.angularVelocity) * Mathf.Rad2Deg;
			input.SetInput(InputId.Yaw, Mathf.Clamp(off.x * 0.3f + held.x * 0.05f - spin.y * 0.1f, -1f, 1f));
			input.SetInput(InputId.Pitch, Mathf.Clamp(-off.y * 0.3f - held.y * 0.05f - spin.x * 0.1f, -1f, 1f));
			Vector3 miss = aim / aim.z * to.magnitude;
			trigger = !trigger && fire && aim.z > 0f && Mathf.Abs(miss.x) < 4f && Mathf.Abs(miss.y) < 1.2f && gun.CanFireNow && !gun.reloading;
			input.SetInput(InputId.AddonTrigger, trigger ? 1f : 0f);
		}

		/// <summary>
		/// Level ahead and some 17 degrees up.
		/// </summary>
		static Vector3 Climb(VehicleController vc)
		{
			return Vector3.Scale(vc.this_transform.forward, new Vector3(1f, 0f, 1f)).normalized + Vector3.up * 0.3f;
		}

		/// <summary>
		/// Waits at home until the other player shoots this one down and its kill is counted here.
		/// </summary>
		public static void ShotDown(FPlayer other)
		{
			FGameMode match = GameController.gameMode;
			FGameModeStat deaths = match.GetGMPlayer(GameController.localPlayer).GetScore("Deaths");
			FGameModeStat kills = match.GetGMPlayer(other).GetScore("Kills");
			Wait("being shot down", () => deaths.value > 0f && kills.value > 0f, 120f);
			Say("shot down by " + other.PlayerName + ": " + Scores());
		}

		/// <summary>
		/// Each player's kills and deaths in the match.
		/// </summary>
		public static string Scores()
		{
			return string.Join(", ", GameController.gameMode.players.ConvertAll(p => p.player.PlayerName + " " + p.GetScore("Kills").value + " kills " + p.GetScore("Deaths").value + " deaths"));
		}

		/// <summary>
		/// Loses the Death Match by crashing (the HUD's reset button) until the deaths limit, then asks
		/// for a rematch with the end panel's Retry.
		/// </summary>
		public static void AskRematch()
		{
			FGameMode match = GameController.gameMode;
			FGameModeStat deaths = match.GetGMPlayer(GameController.localPlayer).GetScore("Deaths");
			while (deaths.value < ((FGameMode_DeathMatch_rcp3)match).deathsToLoose)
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
