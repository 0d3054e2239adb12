using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The prefabs the game loads from Resources, built from the game's parts and registered under
	/// their paths: the vehicle (FVehicleHandler: vehiclesRoot/name), the game mode
	/// (FGameModeHandler: gameModeRootPath/level or mode resource: free flight and the other levels'
	/// modes), the addons and the gun's shell (the addon loader), the game camera (the scene
	/// controller's camera loader), the vehicle's display model for the menu's preview, and blank
	/// art for the menu posters and photos.
	/// </summary>
	public static partial class Prefabs
	{
		public const string CamerasRoot = "Cameras";
		public const string CameraController = "CameraController";
		public const string MusicRoot = "Music";
		public const string MenuPlaylist = "Menu";
		public const string MenuTrack = "menu_theme";
		public const string FlightPlaylist = "Flight";
		public const string FlightTrack = "flight_theme";
		public const string Gun = "Gun";
		public const string CargoBay = "CargoBay";
		public const string Shell = "Bullets/Shell";
		public const float ShellDamage = 25f;
		public const string GunFireSound = "GunFire";
		public const string BayDoorClip = "BayDoor";

		public static void Register()
		{
			VehiclePrefabs();
			Resources.Register(GameCatalogue.GameModesRoot + "/" + GameCatalogue.FreeFlightPrefab, FreeFlight());
			ModePrefabs();
			Resources.Register(Shell, ShellPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + Gun, GunPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + CargoBay, CargoBayPrefab());
			Resources.Register(CamerasRoot + "/" + CameraController, GameCamera());
			ActorPrefabs();
			World();
			NetworkPrefabs();
			Weapons();
			Music(MenuTrack);
			Music(FlightTrack);
			foreach (FScenarioInfo s in GameCatalogue.Scenarios())
			{
				Poster(GameCatalogue.ScenariosRoot, s);
				Photos(s.defaulScenarioPhotos);
				foreach (FGameModeInfo m in s.gameModes)
				{
					Poster(s.gameModeRootPath, m);
					foreach (FGameModeLevelInfo l in m.levels)
					{
						Photos(l.levelScreenshots);
					}
				}
			}
		}

		static void Photos(FResource[] photos)
		{
			foreach (FResource photo in photos)
			{
				Texture2D t = new Texture2D(2, 2);
				t.name = photo.resourceName;
				Resources.Register(photo.resourcePath + "/" + photo.resourceName, t);
			}
		}

		/// <summary>
		/// A silent two-minute track (FMusicController loads Music/name).
		/// </summary>
		static void Music(string track)
		{
			Resources.Register(MusicRoot + "/" + track, AudioClip.Create(track, 44100 * 120, 2, 44100, false));
		}

		/// <summary>
		/// A playlist of one looping track, for the menu's and the game mode's playlist managers.
		/// </summary>
		public static FPlaylist Playlist(string name, string track)
		{
			return Data.New<FPlaylist>(p =>
			{
				p.playlist_name = name;
				p.ignore_daytime = true;
				p.playlist_songs = new FMusicTrack[] { Data.New<FMusicTrack>(t => { t.resource_name = track; t.loop = true; t.fade_in_speed = 1f; t.fade_out_speed = 1f; }) };
			});
		}

		/// <summary>
		/// Blank art for an item's menu poster (its display resource).
		/// </summary>
		static void Poster(string root, FGameItemBase item)
		{
			Texture2D poster = new Texture2D(2, 2);
			poster.name = item.displayResource.resourceName;
			Resources.Register(root + "/" + item.displayResource.resourceName, poster);
		}

		public static GameObject Prefab(string name)
		{
			return Obj(name, PrefabRoot.transform);
		}

		/// <summary>
		/// The free-flight game mode of the scenario: starts at the runway home without a countdown,
		/// no time limit.
		/// </summary>
		public static GameObject FreeFlight()
		{
			GameObject go = Prefab(GameCatalogue.FreeFlightPrefab);
			Add<FNetView>(go);
			FGameModePlaylistManager music = ModeMusic(go);
			Add<FGameMode_FreeFlight_rcp3>(go, m =>
			{
				m.name = GameCatalogue.FreeFlight;
				m.description = "Free flight";
				m.startPositionName = GameSceneBuilder.StartHome;
				m.startCountdownTimer = 0f;
				m.allowScenarioSettings = true;
				m.allowColdFusionMode = true;
				m.retryRequiresReload = false;
				m.saveName = "FF";
				m.completeSaveId = 1;
				m.recordLastVehicleHome = true;
				m.gameModeMusic = music;
				m.guiSettings.hasMap = true;
			});
			return go;
		}

		/// <summary>
		/// The gun's shell: a pooled rigidbody bullet on the bullets' layer (a hit does its damage, not
		/// a crash's).
		/// </summary>
		static GameObject ShellPrefab()
		{
			GameObject shell = Prefab("Shell");
			shell.layer = GameSceneBuilder.BulletLayer;
			Add<FPoolableBehaviour>(shell);
			Add<Rigidbody>(shell, r => { r.useGravity = false; r.mass = 1f; });
			Add<SphereCollider>(shell, c => c.radius = 0.5f);
			Add<FBullet>(shell, b => { b.damage = new FDamage(ShellDamage); b.isRigidbody = true; b.power = 15000f; b.lifeSpan = 2f; });
			return shell;
		}

		/// <summary>
		/// A gun addon: fires shells from its mouth on the addon trigger, with its sound and flash.
		/// </summary>
		static GameObject GunPrefab()
		{
			GameObject gun = Prefab(Gun);
			Add<FPoolableBehaviour>(gun);
			FVehicleAddonWeapon addon = Add<FVehicleAddonWeapon>(gun, a => { a.registerInputDelegate = true; a.inputId = InputId.AddonTrigger; a.actionOnToggle = false; });
			addon.weapon = Make<FWeaponBase>("Weapon", gun.transform, w => w.clips = new System.Collections.Generic.List<FClip> { new FClip { bulletResource = Shell, fireRate = 0.2f } });
			Transform mouth = Obj("Mouth", addon.weapon.transform).transform;
			mouth.localPosition = new Vector3(0f, 0f, 1f);
			addon.weapon.fireMouths = new Transform[] { mouth };
			SoundAndFlash(addon.weapon, GunFireSound);
			return gun;
		}

		/// <summary>
		/// A cargo bay addon: loads cargo in a collect zone; aim mode opens the doors, the addon
		/// trigger drops the cargo.
		/// </summary>
		static GameObject CargoBayPrefab()
		{
			GameObject bay = Prefab(CargoBay);
			Trigger(bay, new Vector3(4f, 2f, 4f));
			VehicleCargoBay cargo = Add<VehicleCargoBay>(bay, b =>
			{
				b.registerInputDelegate = true;
				b.switchInput = true;
				b.bayDoorAnimation = BayDoorClip;
				b.aimModeCameraInfos = Data.New<FCameraTarget>();
				b.actionOnToggle = false;
			});
			Transform drop = Obj("DropFrom", bay.transform).transform;
			drop.localPosition = new Vector3(0f, -3f, 0f);
			cargo.dropFromPosition = drop;
			return bay;
		}
	}
}
