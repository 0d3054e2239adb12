/*
 * Tests that start a game scene as the program does and check the world it sets up: daytime with
 * the sky, wind, device quality profiles, sound layers with pausing, time-of-day music and HUD
 * messages. WorldTest resets shared static state in its constructor and again in Dispose, so each
 * test starts from the same global settings. A test usually calls StartFlight, then advances
 * EngineLoop by frames or seconds and asserts on what it finds. PersistentManagers may be called
 * first to change a manager before its first frame, because StartFlight makes the managers only
 * when FGameData.instance is still null.
 */
using System;
using System.Collections.Generic;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A game scene as GameSceneBuilder builds it, started as the program starts it once the menu
    /// has chosen: the scenario's scene loaded, then Play on the game mode's start panel.
    /// </summary>
    public abstract class WorldTest : EngineTest
    {
        /// <summary>
        /// These are static fields, so they keep their values between tests; clearing the chosen
        /// scenario, mode, track and vehicle here stops one test's choice from leaking into the
        /// next. The 24 * 60 = 1440 minute day length is the default that a level's own daytime can
        /// replace.
        /// </summary>
        protected WorldTest()
        {
            FDaytime.Reset();
            FDaytime.SetLengthOfDayInMinutes(24 * 60);
            MainController.scenarioSettings = null;
            FGameData.actualScenario = null;
            FGameData.actualGameMode = null;
            FGameData.actualTrack = null;
            FGameData.actualVehicle = null;
        }

        /// <summary>
        /// Undoes the static switches the tests flip: sunny mode from the daytime test, arcade
        /// physics and the wind from the wind test, and the quality level, which two tests change,
        /// goes back to the last (highest index) entry.
        /// </summary>
        public override void Dispose()
        {
            MainController.scenarioSettings = null;
            MainController.alwaysSunnyMode = false;
            MainController.arcadePhysics = false;
            WeatherController.actualWind = Vector3.zero;
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
            base.Dispose();
        }

        /// <summary>
        /// Loads the scenario's game scene (with the level's scenario settings and data changes when
        /// given) and presses Play on the game mode's start panel.
        /// </summary>
        protected static VehicleController StartFlight(FScenarioSettings level = null, string scene = GameCatalogue.Scenario, Action data = null)
        {
            // Managers are made only once, so managers a test built earlier with its own changes
            // are kept.
            if (FGameData.instance == null)
            {
                PersistentManagers();
            }
            if (level != null)
            {
                // The level goes into the first level of the first game mode of the first
                // scenario. This relies on FGameData.instance existing, which the step above
                // ensures.
                FGameData.instance.scenarios[0].gameModes[0].levels[0].scenarioSettings = level;
            }
            GameHost.RegisterScenes();
            // The hook runs after the scenes are registered but before the load, so changes it
            // makes to prefabs or resources are in place when the scene reads them.
            if (data != null)
            {
                data();
            }
            EngineLoop.LoadSceneNow(scene);
            // Waits up to 6000 frames for the pause menu to be active in its game-mode start mode,
            // which is the panel with Play.
            Assert.True(EngineLoop.RunUntil(() => GameController.sceneGUIController != null && GameController.sceneGUIController.pauseMenu.gameModeStartMode
                && GameController.sceneGUIController.pauseMenu.actualStatus, 6000), "the start panel did not show");
            Assert.True(GameController.sceneGUIController.pauseMenu.playButton.DoClick());
            // After Play, up to 3000 frames for the game mode to report it has started; the local
            // player's vehicle is then returned.
            Assert.True(EngineLoop.RunUntil(() => GameController.gameMode.gameStarted, 3000), "the game mode did not start");
            return GameController.localPlayer.actualVehicle;
        }

        /// <summary>
        /// The game's persistent managers, made as a scene opened on its own makes them, and one frame
        /// for them to start.
        /// </summary>
        protected static void PersistentManagers(Action beforeAwake = null)
        {
            // beforeAwake runs inside the build callback, after the managers exist and before the
            // single Step, so tests can swap a component's settings before it runs.
            EngineLoop.Build(() =>
            {
                LoaderSceneBuilder.PersistentManagers();
                if (beforeAwake != null)
                {
                    beforeAwake();
                }
            });
            EngineLoop.Step();
        }

        /// <summary>
        /// Full throttle and a slight climb until the condition holds (within the time given).
        /// </summary>
        protected static void FlyUntil(Func<bool> condition, float seconds)
        {
            // Throttle is held at zero for half a second and then set to full. The frame limit is
            // seconds divided by the frame duration, rounded up; for example, 10 s at 0.02 s per
            // frame gives 500 frames.
            FInputController input = MainController.inputController;
            input.SetInput(InputId.Throttle, 0f);
            EngineLoop.RunFor(0.5f);
            input.SetInput(InputId.Throttle, 1f);
            Assert.True(EngineLoop.RunUntil(condition, Mathf.CeilToInt(seconds / EngineLoop.frameDuration)), "the flight did not get there");
        }
    }

    /// <summary>
    /// The world in the game scene the program builds: the level's daytime with the
    /// sun and sky, the wind with the sock and the fan, the sound layers, one-shots, ambience and
    /// music, and the device's and the scene's platform settings.
    /// </summary>
    public class WorldSceneTests : WorldTest
    {
        /// <summary>
        /// The weather settings are created up front so the callback can set wind fields without
        /// hitting null.
        /// </summary>
        static FScenarioSettings LevelSettings(Action<FScenarioSettings> set)
        {
            FScenarioSettings settings = new FScenarioSettings();
            settings.weatherSettings = new WeatherController.WindSettings();
            set(settings);
            return settings;
        }

        [Fact]
        public void LevelDaytimeIsSetAndTheSunAndSkyFollowIt()
        {
            FScenarioSettings level = LevelSettings(s =>
            {
                s.advancedDayTime = new FDaytimeInfo();
                s.advancedDayTime.hours = 18;
                s.advancedDayTime.minutes = 30;
                // A 1.44 minute day is 86.4 s for 24 game hours, so one game hour passes every 3.6
                // s. The start of 18:30 is hour 18.5; the 0.25 hour slack covers the 0.9 s of
                // start-up time.
                s.advancedDayTime.lengthOfDayInMinutes = 1.44f;
            });
            StartFlight(level);
            TOD_Sky sky = UnityEngine.Object.FindObjectOfType<TOD_Sky>();
            float start = sky.Cycle.Hour;
            Assert.InRange(start, 18.5f, 18.75f);

            // 3.6 s should move the sky by one game hour, give or take 0.01.
            EngineLoop.RunFor(3.6f);
            Assert.InRange(sky.Cycle.Hour - start, 0.99f, 1.01f);
            // FDaytime's clock may trail the sky by up to 0.1 hour but may not run ahead of it.
            Assert.InRange((float)FDaytime.TimeOfDaySpan.TotalHours, sky.Cycle.Hour - 0.1f, sky.Cycle.Hour);
            Transform camera = GameController.actualCameraTransform;
            // The sky is expected to follow the camera in x and z to one decimal place, leaving
            // only its height free.
            Assert.Equal(camera.position.x, sky.transform.position.x, 1);
            Assert.Equal(camera.position.z, sky.transform.position.z, 1);
            Assert.InRange(QualitySettings.shadowDistance, 50f, 500f);
        }

        [Fact]
        public void LevelWindPushesThePlaneDownwindTurnsTheSockAndAddsToTheFansBlow()
        {
            FScenarioSettings level = LevelSettings(s =>
            {
                s.weatherSettings.useDefault = false;
                s.weatherSettings.speedUnit = SpeedUnits.ms;
                s.weatherSettings.windSpeed = 8f;
                s.weatherSettings.maxWindSpeed = 20f;
                // Wind of 8 m/s from direction 90 is expected to push the plane toward negative x:
                // its x velocity should fall between -100 and -60, and it should move more than 50
                // units in 1.5 s.
                s.weatherSettings.windDirection = 90f;
            });
            // The managers are made here so that arcade physics can be switched on before
            // StartFlight, which then keeps these managers.
            PersistentManagers();
            MainController.SetArcadePhysics(true);
            VehicleController plane = StartFlight(level);
            float startX = plane.this_transform.position.x;

            EngineLoop.RunFor(1.5f);
            Assert.InRange(WeatherController.GetWindSpeed(SpeedUnits.ms), 7.9f, 8.01f);
            Assert.InRange(plane.this_rigidbody.velocity.x, -100f, -60f);
            Assert.True(plane.this_transform.position.x < startX - 50f, "the plane drifted to x " + plane.this_transform.position.x);
            FWindSock sock = UnityEngine.Object.FindObjectOfType<FWindSock>();
            Assert.InRange(Vector3.Angle(sock.windDirectionTransform.forward, WeatherController.actualWind), 0f, 1f);
            // Two points 120 apart in z at the same x and height; the test expects their
            // difference to be the fan's blow, between 4 and 8 once divided by the scale factor.
            Vector3 fan = WeatherController.GetWind(new Vector3(2000f, 10f, 60f)) - WeatherController.GetWind(new Vector3(2000f, 10f, -60f));
            Assert.InRange(fan.z / FUnitConverter.scale_factor, 4f, 8f);
        }

        [Fact]
        public void DeviceProfileSetsTheQualityAndTheScenesDesktopProfileTheViewDistancesAndHudPlaces()
        {
            // Only the quality level 1 and the fog are expected to come from this profile. The
            // camera is expected to end with the scene's desktop values: a 3000 far plane, 2500
            // for layer 0 and 1500 for layer 4, rather than the profile's 1200 and 800.
            FDeviceInfo profile = new FDeviceInfo();
            profile.name = "LowEnd";
            profile.unityQualityId = 1;
            profile.mainCameraViewDistance = 1200f;
            profile.useFog = true;
            profile.layerViewDistances = new FLayerCullingInfo[] { new FLayerCullingInfo { layerName = "Default", maxViewDistance = 800f } };
            PersistentManagers(() => UnityEngine.Object.FindObjectOfType<FDeviceSetup_pc>().actualDevice = profile);
            StartFlight();

            Camera camera = GameController.cameraController.actualCamera.mainCamera[0];
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.True(RenderSettings.fog);
            Assert.Equal(3000f, camera.farClipPlane);
            Assert.Equal(2500f, camera.layerCullDistances[0]);
            Assert.Equal(1500f, camera.layerCullDistances[4]);
            Vector3 speed = GameController.sceneGUIController.speedDisplay.timeDisplay_tm.transform.position;
            Assert.Equal(new Vector2(-0.8f, 0.85f), new Vector2(speed.x, speed.y));
        }

        static AudioClip Clip(string name, float seconds)
        {
            // Mono at 22050 Hz with seconds * 22050 samples, so 0.5 s gives 11025 samples and a
            // clip 0.5 s long.
            return AudioClip.Create(name, (int)(seconds * 22050), 1, 22050, false);
        }

        [Fact]
        public void OneShotsAndAmbiencePlayAtTheirLayerVolumeAndPauseSilencesThePlayersLayers()
        {
            StartFlight();
            AudioSource fan = GameObject.Find("HangarFan").GetComponent<FGeneralSoundEmitter>().GetAudioSource();
            FMainAudioController.SetVolume(FAudioLayer.Effects, 0.8f);
            Assert.True(fan.isPlaying);
            Assert.Equal(0.8f, fan.volume, 3);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == Prefabs.AmbientSound);

            // A one-shot at volume 0.5 on the Effects layer set to 0.8 is expected to play at 0.5
            // × 0.8 = 0.4.
            FMainAudioController.PlayClipAtPosition(Clip("Bump", 0.5f), new Vector3(10f, 0f, 5f), FAudioLayer.Effects, 0.5f);
            AudioSource played = Array.Find(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == "Bump");
            Assert.Equal(new Vector3(10f, 0f, 5f), played.transform.position);
            Assert.Equal(0.4f, played.volume, 3);

            // Pausing through the HUD button is expected to bring the fan's layer to 0; resuming
            // is expected to restore 0.8.
            Assert.True(GameObject.Find("GameGUI/UI Root/GameGUIPanel/PauseButton").GetComponent<dfButton>().DoClick());
            Assert.True(EngineLoop.RunUntil(() => GameController.gamePaused, 600));
            Assert.Equal(0f, fan.volume);

            Assert.True(GameController.sceneGUIController.pauseMenu.playButton.DoClick());
            Assert.True(EngineLoop.RunUntil(() => !GameController.gamePaused, 600));
            Assert.Equal(0.8f, fan.volume, 3);
            // 0.6 s is longer than the 0.5 s Bump clip, so its object is expected to be inactive
            // by then.
            EngineLoop.RunFor(0.6f);
            Assert.False(played.gameObject.activeInHierarchy);
            // The fan's sound loops past its clip's end.
            EngineLoop.RunFor(fan.clip.length);
            Assert.True(fan.isPlaying);
        }

        [Fact]
        public void GameModeMusicPicksThePlaylistOfTheTimeOfDayAndFollowsIt()
        {
            FScenarioSettings level = LevelSettings(s =>
            {
                s.advancedDayTime = new FDaytimeInfo();
                s.advancedDayTime.hours = 21;
            });
            Resources.Register("Music/DayTheme", Clip("DayTheme", 60f));
            Resources.Register("Music/NightTheme", Clip("NightTheme", 60f));
            // Hour 21 lies inside Night's span from 18 to 6, which wraps past midnight, so
            // NightTheme is expected first.
            StartFlight(level, GameCatalogue.Scenario, () =>
            {
                FGameModePlaylistManager playlists = Resources.Load<GameObject>(GameCatalogue.GameModesRoot + "/" + GameCatalogue.FreeFlightPrefab)
                    .GetComponent<FGameModePlaylistManager>();
                playlists.stopOnPause = true;
                playlists.playlist = new FPlaylist[]
                {
                    Playlist("Day", 6, 18, "DayTheme"),
                    Playlist("Night", 18, 6, "NightTheme"),
                };
            });
            AudioSource music = FMusicController.instance.audio_source;
            EngineLoop.RunFor(0.5f);
            Assert.True(music.isPlaying);
            Assert.Equal("NightTheme", music.clip.name);

            // 6:05 falls in Day's span from 6 to 18, and after 0.5 s the music is expected to have
            // switched to DayTheme.
            FTimeOfDay.instance.SetHour(6);
            FTimeOfDay.instance.SetMinutes(5);
            EngineLoop.RunFor(0.5f);
            Assert.True(music.isPlaying);
            Assert.Equal("DayTheme", music.clip.name);
        }

        static FPlaylist Playlist(string name, int fromHour, int toHour, string track)
        {
            FPlaylist list = new FPlaylist();
            list.playlist_name = name;
            list.ignore_daytime = false;
            // Spans run from the first hour to the second; Night's 18 to 6 depends on the span
            // wrapping through midnight.
            list.daytime = new DaytimeSpan(TimeSpan.FromHours(fromHour), TimeSpan.FromHours(toHour));
            list.playlist_songs = new FMusicTrack[] { new FMusicTrack { resource_name = track, loop = true } };
            list.songs_played = new List<int>();
            return list;
        }

        [Fact]
        public void LevelDaytimeComesFromItsKeywordOrIsNoonInSunnyMode()
        {
            // With no level settings the daytime is expected at 06:00. With player time in sunny
            // mode, ApplyDaytime is expected to give 12:15.
            StartFlight();
            Assert.Equal(new TimeSpan(6, 0, 0), FDaytime.TimeOfDaySpan);

            FScenarioSettings playerTime = new FScenarioSettings { advancedDayTime = new FDaytimeInfo { usePlayerTime = true } };
            MainController.alwaysSunnyMode = true;
            playerTime.ApplyDaytime();
            Assert.Equal(new TimeSpan(12, 15, 0), FDaytime.TimeOfDaySpan);
        }

        [Fact]
        public void WindBlowsOnlyInsideItsAreaAndTheSettingsSentToPlayersKeepItsSpeed()
        {
            // Only the weather part of the scene is built; no scene is loaded here.
            EngineLoop.Build(GameSceneBuilder.Weather);
            WeatherController.SetWind(new WeatherController.WindSettings { useDefault = false, speedUnit = SpeedUnits.ms, windSpeed = 6f, maxWindSpeed = 20f });
            EngineLoop.RunFor(2f);
            Assert.NotEqual(Vector3.zero, WeatherController.GetWind(new Vector3(0f, 100f, 0f)));
            // At x 12000 the wind is expected to be zero, outside its area, while at the origin it
            // blows.
            Assert.Equal(Vector3.zero, WeatherController.GetWind(new Vector3(12000f, 100f, 0f)));

            // Round-trips the settings through ToString and the string constructor, and the unit
            // and speed must survive.
            WeatherController.WindSettings sent = new WeatherController.WindSettings(WeatherController._instance.windSettings.ToString());
            Assert.Equal(SpeedUnits.ms, sent.speedUnit);
            Assert.Equal(6f, sent.windSpeed);
        }

        [Fact]
        public void ProfileWithCustomQualityTakesTheTopLevelWithItsOwnValues()
        {
            // Starting from level 0 makes the move to the top level observable.
            QualitySettings.SetQualityLevel(0);
            PersistentManagers(() =>
            {
                FQualitySettings custom = new GameObject("TunedQuality").AddComponent<FQualitySettings>();
                custom.shadowDistance = 33f;
                custom.lodBias = 0.5f;
                custom.antiAliasing = 4;
                FDeviceInfo profile = new FDeviceInfo { name = "Tuned", hasCustomQualitySettings = true, customQualitySettingsInfo = custom };
                profile.layerViewDistances = new FLayerCullingInfo[0];
                UnityEngine.Object.FindObjectOfType<FDeviceSetup_pc>().actualDevice = profile;
            });

            // A profile with custom quality is expected to select the highest level and then
            // overwrite its shadow distance, LOD bias and antialiasing with the custom values.
            Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
            Assert.Equal(33f, QualitySettings.shadowDistance);
            Assert.Equal(0.5f, QualitySettings.lodBias);
            Assert.Equal(4, QualitySettings.antiAliasing);
        }

        [Fact]
        public void HudMessageStaysUpForItsTimeThenGoes()
        {
            StartFlight();
            FGUIMessageConsole console = GameController.sceneGUIController.console;
            console.PrintDynamicMessage(new Vector3(0.5f, 0.5f, 0f), "Checkpoint 1", 2f, false, false, Color.white);
            // The message slot that is busy is the one just given the text.
            FGUIDynamicMessage message = Array.Find(console.GetComponentsInChildren<FGUIDynamicMessage>(), m => m.busy);
            Assert.Equal("Checkpoint 1", message.label.Text);

            // With a 2 s duration the label is expected to be visible at 1.8 s and gone by 3.2 s,
            // with its busy flag cleared.
            EngineLoop.RunFor(1.8f);
            Assert.True(message.label.IsVisible);
            EngineLoop.RunFor(1.4f);
            Assert.False(message.label.IsVisible);
            Assert.False(message.busy);
        }
    }
}
