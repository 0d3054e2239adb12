using System;
using System.Collections.Generic;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// World jobs in the game scene the program builds (JOBS.md F5-F8): the level's daytime and wind,
    /// the sound layers and the music, and the device profile's view distances.
    /// </summary>
    public class WorldSceneTests : EngineTest
    {
        public WorldSceneTests()
        {
            FDaytime.Reset();
            FDaytime.SetLengthOfDayInMinutes(24 * 60);
            MainController.scenarioSettings = null;
            FGameData.actualScenario = null;
            FGameData.actualGameMode = null;
            FGameData.actualTrack = null;
            FGameData.actualVehicle = null;
        }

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
        /// Loads the scenario's game scene, with the level's scenario settings and what the scenario
        /// adds to the scene, and presses Play on the game mode's start panel.
        /// </summary>
        static VehicleController StartFlight(FScenarioSettings level = null, Action scenarioObjects = null)
        {
            if (FGameData.instance == null)
            {
                PersistentManagers();
            }
            if (level != null)
            {
                FGameData.instance.scenarios[0].gameModes[0].levels[0].scenarioSettings = level;
            }
            GameHost.RegisterScenes();
            EngineLoop.RegisterScene(GameCatalogue.Scenario, () =>
            {
                GameSceneBuilder.Build(GameCatalogue.Scenario);
                if (scenarioObjects != null)
                {
                    scenarioObjects();
                }
            });
            EngineLoop.LoadSceneNow(GameCatalogue.Scenario);
            Assert.True(EngineLoop.RunUntil(() => GameController.sceneGUIController != null && GameController.sceneGUIController.pauseMenu.gameModeStartMode
                && GameController.sceneGUIController.pauseMenu.actualStatus, 3000), "the start panel did not show");
            Assert.True(GameController.sceneGUIController.pauseMenu.playButton.DoClick());
            Assert.True(EngineLoop.RunUntil(() => GameController.gameMode.gameStarted, 3000), "the game mode did not start");
            return GameController.localPlayer.actualVehicle;
        }

        /// <summary>
        /// The game's persistent managers, made as a scene opened on its own makes them, and one frame
        /// for them to start.
        /// </summary>
        static void PersistentManagers(Action beforeAwake = null)
        {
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

        static FScenarioSettings LevelSettings(Action<FScenarioSettings> set)
        {
            FScenarioSettings settings = new FScenarioSettings();
            settings.weatherSettings = new WeatherController.WindSettings();
            set(settings);
            return settings;
        }

        [Fact]
        public void LevelDaytimeIsSetAndAdvancesWithTheSky()
        {
            FScenarioSettings level = LevelSettings(s =>
            {
                s.advancedDayTime = new FDaytimeInfo();
                s.advancedDayTime.hours = 18;
                s.advancedDayTime.minutes = 30;
                s.advancedDayTime.lengthOfDayInMinutes = 1.44f;
            });
            StartFlight(level);
            TOD_Sky sky = UnityEngine.Object.FindObjectOfType<TOD_Sky>();
            float start = sky.Cycle.Hour;
            Assert.InRange(start, 18.5f, 18.75f);

            EngineLoop.RunFor(3.6f);
            Assert.InRange(sky.Cycle.Hour - start, 0.99f, 1.01f);
            Assert.InRange((float)FDaytime.TimeOfDaySpan.TotalHours, sky.Cycle.Hour - 0.1f, sky.Cycle.Hour);
        }

        [Fact]
        public void LevelWindSetInMetresPerSecondPushesThePlaneDownwind()
        {
            FScenarioSettings level = LevelSettings(s =>
            {
                s.weatherSettings.useDefault = false;
                s.weatherSettings.speedUnit = SpeedUnits.ms;
                s.weatherSettings.windSpeed = 8f;
                s.weatherSettings.maxWindSpeed = 20f;
                s.weatherSettings.windDirection = 90f;
            });
            PersistentManagers();
            MainController.SetArcadePhysics(true);
            VehicleController plane = StartFlight(level);
            float startX = plane.this_transform.position.x;

            EngineLoop.RunFor(1.5f);
            Assert.InRange(WeatherController.GetWindSpeed(SpeedUnits.ms), 7.9f, 8.01f);
            Assert.InRange(plane.this_rigidbody.velocity.x, -100f, -60f);
            Assert.True(plane.this_transform.position.x < startX - 50f, "the plane drifted to x " + plane.this_transform.position.x);
        }

        [Fact]
        public void DeviceProfileSetsQualityAndViewDistancesOfTheGameCamera()
        {
            FDeviceInfo profile = new FDeviceInfo();
            profile.name = "LowEnd";
            profile.unityQualityId = 1;
            profile.mainCameraViewDistance = 1200f;
            profile.useFog = true;
            profile.layerViewDistances = new FLayerCullingInfo[]
            {
                new FLayerCullingInfo { layerName = "Default", maxViewDistance = 800f },
                new FLayerCullingInfo { layerName = "Water", maxViewDistance = 300f },
            };
            PersistentManagers(() => UnityEngine.Object.FindObjectOfType<FDeviceSetup_pc>().actualDevice = profile);
            StartFlight();

            Camera camera = GameController.cameraController.actualCamera.mainCamera[0];
            Assert.Equal(1, QualitySettings.GetQualityLevel());
            Assert.Equal(1200f, camera.farClipPlane);
            Assert.Equal(800f, camera.layerCullDistances[0]);
            Assert.Equal(300f, camera.layerCullDistances[4]);
            Assert.True(RenderSettings.fog);
            Assert.Equal(1200f, RenderSettings.fogEndDistance);
        }

        static AudioClip Clip(string name, float seconds)
        {
            return AudioClip.Create(name, (int)(seconds * 22050), 1, 22050, false);
        }

        [Fact]
        public void PauseSilencesThePlayersSoundLayersAndOneShotsPlayAtTheirLayerVolume()
        {
            AudioSource hum = null;
            StartFlight(null, () =>
            {
                GameObject oneShot = new GameObject("OneShotSource");
                oneShot.SetActive(false);
                oneShot.AddComponent<AudioSource>();
                FGenObjectPool pool = new GameObject("GenObjectPool").AddComponent<FGenObjectPool>();
                pool.prototypes = new FGenObjectPool.PrototypeDifinition[]
                {
                    new FGenObjectPool.PrototypeDifinition { type = FGenObjectPool.ObjType.AudioSource, gameObject = oneShot, poolSize = 2 },
                };
                FGeneralSoundEmitter emitter = new GameObject("WindsockHum").AddComponent<FGeneralSoundEmitter>();
                hum = emitter.gameObject.AddComponent<AudioSource>();
                emitter.layer = FAudioLayer.Effects;
                emitter.modValue = 1f;
            });
            FMainAudioController.SetVolume(FAudioLayer.Effects, 0.8f);
            Assert.Equal(0.8f, hum.volume, 3);

            FMainAudioController.PlayClipAtPosition(Clip("Bump", 0.5f), new Vector3(10f, 0f, 5f), FAudioLayer.Effects, 0.5f);
            AudioSource played = Array.Find(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == "Bump");
            Assert.NotNull(played);
            Assert.Equal(new Vector3(10f, 0f, 5f), played.transform.position);
            Assert.Equal(0.4f, played.volume, 3);

            Assert.True(GameObject.Find("GameGUI/UI Root/GameGUIPanel/PauseButton").GetComponent<dfButton>().DoClick());
            Assert.True(EngineLoop.RunUntil(() => GameController.gamePaused, 600));
            Assert.Equal(0f, hum.volume);

            Assert.True(GameController.sceneGUIController.pauseMenu.playButton.DoClick());
            Assert.True(EngineLoop.RunUntil(() => !GameController.gamePaused, 600));
            Assert.Equal(0.8f, hum.volume, 3);
            EngineLoop.RunFor(0.6f);
            Assert.False(played.gameObject.activeInHierarchy);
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
            StartFlight(level, () =>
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
            list.daytime = new DaytimeSpan(TimeSpan.FromHours(fromHour), TimeSpan.FromHours(toHour));
            list.playlist_songs = new FMusicTrack[] { new FMusicTrack { resource_name = track, loop = true } };
            list.songs_played = new List<int>();
            return list;
        }

        [Fact]
        public void ScenarioDaytimeComesFromItsKeywordOrIsNoonInSunnyMode()
        {
            EngineLoop.Build(() =>
            {
                DaytimeLightmapsStreamer daytimes = new GameObject("DaytimeLightmaps").AddComponent<DaytimeLightmapsStreamer>();
                daytimes.daytimeLightmaps = new List<DaytimeLightmapsStreamer.DaytimeLightmaps> { Daytime("Dawn", 5, 8), Daytime("Dusk", 19, 21) };
            });
            FScenarioSettings keyword = new FScenarioSettings { dayTime = "Dusk" };
            keyword.ApplyDaytime();
            Assert.Equal(new TimeSpan(19, 0, 0), FDaytime.TimeOfDaySpan);

            FScenarioSettings playerTime = new FScenarioSettings { advancedDayTime = new FDaytimeInfo { usePlayerTime = true } };
            MainController.alwaysSunnyMode = true;
            playerTime.ApplyDaytime();
            Assert.Equal(new TimeSpan(12, 15, 0), FDaytime.TimeOfDaySpan);
        }

        static DaytimeLightmapsStreamer.DaytimeLightmaps Daytime(string name, int fromHour, int toHour)
        {
            DaytimeLightmapsStreamer.DaytimeLightmaps daytime = new DaytimeLightmapsStreamer.DaytimeLightmaps();
            daytime.daytimeSpan = new DaytimeSpan(fromHour * 3600, toHour * 3600) { name = name };
            daytime.streamLMs = new List<DaytimeLightmapsStreamer.DaytimeLightmapData>();
            return daytime;
        }

        [Fact]
        public void WindBlowsOnlyInsideItsAreaAndTheSettingsSentToPlayersKeepItsSpeed()
        {
            EngineLoop.Build(GameSceneBuilder.Weather);
            WeatherController.SetWind(new WeatherController.WindSettings { useDefault = false, speedUnit = SpeedUnits.ms, windSpeed = 6f, maxWindSpeed = 20f });
            EngineLoop.RunFor(2f);
            Assert.NotEqual(Vector3.zero, WeatherController.GetWind(new Vector3(0f, 100f, 0f)));
            Assert.Equal(Vector3.zero, WeatherController.GetWind(new Vector3(12000f, 100f, 0f)));

            WeatherController.WindSettings sent = new WeatherController.WindSettings(WeatherController._instance.windSettings.ToString());
            Assert.Equal(SpeedUnits.ms, sent.speedUnit);
            Assert.Equal(6f, sent.windSpeed);
        }

        [Fact]
        public void ProfileWithCustomQualityTakesTheTopLevelWithItsOwnValues()
        {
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
            FGUIDynamicMessage message = Array.Find(console.GetComponentsInChildren<FGUIDynamicMessage>(), m => m.busy);
            Assert.Equal("Checkpoint 1", message.label.Text);

            EngineLoop.RunFor(1.8f);
            Assert.True(message.label.IsVisible);
            EngineLoop.RunFor(1.4f);
            Assert.False(message.label.IsVisible);
            Assert.False(message.busy);
        }
    }
}
