/*
 * Boots the program to the menu with the first-start pilot logged in, and can change the kept
 * managers through a callback before they wake. It then drives the menu by clicks and waits and
 * asserts on the store, ads, locks and video settings. The Chartboost failure event is static, so
 * it is hooked per instance and unhooked in Dispose, and the store's shared test state is reset
 * there too. Helpers add extra planes, walk the menu to a named vehicle, and fill a panel's unset
 * public controls with new children so the panel can run without its prefab.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Start;
using UnityEngine;
using Xunit;
using static Start.GameHost;

namespace Game.Tests
{
    /// <summary>
    /// Ads, the in-app store and content gating, and the video settings with the device
    /// profile, in the program's kept managers: the ads manager with its platforms, the store
    /// with the complete edition and the racer's bundle, and the game data with the racer (sold as a
    /// bundle); the glider opened by the flight school is in GameModeTests.
    /// </summary>
    public class AdsStoreTests : ProgramTest
    {
        const string Racer = GameCatalogue.Racer;
        const string RacerPurchaseId = GameCatalogue.RacerPurchaseId;

        /// <summary>
        /// This grows only when didFailToLoadInterstitial fires, which is how the tests below see
        /// an ad request that got no ad.
        /// </summary>
        int chartboostRequests;

        public AdsStoreTests()
        {
            // The event is static and outlives this instance; without the removal in Dispose,
            // handlers from finished tests would keep counting.
            ChartboostSDK.Chartboost.didFailToLoadInterstitial += OnChartboostFailed;
        }

        public override void Dispose()
        {
            ChartboostSDK.Chartboost.didFailToLoadInterstitial -= OnChartboostFailed;
            // StoreStandIn is static and shared by all tests, and some tests set
            // answerPaidForTests, so it is reset after every test.
            StoreStandIn.ResetForTests();
            base.Dispose();
        }

        void OnChartboostFailed(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error)
        {
            chartboostRequests++;
        }

        static FVehicleInfo Vehicle(string name)
        {
            // Gives the first vehicle with that name, or null if there is none.
            return Array.Find(MainController.gameData.vehicles, v => v.name == name);
        }

        /// <summary>
        /// The program runs to the menu and the first-start pilot logs in; configure sees the kept
        /// managers before they wake.
        /// </summary>
        static void StartInMenu(Action<Transform> configure = null)
        {
            BootAndLogIn(data =>
            {
                if (configure != null)
                {
                    // The parent of the game data's object holds the kept managers, so callbacks
                    // search it with GetComponentInChildren.
                    configure(data.transform.parent);
                }
            });
            // Half a second lets the menu settle after login before a test clicks anything.
            EngineLoop.RunFor(0.5f);
        }

        /// <summary>One more plane in the game data, made like the program's trainer.</summary>
        static void AddPlane(FGameData data, string name, Action<FVehicleInfo> set)
        {
            // Starts from the catalogue's first vehicle and renames it; set then changes its
            // in-app item as the test needs.
            FVehicleInfo plane = GameCatalogue.Vehicles()[0];
            plane.name = name;
            set(plane);
            // Arrays can't grow, so the vehicles are copied to a list, the plane is appended, and
            // the array is replaced.
            List<FVehicleInfo> vehicles = new List<FVehicleInfo>(data.vehicles);
            vehicles.Add(plane);
            data.vehicles = vehicles.ToArray();
        }

        static dfButton MenuButton(string path)
        {
            return GameObject.Find("MenuGUI/UI Root/" + path).GetComponent<dfButton>();
        }

        static T MenuPanel<T>(string name) where T : FGUIBasePanel
        {
            return GameObject.Find("MenuGUI/UI Root/" + name).GetComponent<T>();
        }

        /// <summary>Single player, the default scenario and mode, on to the vehicles, showing the named one.</summary>
        static FGameGUI_Menu_ItemSelect_rcp ToVehicle(string name)
        {
            Click(MenuButton("FirstPanel/SinglePlayerButton"));
            // Panels open over several frames, so each click waits for the next panel's
            // actualStatus before clicking again.
            Until(() => MenuPanel<FGUIBasePanel>("ScenarioPanel").actualStatus);
            Click(MenuButton("GeneralButtons/NextButton"));
            Until(() => MenuPanel<FGUIBasePanel>("GameModePanel").actualStatus);
            Click(MenuButton("GeneralButtons/NextButton"));
            FGameGUI_Menu_ItemSelect_rcp vehicles = MenuPanel<FGameGUI_Menu_ItemSelect_rcp>("VehiclePanel");
            Until(() => vehicles.actualStatus);
            // The loop is bounded by the item count, so a name that isn't listed stops it after
            // one full cycle, and the Assert below then fails instead of the loop never ending.
            for (int i = 0; i < vehicles.itemList.Count && vehicles.actualItem.name != name; i++)
            {
                Click(MenuButton("VehiclePanel/NextItemButton"));
            }
            Assert.Equal(name, vehicles.itemNameDisp.Text);
            return vehicles;
        }

        /// <summary>Every unset control and anchor a panel's prefab binds: a child of the field's kind.</summary>
        static void Controls(Component panel, params string[] skip)
        {
            foreach (FieldInfo f in panel.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields that are already set, and those named in skip, are left alone.
                if ((f.GetValue(panel) as UnityEngine.Object) != null || Array.IndexOf(skip, f.Name) >= 0)
                {
                    continue;
                }
                if (typeof(dfControl).IsAssignableFrom(f.FieldType))
                {
                    // Each missing control becomes a child named after its field; a field typed
                    // exactly dfControl gets a dfPanel, while any other control type gets its own
                    // type.
                    f.SetValue(panel, Obj(f.Name, panel.transform).AddComponent(f.FieldType == typeof(dfControl) ? typeof(dfPanel) : f.FieldType));
                }
                else if (f.FieldType == typeof(Transform))
                {
                    f.SetValue(panel, Obj(f.Name, panel.transform).transform);
                }
            }
        }

        [Fact]
        public void TheNeutralSceneAsksForAnAdGetsNoneAndGoesOnToTheGame()
        {
            StartInMenu();

            // The ad time is read before loading, to show below that an ad that was never shown
            // leaves it unchanged.
            float nextAdTime = FPlayerPrefs.GetFloat("NextAdTime");
            MainController.LoadGame();
            Until(() => Application.loadedLevelName == NeutralScene);
            Until(() => chartboostRequests > 0);
            // While the neutral scene waits for the ad, the status panel shows the store hint.
            Assert.Equal("With the first InApp purchase, all ads will be removed", Gui.statusDisplayPanel.contentDisplay.Text);

            Until(() => Application.loadedLevelName == GameCatalogue.Scenario);
            Assert.False(FAdsManager.instance.loaded);
            Assert.Equal(nextAdTime, FPlayerPrefs.GetFloat("NextAdTime"));
        }

        [Fact]
        public void BuyingALockedVehicleEndsUnpaidAndItStaysLockedUntilTheStoreAnswersPaid()
        {
            StartInMenu();
            FVehicleInfo racer = Vehicle(Racer);
            // The racer starts locked, so pressing Next on it opens the purchase window instead of
            // going on.
            Assert.False(racer.IsAvailable());
            FGameGUI_Menu_ItemSelect_rcp vehicles = ToVehicle(Racer);
            int failed = 0, bought = 0;
            FInAppStore.instance.itemPurchaseFailed += () => failed++;
            FInAppStore.instance.itemPurchased += () => bought++;

            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Equal(Racer, Gui.acceptWindow.titleLabel.Text);
            // The window shows the description and the price as two lines.
            Assert.Equal("The aerobatic racer.\n2.99 $", Gui.acceptWindow.mainLabel.Text);
            // The store answers unpaid by default, so accepting fails exactly once and raises no
            // purchase.
            Click(Gui.acceptWindow.acceptButton);

            Assert.Equal(1, failed);
            Assert.Equal(0, bought);
            Assert.Equal("Purchase not completed", Gui.statusDisplayPanel.contentDisplay.Text);
            Assert.False(racer.IsAvailable());
            Assert.False(FPlayerPrefs.GetBool(RacerPurchaseId));
            Assert.NotSame(racer, FGameData.actualVehicle);
            // After the failure the vehicle panel stays open and the racer is not selected.
            Assert.True(vehicles.actualStatus);

            // With the store now answering paid, the same Next and Accept complete the purchase.
            StoreStandIn.answerPaidForTests = true;
            Click(MenuButton("GeneralButtons/NextButton"));
            Click(Gui.acceptWindow.acceptButton);

            Assert.Equal(1, bought);
            Assert.True(FPlayerPrefs.GetBool(RacerPurchaseId));
            Assert.True(racer.IsAvailable());
            // Once the racer is owned, Next selects it instead of asking to buy it.
            Click(MenuButton("GeneralButtons/NextButton"));
            Assert.Same(racer, FGameData.actualVehicle);
        }

        [Fact]
        public void InactiveStoreEntriesCountAsOwnedAndABundleMissingFromTheStoreStaysLocked()
        {
            StartInMenu(managers =>
            {
                // The complete edition is made inactive before the managers wake.
                managers.GetComponentInChildren<FInAppStore>().completeEdition.active = false;
                FGameData data = managers.GetComponentInChildren<FGameData>();
                // Cub's store item stays inactive, so it counts as owned although nothing was
                // bought.
                AddPlane(data, "Cub", v => v.inApp.item.fPurchaseId = "rcp3_cub");
                // Ghost is an active bundle whose id isn't in the store, so it stays locked.
                AddPlane(data, "Ghost", v =>
                {
                    v.inApp.isBundle = true;
                    v.inApp.item.active = true;
                    v.inApp.item.fPurchaseId = "rcp3_ghost";
                });
            });

            Assert.True(Vehicle("Cub").IsAvailable());
            Assert.False(Vehicle("Ghost").IsAvailable());
            Assert.False(Vehicle(Racer).IsAvailable());
            // With the inactive entries counted as owned, the store reports a purchase although
            // none was made.
            Assert.True(FInAppStore.instance.HasPurchasedOneItem());
        }

        [Fact]
        public void AfterAnyPurchaseTheAdsManagerAsksForNoMoreAds()
        {
            StartInMenu(managers => managers.GetComponentInChildren<FAdsManager>().disableAfterFirstInApp = true);
            FAdsManager ads = FAdsManager.instance;
            int answers = 0;

            // The first load is allowed and its callback answers once, after one Chartboost
            // request that got no ad.
            Assert.True(ads.LoadAds(() => answers++));
            Until(() => answers == 1);
            Assert.Equal(1, chartboostRequests);
            Assert.False(ads.goodFellow);

            // The purchase is recorded straight in the prefs rather than through the store, yet
            // LoadAds now refuses and makes no new request even after 3 seconds.
            FPlayerPrefs.SetBool(RacerPurchaseId, true);
            Assert.False(ads.LoadAds(() => answers++));
            EngineLoop.RunFor(3f);
            Assert.True(ads.goodFellow);
            Assert.Equal(1, chartboostRequests);
            Assert.False(ads.ShowInterstitialAd());
        }

        [Fact]
        public void ADeclinedPurchaseChargesNothingAndARestoreFindsNothingUnpaid()
        {
            StartInMenu();
            FVehicleInfo racer = Vehicle(Racer);
            ToVehicle(Racer);
            int answers = 0;
            FInAppStore.instance.itemPurchaseFailed += () => answers++;
            FInAppStore.instance.itemPurchased += () => answers++;
            // The store would answer paid, but Cancel means no purchase is started at all.
            StoreStandIn.answerPaidForTests = true;

            Click(MenuButton("GeneralButtons/NextButton"));
            Click(Gui.acceptWindow.cancelButton);
            // The store is switched to unpaid before the restore, so the restore finds nothing
            // paid to restore.
            StoreStandIn.answerPaidForTests = false;
            FInAppStore.instance.RestoreTransactions();
            EngineLoop.RunFor(1f);

            // Neither the failure nor the purchase event fired for the cancel or the restore.
            Assert.Equal(0, answers);
            Assert.False(racer.IsAvailable());
            Assert.NotSame(racer, FGameData.actualVehicle);
        }

        [Fact]
        public void ProgressLocksOpenAtTheirRequiredValueAndArcadeProgressIsKeptApart()
        {
            StartInMenu();
            // userRelative is set on both locks; progress needs the int 2 and flag needs the
            // boolean true.
            FGameLock progress = new FGameLock { lockActive = true, type = FGameLockType.Int, lockSaveString = "L_int", requiredInt = 2, userRelative = true };
            FGameLock flag = new FGameLock { lockActive = true, type = FGameLockType.Boolean, lockSaveString = "L_bool", userRelative = true };
            // arcadePhysics is static, so it is saved here and restored in finally even when an
            // assert fails.
            bool arcade = MainController.arcadePhysics;
            MainController.arcadePhysics = false;
            try
            {
                // An inactive lock is open whatever is stored under its key.
                Assert.True(new FGameLock { lockActive = false, lockSaveString = "L_none" }.IsAvailable());
                FPlayerPrefs.SetInt("L_int", 1);
                // A stored 1 is below the required 2, so the lock stays shut; 2 opens it.
                Assert.False(progress.IsAvailable());
                FPlayerPrefs.SetInt("L_int", 2);
                Assert.True(progress.IsAvailable());
                Assert.False(flag.IsAvailable());
                FPlayerPrefs.SetBool("L_bool", true);
                Assert.True(flag.IsAvailable());

                MainController.arcadePhysics = true;
                // In arcade mode the lock reads the key plus arcadeModeSuffix instead; that key is
                // unset, so the lock is shut though the plain key holds 2. Storing 3 there opens
                // it, so a value above the requirement opens it too.
                Assert.False(progress.IsAvailable());
                FPlayerPrefs.SetInt("L_int" + MainController.arcadeModeSuffix, 3);
                Assert.True(progress.IsAvailable());
                // With separate arcade handling off, the plain key is read even in arcade mode,
                // and its 0 keeps the lock shut.
                progress.handleArcadeModeSeparetely = false;
                FPlayerPrefs.SetInt("L_int", 0);
                Assert.False(progress.IsAvailable());
            }
            finally
            {
                MainController.arcadePhysics = arcade;
            }
        }

        [Fact]
        public void VideoSettingsApplyAQualityLevelAndAResolutionAndTheDeviceProfileSetsTheViewDistances()
        {
            StartInMenu(managers =>
            {
                // The profile is changed before the managers wake, so the values below come from
                // it.
                FDeviceInfo profile = managers.GetComponentInChildren<FDeviceSetup_pc>().actualDevice;
                profile.mainCameraViewDistance = 2000f;
                profile.layerViewDistances = new[] { Data.New<FLayerCullingInfo>(l => { l.layerName = "Water"; l.maxViewDistance = 400f; }) };
            });
            // Quality and resolution are global settings, so finally puts both back for later
            // tests.
            int quality = QualitySettings.GetQualityLevel();
            try
            {
                FGUIVideoSettings video = EngineLoop.Build(() =>
                {
                    FGUIVideoSettings v = Panel<FGUIVideoSettings>("VideoSettings", Gui.fGUIGeneralSettingsPanel.transform);
                    // The fields named control and dfPanel are not filled with new children.
                    Controls(v, "control", "dfPanel");
                    v.scenarioDetailLevels = new[] { "Low", "Medium", "High" };
                    return v;
                });
                // One frame passes so the new panel starts before it is shown.
                EngineLoop.Step();
                video.ShowPanel();
                // A level other than the current one is picked (1 if the current is 0, else 0), so
                // the assert shows a real change.
                int wanted = quality == 0 ? 1 : 0;
                video.qualityDropdown.SelectedIndex = wanted;
                // Choosing a quality in the dropdown applies it at once, without the Apply button.
                Assert.Equal(wanted, QualitySettings.GetQualityLevel());
                // Gives -1 if 1600×900 isn't among the screen resolutions.
                video.resolutionDropdown.SelectedIndex = Array.FindIndex(Screen.resolutions, r => r.width == 1600 && r.height == 900);
                // The resolution is set on the screen only when Apply is pressed.
                video.ApplyButtonHandler();
                Assert.Equal(1600, Screen.width);
                Assert.Equal(900, Screen.height);

                // The game scene's own platform settings then decide its camera's (WorldSceneTests).
                Assert.Equal(2000f, MainController.mainCameraViewDistance);
                // The device profile's values are copied into MainController when the managers
                // start.
                Assert.Equal(400f, Array.Find(MainController.layerCullInfos, l => l.layerName == "Water").maxViewDistance);
            }
            finally
            {
                Screen.SetResolution(1280, 720, false);
                QualitySettings.SetQualityLevel(quality);
            }
        }
    }
}
