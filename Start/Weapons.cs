using System.Collections.Generic;
using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The weapons beside the gun, and the parts every vehicle carries for them: the missile launcher,
	/// whose targeting system locks on a target in a narrow cone ahead, whose pointer marks the targets
	/// it tracks with the lock markers of the scene's effects pool and whose homing missiles (each a
	/// networked view under the vehicle's) explode on what they hit or as they pass the locked target;
	/// the IR gun, whose beam damages a vehicle it hits and works an IR receiver on its channel; the
	/// weapons' fire sounds and muzzle flashes; on each vehicle the target others lock on, the aim
	/// pointer of its addon controller and the smoke it trails once damaged.
	/// </summary>
	public static partial class Prefabs
	{
		public const string MissileLauncher = "MissileLauncher";
		public const string IRGun = "IRGun";
		public const string Missile = "Bullets/Missile";
		public const string IRShot = "Bullets/IRShot";
		public const string Explosion = "Effects/Explosion";
		public const string LockMarker = "Effects/LockMarker";
		public const string ExplosionSound = "Explosion";
		public const float ExplosionDamage = 150f;
		public const float IRDamage = 10f;
		public const int IRChannel = 1;
		/// <summary>The lock-on cone (full angle, degrees) and range, and how long a target stays in it to lock.</summary>
		public const float LockCone = 20f;
		public const float LockRange = 1500f;
		public const float LockDelay = 1f;

		static void Weapons()
		{
			Resources.Register(Explosion, ExplosionPrefab());
			Resources.Register(Missile, MissilePrefab());
			Resources.Register(IRShot, IRShotPrefab());
			Resources.Register(LockMarker, LockMarkerPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + MissileLauncher, MissileLauncherPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + IRGun, IRGunPrefab());
			// After the vehicles' network views (NetworkPrefabs), which their targets follow; once a
			// prefab, which several of the catalogue's vehicles may share.
			foreach (FVehicleInfo vehicle in GameCatalogue.Vehicles())
			{
				GameObject prefab = Resources.Load(GameCatalogue.VehiclesRoot + "/" + vehicle.mainResource.resourceName) as GameObject;
				if (prefab != null && prefab.GetComponent<VehicleController>() != null && prefab.GetComponent<FTarget>() == null)
				{
					VehicleWeaponParts(prefab);
				}
			}
		}

		/// <summary>
		/// A vehicle's target (named by its network view, the same in every program), the aim pointer
		/// its addon controller shows for a weapon without its own, and the smoke it trails below half
		/// health.
		/// </summary>
		static void VehicleWeaponParts(GameObject go)
		{
			VehicleController vc = go.GetComponent<VehicleController>();
			BoxCollider body = go.transform.Find("Body").GetComponent<BoxCollider>();
			Add<FTarget>(go, t =>
			{
				t.type = FTarget.Mode.NetviewDependent;
				t.targetType = FTarget.TargetType.Air;
				t.netView = go.GetComponent<FNetView>();
				t.bounds = new Bounds(Vector3.zero, body.size);
			});
			if (vc.addonController != null)
			{
				vc.addonController.pointer = Make<FWeaponPointer>("Pointer", go.transform, p =>
				{
					p.positionMode = FWeaponPointerPosMode.FixedDistAndHitPosition;
					p.rotationMode = FWeaponPointerRotMode.GunPositionForward;
					p.defaultConfiguration = Crosshair(go.transform, 600f);
				});
			}
			vc.damageEffect = Make<FParticleEffect>("DamageSmoke", go.transform, e =>
			{
				e.emitter = Add<ParticleEmitter>(e.gameObject, p => p.emit = false);
				e.type = FParticleEffectType.ConstantEmit;
				e.emitMinStatus = 0.5f;
				e.particlesToEmitRandomVariationRange = new Vector2(10f, 20f);
				e.randomRateVariationRange = new Vector2(2f, 4f);
			});
		}

		/// <summary>
		/// A pointer's crosshair (blank art) range ahead of start, or on the ground it meets before,
		/// larger farther away.
		/// </summary>
		static FWeaponPointerConfiguration Crosshair(Transform start, float range)
		{
			return Data.New<FWeaponPointerConfiguration>(c =>
			{
				c.pointerPrefab = Prefab("Crosshair");
				c.pointerStart = start;
				c.pointerRange = range;
				c.pointerLM = 1 << GameSceneBuilder.GroundLayer;
				c.pointerMinSize = Vector3.one;
				c.pointerMaxSize = Vector3.one * 10f;
			});
		}

		/// <summary>
		/// An addon weapon fired on the addon trigger from its mouth, a unit ahead of the bay, with its
		/// fire sound and muzzle flash; a held trigger draws a tenth of the gun's power from the battery.
		/// </summary>
		static T AddonWeapon<T>(GameObject addon, string name, FClip clip) where T : FWeaponBase
		{
			FVehicleAddonWeapon a = Add<FVehicleAddonWeapon>(addon, w => { w.registerInputDelegate = true; w.inputId = InputId.AddonTrigger; w.actionOnToggle = false; w.energyDrainRate = 0.1f; });
			T weapon = Make<T>("Weapon", addon.transform, w => w.clips = new List<FClip> { clip });
			a.weapon = weapon;
			Transform mouth = Obj("Mouth", weapon.transform).transform;
			mouth.localPosition = new Vector3(0f, 0f, 1f);
			weapon.fireMouths = new Transform[] { mouth };
			SoundAndFlash(weapon, name);
			return weapon;
		}

		/// <summary>
		/// The weapon's sounds on its own emitter (the fire sound named name, blank clips) and the
		/// flash its mouth gives a shot.
		/// </summary>
		static void SoundAndFlash(FWeaponBase weapon, string name)
		{
			GameObject go = weapon.gameObject;
			weapon.soundController = Add<FWeaponSoundController>(go, s =>
			{
				s.soundEmitter = Emitter(go, FAudioLayer.Effects);
				s.fireClip = new FSound { clip = AudioClip.Create(name, 11025, 1, 44100, false) };
				s.reloadClip = new FSound { clip = AudioClip.Create(name + "_reload", 22050, 1, 44100, false) };
				s.switchClip = new FSound { clip = AudioClip.Create(name + "_switch", 11025, 1, 44100, false) };
				s.outofAmmoClip = new FSound { clip = AudioClip.Create(name + "_empty", 4410, 1, 44100, false) };
			});
			weapon.muzzleEffect = Make<FWeaponMuzzleEffect>("MuzzleFlash", weapon.fireMouths[0], m =>
			{
				m.particleSys = Add<ParticleSystem>(m.gameObject, p => { p.playOnAwake = false; p.loop = false; p.startLifetime = 0.1f; });
			});
		}

		/// <summary>
		/// Two missiles a clip, four in reserve; the targeting system keeps up to four targets ahead
		/// (a 60 degree view, 300 m) and locks on the best one that stays a second in its lock-on cone.
		/// </summary>
		static GameObject MissileLauncherPrefab()
		{
			GameObject launcher = Prefab(MissileLauncher);
			FWeaponBase weapon = AddonWeapon<FWeaponBase>(launcher, "MissileLaunch", new FClip { bulletResource = Missile, ammo = 2f, capacity = 2f, availableAmmo = 4f, maxAvailableAmmo = 4f, fireRate = 1f, reloadTime = 2f });
			weapon.type = FWeaponBase.Type.MissileLauncher;
			Transform mouth = weapon.fireMouths[0];
			FTargetingSystem inner = Make<FTargetingSystem>("LockOn", weapon.transform, s => { s.fireMouth = mouth; s.targetLockDelay = LockDelay; });
			inner.sensor = Add<FTSysSensorSphere>(inner.gameObject, s => { s.radius = LockRange; s.limits = new Vector2(LockCone, LockCone); });
			FDoubleTSys targeting = Make<FDoubleTSys>("Targeting", weapon.transform, s => { s.fireMouth = mouth; s.innerSystem = inner; });
			targeting.sensor = Add<FTSysSensorFrustum>(targeting.gameObject, s => { s.nearPlane = 1f; s.farPlane = 3000f; s.fieldOfView = 60f; s.aspectRatio = 1f; });
			weapon.targetingSystem = targeting;
			// Its own pointer, in place of the vehicle's, which the addon sets up and toggles: a crosshair
			// ahead of the launcher and the lock markers over the targets it tracks.
			FVehicleAddon addon = launcher.GetComponent<FVehicleAddon>();
			addon.hasCustomPointer = true;
			addon.customPointer = Make<FWeaponPointerAddon>("LockPointer", launcher.transform, p =>
			{
				p.addon = addon;
				p.positionMode = FWeaponPointerPosMode.FixedDistAndHitPosition;
				p.rotationMode = FWeaponPointerRotMode.GunPositionForward;
				p.defaultConfiguration = Crosshair(mouth, LockRange);
				p.advancedTargeting = true;
				p.maxTargets = 4;
				p.targetingSystem = targeting;
				p.targetEffectsPoolPrototypeId = 0;
			});
			return launcher;
		}

		/// <summary>
		/// A homing missile (a pooled rigidbody bullet on the bullets' layer and on a view of its own,
		/// which the launcher's clip puts under the vehicle's): it leaves 20 m/s faster than the
		/// vehicle (its power pushes it for one physics step), speeds up to 60 and turns up to 90
		/// degrees a second towards its target, explodes on what it hits (doing a shell's damage to
		/// it) or as it passes within 3 m of the target, and after five seconds goes out. Its own
		/// target warns the locked player.
		/// </summary>
		static GameObject MissilePrefab()
		{
			GameObject missile = Prefab("Missile");
			missile.layer = GameSceneBuilder.BulletLayer;
			Add<FPoolableBehaviour>(missile);
			FNetView view = Add<FNetView>(missile, v => v.Id = null);
			Add<Rigidbody>(missile, r => { r.useGravity = false; r.mass = 1f; });
			Add<SphereCollider>(missile, c => c.radius = 1f);
			FGeneralSoundEmitter sound = Emitter(missile, FAudioLayer.Effects);
			FMissile m = Add<FMissile>(missile, b =>
			{
				b.damage = new FDamage(ShellDamage) { type = FDamageType.Missile };
				b.isRigidbody = true;
				b.useRelativeVelocity = true;
				b.kickback = false;
				b.power = 10000f;
				b.lifeSpan = 5f;
				b.isHoming = true;
				b.maxSpeed = 600f;
				b.acceleration = 400f;
				b.maxAngularSpeed = 90f;
				b.proximityDetonation = true;
				b.proximityDetonationRange = 30f;
				b.hitEffectResource = Explosion;
				b.soundEmitter = sound;
				b.ignitionSound = new FSound { clip = AudioClip.Create("MissileIgnition", 11025, 1, 44100, false) };
				b.engineSound = new FSound { clip = AudioClip.Create("MissileEngine", 44100, 1, 44100, false), loop = true };
			});
			m.thisTarget = Add<FTarget>(missile, t =>
			{
				t.type = FTarget.Mode.NetviewDependent;
				t.targetType = FTarget.TargetType.Missile;
				t.netView = view;
				t.enabled = false;
			});
			return missile;
		}

		/// <summary>
		/// The missile's explosion: full damage at its centre, none 6 m away (what ground lies between
		/// shields), and a bang.
		/// </summary>
		static GameObject ExplosionPrefab()
		{
			GameObject boom = Prefab("Explosion");
			Add<FPoolableBehaviour>(boom);
			Add<FExplosion>(boom, e =>
			{
				e.damage = new FDamage(ExplosionDamage) { type = FDamageType.Explosion };
				e.power = 0f;
				e.range = 60f;
				e.lifeSpan = 2f;
				e.explosionSound = new FSound { clip = AudioClip.Create(ExplosionSound, 44100, 1, 44100, false) };
			});
			return boom;
		}

		/// <summary>
		/// The IR gun: ten beams a clip, on IR channel 1, each shown as a line from its mouth to what it
		/// hits.
		/// </summary>
		static GameObject IRGunPrefab()
		{
			GameObject gun = Prefab(IRGun);
			FIRWeapon weapon = AddonWeapon<FIRWeapon>(gun, "IRBeam", new FClip { bulletResource = IRShot, ammo = 10f, capacity = 10f, availableAmmo = 30f, maxAvailableAmmo = 30f, fireRate = 0.5f, reloadTime = 2f });
			weapon.type = FWeaponBase.Type.LaserGun;
			weapon.irChannel = IRChannel;
			weapon.lineRenderer = Add<LineRenderer>(weapon.fireMouths[0].gameObject, l => l.enabled = false);
			return gun;
		}

		/// <summary>
		/// The IR beam: a ray 100 m long that stays on what it hits, telling it IRShotHit.
		/// </summary>
		static GameObject IRShotPrefab()
		{
			GameObject shot = Prefab("IRShot");
			Add<FPoolableBehaviour>(shot);
			Add<FIRShot>(shot, s =>
			{
				s.damage = new FDamage(IRDamage) { type = FDamageType.IR };
				s.range = 1000f;
				s.lifeSpan = 0.3f;
				s.destroyOnHit = false;
				s.kickback = false;
				s.hitMessage = "IRShotHit";
			});
			return shot;
		}

		/// <summary>
		/// A lock marker (the effects pool's first 3D GUI prototype): a graphic for each target status,
		/// a beep quickening while it locks and a tone once locked.
		/// </summary>
		static GameObject LockMarkerPrefab()
		{
			GameObject marker = Prefab("LockMarker");
			FPoolableBehaviour pooled = Add<FPoolableBehaviour>(marker);
			FGeneralSoundEmitter emitter = Emitter(marker, FAudioLayer.GUI);
			FWeaponPointerTargetStatus[] shown = { FWeaponPointerTargetStatus.Enemy, FWeaponPointerTargetStatus.Friendly, FWeaponPointerTargetStatus.PreLocking, FWeaponPointerTargetStatus.Locking, FWeaponPointerTargetStatus.Locked };
			FWeaponPointerTarget target = Add<FWeaponPointerTarget>(marker, t =>
			{
				t.poolBehaviour = pooled;
				t.billboard = true;
				t.minDist = 50f;
				t.maxDist = 3000f;
				t.statusGraphics = System.Array.ConvertAll(shown, st => Data.New<FWeaponPointerTargetGraphics>(g =>
				{
					g.status = st;
					g.pointer = Obj(st.ToString(), marker.transform);
					g.pointer.SetActive(false);
				}));
			});
			Add<FWeaponPointerSoundController>(marker, s =>
			{
				s.pointer = target;
				s.emitter = emitter;
				s.lockingSound = new FSound { clip = AudioClip.Create("LockBeep", 2205, 1, 44100, false) };
				s.lockedSound = new FSound { clip = AudioClip.Create("LockTone", 22050, 1, 44100, false) };
				s.targetlostSound = new FSound { clip = AudioClip.Create("LockLost", 4410, 1, 44100, false) };
				s.lockingmaxtime = 0.5f;
				s.stepTime = 0.05f;
			});
			return marker;
		}
	}
}
