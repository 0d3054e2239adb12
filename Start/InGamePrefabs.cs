using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The in-game prefabs beside the vehicle and the modes: the game camera controller with its
	/// cameras, the lane traffic's van (the lane's car library) and the scenario's map art.
	/// </summary>
	public static partial class Prefabs
	{
		public const string FollowCamera = "Follow";
		public const string GroundCamera = "Ground";
		public const string TvCamera = "TV";
		public const string CarsRoot = "Cars";
		public const string Van = "Van";
		public const string MapsRoot = "Maps";

		/// <summary>
		/// The game camera controller: the Camera input cycles the follow camera, the ground camera
		/// (a camera man walking on the ground to below the vehicle, looking up at it and zooming
		/// in with the distance) and the TV camera (the scene's scenario cameras); the scripted
		/// modes take over with the cinematic camera. Only the follow camera starts active.
		/// </summary>
		public static GameObject GameCamera()
		{
			GameObject go = Prefab(CameraController);
			FGameCameraFollow follow = GameCameraOn<FGameCameraFollow>(go, "FollowCamera", FollowCamera, FCameraType.Follow, f =>
			{
				f.canLookBack = true;
				// Its field of view and bank mode are the settings' (MainController's camera settings).
				f.useStaticSettingForFOV = true;
				f.useStaticSettingForBankMode = true;
			});
			Add<Rigidbody>(follow.gameObject, r => { r.isKinematic = true; r.useGravity = false; });
			// The camera's trigger on the Camera layer loads the streaming areas it enters.
			follow.gameObject.layer = GameSceneBuilder.CameraLayer;
			Add<SphereCollider>(follow.gameObject, c => { c.isTrigger = true; c.radius = 1f; });

			FGameCameraAiFollow ground = GameCameraOn<FGameCameraAiFollow>(go, "GroundCamera", GroundCamera, FCameraType.Ai, g =>
			{
				g.navAgent = Add<NavMeshAgent>(g.gameObject);
				g.lookAtScript = Add<SmoothLookAt>(g.gameObject);
				g.posLayerMask = 1 << GameSceneBuilder.GroundLayer;
				g.posUpdateRayLength = 5000f;
				g.handleFov = true;
				g.minFOV = 20f;
				g.maxFov = 60f;
				g.minFovDist = 50f;
				g.maxFovDist = 500f;
			});
			ground.transform.localPosition = new Vector3(60f, 2f, -60f);

			FGameCameraScenario tv = Make<FGameCameraScenario>("TvCamera", go.transform, t =>
			{
				t.name = TvCamera;
				t.displayName = TvCamera;
				t.type = FCameraType.ScenarioCamera;
				t.cameraObject = t.gameObject;
				t.setScenarioCamTarget = true;
			});

			FGameCameraCinematic cinematic = GameCameraOn<FGameCameraCinematic>(go, "CinematicCamera", "Cinematic", FCameraType.Fixed, c => c.lookAt = true);
			ground.gameObject.SetActive(false);
			tv.gameObject.SetActive(false);
			cinematic.gameObject.SetActive(false);
			Add<FCameraController>(go, c =>
			{
				c.availableCameras = new FGameCamera[] { follow, ground, tv };
				c.cinematicCamera = cinematic;
			});
			return go;
		}

		/// <summary>
		/// A game camera of type T on its own object with a camera and an audio listener.
		/// </summary>
		static T GameCameraOn<T>(GameObject root, string objectName, string name, FCameraType type, System.Action<T> set) where T : FGameCamera
		{
			Camera camera = Make<Camera>(objectName, root.transform);
			Add<AudioListener>(camera.gameObject);
			return Add<T>(camera.gameObject, c =>
			{
				c.name = name;
				c.displayName = name;
				c.type = type;
				c.cameraObject = camera.gameObject;
				c.mainCamera = new Camera[] { camera };
				set(c);
			});
		}

		/// <summary>
		/// The lane traffic's van (a kinematic mover driving to the waypoint the lane gives it) and
		/// the blank map art of each scenario (its FMapScenarioInfo's map).
		/// </summary>
		static void ActorPrefabs()
		{
			GameObject van = Prefab(Van);
			FPathPlannerWaypoints route = Add<FPathPlannerWaypoints>(van);
			Add<FMoverKinematic>(van, m =>
			{
				m.pathPlanner = route;
				m.transformToMove = van.transform;
				m.maxSpeed = 140f;
				m.maxAcceleration = 140f;
			});
			Resources.Register(CarsRoot + "/" + Van, van);
			foreach (FScenarioInfo s in GameCatalogue.Scenarios())
			{
				Texture2D map = new Texture2D(2, 2);
				map.name = s.scenarioScene;
				Resources.Register(MapsRoot + "/" + s.scenarioScene, map);
			}
		}
	}
}
