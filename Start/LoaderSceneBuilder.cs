using System.Collections.Generic;
using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The first scene: its SceneControllerLoader, and the game's persistent managers, kept alive by
	/// HighlanderGameObject (among them the store with its bundles, the input controller with its
	/// rates, the achievements, the GUI sounds, the pool manager and addon loader, and the networking
	/// transport with the network controller and match maker). A scene opened on its own makes the managers the same way
	/// (EditorSceneStarter: when MainController.inputController is null).
	/// </summary>
	public static partial class LoaderSceneBuilder
	{
		public const string GameIdentifier = "rcplane3";

		public static void Build()
		{
			Make<SceneControllerLoader>("SceneController", null, s =>
			{
				s.sceneType = FSceneType.LoaderScene;
				s.sceneSaveSuffix = "ld";
				s.sceneToLoad = MenuScene;
				s.setupWaitTime = 0.5f;
			});
			Make<Camera>("Main Camera", null);
			PersistentManagers();
		}

		/// <summary>
		/// The managers EditorSceneStarter instantiates when a scene is opened without the main flow.
		/// </summary>
		public static void EnsurePersistentManagers()
		{
			if (MainController.inputController == null)
			{
				PersistentManagers();
			}
		}

		public static void PersistentManagers()
		{
			GameObject root = Obj("_GameControllers");
			Add<HighlanderGameObject>(root);
			Transform r = root.transform;

			// Sets FGameDB.GamePlatform before FGameDB wakes, so the bundled data is read once.
			Make<FDeviceSetup_pc>("DeviceSetup", r, d =>
			{
				d.actualDevice = Data.New<FDeviceInfo>(i => { i.name = "Desktop"; i.canMapInput = true; });
				d.wantedPlatform = Application.platform;
				d.hasQualitySettingsPanelEnable = true;
				d.wantedGameDBPlatform = FGameDB.Platform.Standalone;
			});
			Make<FAccountsManager>("AccountsManager", r, a => a.gameIdentifier = GameIdentifier);
			Make<FGameDB>("GameDB", r, db =>
			{
				db.GameIdentifier = GameIdentifier;
				db.GameVersion = "1.0";
				db.mGamePlatform = FGameDB.Platform.Standalone;
				db.defaultGameInfo = Resources.Load<TextAsset>("GameDB/gameinfo");
				db.defaultAdInfo = Resources.Load<TextAsset>("GameDB/adinfo");
				db.defaultNewsInfo = Resources.Load<TextAsset>("GameDB/newsinfo");
			});
			Make<FLoginManager>("LoginManager", r);
			// The store knows the complete edition, which the menu's first panel offers, and the racer's bundle.
			Make<FInAppStore>("InAppStore", r, st =>
			{
				st.completeEdition.active = true;
				st.completeEdition.name = "Complete Edition";
				st.completeEdition.description = "Every plane, scenario and game mode.";
				st.completeEdition.purchaseId = "com.rcplane3.complete";
				st.completeEdition.fPurchaseId = "rcp3_complete";
				st.completeEdition.localizedPrice = "4.99";
				st.completeEdition.localizedCurrencySymbol = "$";
				st.bundles = new FInAppInfo_gameItem[] { Data.New<FInAppInfo_gameItem>(b =>
				{
					b.active = true;
					b.name = GameCatalogue.Racer;
					b.description = "The aerobatic racer.";
					b.purchaseId = GameCatalogue.RacerStoreId;
					b.fPurchaseId = GameCatalogue.RacerPurchaseId;
					b.localizedPrice = "2.99";
					b.localizedCurrencySymbol = "$";
				}) };
			});
			// The ad platforms the manager finds among its children; the SDKs never have an ad here.
			FAdsManager ads = Make<FAdsManager>("AdsManager", r);
			Make<FAdPlatform_iAd>("iAd", ads.transform);
			Make<FAdPlatform_ChartBoost>("ChartBoost", ads.transform);
			Make<FAdPlatform_AdMob_Android>("AdMob", ads.transform);
			Make<FInputControllerRC>("InputController", r, i =>
			{
				i.inputType = InputPlatformType.Keyboard;
				i.localPlayerInputs = true;
				i.inputs = InputChannels();
				// The rates the trim screens' rate button goes round for a vehicle without its own: low,
				// medium, high, then the custom one (the sticks' travel; the throttle always has its full range).
				i.defaultInputRates = new FInputRCRates[] { Rate(FInputController.InputRateType.Low, 0.7f), Rate(FInputController.InputRateType.Med, 0.85f), Rate(FInputController.InputRateType.High, 1f) };
				i.defaultCustomInputRate = Rate(FInputController.InputRateType.Custom, 0.8f);
				i.customInputrate = Rate(FInputController.InputRateType.Custom, 0.8f);
			});
			Make<FGameData>("GameData", r, g =>
			{
				g.currentVersion_s = "1.0";
				g.scenariosRootPath = GameCatalogue.ScenariosRoot;
				g.scenarios = GameCatalogue.Scenarios();
				g.vehiclesRootPath = GameCatalogue.VehiclesRoot;
				g.vehicles = GameCatalogue.Vehicles();
				g.addonRootPath = GameCatalogue.AddonsRoot;
			});
			Make<FVehicleHandler>("VehicleHandler", r, v => v.resourcePath = GameCatalogue.VehiclesRoot);
			Make<FGameModeHandler>("GameModeHandler", r);
			Make<FScoreboardManager>("ScoreboardManager", r, Scoreboards);
			Make<FMainAudioController>("AudioController", r, a =>
			{
				System.Array layers = System.Enum.GetValues(typeof(FAudioLayer));
				a.layerPrototypes = new FAudioLayerPrototype[layers.Length];
				for (int i = 0; i < layers.Length; i++)
				{
					a.layerPrototypes[i] = Data.New<FAudioLayerPrototype>(l => l.layer = (FAudioLayer)layers.GetValue(i));
				}
			});
			Make<FConsole>("Console", r);
			GuiSounds(r);
			AudioSource music = Make<AudioSource>("MusicController", r, a => a.loop = false);
			Add<FMusicController>(music.gameObject, m => m.audio_source = music);
			Make<FGameTips>("GameTips", r, t => t.tips = Tips());
			Make<FAchievement>("Achievements", r, a => a.achievements = Achievements());
			// The addons the game modes and pickups fit to a vehicle; the pool manager keeps the pooled ones.
			Make<FPoolManager>("PoolManager", r);
			Make<FAddonResourceHandler>("AddonLoader", r, h =>
			{
				h.resourceRootPath = GameCatalogue.AddonsRoot;
				h.availableAddons = new FAddonResource[]
				{
					new FAddonResource { name = Prefabs.Gun, resource = Prefabs.Gun, resourceId = 1, usePool = true },
					new FAddonResource { name = Prefabs.CargoBay, resource = Prefabs.CargoBay, resourceId = 2 },
					new FAddonResource { name = Prefabs.MissileLauncher, resource = Prefabs.MissileLauncher, resourceId = 3 },
					new FAddonResource { name = Prefabs.IRGun, resource = Prefabs.IRGun, resourceId = 4 },
				};
			});
			Networking(r);
			PersistentGuiBuilder.Build(r);

			// The local player is a root of its own: it rides in a vehicle's graphics while flying and
			// is kept across scenes once it leaves it.
			GameObject player = Obj("LocalPlayer");
			Add<HighlanderGameObject>(player);
			PlayerView(player);
			Add<FPlayer>(player, p => { p.PlayerName = "Player"; p.isLocal = true; });
		}

		/// <summary>
		/// Multiplayer: the legacy-networking transport (its reliable and unreliable channel prefabs),
		/// the network controller and the programmatic match maker.
		/// </summary>
		static void Networking(Transform managers)
		{
			RuntimePlatform[] desktop = { RuntimePlatform.WindowsPlayer };
			GameObject network = Obj("Network", managers);
			Add<NetworkView>(network);
			Add<FUnityNetProtocol>(network, p =>
			{
				p.supportedPlatforms = desktop;
				p.relChanPrefab = Channel("ReliableChannel", FUNPChannel.ChanType.Reliable);
				p.unrelChanPrefab = Channel("UnreliableChannel", FUNPChannel.ChanType.Unreliable);
				NetworkSettings(p);
			});
			Add<FNetworkController>(network);
			Add<FUnityNetMatchMaker>(network, m =>
			{
				m.supportedPlatforms = desktop;
				m.matchMakerType = FNetMatchMaker.MatchMakerType.Programmatic;
			});
			Voice(network.transform);
		}

		static GameObject Channel(string name, FUNPChannel.ChanType type)
		{
			GameObject go = Obj(name, PrefabRoot.transform);
			Add<NetworkView>(go);
			Add<FUNPChannel>(go, c => c.chanType = type);
			return go;
		}

		public static FInputRCRates Rate(FInputController.InputRateType type, float rate)
		{
			return new FInputRCRates { type = type, pitchRate = rate, rollRate = rate, yawRate = rate, throttleRate = 1f };
		}

		/// <summary>
		/// The achievements, from Resources/Text/achievements (id | name).
		/// </summary>
		public static List<FAchievementInfo> Achievements()
		{
			List<FAchievementInfo> list = new List<FAchievementInfo>();
			foreach (string[] row in Data.Table("Text/achievements"))
			{
				list.Add(new FAchievementInfo { achievementID = row[0], name = row.Length > 1 ? row[1] : row[0] });
			}
			return list;
		}

		/// <summary>
		/// One channel per InputId, in InputId order, from Resources/Input/channels.
		/// </summary>
		public static FInputChannel[] InputChannels()
		{
			int count = (int)InputId.Screeenshot + 1;
			FInputChannel[] inputs = new FInputChannel[count];
			for (int i = 0; i < count; i++)
			{
				inputs[i] = Data.New<FInputChannel>(c => { c.inputId = (InputId)i; c.name = ((InputId)i).ToString(); });
			}
			foreach (string[] row in Data.Table("Input/channels"))
			{
				InputId id;
				if (!System.Enum.TryParse(row[0], out id) || (int)id >= count)
				{
					Debug.LogError("Start: unknown input channel " + row[0]);
					continue;
				}
				FInputChannel c = inputs[(int)id];
				c.active = true;
				c.isPlayerInput = row.Length > 1 && row[1] == "player";
				c.type = row.Length > 2 ? (InputValueType)System.Enum.Parse(typeof(InputValueType), row[2]) : InputValueType.Float;
				c.positiveOnlyAxis = row.Length > 3 && row[3] == "positive";
				c.description = row.Length > 4 ? row[4] : "";
			}
			return inputs;
		}

		/// <summary>
		/// The loading-screen tips, from Resources/Text/tips (title | text).
		/// </summary>
		public static FGameTip[] Tips()
		{
			List<FGameTip> tips = new List<FGameTip>();
			foreach (string[] row in Data.Table("Text/tips"))
			{
				tips.Add(Data.New<FGameTip>(t => { t.name = row[0]; t.text = row.Length > 1 ? row[1] : ""; }));
			}
			return tips.ToArray();
		}
	}
}
