using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The main menu: a MainMenu scene controller, the menu camera with its spots, and the rcp menu
	/// GUI (FGameGUIControllerMenu_rcp) with its panels: single/multiplayer, scenario, game mode
	/// (with the arcade and realistic physics buttons), level and vehicle, each going on to the
	/// next, and the Play panel that loads the game; the boards that show the scenario's and the
	/// level's photos; and the series' scenario panel (FGUIMenuScenarioSelectionPanel) and vehicle
	/// showroom (FGUIMenuVehicleSelectPanel with the colour selector), opened from the scenario and
	/// vehicle panels (MenuEntries).
	/// </summary>
	public static partial class MenuSceneBuilder
	{
		public static void Build()
		{
			Make<SceneController>("SceneController", null, s =>
			{
				s.sceneType = FSceneType.MainMenu;
				s.sceneSaveSuffix = "mm";
			});
			LoaderSceneBuilder.EnsurePersistentManagers();

			Transform spot = Obj("CameraSpot").transform;
			spot.position = new Vector3(0f, 2f, -6f);
			FMenuCamera menuCamera = Make<FMenuCamera>("MenuCamera", null, c => c.startPosition = spot);
			Add<Camera>(menuCamera.gameObject);
			FMenuCameraTargetInfo cameraSpot = Data.New<FMenuCameraTargetInfo>(t => t.mainPosition = spot);

			GameObject gui = Obj("MenuGUI");
			Transform ui = GuiRoot(gui);

			FGameGUIControllerMenu_rcp menu = Add<FGameGUIControllerMenu_rcp>(gui);
			menu.defaultScenarioSelection = GameCatalogue.Scenario;
			menu.playlistManager = Add<FPlaylistManager>(gui, m =>
			{
				m.playlist = new FPlaylist[] { Prefabs.Playlist(Prefabs.MenuPlaylist, Prefabs.MenuTrack) };
				m.actualPlaylist = Prefabs.MenuPlaylist;
			});
			menu.menuSectionPanel = Control<dfPanel>("SectionPanel", ui, true);
			menu.menuSectionLabel = Control<dfLabel>("SectionLabel", menu.menuSectionPanel.transform, true);
			menu.generalButtonsBar = Control<dfPanel>("GeneralButtons", ui, true);
			menu.generalNextButton = Button("NextButton", menu.generalButtonsBar.transform, gui, "Next");
			menu.generalNextButton_label = Control<dfLabel>("Label", menu.generalNextButton.transform, true);
			menu.generalPrevButton = Button("BackButton", menu.generalButtonsBar.transform, gui, "Prev");
			Button("QuitButton", menu.generalButtonsBar.transform, gui, "ApplicationQuit");
			Button("SettingsButton", menu.generalButtonsBar.transform, gui, "SettingsButton");
			Button("NewsButton", menu.generalButtonsBar.transform, gui, "NewsButton");
			Button("FAQButton", menu.generalButtonsBar.transform, gui, "FAQButton");
			menu.photosMaterial = new Material[] { new Material(Shader.Find("Diffuse")), new Material(Shader.Find("Diffuse")) };
			menu.defaultPhotoTextures = new Texture[menu.photosMaterial.Length];

			FGameGUI_Menu_FirstPanel first = MenuPanel<FGameGUI_Menu_FirstPanel>("FirstPanel", ui, menu, "Play", cameraSpot);
			first.posterAd_Button = Obj("PosterAdButton", first.transform);
			Button("SinglePlayerButton", first.transform, first.gameObject, "SinglePlayerButton");
			Button("MultiplayerButton", first.transform, first.gameObject, "MultiplayerButton");
			first.completeEditionButton = Button("CompleteEditionButton", first.transform, first.gameObject, "CompleteEditionButton").gameObject;

			FGameGUI_Menu_ItemSelect_rcp scenario = MenuPanel<FGameGUI_Menu_ItemSelect_rcp>("ScenarioPanel", ui, menu, "Scenario", cameraSpot);
			scenario.type = FGameDataType.Scenario;

			FGameGUI_Menu_GameModeSelect_rcp mode = MenuPanel<FGameGUI_Menu_GameModeSelect_rcp>("GameModePanel", ui, menu, "Game Mode", cameraSpot);
			mode.type = FGameDataType.GameMode;
			mode.posterMaterial = new Material(Shader.Find("Diffuse"));
			mode.leaderboardZoomButton = Obj("LeaderboardZoomButton", mode.transform);
			mode.withScoreboardCameraPosition = cameraSpot;
			mode.arcadeModeButton = Button("ArcadeModeButton", mode.transform, mode.gameObject, "ArcadeModeButton");
			mode.realisticModeButton = Button("RealisticModeButton", mode.transform, mode.gameObject, "RealisticModeButton");
			mode.selectedDifficultyPresetsButtonsColor = Color.green;
			mode.defaultDifficultyPresetsButtonsColor = Color.gray;

			FGameGUI_Menu_TrackSelectPanel_rcp track = MenuPanel<FGameGUI_Menu_TrackSelectPanel_rcp>("TrackPanel", ui, menu, "Level", cameraSpot);

			FGameGUI_Menu_ItemSelect_rcp vehicle = MenuPanel<FGameGUI_Menu_ItemSelect_rcp>("VehiclePanel", ui, menu, "Vehicle", cameraSpot);
			vehicle.type = FGameDataType.Vehicle;

			// The last step: the choices are stored, Play loads the game.
			FGameGUI_Menu_base_rcp play = MenuPanel<FGameGUI_Menu_base_rcp>("PlayPanel", ui, menu, "Ready", cameraSpot);
			Button("PlayButton", play.transform, gui, "LoadGame");

			Link(first, scenario);
			Link(scenario, mode);
			Link(mode, track);
			Link(track, vehicle);
			Link(vehicle, play);
			mode.trackPanel = track;
			mode.vehiclePanel = vehicle;
			// A game mode with one level goes on to the vehicles; its back button still leads there.
			vehicle.prevPanel = mode;

			FGUIMenuVehicleSelectPanel showroom = Showroom(ui, menu, cameraSpot);
			showroom.nextPanel = play;
			Entries(ui, menu, first, scenario, mode, vehicle, showroom, cameraSpot);

			menu.startPanel = first;

			// A development build lays the debug scene launcher over the menu: a button for each game
			// scene, keeping the persistent managers and the player.
			if (Debug.isDebugBuild)
			{
				Make<FDebugSceneLauncher>("DebugSceneLauncher", null, l =>
				{
					l.availableScenes = GameCatalogue.GameScenes().ToArray();
					l.toSaveObjects.AddRange(Object.FindObjectsOfType<HighlanderGameObject>());
				});
			}
		}

		public static readonly Color[] VehicleColors = { Color.yellow, Color.red, Color.blue, Color.white };

		static FGUIMenuVehicleSelectPanel Showroom(Transform ui, FGameGUIControllerMenu_rcp menu, FMenuCameraTargetInfo spot)
		{
			FGUIMenuVehicleSelectPanel v = SelectPanel<FGUIMenuVehicleSelectPanel>("VehicleSelectPanel", ui, menu, FGameDataType.Vehicle, spot);
			v.vehicleZoomPositions = new FMenuCameraTargetInfo[] { spot };
			v.vehicleClassList = Control<dfDropdown>("VehicleClass", v.transform, true);
			v.vehicleDisplayPosition = Obj("VehicleDisplayPosition").transform;

			dfPanel df = Control<dfPanel>("ColorSelector", v.transform, true);
			FGUIColorSelectorPanel c = Add<FGUIColorSelectorPanel>(df.gameObject, x =>
			{
				x.mainVehiclePanel = v;
				x.defaultColors = VehicleColors;
			});
			c.defaultColorButtons = new dfButton[VehicleColors.Length];
			for (int i = 0; i < VehicleColors.Length; i++)
			{
				// Each preset button sends its index (its FGUIButton's message value).
				c.defaultColorButtons[i] = Button("ColorButton" + i, df.transform, c.gameObject, "ColorButton");
				c.defaultColorButtons[i].GetComponent<FGUIButton>().SetMessageValue(i);
			}
			c.customColorButton = Button("CustomColorButton", df.transform, c.gameObject, "CustomColorButton");
			c.customColorIcon = Control<dfSprite>("Icon", c.customColorButton.transform, true);
			c.customColorSlidersPanel = Panel<FGUIBasePanel>("CustomColorSliders", df.transform);
			c.redSlider = Control<dfSlider>("Red", c.customColorSlidersPanel.transform, true);
			c.greenSlider = Control<dfSlider>("Green", c.customColorSlidersPanel.transform, true);
			c.blueSlider = Control<dfSlider>("Blue", c.customColorSlidersPanel.transform, true);
			v.colorSelector = c;
			return v;
		}

		static P MenuPanel<P>(string name, Transform parent, FGameGUIControllerMenu_rcp menu, string section, FMenuCameraTargetInfo spot) where P : FGameGUI_Menu_base_rcp
		{
			P p = CameraPanel<P>(name, parent, menu, spot);
			p.sectionName = section;
			FGameGUI_Menu_ItemSelect_rcp items = p as FGameGUI_Menu_ItemSelect_rcp;
			if (items != null)
			{
				ItemControls(p, out items.itemNameDisp, out items.itemDescription);
			}
			return p;
		}

		/// <summary>
		/// One of the series' select panels (FGUIMainMenuDataSelectionPanel) for a kind of item, with
		/// Next, which stores the item shown and goes on.
		/// </summary>
		static P SelectPanel<P>(string name, Transform parent, FGameGUIControllerMenu_rcp menu, FGameDataType type, FMenuCameraTargetInfo spot) where P : FGUIMainMenuDataSelectionPanel
		{
			P p = CameraPanel<P>(name, parent, menu, spot);
			p.type = type;
			ItemControls(p, out p.itemNameDisp, out p.itemDescription);
			Button("NextButton", p.transform, p.gameObject, "Next");
			return p;
		}

		/// <summary>
		/// A menu panel that puts the menu camera on its spot when it shows.
		/// </summary>
		static P CameraPanel<P>(string name, Transform parent, FGameGUIControllerMenu_rcp menu, FMenuCameraTargetInfo spot) where P : FGUIMenuPanelBase
		{
			return Panel<P>(name, parent, x =>
			{
				x.menuController = menu;
				x.setMenuCamera = true;
				x.menuCameraPosition = spot;
				x.timeBeforeOtherPanel = 0.2f;
			});
		}

		/// <summary>
		/// An item's name and description, and the arrows going round the items.
		/// </summary>
		static void ItemControls(Component p, out dfLabel itemName, out dfLabel description)
		{
			itemName = Control<dfLabel>("ItemName", p.transform, true);
			description = Control<dfLabel>("ItemDescription", p.transform, true);
			Button("NextItemButton", p.transform, p.gameObject, "NextItem");
			Button("PrevItemButton", p.transform, p.gameObject, "PrevItem");
		}

		static void Link(FGUIBasePanel from, FGUIBasePanel to)
		{
			from.nextPanel = to;
			to.prevPanel = from;
		}
	}
}
