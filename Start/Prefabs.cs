using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The prefabs the game loads from Resources, built from the game's parts and registered under
	/// their paths: the vehicle (FVehicleHandler: vehiclesRoot/name), the game mode
	/// (FGameModeHandler: gameModeRootPath/level or mode resource), the game camera (the scene
	/// controller's camera loader), and blank art for the menu posters.
	/// </summary>
	public static class Prefabs
	{
		public const string CamerasRoot = "Cameras";
		public const string CameraController = "CameraController";

		public static void Register()
		{
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Vehicle, Trainer());
			Resources.Register(GameCatalogue.GameModesRoot + "/" + GameCatalogue.FreeFlightPrefab, FreeFlight());
			Resources.Register(CamerasRoot + "/" + CameraController, GameCamera());
		}

		static GameObject Prefab(string name)
		{
			return Obj(name, PrefabRoot.transform);
		}

		/// <summary>
		/// An electric high-wing trainer: rigidbody and box, one propeller engine on the battery,
		/// the aerodynamic parts with their servos (realistic physics), the arcade flight model and
		/// the plane stabilizer.
		/// </summary>
		public static GameObject Trainer()
		{
			GameObject go = Prefab(GameCatalogue.Vehicle);
			Transform t = go.transform;
			Rigidbody rb = Add<Rigidbody>(go, r => { r.mass = 2f; r.drag = 0f; r.angularDrag = 0.5f; });
			Add<BoxCollider>(go, c => c.size = new Vector3(12f, 2f, 9f));

			FVehicleGraphics graphics = Make<FVehicleGraphics>("Graphics", t);

			FElectricEngine engine = Make<FElectricEngine>("Engine", t, e =>
			{
				e.inputId = InputId.Throttle;
				e.maxForce = 400f;
				e.forceVector = Vector3.forward;
				e.torqueVector = new Vector3(0f, 0f, 0.0005f);
				e.energyDrainRate = 0.005f;
				e.noiseInDb = 90f;
				e.realisticRotation = Quaternion.identity;
				e.arcadeRotation = Quaternion.identity;
			});
			engine.transform.localPosition = new Vector3(0f, 0f, 4f);

			FAerodynamicVehiclePart wing = AeroPart("Wing", t, new Vector3(0f, 0.8f, 0.3f), 12f, 0.12f);
			FAerodynamicVehiclePart aileronLeft = AeroPart("AileronLeft", t, new Vector3(-4.5f, 0.8f, -0.2f), 1.2f, 0.05f);
			FAerodynamicVehiclePart aileronRight = AeroPart("AileronRight", t, new Vector3(4.5f, 0.8f, -0.2f), 1.2f, 0.05f);
			FAerodynamicVehiclePart elevator = AeroPart("Elevator", t, new Vector3(0f, 0.2f, -4.5f), 2.5f, 0.05f);
			FAerodynamicVehiclePart fin = AeroPart("Fin", t, new Vector3(0f, 0.8f, -4.6f), 1.5f, 0.05f, FAerodynamicSurface.Orientation.XAxis);
			FAerodynamicVehiclePart body = AeroPart("Fuselage", t, Vector3.zero, 0f, 0.3f);
			body.surfaces[0].noLift = true;

			BasicServo[] servos =
			{
				Servo("AileronLeftServo", aileronLeft.transform, InputId.Bank, Vector3.right, 1f),
				Servo("AileronRightServo", aileronRight.transform, InputId.Bank, Vector3.right, -1f),
				Servo("ElevatorServo", elevator.transform, InputId.Pitch, Vector3.right, -1f),
				Servo("RudderServo", fin.transform, InputId.Yaw, Vector3.up, 1f),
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

			RCPlaneArcadePhysics arcade = Add<RCPlaneArcadePhysics>(go, a =>
			{
				a.stabilizer = stabilizer;
				a.engines = new BasicEngine[] { engine };
				a.wingspan = 30f;
				a.regDrag = new Vector3(0.05f, 0.05f, 0.001f);
				a.drag = a.regDrag;
				a.stabilizingDrag = new Vector3(0.002f, 0.002f, 0f);
				a.angDrag = new Vector3(2f, 2f, 2f);
				a.elevator = 0.0002f;
				a.rudder = 0.0001f;
				a.ailerons = 0.0002f;
				a.autoElevatorSystem = true;
			});

			RCPlaneController plane = Add<RCPlaneController>(go, p =>
			{
				p.type = FVehicleType.Plane;
				p.name = GameCatalogue.Vehicle;
				p.vehicleTurnOnMode = VehicleController.VehicleTurnOnMode.Simple;
				p.this_rigidbody = rb;
				p.this_transform = t;
				p.graphics = graphics;
				p.engines = new BasicEngine[] { engine };
				p.servos = servos;
				p.stabilizer = stabilizer;
				p.arcadePhysicsCnt = arcade;
				p.maxHealth = 100f;
				p.collisionThreshold = 30f;
				p.groundHeightLayerMask = 1 << GameSceneBuilder.GroundLayer;
				p.defaultControlMode = FRCControlMode.Mode2;
				p.cameraInfos = Data.New<FCameraTarget>(c =>
				{
					c.defaultSetting.targetTransform = t;
					c.defaultSetting.distance = 25f;
					c.defaultSetting.height = 6f;
				});
			});
			return go;
		}

		static FAerodynamicVehiclePart AeroPart(string name, Transform parent, Vector3 position, float area, float drag, FAerodynamicSurface.Orientation normal = FAerodynamicSurface.Orientation.YAxis)
		{
			FAerodynamicVehiclePart part = Make<FAerodynamicVehiclePart>(name, parent, a =>
			{
				a.positiveDragCoeff = new Vector3(drag * 4f, drag * 4f, drag);
				a.negativeDragCoeff = a.positiveDragCoeff;
				a.surfaces = new FAerodynamicSurface[]
				{
					Data.New<FAerodynamicSurface>(s =>
					{
						s.surfaceNormal = normal;
						s.normal = normal == FAerodynamicSurface.Orientation.XAxis ? Vector3.right : Vector3.up;
						s.size = area;
					}),
				};
			});
			part.transform.localPosition = position;
			return part;
		}

		static BasicServo Servo(string name, Transform target, InputId input, Vector3 axis, float multiplier)
		{
			return Make<BasicServo>(name, target.parent, s =>
			{
				s.inputId = input;
				s.targetTransform = target;
				s.rotateVector = axis;
				s.minRot = -20f;
				s.maxRot = 20f;
				s.rotSpeed = 20f;
				s.inputMultiplier = multiplier;
				s.useBattery = true;
				s.energyDrainRate = 0.0005f;
			});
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

		/// <summary>
		/// The free-flight game mode of the scenario: starts at the runway home after a short
		/// countdown, no time limit.
		/// </summary>
		public static GameObject FreeFlight()
		{
			GameObject go = Prefab(GameCatalogue.FreeFlightPrefab);
			Add<FGameMode_FreeFlight_rcp3>(go, m =>
			{
				m.name = GameCatalogue.FreeFlight;
				m.description = "Free flight";
				m.startPositionName = GameSceneBuilder.StartHome;
				m.startCountdownTimer = 3f;
				m.allowScenarioSettings = true;
				m.allowColdFusionMode = true;
				m.retryRequiresReload = false;
				m.saveName = "FF";
			});
			return go;
		}

		/// <summary>
		/// The game camera controller with one follow camera.
		/// </summary>
		public static GameObject GameCamera()
		{
			GameObject go = Prefab(CameraController);
			Add<FCameraController>(go);
			return go;
		}
	}
}
