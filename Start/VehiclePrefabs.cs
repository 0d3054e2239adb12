using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The vehicles (FVehicleHandler: vehiclesRoot/name) and their display models for the menu's
	/// preview (name + "_display"): an electric trainer plane and an electric fixed-pitch helicopter.
	/// A scene unit is 0.1 m (the game scene's generalScaleFactor 10): masses are kilograms, forces
	/// tenths of a newton, speeds tenths of a metre per second. Each stands on its landing gear (its
	/// spawn point under the gear), whose pad contact repairs it and whose energy receiver a charging
	/// pad recharges; its motor and servos have their sounds, it has its own stick rates and its
	/// painted body takes the pilot's colour. The trainer tells the HUD's channel buttons its gear.
	/// </summary>
	public static partial class Prefabs
	{
		public const string Paint = "Paint";
		public const string GearClip = "GearRetract";
		public const string BumpSound = "Bump";
		public const string CrashSound = "Crash";

		static void VehiclePrefabs()
		{
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Vehicle, Trainer());
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Vehicle + GameCatalogue.Display, Display(GameCatalogue.Vehicle, "PropellerBlur"));
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Heli, Helicopter());
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Heli + GameCatalogue.Display, Display(GameCatalogue.Heli, "RotorBlur"));
		}

		/// <summary>
		/// An electric high-wing trainer of 2 kg and 1.2 m span on a tricycle gear: rigidbody and
		/// body box, one propeller motor on the battery (1.2 kgf static thrust: about 20 m/s level,
		/// lift-off at about 12 m/s), the aerodynamic parts with their servos (realistic physics), the
		/// arcade flight model, the plane stabilizer, the wheel brakes, the retractable gear and the
		/// tail hook.
		/// </summary>
		public static GameObject Trainer()
		{
			GameObject go = Prefab(GameCatalogue.Vehicle);
			Transform t = go.transform;
			Rigidbody rb = Add<Rigidbody>(go, r => { r.mass = 2f; r.drag = 0f; r.angularDrag = 0.5f; });
			FVehicleGraphics graphics = Make<FVehicleGraphics>("Graphics", t);
			// The bay doors the cargo bay opens.
			graphics.mainAnimation = Make<FAnimation>("BayDoors", graphics.transform, d =>
			{
				d.animation = Add<Animation>(d.gameObject);
				d.animation.AddClip(new AnimationClip(), BayDoorClip);
			});
			PaintedBody(go, graphics.transform);
			// The parts' colliders sit on children (FVehicleCollider handles each as a part); the
			// body's player trigger tells coins and pickups who hit them.
			BoxCollider bodyBox = Make<BoxCollider>("Body", t, c => c.size = new Vector3(12f, 2f, 9f));
			Add<FPlayerTrigger>(bodyBox.gameObject);
			// Nose wheel ahead, main gear under the wing: the plane stands level, 2 units up.
			WheelCollider nose = Make<WheelCollider>("NoseWheel", t, w => w.radius = 0.4f);
			nose.transform.localPosition = new Vector3(0f, -1.6f, 4f);
			WheelCollider main = Gear(t, new Vector3(0f, -1.6f, -0.5f), new Vector3(3f, 0.2f, 0.8f), 0.4f).GetComponent<WheelCollider>();
			// The tail hook under the tail: its small trigger catches a carrier's arrestor cables.
			FPlaneHook hook = Make<FPlaneHook>("TailHook", t);
			hook.transform.localPosition = new Vector3(0f, -1.2f, -4.5f);
			hook.hookPos = hook.transform;
			Trigger(hook.gameObject, new Vector3(1f, 1f, 1f));
			// Addon bays: under the belly (cargo), in the nose (a gun) and under the wings (missiles, the
			// IR gun).
			Transform belly = Obj("BellyBay", t).transform;
			belly.localPosition = new Vector3(0f, -2f, 0f);
			Transform noseBay = Obj("NoseBay", t).transform;
			noseBay.localPosition = new Vector3(0f, 0f, 6f);
			Transform leftWing = Obj("LeftWingBay", t).transform;
			leftWing.localPosition = new Vector3(-3f, 0.4f, 1f);
			Transform rightWing = Obj("RightWingBay", t).transform;
			rightWing.localPosition = new Vector3(3f, 0.4f, 1f);
			FVehicleAddonController bays = Add<FVehicleAddonController>(go, c => c.addonSlots = new FVehicleAddonBay[]
			{
				new FVehicleAddonBay { holder = belly },
				new FVehicleAddonBay { holder = noseBay },
				new FVehicleAddonBay { holder = leftWing },
				new FVehicleAddonBay { holder = rightWing },
			});

			FElectricEngine engine = Make<FElectricEngine>("Engine", t, e =>
			{
				e.inputId = InputId.Throttle;
				e.maxForce = 120f;
				e.forceVector = Vector3.forward;
				e.torqueVector = new Vector3(0f, 0f, 0.0005f);
				e.energyDrainRate = 0.005f;
				e.noiseInDb = 90f;
				e.realisticRotation = Quaternion.identity;
				// Arcade physics tilts the thrust a little upward.
				e.arcadeRotation = Quaternion.Euler(-10f, 0f, 0f);
			});
			engine.transform.localPosition = new Vector3(0f, 0f, 4f);
			EngineSound(engine);
			// What the guards hear (the engine, by its power) and see.
			engine.soundEmitter = Add<FSoundEmitter>(engine.gameObject);
			Add<FVisionEmitter>(go, v => v.visibilityAtOrigin = 100f);

			// Surfaces in scene units (FAerodynamicSurface.size, scaled by the part's sizeMultiplier),
			// drag coefficients along each surface's normal.
			FAerodynamicVehiclePart wing = AeroPart("Wing", t, new Vector3(0f, 0.8f, 0.3f), 0.32f, 1f);
			FAerodynamicVehiclePart aileronLeft = AeroPart("AileronLeft", t, new Vector3(-4.5f, 0.8f, -0.2f), 0.04f, 1f);
			FAerodynamicVehiclePart aileronRight = AeroPart("AileronRight", t, new Vector3(4.5f, 0.8f, -0.2f), 0.04f, 1f);
			FAerodynamicVehiclePart elevator = AeroPart("Elevator", t, new Vector3(0f, 0.2f, -4.5f), 0.08f, 1f);
			FAerodynamicVehiclePart fin = AeroPart("Fin", t, new Vector3(0f, 0.8f, -4.6f), 0.06f, 1f, FAerodynamicSurface.Orientation.XAxis);
			// A fin's span over its chord (its lift divides by pi times this ratio).
			fin.aspectRatio_Vertical = 1.5f;
			FAerodynamicVehiclePart body = AeroPart("Fuselage", t, Vector3.zero, 0.3f, 0.15f, FAerodynamicSurface.Orientation.ZAxis);
			body.surfaces[0].noLift = true;

			// The rudder turns the nose right on a positive yaw, as the arcade model and the
			// helicopter's tail do.
			BasicServo[] servos =
			{
				Servo("AileronLeftServo", aileronLeft.transform, InputId.Bank, Vector3.right, 20f, 1f),
				Servo("AileronRightServo", aileronRight.transform, InputId.Bank, Vector3.right, 20f, -1f),
				Servo("ElevatorServo", elevator.transform, InputId.Pitch, Vector3.right, 20f, -1f),
				Servo("RudderServo", fin.transform, InputId.Yaw, Vector3.up, 20f, -1f),
				// The brakes hold the plane while the motor idles on the ground.
				Make<BasicServo_WheelBrakes>("WheelBrakes", t, b =>
				{
					b.wheels = new WheelCollider[] { nose, main };
					b.inputSmallerThan = true;
					b.inputBrakeStart = 0.1f;
					b.maxBrakeTorque = 15f;
				}),
				// The retractable gear on the gear channel, lowered at the start: the clip runs from down
				// (0) to up (1) and the wheels are off while it is up. It sits on the vehicle, whose
				// network view sends its toggle to the other programs.
				Add<BasicServo_LandingGearAnimated>(go, g =>
				{
					g.inputId = InputId.CH5;
					g.animation = Make<Animation>("GearLegs", graphics.transform, a => a.AddClip(new AnimationClip(), GearClip));
					g.animationName = GearClip;
					g.gearDown = true;
					g.gearDownTime = 0f;
					g.gearUpTIme = 1f;
					g.animationLength = 1f;
					g.wheels = new WheelCollider[] { nose, main };
				}),
			};

			FVehicleStabilizer_Plane stabilizer = Add<FVehicleStabilizer_Plane>(go, s =>
			{
				s.settings = new StabilizationSettings[]
				{
					Stabilization(FDifficultyMode.Beginner, new Vector3(0.6f, 0.6f, 0.6f), new Vector3(1f, 1f, 1f)),
					Stabilization(FDifficultyMode.Medium, new Vector3(0.8f, 0.8f, 0.8f), new Vector3(0.6f, 0.6f, 0.6f)),
					Stabilization(FDifficultyMode.Advanced, Vector3.one, new Vector3(0.3f, 0.3f, 0.3f)),
					Stabilization(FDifficultyMode.Pro, Vector3.one, Vector3.zero),
				};
			});

			Add<RCPlaneArcadePhysics>(go, a =>
			{
				a.stabilizer = stabilizer;
				a.engines = new BasicEngine[] { engine };
				a.enginePowerMultiplier = 0.5f;
				a.wingspan = 46f;
				a.betterLift = true;
				a.regDrag = new Vector3(0.05f, 0.05f, 0.001f);
				a.drag = a.regDrag;
				a.stabilizingDrag = new Vector3(0.002f, 0.002f, 0f);
				a.angDrag = new Vector3(40f, 40f, 40f);
				a.elevator = 0.02f;
				a.rudder = 0.01f;
				a.ailerons = 0.02f;
				a.autoElevatorSystem = true;
			});

			InputRates(go, 0.7f, 0.9f, 1f);
			// The HUD's channel buttons: CH5 works the gear.
			Make<FGUIVehicle_CHButtonInfos>("ChannelButtons", t, b => b.descriptions = new string[] { "Gear" });

			Add<RCPlaneController>(go, p =>
			{
				p.addonController = bays;
				Controller(p, FVehicleType.Plane, rb, graphics, new BasicEngine[] { engine }, servos, stabilizer, -2f, 25f, 6f);
			});
			return go;
		}

		/// <summary>
		/// An electric fixed-pitch helicopter of 0.8 kg and 0.65 m length on skids: the main rotor on
		/// the battery (1.6 kgf: it hovers at half throttle) tilted by the pitch and roll servos, the
		/// tail rotor, the electronic stabilizer, the airframe's drags (some 12 m/s flat out) and an
		/// addon bay.
		/// </summary>
		public static GameObject Helicopter()
		{
			GameObject go = Prefab(GameCatalogue.Heli);
			Transform t = go.transform;
			Rigidbody rb = Add<Rigidbody>(go, r => r.mass = 0.8f);
			FVehicleGraphics graphics = Make<FVehicleGraphics>("Graphics", t);
			PaintedBody(go, graphics.transform);
			BoxCollider bodyBox = Make<BoxCollider>("Body", t, c => { c.size = new Vector3(1.8f, 2.4f, 9f); c.center = new Vector3(0f, 0f, -1.5f); });
			Add<FPlayerTrigger>(bodyBox.gameObject);
			Gear(t, new Vector3(0f, -1.6f, 0f), new Vector3(2.8f, 0.2f, 3.6f), 0f);
			Transform centerOfMass = Obj("CenterOfMass", t).transform;
			// An addon bay between the skids (the cargo bay).
			Transform belly = Obj("BellyBay", t).transform;
			belly.localPosition = new Vector3(0f, -1.4f, 0f);
			FVehicleAddonController bays = Add<FVehicleAddonController>(go, c => c.addonSlots = new FVehicleAddonBay[] { new FVehicleAddonBay { holder = belly } });

			// The rotor head: the pitch servo tilts it about x, the roll servo the swashplate in it about z.
			Transform head = Obj("RotorHead", t).transform;
			head.localPosition = new Vector3(0f, 2.2f, 0f);
			Transform swash = Obj("Swashplate", head).transform;
			FElectricEngine rotor = Make<FElectricEngine>("MainRotor", swash, e =>
			{
				e.inputId = InputId.Throttle;
				e.maxForce = 160f;
				e.forceVector = Vector3.up;
				e.forceAtPosition = true;
				e.energyDrainRate = 0.008f;
				e.noiseInDb = 85f;
				e.realisticRotation = Quaternion.identity;
				e.arcadeRotation = Quaternion.identity;
			});
			EngineSound(rotor);
			// The tail rotor pushes left from the tail: a positive yaw turns the nose right. The main
			// motor's load takes a little of its authority at full throttle.
			DualInputPropellerEngine tail = Make<DualInputPropellerEngine>("TailRotor", t, e =>
			{
				e.inputId = InputId.Yaw;
				e.inputId2 = InputId.Throttle;
				e.input2Multiplier = 0.3f;
				e.stabilizeTorque = false;
				e.negativeForce = true;
				e.maxForce = 6f;
				e.forceVector = -Vector3.right;
				e.forceAtPosition = true;
				e.realisticRotation = Quaternion.identity;
				e.arcadeRotation = Quaternion.identity;
			});
			tail.transform.localPosition = new Vector3(0f, 0.4f, -5.5f);
			BasicServo pitchServo = Servo("PitchServo", head, InputId.Pitch, Vector3.right, 6f, 1f);
			BasicServo rollServo = Servo("RollServo", swash, InputId.Bank, Vector3.forward, 6f, 1f);

			RCHeliElectronicStabilizer stabilizer = Add<RCHeliElectronicStabilizer>(go, s =>
			{
				s.heliType = RCHeliType.FixedPitch;
				s.pitchServo = pitchServo;
				s.rollServo = rollServo;
				s.mainEngine = rotor;
				s.rearEngine = tail;
				s.pitch.id = InputId.Pitch;
				s.roll.id = InputId.Bank;
				s.yaw.id = InputId.Yaw;
				s.throttle.id = InputId.Throttle;
				s.pitchPID.Kd = 0.3f;
				s.rollPID.Kd = 0.3f;
				// The attitude is held from the beginner's level to none for a pro; the beginner's
				// and medium pilot's forward speed and climb rate are damped too (the sideways speed
				// is not: its correction would push the wrong way, see RCHeliElectronicStabilizer).
				s.settings = new HeliStabilizationSettings[]
				{
					HeliStabilization(FDifficultyMode.Beginner, 1f, new Vector3(0f, 0.5f, 0.5f)),
					HeliStabilization(FDifficultyMode.Medium, 0.6f, new Vector3(0f, 0.3f, 0.3f)),
					HeliStabilization(FDifficultyMode.Advanced, 0.3f, Vector3.zero),
					HeliStabilization(FDifficultyMode.Pro, 0f, Vector3.zero),
				};
			});

			// Arcade physics: a quarter of the gravity, a quarter of the rotor's force.
			Add<VehicleArcadePhysics>(go, a => a.enginePowerMultiplier = 0.25f);

			// The helicopter answers the sticks quicker: its rates are a little lower.
			InputRates(go, 0.75f, 0.85f, 0.95f);

			Add<ElectricHeliController>(go, h =>
			{
				h.centerOfMass = centerOfMass;
				h.addonController = bays;
				// The airframe's drags in both physics models (VehicleController.ApplyDrag).
				h.useCustomDrags = true;
				h.useCustomDragInArcadeMode = true;
				h.drag = new Vector3(0.3f, 0.5f, 0.12f);
				h.angularDrag = new Vector3(4f, 2f, 2f);
				Controller(h, FVehicleType.Heli, rb, graphics, new BasicEngine[] { rotor, tail }, new BasicServo[] { pitchServo, rollServo }, stabilizer, -1.7f, 15f, 5f);
			});
			return go;
		}

		/// <summary>
		/// The vehicle's settings both vehicles share: its type and name (the prefab's), its parts
		/// (the arcade model is found on the vehicle), health, collision sounds, ground layer, wind,
		/// control mode, its spawn point (under the gear, at bottom) and the camera's distance and
		/// height.
		/// </summary>
		static void Controller(RCVehicleController c, FVehicleType type, Rigidbody rb, FVehicleGraphics graphics, BasicEngine[] engines, BasicServo[] servos, FVehicleStabilizerBase stabilizer, float bottom, float distance, float height)
		{
			Transform t = c.transform;
			c.type = type;
			c.name = c.gameObject.name;
			c.defaultControlMode = FRCControlMode.Mode2;
			c.vehicleTurnOnMode = VehicleController.VehicleTurnOnMode.Simple;
			c.this_rigidbody = rb;
			c.this_transform = t;
			c.graphics = graphics;
			c.engines = engines;
			c.servos = servos;
			c.stabilizer = stabilizer;
			c.energyReceivers = c.GetComponentsInChildren<EnergyReceiver>(true);
			c.maxHealth = 100f;
			c.collisionThreshold = 30f;
			c.enableVehicleAudioClip = LoaderSceneBuilder.VehicleOn;
			c.disableVehicleAudioClip = LoaderSceneBuilder.VehicleOff;
			// A hit shows the sparks at the contact for a moment, more of them the harder it is.
			GameObject sparks = Obj("HitEffect", t);
			c.generalHitEffect = Add<FGeneralHitEffect>(c.gameObject, h =>
			{
				h.hitEffect = sparks;
				h.hitEffectParticles = Add<ParticleEmitter>(sparks, p => p.emit = false);
			});
			// A hit plays its one-shot (VehicleController finds the handler among its children): a
			// bump, or a crash from the speed that damages the vehicle.
			Make<FCollisionSoundHandler>("CollisionSound", t, h =>
			{
				h.maxCollisionMagnitude = 2f * c.collisionThreshold;
				h.materialSounds = new FMaterialCollisionSound[]
				{
					new FMaterialCollisionSound
					{
						sounds = new FCollisionSound[]
						{
							new FCollisionSound { sound = new FSound { clip = AudioClip.Create(BumpSound, 11025, 1, 44100, false) }, valueRange = new Vector2(0f, 0.5f) },
							new FCollisionSound { sound = new FSound { clip = AudioClip.Create(CrashSound, 44100, 1, 44100, false) }, valueRange = new Vector2(0.5f, 1f) },
						},
					},
				};
			});
			c.groundHeightLayerMask = (1 << GameSceneBuilder.GroundLayer) | (1 << GameSceneBuilder.RoadLayer);
			// The air moves with the wind in realistic physics too.
			c.addWind = true;
			// The vehicle moves with the origin when the planet terrain moves it back to the camera.
			Add<FScenarioOffsetObject>(c.gameObject);
			c.spawnTransform = Obj("SpawnPoint", t).transform;
			c.spawnTransform.localPosition = new Vector3(0f, bottom, 0f);
			c.cameraInfos = Data.New<FCameraTarget>(i =>
			{
				i.defaultSetting.targetTransform = t;
				i.defaultSetting.targetRigidbody = rb;
				i.defaultSetting.distance = distance;
				i.defaultSetting.height = height;
			});
		}

		/// <summary>
		/// The vehicle's own rates, which the trim screens' rate button goes round instead of the input
		/// controller's defaults: the sticks' travel at low, medium and high rate.
		/// </summary>
		static void InputRates(GameObject go, float low, float medium, float high)
		{
			Add<FVehicleInputRates>(go, r =>
			{
				r.lowRate = LoaderSceneBuilder.Rate(FInputController.InputRateType.Low, low);
				r.medRate = LoaderSceneBuilder.Rate(FInputController.InputRateType.Med, medium);
				r.highRate = LoaderSceneBuilder.Rate(FInputController.InputRateType.High, high);
			});
		}

		/// <summary>
		/// The landing gear's contact part at position: a low box (size, about the gear's axle) that
		/// repairs the vehicle on a landing pad (FLandingGear) and takes a charging pad's energy
		/// (EnergyReceiver, tagged for ChargingPad); with a wheel of radius, the gear rolls and tells
		/// when it is on the ground, and the box stays clear of the ground above the wheel's bottom
		/// (a box down there drags along the ground once the plane tilts).
		/// </summary>
		static FLandingGear Gear(Transform parent, Vector3 position, Vector3 size, float radius)
		{
			GameObject gear = Obj("Gear", parent);
			gear.transform.localPosition = position;
			gear.tag = "EnergyReceiver";
			if (radius > 0f)
			{
				Add<WheelCollider>(gear, w => w.radius = radius);
			}
			Add<BoxCollider>(gear, c => c.size = size);
			Add<EnergyReceiver>(gear);
			return Add<FLandingGear>(gear, g => g.repairWhenLanded = true);
		}

		/// <summary>
		/// The painted body under parent, whose paint (an instance per vehicle) the colour handler on
		/// the vehicle tints with the pilot's colour (SetMainColor).
		/// </summary>
		static void PaintedBody(GameObject go, Transform parent)
		{
			Material paint = new Material(Shader.Find("Diffuse"));
			paint.name = Paint;
			Make<MeshRenderer>("Body", parent, r => r.sharedMaterial = paint);
			Add<FCustomColorHandlerVehicle>(go, c =>
			{
				c.instanceMaterials = true;
				c.defaultColor = Color.yellow;
				c.handledMaterials = new FCustomColorHandlerMaterialInfo[] { Data.New<FCustomColorHandlerMaterialInfo>(m => { m.material = paint; m.changeColor = true; }) };
			});
		}

		/// <summary>
		/// The vehicle as the menu shows it: the painted body, a stand shown in display mode and the
		/// propeller or rotor blur shown in game mode.
		/// </summary>
		static GameObject Display(string vehicle, string blurName)
		{
			GameObject go = Prefab(vehicle + GameCatalogue.Display);
			PaintedBody(go, go.transform);
			GameObject stand = Obj("Stand", go.transform);
			GameObject blur = Obj(blurName, go.transform);
			Add<FDisplayModeObject>(go, d => d.displaySetups = new FDisplayModeSetup[]
			{
				Data.New<FDisplayModeSetup>(s => { s.wantedDisplayMode = FObjectDisplayMode.Display; s.gameObjects = new GameObject[] { stand }; s.displayZoom = 0; }),
				Data.New<FDisplayModeSetup>(s => { s.wantedDisplayMode = FObjectDisplayMode.Game; s.gameObjects = new GameObject[] { blur }; }),
			});
			return go;
		}

		/// <summary>
		/// The motor's sound: idle and full-power loops and a stop clip (blank clips), on its own
		/// sources.
		/// </summary>
		static void EngineSound(BasicEngine engine)
		{
			engine.soundController = Add<PropellerEngineSoundController>(engine.gameObject, s =>
			{
				s.idleSource = Source(engine.gameObject);
				s.highSource = Source(engine.gameObject);
				s.stopSource = Source(engine.gameObject);
				s.idleClip = AudioClip.Create(engine.name + "_idle", 44100, 1, 44100, false);
				s.highClip = AudioClip.Create(engine.name + "_high", 44100, 1, 44100, false);
				s.stopClip = AudioClip.Create(engine.name + "_stop", 22050, 1, 44100, false);
			});
		}

		static AudioSource Source(GameObject go)
		{
			return Add<AudioSource>(go, a => a.playOnAwake = false);
		}

		/// <summary>
		/// A sound emitter on layer with its own AudioSource on go.
		/// </summary>
		public static FGeneralSoundEmitter Emitter(GameObject go, FAudioLayer layer)
		{
			AudioSource source = Source(go);
			return Add<FGeneralSoundEmitter>(go, e => { e.audioSource = source; e.layer = layer; });
		}

		static FAerodynamicVehiclePart AeroPart(string name, Transform parent, Vector3 position, float size, float drag, FAerodynamicSurface.Orientation normal = FAerodynamicSurface.Orientation.YAxis)
		{
			FAerodynamicVehiclePart part = Make<FAerodynamicVehiclePart>(name, parent, a =>
			{
				a.positiveDragCoeff = Vector3.one * drag;
				a.negativeDragCoeff = a.positiveDragCoeff;
				a.surfaces = new FAerodynamicSurface[]
				{
					Data.New<FAerodynamicSurface>(s =>
					{
						s.surfaceNormal = normal;
						s.normal = normal == FAerodynamicSurface.Orientation.XAxis ? Vector3.right : normal == FAerodynamicSurface.Orientation.ZAxis ? Vector3.forward : Vector3.up;
						s.size = size;
					}),
				};
			});
			part.transform.localPosition = position;
			return part;
		}

		/// <summary>
		/// A servo on the battery turning target up to range degrees either way, with its sound
		/// (servo in, out and loop clips) played as its input moves.
		/// </summary>
		static BasicServo Servo(string name, Transform target, InputId input, Vector3 axis, float range, float multiplier)
		{
			BasicServo servo = Make<BasicServo>(name, target.parent, s =>
			{
				s.inputId = input;
				s.targetTransform = target;
				s.rotateVector = axis;
				s.minRot = -range;
				s.maxRot = range;
				s.rotSpeed = 20f;
				s.inputMultiplier = multiplier;
				s.useBattery = true;
				s.energyDrainRate = 0.0005f;
				s.advancedSoundInfo = true;
			});
			servo.soundController = Add<ServoSoundController>(servo.gameObject, s =>
			{
				s.sourceIn = Source(servo.gameObject);
				s.sourceOut = Source(servo.gameObject);
				s.sourceLoop = Source(servo.gameObject);
				s.servoIn = AudioClip.Create(name + "_in", 11025, 1, 44100, false);
				s.servoOut = AudioClip.Create(name + "_out", 11025, 1, 44100, false);
				s.servoLoop = AudioClip.Create(name + "_loop", 11025, 1, 44100, false);
				s.wantedLayer = FAudioLayer.ServoMotors;
			});
			return servo;
		}

		static StabilizationSettings Stabilization(FDifficultyMode mode, Vector3 input, Vector3 rotation)
		{
			return Data.New<StabilizationSettings>(s =>
			{
				s.difficultyMode = mode;
				s.inputStabilization = input;
				s.rotationStabilization = rotation;
			});
		}

		static HeliStabilizationSettings HeliStabilization(FDifficultyMode mode, float attitude, Vector3 inertia)
		{
			return Data.New<HeliStabilizationSettings>(s =>
			{
				s.difficultyMode = mode;
				s.rotationStabilization = Vector3.one * attitude;
				s.inertiaStabilization = inertia;
			});
		}
	}
}
