using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The game scene's world: the sky with the sun, the global light and the daytimes' lightmaps;
	/// the weather with the wind sock, the wind particles, the hangar's fan and its sheltered wind
	/// volume; the sounds (one-shot pool, ambience, flight wind); the streaming system (resources
	/// streamer, grid streamers' controller and position updater, shared assets, mass object
	/// handlers and their pool); a 5 x 5 grid of 2 km terrain cells with two levels of detail and
	/// the object grid GridStreamer_0 (trees and bushes), with the desktop's streaming settings;
	/// the runway's and the hangar's streaming areas with their lightmaps, probes, cubemaps and
	/// buildings; the desktop's scene settings. The planet scenario has the planet terrain
	/// (FTerrain) instead of the terrain and object grids.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		public const string PlanetScene = "Planet";
		public const int CameraLayer = 9;
		public const int StreamingAreaLayer = 10;
		public const float CellSize = 2000f;
		public const int GridCells = 5;
		public const int TerrainLods = 2;
		public const string MainStreamer = "GridStreamer_0";
		public const string WorldLighting = "World";
		public const string RunwayArea = "RunwayArea";
		public const string HangarArea = "HangarArea";
		public static readonly string[] Areas = { RunwayArea, HangarArea };
		public const string Morning = "Morning";
		public static readonly string[] Daytimes = { Morning, "Day", "Evening", "Night" };
		// Each daytime begins at its hour and ends a second before the next one begins.
		static readonly int[] DaytimeHours = { 6, 10, 17, 20 };
		public const string HangarMesh = "HangarMesh";
		public const string RealtimeCubemap = "MainCubemapRenderer";
		public const float OriginShift = 1000f;
		public const float AreaSize = 1000f;
		public static readonly Vector3 CameraSafeOffset = new Vector3(60f, 2f, -100f);
		public const string Village = "Village";
		public static readonly Vector3 VillagePosition = new Vector3(0f, 0f, -10500f);

		public static string TerrainCellName(int x, int y, int lod)
		{
			return "TerrainCell_" + x + "_" + y + "_" + lod;
		}

		public static string ObjectCellName(int x, int y)
		{
			return "Objects_" + x + "_" + y;
		}

		/// <summary>
		/// The south-west corner of grid cell (x, y); the grid is centred on the origin.
		/// </summary>
		public static Vector3 CellCorner(int x, int y)
		{
			return new Vector3((x - GridCells * 0.5f) * CellSize, 0f, (y - GridCells * 0.5f) * CellSize);
		}

		public static string Lightmap(string owner, string daytime)
		{
			return owner + "_" + daytime + "_Lightmap";
		}

		public static string Probes(string owner, string daytime)
		{
			return owner + "_" + daytime + "_Probes";
		}

		public static string Cube(string owner, string daytime)
		{
			return owner + "_" + daytime + "_Cube";
		}

		static DaytimeSpan Span(int i)
		{
			return new DaytimeSpan(DaytimeHours[i] * 3600f, DaytimeHours[(i + 1) % DaytimeHours.Length] * 3600f - 1f) { name = Daytimes[i] };
		}

		static void World(string scene, SceneControllerGame_rcp3 controller)
		{
			LayerMask.SetLayerName(CameraLayer, StreamingArea.cameraLayer);
			LayerMask.SetLayerName(StreamingAreaLayer, StreamingArea.layerName);
			Sky();
			Weather();
			Wind();
			Streaming();
			foreach (string area in Areas)
			{
				Area(area);
			}
			GameObject.Find(RunwayArea).GetComponent<StreamingArea>().AddNeighbor(GameObject.Find(HangarArea).GetComponent<StreamingArea>(), true);
			if (scene == PlanetScene)
			{
				Planet(controller);
			}
			else
			{
				controller.generalScenarioSettings = StreamedWorld();
			}
			Sounds();
			SceneSettings();
		}

		/// <summary>
		/// The sky (Time of Day) with the game's time of day, the sun under it, the sky following the
		/// camera, the ground's global light, the shadow distance and the daytimes' lightmaps and
		/// probes for the runway strip.
		/// </summary>
		static void Sky()
		{
			TOD_Sky sky = Make<TOD_Sky>("Sky", null);
			Add<TOD_Time>(sky.gameObject);
			Add<FTimeOfDay>(sky.gameObject, t => { t.todSky = sky; t.getTime_FromTOD = true; t.timeUpdateRate = 0.25f; });
			Add<FSkyMover>(sky.gameObject, m => { m.followType = FSkyMover.FollowType.Camera; m.ignoreY = true; });
			Add<FGlobalLight>(sky.gameObject, g => g.globalLight = new Color(1f, 0.96f, 0.88f, 1f));
			Light sun = Make<Light>("Sun", sky.transform, l => { l.type = LightType.Directional; l.shadows = LightShadows.Soft; });
			Add<FLightShadowHandler>(sun.gameObject);
			Make<FShadowDistanceHandler>("ShadowDistance", null, h => { h.shadowRange = new Vector2(50f, 300f); h.maxHeight = 300f; h.layerMask = 1 << GroundLayer; });

			MeshRenderer strip = Make<MeshRenderer>("RunwayStrip", null, r => r.lightmapIndex = 0);
			Make<DaytimeLightmapsStreamer>("DaytimeLightmaps", null, d =>
			{
				d.daytimeLightmaps = new List<DaytimeLightmapsStreamer.DaytimeLightmaps>();
				for (int i = 0; i < Daytimes.Length; i++)
				{
					DaytimeLightmapsStreamer.DaytimeLightmapData map = new DaytimeLightmapsStreamer.DaytimeLightmapData { lightmapFar = Lightmap(WorldLighting, Daytimes[i]) };
					map.RegisterRenderer(strip);
					d.daytimeLightmaps.Add(new DaytimeLightmapsStreamer.DaytimeLightmaps(Span(i))
					{
						lightProbes = Probes(WorldLighting, Daytimes[i]),
						streamLMs = new List<DaytimeLightmapsStreamer.DaytimeLightmapData> { map },
					});
				}
			});
		}

		/// <summary>
		/// The weather: calm unless the level or the player sets a wind, which blows at full strength
		/// over the field from the ground up to 1000 m (a blank white intensity map).
		/// </summary>
		public static void Weather()
		{
			Make<WeatherController>("Weather", null, w =>
			{
				w.windTransform = Obj("WindDirection", w.transform).transform;
				w.windSettings = Data.New<WeatherController.WindSettings>(s => { s.windSpeed = 0f; s.speedUnit = SpeedUnits.ms; });
				w.update = true;
				w.randomUpdate = false;
				w.lerpSpeed = 5f;
				w.maxWindSpeedMs = 20f;
				w.shaderUpdateFrequency = 0.5f;
				GameObject field = Obj("AirfieldWind", w.transform);
				field.layer = IgnoreRaycastLayer;
				Trigger(field, new Vector3(20000f, 2000f, 20000f));
				Texture2D full = new Texture2D(4, 4);
				Color32[] white = new Color32[16];
				for (int i = 0; i < white.Length; i++)
				{
					white[i] = new Color32(255, 255, 255, 255);
				}
				full.SetPixels32(white);
				FWindAreaMap area = Add<FWindAreaMap>(field, a =>
				{
					a.intensityMap.maps = new FMultidimensionalMapSingleChannel[]
					{
						new FMultidimensionalMapSingleChannel { image = full, height = 0f },
						new FMultidimensionalMapSingleChannel { image = full, height = 1000f },
					};
					a.intensityMap.wantedMapChannel = FMapChannel.Red;
					a.intensityMap.mapMinHeight = -100f;
					a.intensityMap.mapMaxHeight = 1100f;
					a.intensityMap.processImagedOnSetup = true;
				});
				w.windAreas = new FWindArea[] { area };
			});
		}

		/// <summary>
		/// The wind's visible parts: the sock by the runway (its strength clip scrubbed by the wind),
		/// the dust particles, the hangar's fan blowing out of its door, and the hangar's inside,
		/// where the wind is heard at a fifth of its volume.
		/// </summary>
		static void Wind()
		{
			GameObject sock = Obj("WindSock");
			sock.transform.position = new Vector3(60f, 0f, 150f);
			Add<FWindSock>(sock, s =>
			{
				s.animation = Add<Animation>(sock);
				s.strengthAnimationName = "WindStrength";
				s.animation.AddClip(new AnimationClip(), s.strengthAnimationName);
				s.windDirectionTransform = Obj("Sock", sock.transform).transform;
				s.getWindPositionTransform = s.windDirectionTransform;
				s.maxWindIntensity = 20f * FUnitConverter.scale_factor;
			});
			GameObject dust = Obj("WindParticles", sock.transform);
			Add<FWindParticles>(dust, p => { p.emitter = Add<ParticleEmitter>(dust); p.updateRate = 0.5f; p.minEmission = 5; p.maxEmission = 40; });

			Vector3 hangar = new Vector3(2000f, 0f, 0f);
			GameObject fan = Obj("HangarFan");
			fan.transform.position = hangar + new Vector3(0f, 10f, 30f);
			fan.layer = IgnoreRaycastLayer;
			Add<FAirFan>(fan, f =>
			{
				f.name = "HangarFan";
				f.boxCollider = Trigger(fan, new Vector3(40f, 30f, 120f), new Vector3(0f, 0f, 60f));
				f.windSource = fan.transform;
				f.windStrength = 8f * FUnitConverter.scale_factor;
				f.minDistance = 5f;
				f.maxDistance = 120f;
				f.mainBody = fan.transform;
				f.fanTransform = Obj("Blades", fan.transform).transform;
				Add<AudioSource>(fan, a => a.loop = true);
				f.emitter = Add<FGeneralSoundEmitter>(fan, e => e.layer = FAudioLayer.Effects);
				f.sound = new FSound { clip = Resources.Load<AudioClip>(Prefabs.SoundsRoot + "/" + Prefabs.FanSound), loop = true };
			});
			GameObject shelter = Obj("HangarInside");
			shelter.transform.position = hangar + new Vector3(0f, 10f, 0f);
			shelter.layer = IgnoreRaycastLayer;
			Trigger(shelter, new Vector3(60f, 20f, 40f));
			Add<WindTriggerManager>(shelter, t => t.windVolume = 0.2f);
		}

		/// <summary>
		/// The sounds: the pool of one-shot sources, the ambience (birds all day) with its clip
		/// library, and the flight wind's looping source.
		/// </summary>
		static void Sounds()
		{
			GameObject pool = Obj("GenObjectPool");
			GameObject oneShot = Obj("OneShotSource", pool.transform);
			oneShot.SetActive(false);
			Add<AudioSource>(oneShot);
			Add<FGenObjectPool>(pool, p => p.prototypes = new FGenObjectPool.PrototypeDifinition[]
			{
				new FGenObjectPool.PrototypeDifinition { type = FGenObjectPool.ObjType.AudioSource, gameObject = oneShot, poolSize = 16, addWhenEmpty = 4, warnWhenEmpty = true },
			});

			Make<FResourceLibraryMono>("SoundLibrary", null, l => l.library = Data.New<FResourceLibrary>(lib =>
			{
				lib.libraryName = "Ambience";
				lib.resources = new FResource[] { Data.New<FResource>(r => { r.resourceName = Prefabs.AmbientSound; r.resourcePath = Prefabs.SoundsRoot; }) };
			}));
			GameObject ambience = Obj("Ambience");
			Add<FAmbientSoundController>(ambience, a =>
			{
				a.generalVolume = 1f;
				a.audio_sources = new FAudioSource[] { new FAudioSource { source = Add<AudioSource>(ambience) }, new FAudioSource { source = Add<AudioSource>(ambience) } };
				a.soundLibraries = new AmbientSoundLibrary[]
				{
					Data.New<AmbientSoundLibrary>(lib =>
					{
						lib.dayTime = DaytimeSpan.WholeDay;
						lib.soundLibrary = new FAmbientSound[] { Data.New<FAmbientSound>(s => { s.name = Prefabs.AmbientSound; s.loop = true; s.volume = 0.6f; }) };
					}),
				};
			});
			Make<FWindCreator>("FlightWind", null, w => w.windSource = Add<AudioSource>(w.gameObject, s => s.clip = Resources.Load<AudioClip>(Prefabs.SoundsRoot + "/" + Prefabs.WindSound)));
		}

		/// <summary>
		/// The streaming system: the resources streamer, the grid streamers' controller and the
		/// position updater (which follows the camera when the game mode lets it), the shared assets
		/// and their list, the static batching, the mass object handlers and the pool of bushes.
		/// </summary>
		static void Streaming()
		{
			ResourcesStreamer streaming = Make<ResourcesStreamer>("StreamingSystem", null);
			GameObject go = streaming.gameObject;
			Add<FGridStreamerController>(go);
			Add<FGridStreamerPositionUpdater>(go, u => u.updateRate = 0.3f);
			Add<FSharedAssetsLoader>(go, l => l.materialShaderAssociations = new FSharedAssetsLoader.MaterialShaderAssociation[]
			{
				new FSharedAssetsLoader.MaterialShaderAssociation { materialName = Prefabs.GroundMaterial, wantedShader = Shader.Find("Diffuse") },
			});
			Add<SceneAssetsList>(go, l => l.AddSharedAsset(Shader.Find("Diffuse")));
			Add<StaticBatchingController>(go);
			Add<CustomGrassShaderController>(go);

			GameObject mass = Obj("MassObjects");
			Add<FMassSLODHandler>(mass, MassGrid);
			Add<FMassPoolObjectHandler>(mass, MassGrid);
			Add<FInstancePatchManagerPool>(mass, p =>
			{
				p.parentInstances = true;
				p.poolPrototypes = new FPoolPrototype[] { new FPoolPrototype { prototype = Prefabs.Bush, instanceCount = 48, addKinematicRigidbody = false } };
			});
		}

		/// <summary>
		/// A mass object grid of 500 m cells over the world, with a 3.5 km working square around the
		/// camera.
		/// </summary>
		static void MassGrid<T>(FMassObjectHandler<T> h) where T : class
		{
			h.cellSizeInUnits = new Vector2(500f, 500f);
			h.workGridSizeInUnits = new Vector2(3500f, 3500f);
			h.indexGridSizeInUnits = new Vector2(12500f, 12500f);
			h.cellPoolPreAllocSize = 64;
			h.unloadBufferCapacity = 64;
			h.estimatedObjectsPerCell = 8;
			h.frustumCulling = false;
			h.perPriorityLoadSize = new int[] { 8, 8 };
			h.perPriorityUnloadSize = new int[] { 8, 8 };
		}

		/// <summary>
		/// The terrain grid (each cell's two levels streamed from their bundles, stitched to its
		/// neighbours), the object grid GridStreamer_0, and the desktop's streaming settings for
		/// them, which the scene controller holds.
		/// </summary>
		static FPlatformDependant_StreamingScenarioSettings StreamedWorld()
		{
			FUnityTerrainRoot terrain = Make<FUnityTerrainRoot>("Terrain", null, r =>
			{
				r.completeTerrainSize = new Vector2(GridCells * CellSize, GridCells * CellSize);
				r.cellGridWidth = GridCells;
				r.cellGridHeight = GridCells;
				r.runtimeLodSettings = new FTerrainRuntimeLODSettings[] { new FTerrainRuntimeLODSettings(), new FTerrainRuntimeLODSettings { detailObjectDensity = 0f, castShadows = false } };
				r.cells = new FUnityTerrainCell[GridCells * GridCells];
			});
			for (int i = 0; i < terrain.cells.Length; i++)
			{
				int x = i % GridCells, y = i / GridCells;
				terrain.cells[i] = Make<FUnityTerrainCell>("Cell_" + x + "_" + y, terrain.transform, c =>
				{
					c.terrainRoot = terrain;
					c.index = i;
					c.gridCoords = new Vector2(x, y);
					c.completeTerrainSize = terrain.completeTerrainSize;
					c.completeTerrainCellSize = new Vector2(CellSize, CellSize);
					c.lods = new FUnityTerrainCell.LOD[TerrainLods];
					for (int lod = 0; lod < TerrainLods; lod++)
					{
						c.lods[lod].streamer = new CGameObjectStreamer { bundlePath = TerrainCellName(x, y, lod) };
					}
				});
			}
			foreach (FUnityTerrainCell c in terrain.cells)
			{
				int x = (int)c.gridCoords.x, y = (int)c.gridCoords.y;
				c.left = x > 0 ? terrain.cells[c.index - 1] : null;
				c.right = x < GridCells - 1 ? terrain.cells[c.index + 1] : null;
				c.bottom = y > 0 ? terrain.cells[c.index - GridCells] : null;
				c.top = y < GridCells - 1 ? terrain.cells[c.index + GridCells] : null;
			}
			Add<FUnityTerrainGridStreamer>(terrain.gameObject, g => { g.terrainRoot = terrain; g.lodRadius = new int[] { 1, 2 }; g.lodLoadBatchLength = 2; });

			Make<FGridStreamer>(MainStreamer, null, g =>
			{
				g.name = MainStreamer;
				g.mode = FGridStreamer.Mode.StreamLODGroups;
				g.gridSize = terrain.completeTerrainSize;
				g.gridResolution = new Vector2(GridCells, GridCells);
				g.lodRadius = new int[] { 1 };
				g.lodLoadBatchLength = 2;
				g.lodUnloadBatchLength = 2;
				g.lodDontUseViewDir = true;
				g.cells = new FGridCellList(GridCells * GridCells);
				for (int i = 0; i < GridCells * GridCells; i++)
				{
					g.cells[i] = new FGridCell(new CGameObjectStreamer()) { name = ObjectCellName(i % GridCells, i / GridCells) };
				}
			});

			return Make<FPlatformDependant_StreamingScenarioSettings>("StreamingSettings", null, s => s.platforms = new FPlatformLoadInfo_StreamingScenarioSettings[]
			{
				Data.New<FPlatformLoadInfo_StreamingScenarioSettings>(p =>
				{
					p.name = "Desktop";
					p.platform.platforms = new RuntimePlatform[] { Application.platform };
					p.devices = new FPlatformDeviceInfo_StreamingScenarioSettings[]
					{
						Data.New<FPlatformDeviceInfo_StreamingScenarioSettings>(d =>
						{
							d.name = "Default";
							d.streamersSettings = new FGridStreamer_Settings[] { new FGridStreamer_Settings { streamerName = MainStreamer, viewDistance = 1, cameraBasedViewDistMultiplier = 0.7f, loadBatchLength = 2 } };
						}),
					};
				}),
			});
		}

		/// <summary>
		/// A streaming area of 1 km around the runway or the hangar: its box and the portal on the way
		/// in from the other area, the ground camera's safe place (its area info), its probe area,
		/// its per-daytime lightmaps, light probes and reflection cubemaps, and its building (a
		/// streamable LOD group set up as the editor leaves it: a block from afar, its painted walls
		/// once seen up close; the hangar's collision mesh streams with it and its props stream in
		/// on their own), whose paint takes the area's cubemap, as the HUD does; the runway's tower
		/// also reflects the live cubemap.
		/// </summary>
		static void Area(string name)
		{
			bool hangar = name == HangarArea;
			float x = hangar ? 2000f : 0f;
			GameObject go = Obj(name);
			go.layer = StreamingAreaLayer;
			go.transform.position = new Vector3(x, AreaSize * 0.5f, 0f);
			StreamingArea area = Add<StreamingArea>(go);
			area.areaColliders.Add(Trigger(go, new Vector3(AreaSize, AreaSize, AreaSize)));
			Add<StreamingAreaCollider>(go, c => c.streamingArea = area);
			StreamingAreaPortal portal = Make<StreamingAreaPortal>("Portal", go.transform, p => p.streamingArea = area);
			portal.gameObject.layer = StreamingAreaLayer;
			portal.transform.position = new Vector3(x + (hangar ? -550f : 550f), AreaSize * 0.5f, 0f);
			portal.portalCollider = Trigger(portal.gameObject, new Vector3(100f, AreaSize, AreaSize));
			area.areaPortals.Add(portal);
			Make<SACLightProbeArea>("ProbeArea", go.transform, p => { p.resolution = 50f; p.density = 1f; });
			LightmappedArea lightmapped = Add<LightmappedArea>(go, l =>
			{
				l.isBaked = true;
				l.localStreamingAreas = new StreamingArea[] { area };
				l.highResAreaMaps = new List<LightmappedArea.StreamedLightmapData>();
				l.areaProbes = new List<LightmappedArea.StreamedLightprobeData>();
			});
			area.lightmappedArea = lightmapped;
			FSACubemapStreamer cubes = Add<FSACubemapStreamer>(go, c => { c.streamingArea = area; c.isMainAreaCubemapStreamer = true; });
			area.genericObjects.Add(cubes);
			// The ground camera's safe place in the area, on the ground behind the home and off its
			// side, where it starts when the pilot switches to it.
			Transform safe = Obj("CameraSafePosition", go.transform).transform;
			safe.position = new Vector3(x, 0f, 0f) + CameraSafeOffset;
			Add<FAreaInfo>(go, a => { a.streamingArea = area; a.cameraSafePosition = safe; });

			GameObject building = Obj(name + "Building", go.transform);
			building.transform.position = new Vector3(x, 0f, 300f);
			MeshRenderer walls = Make<MeshRenderer>("Walls", building.transform, r => { r.sharedMaterial = new Material(Shader.Find("Reflective/Diffuse")) { name = name + "Paint" }; r.enabled = false; });
			MeshRenderer block = Make<MeshRenderer>("Block", building.transform);
			Add<FStaticCubemapHandler>(walls.gameObject, h =>
			{
				h.cubemapStreamer = cubes;
				h.advancedRenderers = new FStaticCubemapHandler.MaterialInfoAdvanced[] { new FStaticCubemapHandler.MaterialInfoAdvanced(walls) };
			});
			StreamableLODGroup group = Add<StreamableLODGroup>(building, g =>
			{
				g.streamingArea = area;
				g.size = 60f;
				if (hangar)
				{
					g.LODCollider = HangarCollider(building.transform);
				}
				g.SetLODs(new StreamableLODGroup.MyLOD[]
				{
					new StreamableLODGroup.MyLOD(building.transform, 0.1f, new Renderer[] { walls }),
					new StreamableLODGroup.MyLOD(building.transform, 0.01f, new Renderer[] { block }),
				});
				g.SetupDummyRenderer();
				g.PostProcessSetup();
			});
			area.AddLodObject(group);
			if (hangar)
			{
				Make<GameObjectStreamer>(Prefabs.HangarProps, building.transform, s => { s.loadOnEnable = true; s.unloadOnDisable = true; });
			}
			else
			{
				Make<FDynamicCubemapHandlerGUI>("HudCubemap", null);
				TowerReflection(building.transform);
			}

			for (int i = 0; i < Daytimes.Length; i++)
			{
				LightmappedArea.StreamedLightmapData map = new LightmappedArea.StreamedLightmapData { lightmapFar = Lightmap(name, Daytimes[i]), daytimeSpan = Span(i) };
				map.renderersInfo.Add(new FLightmappingUtils.AtlasInfo(walls) { lightmapIndex = 0 });
				lightmapped.highResAreaMaps.Add(map);
				lightmapped.areaProbes.Add(new LightmappedArea.StreamedLightprobeData { lightProbes = Probes(name, Daytimes[i]), daytimeSpan = Span(i) });
				cubes.daytimeCubemaps.Add(new FSACubemapStreamer.DaytimeCubemap { cubemapId = Cube(name, Daytimes[i]), dayTime = Span(i) });
			}
		}

		/// <summary>
		/// The control tower's glass, which reflects what the airfield's main cubemap camera renders
		/// (32 pixels a face, every 10 s, as the desktop's streaming settings say).
		/// </summary>
		static void TowerReflection(Transform building)
		{
			Camera probe = Make<Camera>(RealtimeCubemap, building, c => c.enabled = false);
			probe.transform.localPosition = new Vector3(0f, 30f, 0f);
			Add<RealtimeCubemapRenderer>(probe.gameObject, r =>
			{
				r.uniqueID = RealtimeCubemap;
				r.importance = 0;
				r.renderCamera = probe;
				r.textureSize = 32;
				r.renderDelayInSeconds = 10f;
			});
			Material glass = new Material(Shader.Find("Reflective/Diffuse")) { name = "TowerGlass" };
			Make<MeshRenderer>("Glass", building, r => r.sharedMaterial = glass);
			Add<RealtimeCubemapHandler>(building.gameObject, h => { h.preferredRendererID = RealtimeCubemap; h.materials = new Material[] { glass }; });
		}

		/// <summary>
		/// The hangar's collision mesh, streamed as its baked asset says.
		/// </summary>
		static StreamableAsset HangarCollider(Transform building)
		{
			MeshCollider shape = Make<MeshCollider>("HangarCollider", building);
			return Add<StreamableAsset>(shape.gameObject, a =>
			{
				a.isBaked = true;
				a.cachedGameObject = shape.gameObject;
				a.cachedTransform = shape.transform;
				StreamableAsset.ComponentRef part = Data.New<StreamableAsset.ComponentRef>(c => c.collider = shape);
				Serialized(part, "physicMeshID", HangarMesh);
				a.Components.Add(part);
			});
		}

		/// <summary>
		/// A serialized private field as the scene file gives it (the editor's bake wrote it).
		/// </summary>
		static void Serialized(object o, string field, object value)
		{
			o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
		}

		/// <summary>
		/// The desktop's scene settings: 3 km of view, nearer for small things on the ground, and the
		/// streaming areas' neighbours loaded with them; and the speed display's place on a wide
		/// screen.
		/// </summary>
		static void SceneSettings()
		{
			Make<FPlatformDependantSceneSettings>("SceneSettings", null, s => s.platforms = new FPlatformLoadInfo_SceneSettings[]
			{
				Data.New<FPlatformLoadInfo_SceneSettings>(p =>
				{
					p.name = "Desktop";
					p.platform.platforms = new RuntimePlatform[] { Application.platform };
					p.devices = new FPlatformDeviceInfo_SceneSettings[]
					{
						Data.New<FPlatformDeviceInfo_SceneSettings>(d =>
						{
							d.name = "Default";
							d.handleCameraDistance = true;
							d.mainCameraViewDistance = 3000f;
							d.layerViewDistances = new FLayerCullingInfo[]
							{
								new FLayerCullingInfo { layerName = "Default", maxViewDistance = 2500f },
								new FLayerCullingInfo { layerName = "Water", maxViewDistance = 1500f },
							};
							d.terrain_DetailDensity = 0.8f;
							d.terrain_DetailDistance = 120f;
							d.preloadAllNeighbours = true;
						}),
					};
				}),
			});
		}

		/// <summary>
		/// Places the HUD's speed display for the screen's aspect ratio.
		/// </summary>
		static void GuiPlacements()
		{
			TextMesh speed = UnityEngine.Object.FindObjectOfType<FGUISpeedDisplay>().timeDisplay_tm;
			Add<FGUIObjectPlacer>(speed.gameObject, p => p.guiPositions = Data.New<FGUIPositionHandler>(h => h.guiPositions.Add(new FGUIDevicePosition(0, new Vector3(-0.8f, 0.85f, 0f)) { scale = Vector3.one })));
		}

		/// <summary>
		/// The planet terrain: the world's database (its coordinate frame), a 64 km square of
		/// quadtree cells six levels deep (the deepest 1 km) on the sphere around the airfield, drawn
		/// from a pool of cells around the camera (the planet camera's terrain controller, which also
		/// moves the origin back to the camera every kilometre; the airfield's homes, areas and wind
		/// parts move with it), and a village whose detail follows the terrain's depth.
		/// </summary>
		static void Planet(SceneControllerGame_rcp3 controller)
		{
			controller.cameraLoader.platforms[0].devices[0].goResourceName = Prefabs.PlanetCamera;
			Make<FTerrain.PlanetDatabaseController>("PlanetDatabase", null, d =>
			{
				d.databaseName = "World";
				d.subDatabases = new FTerrain.Database[] { Data.New<FTerrain.Database>(db =>
				{
					db.name = "Elevation";
					db.dbType = FTerrain.Database.Type.Elevation;
					db.grid.size = new Vector2(36f, 18f);
					db.grid.range = new Vector4(-180f, 180f, 90f, -90f);
					db.grid.cellSizeInMetersAtEquator = new Vector2(40030000f / 36f, 40030000f / 36f);
				}) };
			});
			FTerrain.FTerrainController planet = FTerrain.FTerrainController.Create();
			planet.name = "Planet";
			planet.cellPrefab = Resources.Load<GameObject>(Prefabs.PlanetCell);
			planet.numberOfCellInstances = 64;
			FTerrain.FTerrain terrain = planet.terrain;
			terrain.creationMode = FTerrain.FTerrain.CreationMode.SphericOnOrigin;
			terrain.meshCreationMode = FTerrain.FTerrain.MeshCreationMode.Runtime;
			terrain.notAdjustedCenterWorlCoordinates = new Vector2d(9.0, 45.5);
			terrain.notAdjustedSize = new Vector2(64000f, 64000f);
			terrain.SetElevationMeshResolution(new Vector2(9f, 9f));
			for (int depth = 0; depth < 6; depth++)
			{
				terrain.Subdivide(2, 2);
			}
			terrain.quality = 0;
			terrain.SetCollisionType(FTerrain.Cell.CollisionType.NoCollision, true);
			// The terrain works out the area of each of its depths around the camera for its TerrainLODs.
			terrain.maxLODDepth = 6;
			foreach (string fixedPart in new[] { "VehicleHomes", RunwayArea, HangarArea, "WindSock", "HangarFan", "HangarInside" })
			{
				Add<FScenarioOffsetObject>(GameObject.Find(fixedPart));
			}
			PlanetVillage(planet);
		}

		/// <summary>
		/// A village south of the field: its houses while the terrain's deepest level of detail
		/// around the camera (its 1 km cells around the origin, which follows the camera) reaches it,
		/// a block while only the coarser ones do (blank art), so that flown towards and away it
		/// switches within the 3 km the camera draws. Its levels give the terrain's cell sizes: the
		/// terrain finds their depths.
		/// </summary>
		static void PlanetVillage(FTerrain.FTerrainController planet)
		{
			GameObject village = Obj(Village);
			village.transform.position = VillagePosition;
			Add<FScenarioOffsetObject>(village);
			Transform houses = Make<MeshRenderer>("Houses", village.transform).transform;
			Transform block = Make<MeshRenderer>("Block", village.transform).transform;
			FTerrain.TerrainLOD lod = Add<FTerrain.TerrainLOD>(village, l => l.lodLevels = new FTerrain.TerrainLOD.LODLevel[]
			{
				new FTerrain.TerrainLOD.LODLevel { cellSizeRange = new Vector2(64000f, 2000f), lods = new[] { block } },
				new FTerrain.TerrainLOD.LODLevel { cellSizeRange = new Vector2(2000f, 2000f), lods = new[] { houses } },
			});
			// It registers with the planet's terrain as it is enabled.
			Serialized(lod, "m_terrCtrl", planet);
		}
	}
}
