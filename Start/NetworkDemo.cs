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
	/// play; the host picks its missiles, flies at the other, waiting at its home, locks on it and
	/// shoots it down with a homing missile while the other watches its vehicle, hears its microphone
	/// and sees the missile's arrow on its HUD; each sees the other's name over its vehicle; the
	/// kill counts on both; the other crashes once more, loses and asks for a rematch with the end
	/// panel's Retry, which drops the session on both and starts a fresh round on each (--advanced:
	/// it leaves, the host finds itself alone); both go back to the menu and quit.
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
		/// Flies at the other player's vehicle, waiting at its home, with the sticks and the missiles
		/// the addon cycle picks: takes off and climbs to 15 m, then rudder and elevator keep the nose on
		/// it, in a shallow dive at a fifth of the power, until the launcher locks on it (its marker
		/// shows the lock); the addon trigger then fires a missile, which homes on it and explodes.
		/// Close to it, or once it is shot down, climbs away.
		/// </summary>
		public static void ShootDown(FPlayer other)
		{
			FGameModeStat deaths = GameController.gameMode.GetGMPlayer(other).GetScore("Deaths");
			VehicleController vc = GameController.localPlayer.actualVehicle;
			FInputController input = MainController.inputController;
			input.SetInput(InputId.MainAddonCycle, 1f);
			Frames(0.1f);
			input.SetInput(InputId.MainAddonCycle, 0f);
			FVehicleAddonWeapon addon = (FVehicleAddonWeapon)vc.addonController.currentAddon;
			FWeaponBase launcher = addon.weapon;
			Say("addon cycled to the " + addon.name.Replace("(Clone)", "") + " (" + launcher.type + ")");
			FTarget target = other.actualVehicle.GetComponent<FTarget>();
			bool trigger = false, up = false, away = false, locked = false, named = false;
			int fired = 0;
			float nextShot = 0f;
			Vector2 held = Vector2.zero;
			// The motor arms on a throttle move; full power to take off.
			input.SetInput(InputId.Throttle, 0f);
			Frames(0.5f);
			input.SetInput(InputId.Throttle, 1f);
			Frames(2f);
			Wait("shooting down " + other.PlayerName, () =>
			{
				VehicleController victim = other.actualVehicle;
				if (deaths.value > 0f || victim == null)
				{
					return deaths.value > 0f;
				}
				NameShown(other, ref named);
				Vector3 to = victim.this_transform.position - launcher.fireMouths[0].position;
				// Up to 15 m first, then at it.
				up = up || vc.this_transform.position.y > 150f;
				away = away || to.magnitude < 600f;
				input.SetInput(InputId.Throttle, away || !up ? 1f : -0.6f);
				Steer(vc, away || !up ? Climb(vc) : to, ref held);
				if (!locked && launcher.Target == target)
				{
					locked = true;
					FWeaponPointerTarget marker = addon.GetComponentInChildren<FWeaponPointer>().GetGraphicsForTarget(target);
					Say("locked on " + other.PlayerName + " " + to.magnitude.ToString("0") + " away, " + vc.this_transform.position.y.ToString("0") + " up, its marker " + marker.currentStatus);
				}
				// The trigger is pressed for a frame while locked and the launcher ready (a held trigger
				// drains the battery), once the last missile is three seconds gone (its hit is counted
				// in the other program first).
				if (Object.FindObjectOfType<FMissile>() != null)
				{
					nextShot = Time.time + 3f;
				}
				trigger = !trigger && launcher.Target == target && launcher.CanFireNow && !launcher.reloading && Time.time > nextShot;
				input.SetInput(InputId.AddonTrigger, trigger ? 1f : 0f);
				if (trigger)
				{
					fired++;
					Say("missile " + fired + " fired");
				}
				return false;
			}, 90f);
			input.SetInput(InputId.AddonTrigger, 0f);
			input.SetInput(InputId.Throttle, 1f);
			float climbed = Time.time + 3f;
			Wait("climbing away", () =>
			{
				Steer(vc, Climb(vc), ref held);
				return Time.time > climbed;
			});
			input.SetInput(InputId.Yaw, 0f);
			input.SetInput(InputId.Pitch, 0f);
			Say("shot down " + other.PlayerName + ": " + Scores());
		}

		/// <summary>
		/// The nose to a direction (with what is left of the error summed up near it).
		/// </summary>
		static void Steer(VehicleController vc, Vector3 to, ref Vector2 held)
		{
			FInputController input = MainController.inputController;
			Vector3 aim = vc.this_transform.InverseTransformDirection(to);
			Vector2 off = new Vector2(Mathf.Atan2(aim.x, aim.z), Mathf.Atan2(aim.y, new Vector2(aim.x, aim.z).magnitude)) * Mathf.Rad2Deg;
			held = Mathf.Abs(off.x) < 2f && Mathf.Abs(off.y) < 2f ? held + off * Time.deltaTime : Vector2.zero;
			Vector3 spin = vc.this_transform.InverseTransformDirection(vc.this_rigidbody.angularVelocity) * Mathf.Rad2Deg;
			input.SetInput(InputId.Yaw, Mathf.Clamp(off.x * 0.3f + held.x * 0.05f - spin.y * 0.1f, -1f, 1f));
			input.SetInput(InputId.Pitch, Mathf.Clamp(-off.y * 0.3f - held.y * 0.05f - spin.x * 0.1f, -1f, 1f));
		}

		/// <summary>
		/// Level ahead and some 17 degrees up.
		/// </summary>
		static Vector3 Climb(VehicleController vc)
		{
			return Vector3.Scale(vc.this_transform.forward, new Vector3(1f, 0f, 1f)).normalized + Vector3.up * 0.3f;
		}

		/// <summary>
		/// Waits at home until the other player shoots this one down and its kill is counted here,
		/// telling when the other's name shows over its vehicle, when the HUD shows an arrow to a
		/// missile locked on this player and when that missile explodes.
		/// </summary>
		public static void ShotDown(FPlayer other)
		{
			FGameMode match = GameController.gameMode;
			FGameModeStat deaths = match.GetGMPlayer(GameController.localPlayer).GetScore("Deaths");
			FGameModeStat kills = match.GetGMPlayer(other).GetScore("Kills");
			bool named = false, warned = false, exploded = false;
			Wait("being shot down", () =>
			{
				NameShown(other, ref named);
				FGUINavigationArrow_Target arrow = System.Array.Find(Object.FindObjectsOfType<FGUINavigationArrow_Target>(), a => a.active && a.target != null && a.target.targetType == FTarget.TargetType.Missile);
				if (!warned && arrow != null)
				{
					warned = true;
					Say("a missile of " + arrow.target.owner.PlayerName + " locked on: the HUD's arrow to it, " + arrow.actualDistance.ToString("0") + " away");
				}
				FExplosion explosion = Object.FindObjectOfType<FExplosion>();
				if (!exploded && explosion != null)
				{
					exploded = true;
					Say("an explosion " + (explosion.transform.position - GameController.localPlayer.actualVehicle.this_transform.position).magnitude.ToString("0") + " from the vehicle");
				}
				return deaths.value > 0f && kills.value > 0f;
			}, 120f);
			Say("shot down by " + other.PlayerName + ": " + Scores());
		}

		/// <summary>
		/// Tells once when the other player's name tag shows over its vehicle (in its range of the
		/// camera, no ground between).
		/// </summary>
		static void NameShown(FPlayer other, ref bool shown)
		{
			FGUIPlayerNameFloatingDisp tag = System.Array.Find(Object.FindObjectsOfType<FGUIPlayerNameFloatingDisp>(), d => d.player != null && d.player.player == other);
			if (!shown && tag != null && tag.isVisible && other.actualVehicle != null)
			{
				shown = true;
				Say("'" + tag.nameDisp.text + "' shows over " + other.PlayerName + "'s vehicle, " + (tag.transform.position - other.actualVehicle.this_transform.position).magnitude.ToString("0") + " from it");
			}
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
