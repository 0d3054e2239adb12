using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The game scene's in-game parts beside the world: the scenario's limits, its map (bounds, art
	/// and the homes' markers), the TV cameras, the hangar door, the lane traffic on the field road,
	/// a tractor working a field, the spectators at the hangar, a guard on the control tower who
	/// hears and watches the vehicles, the hangar approach's landing tip and the pickups over the
	/// tractor's field; on the HUD the out-of-scenario warning, the briefing, the map panel, the
	/// in-game setup and the tips.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		public const float ScenarioHalfSize = 5000f;
		public const float TvCameraHeight = 450f;
		public const string HangarDoor = "HangarDoor";
		public const string LandingTip = "LandingTip";
		public const float RoadX = -600f;
		public const string GunPickup = "GunPickup";
		public const string BatteryPickup = "BatteryPickup";
		public const string RepairPickup = "RepairPickup";

		static void InGameParts(string scene)
		{
			Limits();
			MapInfo(scene);
			TvCameras();
			Doors(scene);
			Traffic();
			Tractor();
			Spectators();
			Guard();
			LandingTipTrigger();
			Pickups();
		}

		static Transform Home(string name)
		{
			return GameObject.Find("VehicleHomes/" + name).transform;
		}

		/// <summary>
		/// The scenario's limits: four volumes beyond its edges (ScenarioHalfSize from the centre); the
		/// local pilot flying into one is warned, and brought back home unless he turns back.
		/// </summary>
		static void Limits()
		{
			Transform limits = Obj("ScenarioLimits").transform;
			float depth = ScenarioHalfSize * 2f;
			Vector3[] sides = { Vector3.right, -Vector3.right, Vector3.forward, Vector3.back };
			foreach (Vector3 side in sides)
			{
				FScenarioLimits limit = Make<FScenarioLimits>("Limit", limits);
				limit.gameObject.layer = IgnoreRaycastLayer;
				limit.transform.position = side * (ScenarioHalfSize + depth * 0.5f) + new Vector3(0f, 4500f, 0f);
				// The east and west volumes run the whole length, the north and south ones fit between.
				Vector3 across = side.x != 0f ? new Vector3(0f, 0f, depth * 3f) : new Vector3(depth, 0f, 0f);
				Trigger(limit.gameObject, new Vector3(Mathf.Abs(side.x), 0f, Mathf.Abs(side.z)) * depth + across + new Vector3(0f, 11000f, 0f));
			}
		}

		/// <summary>
		/// The map: the scenario's bounds and art (Prefabs.MapsRoot/scene), and a marker with its name
		/// on each home.
		/// </summary>
		static void MapInfo(string scene)
		{
			Make<FMapScenarioInfo>("MapInfo", null, m =>
			{
				m.scenarioSize = new Vector3(ScenarioHalfSize * 2f, 3000f, ScenarioHalfSize * 2f);
				m.bottomLeftCorner = new Vector3(-ScenarioHalfSize, 0f, -ScenarioHalfSize);
				m.mapGUI = Data.New<FResource>(r => { r.resourcePath = Prefabs.MapsRoot; r.resourceName = scene; });
			});
			foreach (string home in new[] { StartHome, Hangar, Helipad })
			{
				Add<FMapObject>(Home(home).gameObject, o =>
				{
					o.type = home == StartHome ? FMapObject.Type.AirportRunway : FMapObject.Type.Airport;
					o.displayName = true;
					o.nameToDisplay = home;
				});
			}
		}

		/// <summary>
		/// The TV cameras the TV game camera shows (the nearest that sees the vehicle, of those nearer
		/// than the 1000 the camera search keeps): rows of them on masts TvCameraHeight high, above
		/// the highest the field is flown (400), 500 apart from south of the field to its north, one
		/// every 1000 along a row, all looking north and level through a wide lens (120 degrees); the
		/// one shown turns toward the vehicle, the others keep their rest. A camera counts what lies
		/// within its view's bounds as seen, also what lies within them behind it; these count only the
		/// lower half of their view, which behind them lies above them, where no vehicle flies, so the
		/// one chosen has the vehicle in front of it. Anywhere over the field, from the ground up to
		/// 400, the vehicle is in the view of one in range.
		/// </summary>
		static void TvCameras()
		{
			Transform tv = Make<FScenarioCameraController>("TvCameras", null, c => c.cameraSelType = FScenarioCameraController.BestCameraSelectionType.BestDist).transform;
			for (float z = -ScenarioHalfSize - 500f; z < ScenarioHalfSize; z += 500f)
			{
				for (float x = 500f - ScenarioHalfSize; x < ScenarioHalfSize; x += 1000f)
				{
					TvCamera(tv, new Vector3(x, TvCameraHeight, z));
				}
			}
		}

		static void TvCamera(Transform parent, Vector3 position)
		{
			Camera camera = Make<Camera>("TvCamera", parent, c => c.fieldOfView = 120f);
			camera.transform.position = position;
			Add<AudioListener>(camera.gameObject);
			Add<FScenarioCameraLookAt>(camera.gameObject, c =>
			{
				c.maxDistance = 4000f;
				c.toleranceRangeY = new Vector2(-0.5f, 0f);
				c.updateType = FUpdateType.LateUpdate;
				c.deltaTimeType = FDeltaTimeType.unityDeltaTime;
			});
		}

		/// <summary>
		/// The hangar's door, raised (open) as the scene starts; the game mode closes the doors it
		/// does not open when its round starts.
		/// </summary>
		static void Doors(string scene)
		{
			FScenarioDoorController doors = Make<FScenarioDoorController>("Doors", null, d => d.doorSceneSuffix = scene);
			FScenarioDoor door = Make<FScenarioDoor>(HangarDoor, doors.transform, d =>
			{
				d.name = HangarDoor;
				d.type = FScenarioDoorType.Position;
				d.doorTr = d.transform;
				d.closedPosition = Home(Hangar).position + new Vector3(0f, 15f, -150f);
				d.openedPosition = d.closedPosition + new Vector3(0f, 30f, 0f);
			});
			door.transform.position = door.openedPosition;
		}

		/// <summary>
		/// The field road with its lane: a van comes every four to eight seconds at the south edge of
		/// the scenario and drives north to the lane's end, beyond the north edge.
		/// </summary>
		static void Traffic()
		{
			FRoadSystemController roads = Make<FRoadSystemController>("Roads", null, r => r.roadSize = new Vector2(80f, 1f));
			FScenarioRoad road = Make<FScenarioRoad>("FieldRoad", roads.transform, r => { r.info.name = "Field Road"; r.info.type = "Road"; });
			roads.roads = new FScenarioRoad[] { road };
			FScenarioCarLaneHandler lane = Make<FScenarioCarLaneHandler>("NorthLane", road.transform, l => l.wantedCarsModels = new string[] { Prefabs.Van });
			lane.carLibrary = Add<FResourceLibraryMono>(lane.gameObject, c =>
			{
				c.notStaticLibrary = true;
				c.library = Data.New<FResourceLibrary>(l =>
				{
					l.libraryName = Prefabs.CarsRoot;
					l.resources = new FResource[] { Data.New<FResource>(r => { r.resourcePath = Prefabs.CarsRoot; r.resourceName = Prefabs.Van; }) };
				});
			});
			lane.waypoints = new Transform[] { Point("LaneStart", lane.transform, new Vector3(RoadX, 0f, -ScenarioHalfSize)), Point("LaneEnd", lane.transform, new Vector3(RoadX, 0f, ScenarioHalfSize + 1000f)) };
		}

		static Transform Point(string name, Transform parent, Vector3 position)
		{
			Transform t = Obj(name, parent).transform;
			t.position = position;
			return t;
		}

		/// <summary>
		/// A tractor going round a field east of the runway (a kinematic mover on its waypoints).
		/// </summary>
		static void Tractor()
		{
			GameObject tractor = Obj("Tractor");
			Vector3[] corners = { new Vector3(400f, 0f, 600f), new Vector3(900f, 0f, 600f), new Vector3(900f, 0f, 1100f), new Vector3(400f, 0f, 1100f) };
			tractor.transform.position = corners[0];
			FPathPlannerWaypoints route = Add<FPathPlannerWaypoints>(tractor, p =>
			{
				p.cycleWaypoints = true;
				p.waypoints = new FWaypoint[corners.Length];
				for (int i = 0; i < corners.Length; i++)
				{
					p.waypoints[i] = new FWaypoint { transform = Point("Corner" + i, null, corners[i]), radius = 10f };
				}
			});
			Add<FMoverKinematic>(tractor, m => { m.pathPlanner = route; m.transformToMove = tractor.transform; m.maxSpeed = 40f; m.maxAcceleration = 40f; });
		}

		/// <summary>
		/// The spectators by the hangar (a crowd of one group).
		/// </summary>
		static void Spectators()
		{
			FAnimatedCrowdController crowd = Make<FAnimatedCrowdController>("Spectators", null);
			crowd.transform.position = Home(Hangar).position + new Vector3(-200f, 0f, 200f);
			crowd.crowdGroups = new FAnimatedCrowdGroup[] { Make<FAnimatedCrowdGroup>("Group", crowd.transform) };
		}

		/// <summary>
		/// A guard on the control tower beside the runway, facing its start: he hears the loudest
		/// engine and watches the most visible vehicle in his field of view (the ground hides what is
		/// behind it), turning to it.
		/// </summary>
		static void Guard()
		{
			GameObject guard = Obj("Guard");
			guard.transform.position = new Vector3(60f, 60f, 500f);
			guard.transform.rotation = Quaternion.LookRotation(Vector3.back);
			Add<FSoundListener>(guard, l => l.soundCollisionMask = 1 << GroundLayer);
			FVisionObserver eyes = Add<FVisionObserver>(guard, o =>
			{
				o.checkFieldOfView = true;
				o.fieldOfView = 120f;
				o.visionCollisionMask = 1 << GroundLayer;
			});
			Add<VisionAwareness>(guard, a => { a.visionObserver = eyes; a.lookAtTarget = true; });
		}

		/// <summary>
		/// The hangar approach: flying into it shows the landing tip for five seconds.
		/// </summary>
		static void LandingTipTrigger()
		{
			GameObject approach = Obj("HangarApproach");
			approach.layer = IgnoreRaycastLayer;
			approach.transform.position = Home(Hangar).position + new Vector3(-400f, 150f, 0f);
			Trigger(approach, new Vector3(200f, 400f, 600f));
			FTrigger trigger = Add<FTrigger>(approach, t => t.useTriggererRootRigidbody = true);
			Add<FTriggerGUITip>(approach, t => { t.guiTipName = LandingTip; t.trigger = trigger; t.displayTime = 5f; });
		}

		/// <summary>
		/// The pickups in the air over the tractor's field, for the local pilot flying into them: a
		/// gun fitted in the nose bay, a battery that recharges and a kit that repairs 30 health. A
		/// pickup hides once taken and comes back after ten seconds.
		/// </summary>
		static void Pickups()
		{
			Pickup(GunPickup, FVehicleAddonTrigger.AddonType.RegularAddon, new Vector3(300f, 200f, 800f), p => p.addonName = Prefabs.Gun);
			Pickup(BatteryPickup, FVehicleAddonTrigger.AddonType.SimpleBattery, new Vector3(300f, 200f, 1000f), p => { });
			Pickup(RepairPickup, FVehicleAddonTrigger.AddonType.SimpleRepair, new Vector3(300f, 200f, 1200f), p => p.multiplierValue = 30f);
		}

		static void Pickup(string name, FVehicleAddonTrigger.AddonType type, Vector3 position, System.Action<FVehicleAddonTrigger> set)
		{
			FVehicleAddonTrigger pickup = Make<FVehicleAddonTrigger>(name, null, p =>
			{
				p.powerUpType = type;
				p.disableAfterTrigger = true;
				p.reactivateTime = 10f;
				set(p);
			});
			pickup.gameObject.layer = IgnoreRaycastLayer;
			pickup.transform.position = position;
			Trigger(pickup.gameObject, new Vector3(30f, 30f, 30f));
			pickup.toDisableGOs = new GameObject[] { Obj("Crate", pickup.transform) };
		}

		/// <summary>
		/// The HUD's parts: the out-of-scenario warning (its static sound) with the black and white fades, the mission
		/// panel (in the pause menu's panel), the map panel with its button and the pause menu's map, the
		/// in-game setup panel with its vehicle tab, and the landing tip.
		/// </summary>
		static void HudParts(FGameGUIControllerRC hud, Transform ui, Transform game)
		{
			FGUIOUtOfScenarioScreen warning = Panel<FGUIOUtOfScenarioScreen>("OutOfScenarioPanel", ui);
			warning.staticBackground = Control<dfTiledSprite>("Static", warning.transform, true);
			warning.warningLabel = Control<dfLabel>("Warning", warning.transform, true);
			warning.audioName = LoaderSceneBuilder.OutOfScenarioStatic;
			hud.outOfScenarioWarningPanel = warning;
			hud.blackFade = Fade("BlackFade", ui);
			hud.whiteFade = Fade("WhiteFade", ui);

			// The briefing is the start panel's: it goes when the pause/start panel does.
			FGUIMissionPanel mission = Panel<FGUIMissionPanel>("MissionPanel", hud.pauseMenu.transform);
			mission.displayPanel = Control<dfScrollPanel>("Pages", mission.transform, true);
			mission.prevButton = Button("PrevButton", mission.transform, mission.gameObject, "Previous");
			mission.nextButton = Button("NextButton", mission.transform, mission.gameObject, "Next");
			hud.missionInfo = mission;
			hud.pauseMenu.missionPanel = mission;

			MapPanel(ui, game);
			hud.pauseMenu.mapSprite = Control<dfTextureSprite>("MapSprite", hud.pauseMenu.transform, true);
			hud.pauseMenu.mapPosition = new Rect(0.05f, 0.3f, 0.4f, 0.5f);
			hud.inGameSetup = InGameSetup(game);
			PlatformTip(LandingTip, game).Text = "Slow down and land on the strip";
		}

		static FGUI_BlackOverlay Fade(string name, Transform ui)
		{
			return Add<FGUI_BlackOverlay>(Control<dfPanel>(name, ui).gameObject);
		}

		/// <summary>
		/// The map panel (opened by the HUD's map button): the scenario's map in a zoomable panel with
		/// a marker cloned for each map object.
		/// </summary>
		static void MapPanel(Transform ui, Transform game)
		{
			FGUIMapController_rcp map = Panel<FGUIMapController_rcp>("MapPanel", ui, m => { m.maxMapSize = new Vector2(2048f, 2048f); m.defaultZoom = 0.5f; });
			map.mapPanel = Control<dfPanel>("Map", map.transform, true);
			map.mapPanel.Size = new Vector2(600f, 600f);
			map.mainMapSprite = Control<dfTextureSprite>("MapImage", map.mapPanel.transform, true);
			dfPanel marker = Control<dfPanel>("Marker", map.transform, true);
			map.mapElementPrototype = Add<FGUIMapElement>(marker.gameObject, e => { e.control = marker; e.mapController = map; });
			Controls(map.mapElementPrototype);
			marker.gameObject.SetActive(false);
			map.zoomProcessor = Add<FGUIMapZoomProcessor>(map.gameObject, z => { z.mapController = map; z.enabled = false; });
			Button("MapButton", game, map.gameObject, "ShowPanel");
			Button("CloseButton", map.transform, map.gameObject, "HidePanel");
		}

		/// <summary>
		/// The in-game setup panel on the HUD (its button slides it in and out) with the vehicle tab:
		/// the vehicle panel and a vehicle select panel.
		/// </summary>
		static FGUIInGameSetupPanel InGameSetup(Transform game)
		{
			FGUIInGameSetupPanel setup = Panel<FGUIInGameSetupPanel>("InGameSetupPanel", game);
			setup.GetComponent<dfPanel>().IsVisible = true;
			setup.slideInTween = Add<dfTweenVector3>(setup.gameObject);
			setup.slideOutTween = Add<dfTweenVector3>(setup.gameObject);
			Button("SetupButton", game, setup.gameObject, "Toggle");
			setup.vehicleSelectButton = ValueButton("VehicleTab", setup.transform, setup.gameObject, "ShowSetupSubPanel", 0);
			FGUIIGSVehiclePanel vehicle = Panel<FGUIIGSVehiclePanel>("VehiclePanel", setup.transform);
			vehicle.vehicleSelect = PersistentGuiBuilder.VehicleSelect(vehicle.transform);
			setup.vehiclePanel = vehicle;
			setup.setupSubPanels = new FGUIIGSSubPanel[]
			{
				new FGUIIGSSubPanel { name = "Vehicle", type = FGUIIGSType.Vehicle, subPanels = new FGUIGeneralSubPanel[] { vehicle, vehicle.vehicleSelect } },
			};
			return setup;
		}

		/// <summary>
		/// A tip the tip controller shows by name, switched off until then (the tip shows its objects by
		/// switching them on); its text.
		/// </summary>
		static dfLabel PlatformTip(string name, Transform parent)
		{
			FGUIPlatformTip tip = Make<FGUIPlatformTip>(name + "Tip", parent, t => t.name = name);
			dfLabel text = Control<dfLabel>("Text", tip.transform, true);
			text.gameObject.SetActive(false);
			tip.tips = new FGUIPlatformTip.FGUIPlatformTipSettings[] { new FGUIPlatformTip.FGUIPlatformTipSettings { platforms = new FRuntimePlatformHandler(), objects = new GameObject[] { text.gameObject } } };
			return text;
		}
	}
}
