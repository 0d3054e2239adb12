/*
 * Drives the main menu the way a user does: it clicks dfButtons found by their scene path and
 * waits with Until for each panel to become the menu controller's current one before reading it.
 * Helpers build extra catalogue data, such as modes, levels and scenarios whose photos are
 * registered as textures, and a test can splice that data into what BootAndLogIn loads. StartAgain
 * resets the engine and logs in again, so a test can check which choices come back after a
 * restart. Assertions compare the item names on the select panels with GameCatalogue constants,
 * and compare photo and poster textures by their names.
 */
using System;
using System.IO;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The main-menu choices (players, mode, level, scenario, vehicle, colour, upsell, news) in the menu MenuSceneBuilder builds, each driven by the
    /// click or control change a user makes.
    /// </summary>
    public class MenuTests : ProgramTest
    {
        /// <summary>
        /// Every menu lookup in this class puts this path in front of its name, so short names like
        /// "GeneralButtons/NextButton" resolve from the menu's UI root.
        /// </summary>
        const string Root = "MenuGUI/UI Root/";

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so this reset runs before every
        /// test here.
        /// </summary>
        public MenuTests()
        {
            StoreStandIn.ResetForTests();
        }

        static dfButton MenuButton(string path)
        {
            return Button(Root + path);
        }

        /// <summary>
        /// GameObject.Find only finds active objects and gives null otherwise, so a wrong or
        /// inactive name fails here with a null reference rather than an assertion message.
        /// </summary>
        static T Panel<T>(string name) where T : Component
        {
            return GameObject.Find(Root + name).GetComponent<T>();
        }

        static FGameGUI_Menu_ItemSelect_rcp Shown(string panel)
        {
            // The panel is fetched first so the wait can poll it; both conditions are needed,
            // because a panel can be active before the controller has made it the current one.
            FGameGUI_Menu_ItemSelect_rcp p = Panel<FGameGUI_Menu_ItemSelect_rcp>(panel);
            Until(() => p.actualStatus && GameController.menuGUIController.actualPanel == p);
            return p;
        }

        static string[] Names(FGameGUI_Menu_ItemSelect_rcp panel)
        {
            // The names keep the list's order, so comparing them with an array also checks the
            // order in which the panel offers its items.
            return panel.itemList.Select(i => i.name).ToArray();
        }

        /// <summary>Two photos named after a scenario or level, registered as the program's photos are.</summary>
        static FResource[] RegisteredPhotos(string name)
        {
            // Each photo gets a 2x2 texture named after its resourceName and registered under
            // resourcePath/resourceName, so the menu's photo boards can load it; the tests then
            // compare the board textures' names with PhotosOf, that is name_1 and name_2.
            FResource[] photos = GameCatalogue.Photos(name, 2);
            foreach (FResource photo in photos)
            {
                Texture2D t = new Texture2D(2, 2);
                t.name = photo.resourceName;
                Resources.Register(photo.resourcePath + "/" + photo.resourceName, t);
            }
            return photos;
        }

        static FGameModeLevelInfo Level(string name, FGameItemMultiplayerType multiplayer)
        {
            return Data.New<FGameModeLevelInfo>(l =>
            {
                l.name = name;
                // Levels built here accept only planes, share the mode's multiplayer type and
                // carry the two registered screenshots, which the boards show once the level is
                // chosen.
                l.vehicleType = new[] { FVehicleType.Plane };
                l.multiplayerType = multiplayer;
                l.levelScreenshots = RegisteredPhotos(name);
            });
        }

        static FGameModeInfo Mode(string name, FGameItemMultiplayerType multiplayer, params string[] levels)
        {
            // The main resource is the free-flight prefab, and the poster resource name is the
            // mode name plus GameCatalogue.Poster; each level name passed in becomes a Level of
            // the same multiplayer type.
            return Data.New<FGameModeInfo>(m =>
            {
                m.name = name;
                m.type = FGameItemType.GameMode;
                m.multiplayerType = multiplayer;
                m.mainResource.resourceName = GameCatalogue.FreeFlightPrefab;
                m.displayResource.resourceName = name + GameCatalogue.Poster;
                m.levels = levels.Select(l => Level(l, multiplayer)).ToArray();
            });
        }

        static string[] Photos()
        {
            // Reads the photo materials in order and gives null for a material without a texture
            // yet, so a board that is still loading makes SequenceEqual fail and the Until around
            // it keeps waiting.
            return ((FGameGUIControllerMenu_rcp)GameController.menuGUIController).photosMaterial.Select(m => m.mainTexture != null ? m.mainTexture.name : null).ToArray();
        }

        static string[] PhotosOf(string name)
        {
            return new[] { name + "_1", name + "_2" };
        }

        /// <summary>The program quits and starts again (the game's static choices gone with it); the pilot logs in.</summary>
        static void StartAgain()
        {
            // The engine loop is reset before the previous program is dropped and a new one boots;
            // anything the menu shows after this comes from what the first run stored, not from
            // the statics it had in memory.
            EngineLoop.Reset();
            ForgetThePreviousProgram();
            BootAndLogIn();
        }

        /// <summary>Single player, the first scenario and game mode (one level): on to the vehicles.</summary>
        static void ToTheVehicles()
        {
            // Each click is followed by Shown, so the next Next is only clicked once the panel it
            // has to act on is the current one.
            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            Shown("ScenarioPanel");
            Click(MenuButton("GeneralButtons/NextButton"));
            Shown("GameModePanel");
            Click(MenuButton("GeneralButtons/NextButton"));
            Shown("VehiclePanel");
        }

        static FGUIMenuVehicleSelectPanel OpenShowroom()
        {
            ToTheVehicles();
            // The panel is found before the button is clicked; its vehicle preview appears only
            // after the click, so actualVehicle is polled together with the panel's visibility.
            FGUIMenuVehicleSelectPanel showroom = Panel<FGUIMenuVehicleSelectPanel>("VehicleSelectPanel");
            Click(MenuButton("VehiclePanel/ShowroomButton"));
            Until(() => showroom.actualVehicle != null && showroom.dfControl.IsVisible);
            return showroom;
        }

        static Color Paint(FGUIMenuVehicleSelectPanel showroom)
        {
            // The tint the colour tests compare is the shared material colour of the first
            // MeshRenderer under the preview vehicle.
            return showroom.actualVehicle.GetComponentInChildren<MeshRenderer>().sharedMaterial.color;
        }

        /// <summary>
        /// The game mode panel's list, each mode's poster shown as the Next item button goes round it.
        /// </summary>
        static string[] ModesAndPosters()
        {
            FGameGUI_Menu_GameModeSelect_rcp panel = (FGameGUI_Menu_GameModeSelect_rcp)Shown("GameModePanel");
            // The loop assumes the panel opens on its first mode and that Next item steps through
            // itemList in the order foreach reads it; on any other order the Until for the first
            // mode would not hold.
            foreach (FGameItemBase mode in panel.itemList)
            {
                Until(() => panel.posterMaterial.mainTexture != null && panel.actualItem == mode);
                Assert.Equal(mode.displayResource.resourceName, panel.posterMaterial.mainTexture.name);
                Click(MenuButton("GameModePanel/NextItemButton"));
            }
            return Names(panel);
        }

        [Fact]
        public void SingleOrMultiplayerChoiceFiltersTheGameModeListWithItsPostersAndMultiplayerGoesOnToPlay()
        {
            BootAndLogIn();

            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            // The click sound is checked right after the click, while it is still playing.
            Assert.True(Rig.GuiSound(LoaderSceneBuilder.ButtonClick).isPlaying);
            Shown("ScenarioPanel");
            Click(MenuButton("GeneralButtons/NextButton"));
            // multiplayerMode has been set from the first panel's choice by the time the mode list
            // is shown.
            Assert.False(MainController.multiplayerMode);
            // In single player the list holds eleven modes in this order, and each one's poster is
            // checked on the way round.
            Assert.Equal(new[] { GameCatalogue.FreeFlight, GameCatalogue.FlightSchool, GameCatalogue.GateRun, GameCatalogue.Race, GameCatalogue.Rodeo, GameCatalogue.CoinRace,
                GameCatalogue.Airbus, GameCatalogue.RoadRunner, GameCatalogue.Cargo, GameCatalogue.RocketLaunch, GameCatalogue.CarrierOps }, ModesAndPosters());

            // Two Back clicks lead through the scenario panel to the first panel, where
            // multiplayer is chosen instead.
            Click(MenuButton("GeneralButtons/BackButton"));
            Shown("ScenarioPanel");
            Click(MenuButton("GeneralButtons/BackButton"));
            Until(() => Panel<FGUIBasePanel>("FirstPanel").actualStatus);
            Click(MenuButton("FirstPanel/MultiplayerButton"));
            Shown("ScenarioPanel");
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.True(MainController.multiplayerMode);
            // In multiplayer only four modes remain.
            Assert.Equal(new[] { GameCatalogue.FreeFlight, GameCatalogue.Race, GameCatalogue.Formation, GameCatalogue.Duel }, ModesAndPosters());

            // Free flight has one level, so Next goes straight to the vehicles with that level
            // already the current track.
            Click(MenuButton("GeneralButtons/NextButton"));
            Shown("VehiclePanel");
            Assert.Equal(GameCatalogue.Level, FGameData.actualTrack.name);
            Click(MenuButton("GeneralButtons/NextButton"));
            Until(() => Panel<FGUIBasePanel>("PlayPanel").actualStatus);
        }

        [Fact]
        public void TheLastScenarioModeLevelAndVehicleChosenComeBackAtTheNextStart()
        {
            BootAndLogIn();
            // The save keys carry the arcade suffix when arcade physics is on, so the flags are
            // written under the key the current physics mode reads.
            string arcade = MainController.arcadePhysics ? MainController.arcadeModeSuffix : "";
            // With these two flags set, the race mode's second level can be chosen; without them,
            // as in the level-panel test, Next on it brings up the Item Locked window.
            FPlayerPrefs.SetInt(GameCatalogue.RaceSave + arcade, 1, true);
            FPlayerPrefs.SetInt(GameCatalogue.SchoolSave + arcade, 1, true);
            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            Shown("ScenarioPanel");
            Click(MenuButton("GeneralButtons/NextButton"));
            FGameGUI_Menu_ItemSelect_rcp modes = Shown("GameModePanel");
            // Race is in the single-player list, so stepping with Next item reaches it.
            while (modes.actualItem.name != GameCatalogue.Race)
            {
                Click(MenuButton("GameModePanel/NextItemButton"));
            }
            Click(MenuButton("GeneralButtons/NextButton"));
            Shown("TrackPanel");
            // One step from the first level, Sprint, gives Circuit, which the restart later brings
            // back.
            Click(MenuButton("TrackPanel/NextItemButton"));
            Click(MenuButton("GeneralButtons/NextButton"));
            FGameGUI_Menu_ItemSelect_rcp vehicles = Shown("VehiclePanel");
            // The vehicles are stepped backward until Glider is the current one.
            while (vehicles.actualItem.name != GameCatalogue.Glider)
            {
                Click(MenuButton("VehiclePanel/PrevItemButton"));
            }
            Click(MenuButton("GeneralButtons/NextButton"));
            Until(() => Panel<FGUIBasePanel>("PlayPanel").actualStatus);
            Assert.Equal(GameCatalogue.Glider, FGameData.actualVehicle.name);

            // After the restart every panel opens on the item chosen before; the scenario was
            // never changed, so the default one comes back.
            StartAgain();
            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            Assert.Equal(GameCatalogue.Scenario, Shown("ScenarioPanel").actualItem.name);
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal(GameCatalogue.Race, Shown("GameModePanel").actualItem.name);
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal(GameCatalogue.Circuit, Shown("TrackPanel").actualItem.name);
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal(GameCatalogue.Glider, Shown("VehiclePanel").actualItem.name);
        }

        [Fact]
        public void TheCompleteEditionUpsellEndsUnpaidAndStaysOffered()
        {
            BootAndLogIn();
            dfButton upsell = MenuButton("FirstPanel/CompleteEditionButton");
            Assert.True(upsell.gameObject.activeSelf);

            Click(upsell);
            Until(() => Gui.acceptWindow.actualStatus);
            Assert.Equal("Complete Edition", Gui.acceptWindow.titleLabel.Text);
            // Only the presence of the price is checked, not how the text is laid out around it.
            Assert.Contains("4.99", Gui.acceptWindow.mainLabel.Text);
            Click(Gui.acceptWindow.acceptButton);

            // Accepting starts a purchase that ends with this status text; the edition is then
            // neither available nor stored as bought under its purchase id, and the upsell button
            // stays active.
            Until(() => Gui.statusDisplayPanel.contentDisplay.Text == "Purchase not completed");
            Assert.False(FInAppStore.instance.completeEdition.IsAvailable());
            Assert.False(FPlayerPrefs.GetBool(FInAppStore.instance.completeEdition.fPurchaseId, true));
            Assert.True(upsell.gameObject.activeSelf);
        }

        [Fact]
        public void AModeWithOneLevelTakesItAndSkipsTheLevelPanelWhileOneWithMoreOffersThemAndRefusesALockedOne()
        {
            BootAndLogIn();
            ToTheVehicles();
            Assert.Equal(GameCatalogue.FreeFlight, FGameData.actualGameMode.name);
            Assert.Equal(GameCatalogue.Level, FGameData.actualTrack.name);
            // Free flight's level offers the three planes and the helicopter; the race level
            // chosen later offers the planes alone.
            string[] planes = { GameCatalogue.Vehicle, GameCatalogue.Racer, GameCatalogue.Glider };
            Assert.Equal(planes.Append(GameCatalogue.Heli), Names(Shown("VehiclePanel")));

            Click(MenuButton("GeneralButtons/BackButton"));
            FGameGUI_Menu_ItemSelect_rcp modes = Shown("GameModePanel");
            while (modes.actualItem.name != GameCatalogue.Race)
            {
                Click(MenuButton("GameModePanel/NextItemButton"));
            }
            Click(MenuButton("GeneralButtons/NextButton"));
            FGameGUI_Menu_ItemSelect_rcp levels = Shown("TrackPanel");
            Assert.Equal(GameCatalogue.Race, FGameData.actualGameMode.name);
            Assert.Equal(new[] { GameCatalogue.Sprint, GameCatalogue.Circuit, GameCatalogue.Marathon, GameCatalogue.RotorRace }, Names(levels));

            // No save flags are set in this test, so the second level answers Next with the Item
            // Locked window, and accepting it leaves the level panel current.
            Click(MenuButton("TrackPanel/NextItemButton"));
            Click(MenuButton("GeneralButtons/NextButton"));
            Until(() => Gui.acceptWindow.actualStatus);
            Assert.Equal("Item Locked", Gui.acceptWindow.titleLabel.Text);
            Click(Gui.acceptWindow.acceptButton);
            Assert.Same(levels, GameController.menuGUIController.actualPanel);

            // Back on Sprint, the first level, Next is accepted.
            Click(MenuButton("TrackPanel/PrevItemButton"));
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal(planes, Names(Shown("VehiclePanel")));
            Assert.Equal(GameCatalogue.Sprint, FGameData.actualTrack.name);

            // The rocket launch's level takes only the helicopter.
            Click(MenuButton("GeneralButtons/BackButton"));
            // Shown is called on every pass, so each check waits for the panel after the previous
            // click.
            while (Shown("GameModePanel").actualItem.name != GameCatalogue.RocketLaunch)
            {
                Click(MenuButton("GameModePanel/NextItemButton"));
            }
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal(new[] { GameCatalogue.Heli }, Names(Shown("VehiclePanel")));
        }

        [Fact]
        public void TheScenarioSelectPanelShowsEachScenariosPosterAndGoesOnToTheModesOfTheOneShown()
        {
            BootAndLogIn();
            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            Shown("ScenarioPanel");
            FGUIMenuScenarioSelectionPanel select = Panel<FGUIMenuScenarioSelectionPanel>("ScenarioSelectPanel");
            // Opening the select panel hides the scenario panel and the general buttons, so the
            // select panel's own Next and Next item buttons are used.
            Click(MenuButton("ScenarioPanel/ScenarioSelectButton"));
            Until(() => select.dfControl.IsVisible && !Panel<FGUIBasePanel>("ScenarioPanel").actualStatus);
            Assert.False(Panel<dfControl>("GeneralButtons").IsVisible);
            Assert.Equal(GameCatalogue.Scenario + GameCatalogue.Poster, select.scenarioDisplay.texture.name);

            // One step from the default scenario shows the planet; its poster name is built the
            // same way, as the name plus Poster.
            Click(MenuButton("ScenarioSelectPanel/NextItemButton"));
            Assert.Equal(GameCatalogue.Planet, select.itemNameDisp.Text);
            Assert.Equal(GameCatalogue.Planet + GameCatalogue.Poster, select.scenarioDisplay.texture.name);
            // The select panel's Next makes the planet the scenario, lists free flight alone,
            // shows the general buttons again and switches the boards to the planet's photos.
            Click(MenuButton("ScenarioSelectPanel/NextButton"));
            Assert.Equal(new[] { GameCatalogue.FreeFlight }, Names(Shown("GameModePanel")));
            Assert.Equal(GameCatalogue.Planet, FGameData.actualScenario.name);
            Assert.True(Panel<dfControl>("GeneralButtons").IsVisible);
            Until(() => Photos().SequenceEqual(PhotosOf(GameCatalogue.Planet)));

            // The scenario chosen here survives a restart.
            StartAgain();
            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            Assert.Equal(GameCatalogue.Planet, Shown("ScenarioPanel").actualItem.name);
        }

        [Fact]
        public void TheChosenScenarioGivesItsModesAndTheBoardsShowItsThenTheLevelsPhotos()
        {
            // Coast is put second, after the first default scenario, so a single Next item click
            // from the default reaches it, and the other scenarios keep their order after it.
            BootAndLogIn(data =>
            {
                FScenarioInfo coast = Data.New<FScenarioInfo>(s =>
                {
                    s.name = "Coast";
                    s.type = FGameItemType.Scenario;
                    // It reuses the default scenario's scene and game-mode root, so it differs
                    // only in its name, photos and single mode.
                    s.scenarioScene = GameCatalogue.Scenario;
                    s.gameModeRootPath = GameCatalogue.GameModesRoot;
                    s.defaulScenarioPhotos = RegisteredPhotos(s.name);
                    s.gameModes = new[] { Mode("Beach Run", FGameItemMultiplayerType.Both, "Evening") };
                });
                data.scenarios = new[] { data.scenarios[0], coast }.Concat(data.scenarios.Skip(1)).ToArray();
            });
            // Before any choice is made, the boards show the default scenario's photos.
            Until(() => Photos().SequenceEqual(PhotosOf(GameCatalogue.Scenario)));

            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            Shown("ScenarioPanel");
            Click(MenuButton("ScenarioPanel/NextItemButton"));
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal("Coast", FGameData.actualScenario.name);
            Assert.Equal(new[] { "Beach Run" }, Names(Shown("GameModePanel")));
            Until(() => Photos().SequenceEqual(PhotosOf("Coast")));

            // Beach Run has one level, Evening, so Next goes to the vehicles and the boards change
            // to that level's screenshots.
            Click(MenuButton("GeneralButtons/NextButton"));
            Shown("VehiclePanel");
            Until(() => Photos().SequenceEqual(PhotosOf("Evening")));
        }

        [Fact]
        public void TheShowroomPreviewsTheVehicleOfTheChosenClassAndStoresIt()
        {
            BootAndLogIn();
            FGUIMenuVehicleSelectPanel showroom = OpenShowroom();
            // The preview object shows its stand and keeps its propeller blur object off.
            FDisplayModeObject preview = showroom.actualVehicle.GetComponent<FDisplayModeObject>();
            Assert.Equal(GameCatalogue.Vehicle, showroom.itemNameDisp.Text);
            Assert.True(preview.transform.Find("Stand").gameObject.activeSelf);
            Assert.False(preview.transform.Find("PropellerBlur").gameObject.activeSelf);

            // The class is chosen by the index of the enum's name in the drop-down items; Stunt
            // has no vehicle to show, and Trainer brings the default vehicle back.
            showroom.vehicleClassList.SelectedIndex = Array.IndexOf(showroom.vehicleClassList.Items, FVehicleClass.Stunt.ToString());
            Assert.Equal("No vehicles", showroom.itemNameDisp.Text);
            showroom.vehicleClassList.SelectedIndex = Array.IndexOf(showroom.vehicleClassList.Items, FVehicleClass.Trainer.ToString());
            Until(() => showroom.actualVehicle != null && showroom.itemNameDisp.Text == GameCatalogue.Vehicle);

            // While the showroom is shown, the vehicle panel is inactive and the general buttons
            // are hidden; the showroom's Back restores both.
            Assert.False(Panel<FGUIBasePanel>("VehiclePanel").actualStatus);
            Assert.False(Panel<dfControl>("GeneralButtons").IsVisible);
            Click(MenuButton("VehicleSelectPanel/BackButton"));
            Shown("VehiclePanel");
            Assert.True(Panel<dfControl>("GeneralButtons").IsVisible);
            // The showroom starts from the vehicle the vehicle panel shows.
            Click(MenuButton("VehiclePanel/PrevItemButton"));
            Click(MenuButton("VehiclePanel/ShowroomButton"));
            // The RotorBlur child marks the helicopter's preview, so the wait does not pass on the
            // plane shown before.
            Until(() => showroom.actualVehicle != null && showroom.actualVehicle.transform.Find("RotorBlur") != null && showroom.dfControl.IsVisible);
            Assert.Equal(GameCatalogue.Heli, showroom.itemNameDisp.Text);

            // Opening the showroom chooses nothing; only its Next sets actualVehicle and goes on
            // to the play panel.
            Assert.Null(FGameData.actualVehicle);
            Click(MenuButton("VehicleSelectPanel/NextButton"));
            Assert.Equal(GameCatalogue.Heli, FGameData.actualVehicle.name);
            Until(() => Panel<FGUIBasePanel>("PlayPanel").actualStatus);
        }

        [Fact]
        public void AColourPickedInTheShowroomTintsThePreviewAndIsSavedForTheVehicle()
        {
            BootAndLogIn();
            FGUIMenuVehicleSelectPanel showroom = OpenShowroom();
            // The preview starts out painted yellow.
            Assert.Equal(Color.yellow, Paint(showroom));

            // The first colour button is red; it sets the local player's colour and the preview's
            // paint at once.
            Click(MenuButton("VehicleSelectPanel/ColorSelector/ColorButton1"));
            Assert.Equal(Color.red, MainController.localPlayer.chosenColor);
            Assert.Equal(Color.red, Paint(showroom));
            FGUILiverySelectPanel livery = (FGUILiverySelectPanel)showroom.colorSelector.liveryPanel;
            Assert.True(livery.actualStatus && livery.nextLiveryButton.IsVisible && livery.prevLiveryButton.IsVisible);
            // No livery name is shown until one is selected; selecting index 1 shows the second
            // entry of GameCatalogue.Liveries.
            Assert.Equal("", livery.liveryNameLabel.Text);
            livery.SelectLivery(1);
            Assert.Equal(GameCatalogue.Liveries[1], livery.liveryNameLabel.Text);

            Click(MenuButton("VehicleSelectPanel/ColorSelector/CustomColorButton"));
            FGUIColorSelectorPanel colours = showroom.colorSelector;
            Assert.True(colours.customColorSlidersPanel.actualStatus);
            // The sliders run from 0 to 100 and each channel is the value over 100: 20, 40 and 60
            // give 0.2, 0.4 and 0.6, with alpha 1.
            colours.redSlider.Value = 20f;
            colours.greenSlider.Value = 40f;
            colours.blueSlider.Value = 60f;
            Color custom = new Color(0.2f, 0.4f, 0.6f, 1f);
            Assert.Equal(custom, Paint(showroom));
            // Set up again, the handler keeps tinting the paint the body shows.
            showroom.actualVehicle.GetComponentInChildren<FCustomColorHandler>().SetupMaterialAndRenderers();
            // Red at 80 gives 0.8, and green and blue stay as they were.
            colours.redSlider.Value = 80f;
            custom = new Color(0.8f, 0.4f, 0.6f, 1f);
            Assert.Equal(custom, Paint(showroom));
            // Nothing is stored until the showroom's Next: the _cl_st flag is false before it and
            // true after, with the custom colour under the _cl_ key.
            Assert.False(FPlayerPrefs.GetBool(GameCatalogue.Vehicle + "_cl_st", true));

            Click(MenuButton("VehicleSelectPanel/NextButton"));
            Assert.True(FPlayerPrefs.GetBool(GameCatalogue.Vehicle + "_cl_st", true));
            Assert.Equal(custom, FPlayerPrefs.GetColor(GameCatalogue.Vehicle + "_cl_", true));
        }

        [Fact]
        public void TheNewsButtonShowsEachNewsInTurnAndCachesItsImageAndFaqOpensTheGamesFaqPage()
        {
            BootAndLogIn();

            // Each click shows the next news item, and the third click brings Welcome back.
            foreach (string title in new[] { "Welcome", "Leaderboards", "Welcome" })
            {
                Click(MenuButton("GeneralButtons/NewsButton"));
                Until(() => Gui.acceptWindow.actualStatus);
                Assert.Equal(title, Gui.acceptWindow.titleLabel.Text);
                Click(Gui.acceptWindow.acceptButton);
            }
            FNews welcome = FGameDB.sharedDB.newsList.Single(n => n.title == "Welcome");
            // The image file appears some time after the news is shown, so it is polled for; it
            // lies under persistentDataPath, and its path is written into the platform's local
            // news info file.
            Until(() => File.Exists(welcome.localImagePath));
            Assert.StartsWith(Application.persistentDataPath, welcome.localImagePath);
            Assert.Contains(welcome.localImagePath, File.ReadAllText(FGameDB.LocalNewsInfoPath(FGameDB.sharedDB.mGamePlatform)));

            Click(MenuButton("GeneralButtons/FAQButton"));
            // The FAQ button opens the test server's base URL plus /gamedata/faq.html.
            Assert.Equal(server.BaseUrl + "/gamedata/faq.html", Application.lastOpenedURL);
        }
    }
}
