using System;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The demo run (--script): plays the user through the start flow with the same clicks a user
	/// makes (dfGUI DoClick on the scene's buttons) and the input controller's channels for the
	/// sticks: first-login name, single player, the scenario, game mode, level and vehicle panels,
	/// Play; in the game the start panel's Play, full throttle and a pull on the elevator; pause,
	/// back to the menu; a second round in another game mode; quit.
	/// </summary>
	public static partial class DemoScript
	{
		public const string PilotName = "Pilot";

		static int budget;
		static bool answering;
		static float lastClick;

		/// <summary>
		/// Runs the steps after GameHost.Boot; false (and why, in the log) when one did not come about.
		/// </summary>
		public static bool Run(int frames)
		{
			return RunSteps(frames, () =>
			{
				Login();
				ChooseAndPlay();
				Fly(10f);
				PauseAndBackToMenu();
				Say("second round");
				ChooseAndPlay(GameCatalogue.GateRun);
				Fly(5f);
			});
		}

		/// <summary>
		/// Runs the steps, then back to the menu and quit; false (and why, in the log) when one did not
		/// come about.
		/// </summary>
		static bool RunSteps(int frames, Action steps)
		{
			Begin(frames);
			try
			{
				steps();
				PauseAndBackToMenu();
				Quit();
				Say("done");
				return true;
			}
			catch (DemoFailed e)
			{
				Say("stopped: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Starts a run of the steps below with this frame budget (each step throws DemoFailed when
		/// what it waits for does not come about).
		/// </summary>
		public static void Begin(int frames)
		{
			budget = frames;
			answering = true;
			lastClick = -1f;
		}

		public class DemoFailed : Exception
		{
			public DemoFailed(string m) : base(m)
			{
			}
		}

		static void Say(string text)
		{
			Debug.Log("[demo] " + text);
		}

		/// <summary>
		/// Runs frames until the condition holds; the windows the game opens on the way (errors of an
		/// unreachable server, tips) are answered with their accept button.
		/// </summary>
		static void Wait(string what, Func<bool> condition, float maxSeconds = 60f)
		{
			int frames = Mathf.CeilToInt(maxSeconds / EngineLoop.frameDuration);
			for (int i = 0; i < frames; i++)
			{
				if (EngineLoop.quitRequested)
				{
					throw new DemoFailed("the game quit while waiting for " + what);
				}
				if (condition())
				{
					return;
				}
				if (--budget < 0)
				{
					throw new DemoFailed("frame budget spent while waiting for " + what);
				}
				AnswerAcceptWindow();
				EngineLoop.Step();
			}
			throw new DemoFailed("timed out waiting for " + what);
		}

		static void Frames(float seconds)
		{
			EngineLoop.RunFor(seconds);
			budget -= Mathf.CeilToInt(seconds / EngineLoop.frameDuration);
		}

		static void AnswerAcceptWindow()
		{
			FGUIPersistantController gui = MainController.persistantGUI;
			if (answering && gui != null && gui.acceptWindow != null && gui.acceptWindow.actualStatus && Ready(gui.acceptWindow.acceptButton))
			{
				Say("window '" + gui.acceptWindow.titleLabel.Text + "': " + gui.acceptWindow.mainLabel.Text + " -> " + FGUIButton.GetText(gui.acceptWindow.acceptButton));
				lastClick = Time.realtimeSinceStartup;
				gui.acceptWindow.acceptButton.DoClick();
			}
		}

		/// <summary>
		/// A user's clicks are some way apart (FGUIButton drops presses closer than its pressRate).
		/// </summary>
		static bool Ready(dfControl button)
		{
			return button.AcceptsUserInput && Time.realtimeSinceStartup > lastClick + 0.5f;
		}

		/// <summary>
		/// Clicks once the button takes input (the menu locks its input while a poster loads).
		/// </summary>
		static void Click(dfControl button)
		{
			if (button == null)
			{
				throw new DemoFailed("no button to click");
			}
			Wait(button.name + " to take input", () => Ready(button), 10f);
			lastClick = Time.realtimeSinceStartup;
			if (!button.DoClick())
			{
				throw new DemoFailed("cannot click " + button.name);
			}
		}

		static dfButton Button(string path)
		{
			GameObject go = GameObject.Find(path);
			dfButton b = go != null ? go.GetComponent<dfButton>() : null;
			if (b == null)
			{
				throw new DemoFailed("no button " + path);
			}
			return b;
		}

		public static void Login(string name = PilotName)
		{
			Wait("the menu scene", () => MainController.actualSceneType == FSceneType.MainMenu && MainController.persistantGUI != null);
			FGUILoginPanel login = MainController.persistantGUI.loginPanel;
			Wait("the login", () => login.actualStatus || FAccountsManager.sharedManager.CurrentAccount != null && !FAccountsManager.sharedManager.IsProcessingAccountLogin);
			if (login.actualStatus && login.first)
			{
				Say("first login as " + name);
				login.usernameFirstTime_textBox.Text = name;
				Click(login.loginButton);
			}
			FGameGUIControllerMenu menu = null;
			Wait("the main menu", () => (menu = GameController.menuGUIController) != null && menu.startPanel != null && menu.startPanel.actualStatus
				&& FAccountsManager.sharedManager.CurrentAccount != null && !FAccountsManager.sharedManager.IsProcessingAccountLogin
				&& (!login.first || !FAccountsManager.sharedManager.CurrentAccount.IsDefaultAccount));
			Say("main menu up, account '" + FAccountsManager.sharedManager.CurrentAccount.UserAlias + "' (" + FAccountsManager.sharedManager.CurrentAccount.ConnectionType + ")");
		}

		/// <summary>
		/// Goes through the menu's panels to Play: single player (or the players' button named), the
		/// airfield, the game mode named (and the physics button named, if one is), the level named
		/// (else the one shown) and the vehicle named, each shown with the panel's arrow buttons.
		/// </summary>
		public static void ChooseAndPlay(string mode = GameCatalogue.FreeFlight, string playersButton = "SinglePlayerButton", string level = null, string vehicle = GameCatalogue.Vehicle, string physicsButton = null)
		{
			Choose("PlayPanel", mode, playersButton, level, vehicle, physicsButton);
			Say("chosen: " + FGameData.actualScenario + " / " + FGameData.actualGameMode + " / " + FGameData.actualTrack + " / " + FGameData.actualVehicle);
			Click(Button("MenuGUI/UI Root/PlayPanel/PlayButton"));
		}

		/// <summary>
		/// From the panel shown (on the first panel, the players' button named): on each panel the
		/// next-item arrow until the airfield, the game mode, the level (when one is named) and the
		/// vehicle wanted show (the menu starts from the last choice), with the game mode panel's
		/// physics button named clicked, and Next, until the panel named shows.
		/// </summary>
		public static void Choose(string panel, string mode, string playersButton = "SinglePlayerButton", string level = null, string vehicle = GameCatalogue.Vehicle, string physicsButton = null)
		{
			FGameGUIControllerMenu menu = GameController.menuGUIController;
			Wait("the menu", () => menu.actualPanel != null && menu.actualPanel.actualStatus);
			FGUIBasePanel shown = null;
			if (menu.actualPanel == menu.startPanel)
			{
				Click(Button("MenuGUI/UI Root/FirstPanel/" + playersButton));
				shown = menu.startPanel;
			}
			while (true)
			{
				FGUIBasePanel previous = shown;
				Wait("the next menu panel", () => menu.actualPanel != previous && menu.actualPanel.actualStatus);
				shown = menu.actualPanel;
				FGameGUI_Menu_ItemSelect_rcp items = shown as FGameGUI_Menu_ItemSelect_rcp;
				if (items != null)
				{
					Show(items, items.type == FGameDataType.Scenario ? GameCatalogue.Scenario : items.type == FGameDataType.GameMode ? mode : items.type == FGameDataType.Track ? level : vehicle);
					Say(shown.name + ": " + (items.actualItem != null ? items.actualItem.name : "-"));
					if (items.type == FGameDataType.GameMode && physicsButton != null)
					{
						Click(Button("MenuGUI/UI Root/" + shown.name + "/" + physicsButton));
					}
				}
				if (shown.name == panel)
				{
					return;
				}
				Click(Button("MenuGUI/UI Root/GeneralButtons/NextButton"));
			}
		}

		/// <summary>
		/// Clicks the panel's next-item arrow until the item named shows (none named: the one shown).
		/// </summary>
		static void Show(FGameGUI_Menu_ItemSelect_rcp items, string name)
		{
			for (int i = 0; name != null && i < items.itemList.Count && (items.actualItem == null || items.actualItem.name != name); i++)
			{
				Click(Button("MenuGUI/UI Root/" + items.name + "/NextItemButton"));
			}
			if (name != null && (items.actualItem == null || items.actualItem.name != name))
			{
				throw new DemoFailed(items.name + " does not offer " + name);
			}
		}

		public static void Fly(float seconds)
		{
			Wait("the game scene", () => MainController.actualSceneType == FSceneType.GameScene && GameController.sceneGUIController != null);
			FGUIPauseMenu start = GameController.sceneGUIController.pauseMenu;
			Wait("the game mode's start panel", () => start.gameModeStartMode && start.actualStatus);
			Say("game mode " + GameController.gameMode.name + " ready, vehicle " + GameController.localPlayer.actualVehicle.name);
			Click(start.playButton);
			Wait("the game mode start", () => GameController.gameMode.gameStarted);

			VehicleController vc = GameController.localPlayer.actualVehicle;
			FInputController input = MainController.inputController;
			Vector3 from = vc.this_transform.position;
			Say("flying from " + from);
			// The motor arms on a throttle move (the trainer's turn-on mode is Simple).
			input.SetInput(InputId.Throttle, 0f);
			Frames(0.5f);
			input.SetInput(InputId.Throttle, 1f);
			for (int s = 1; s <= seconds; s++)
			{
				input.SetInput(InputId.Pitch, s == 3 ? -0.5f : 0f);
				Frames(1f);
				FGameGUIControllerRC hud = GameController.sceneGUIController;
				Say(string.Format("t+{0}s position {1} speed {2:0.0} engine {3:0.00} battery {4:0.00} | HUD speed {5} {6}, height {7} {8}", s, vc.this_transform.position,
					vc.thisRigidbodyVelocityMagnitude, vc.actualEnginesPower, vc.battery.normalizedCharge, hud.speedDisplay.timeDisplay_tm.text, hud.speedDisplay.speedUnitDisplay.Text,
					hud.heightDisplay.heightDisplay.Text, hud.heightDisplay.unitDisplay.Text));
			}
			input.SetInput(InputId.Pitch, 0f);
			Say("flew " + (vc.this_transform.position - from).magnitude.ToString("0") + " units");
		}

		public static void PauseAndBackToMenu()
		{
			FGameGUIControllerRC hud = GameController.sceneGUIController;
			Click(Button("GameGUI/UI Root/GameGUIPanel/PauseButton"));
			Wait("the pause menu", () => GameController.gamePaused && hud.pauseMenu.actualStatus);
			Say("paused, time scale " + Time.timeScale);
			answering = false;
			Click(Button("GameGUI/UI Root/PausePanel/MainMenuButton"));
			FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
			Wait("the return to menu question", () => window.actualStatus);
			Say("window '" + window.titleLabel.Text + "': " + window.mainLabel.Text);
			Click(window.acceptButton);
			answering = true;
			Wait("the neutral scene", () => MainController.actualSceneType == FSceneType.NeutralScene);
			FGameGUIControllerMenu menu = null;
			Wait("the main menu again", () => (menu = GameController.menuGUIController) != null && menu.startPanel.actualStatus);
			Say("back in the main menu");
		}

		public static void Quit()
		{
			answering = false;
			Click(Button("MenuGUI/UI Root/GeneralButtons/QuitButton"));
			FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
			Wait("the quit question", () => window.actualStatus);
			Say("window '" + window.titleLabel.Text + "': " + window.mainLabel.Text);
			Click(window.acceptButton);
			EngineLoop.Run(1);
			if (!EngineLoop.quitRequested)
			{
				throw new DemoFailed("the game did not quit");
			}
		}
	}
}
