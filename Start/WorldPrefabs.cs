using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The streamed world's content, registered where the streamers load it: the terrain cells'
	/// levels of detail and the object grid's cells (bundles at the scene config's URL), the shared
	/// assets bundle, the areas' and daytimes' lightmaps, light probes, cubemaps and the hangar's
	/// mesh (bundles at the resources streamer's URL), the hangar's props, the pooled bush, the
	/// world's sounds and the planet scenario's camera and terrain cell.
	/// </summary>
	public static partial class Prefabs
	{
		public const string SoundsRoot = "Sounds";
		public const string AmbientSound = "Birds";
		public const string WindSound = "Wind";
		public const string FanSound = "Fan";
		public const string Bush = "Props/Bush";
		public const string PlanetCamera = "PlanetCamera";
		public const string PlanetCell = "Planet/Cell";
		public const string HangarProps = "HangarProps";
		public const string GroundMaterial = "Ground";

		static void World()
		{
			foreach (string sound in new[] { AmbientSound, WindSound, FanSound })
			{
				Resources.Register(SoundsRoot + "/" + sound, AudioClip.Create(sound, 44100 * 10, 1, 44100, false));
			}
			Resources.Register(Bush, Prop("Bush"));
			GameObject planetCamera = GameCamera();
			planetCamera.name = PlanetCamera;
			Add<FTerrain.TerrainCameraController>(planetCamera.GetComponentsInChildren<Camera>(true)[0].gameObject, t => t.resetEvery = new Vector3(GameSceneBuilder.OriginShift, 0f, GameSceneBuilder.OriginShift));
			Resources.Register(CamerasRoot + "/" + PlanetCamera, planetCamera);
			Resources.Register(PlanetCell, PlanetCellPrefab());

			AssetBundle shared = new AssetBundle();
			shared.Add(GroundMaterial, new Material(Shader.Find("Diffuse")) { name = GroundMaterial });
			AssetBundle.Register(StreamedSceneConfig.activeConfig.BundleURL(FSharedAssetsLoader.SceneDependenciesPostfix), shared);
			for (int x = 0; x < GameSceneBuilder.GridCells; x++)
			{
				for (int y = 0; y < GameSceneBuilder.GridCells; y++)
				{
					for (int lod = 0; lod < GameSceneBuilder.TerrainLods; lod++)
					{
						StreamedObject(TerrainCell(x, y, lod));
					}
					StreamedObject(ObjectCell(x, y));
				}
			}
			foreach (string daytime in GameSceneBuilder.Daytimes)
			{
				foreach (string owner in new[] { GameSceneBuilder.WorldLighting, GameSceneBuilder.RunwayArea, GameSceneBuilder.HangarArea })
				{
					string probes = GameSceneBuilder.Probes(owner, daytime);
					Streamed(probes, Resources.Load<LightProbes>(probes));
					Streamed(GameSceneBuilder.Lightmap(owner, daytime), new Texture2D(4, 4));
				}
				foreach (string area in GameSceneBuilder.Areas)
				{
					Streamed(GameSceneBuilder.Cube(area, daytime), new Cubemap(4, TextureFormat.RGB24, false));
				}
			}
			// The props stand in the hangar building (a streamed object keeps its place in the scene).
			GameObject props = Prop(HangarProps);
			props.transform.position = new Vector3(2000f, 1f, 300f);
			StreamedObject(props);
			Mesh hangar = new Mesh();
			hangar.vertices = new Vector3[] { new Vector3(-30f, 0f, -20f), new Vector3(30f, 0f, -20f), new Vector3(0f, 15f, 20f) };
			Streamed(GameSceneBuilder.HangarMesh, hangar);
		}

		/// <summary>
		/// A resources streamer asset: a bundle of one object at the streamer's URL for id.
		/// </summary>
		static void Streamed(string id, Object asset)
		{
			asset.name = id;
			AssetBundle bundle = new AssetBundle();
			bundle.Add(id, asset);
			AssetBundle.Register(ResourcesStreamer.BundleURL(id), bundle);
		}

		/// <summary>
		/// A streamed game object: a bundle whose main asset is the object, at the scene config's URL
		/// for its name.
		/// </summary>
		static void StreamedObject(GameObject root)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.Add(root.name, root);
			AssetBundle.Register(StreamedSceneConfig.activeConfig.BundleURL(root.name), bundle);
		}

		/// <summary>
		/// One level of detail of a terrain cell: a flat terrain on the cell's square, finer for
		/// level 0.
		/// </summary>
		static GameObject TerrainCell(int x, int y, int lod)
		{
			GameObject go = Prefab(GameSceneBuilder.TerrainCellName(x, y, lod));
			go.transform.position = GameSceneBuilder.CellCorner(x, y);
			TerrainData data = new TerrainData();
			data.heightmapResolution = lod == 0 ? 65 : 33;
			data.size = new Vector3(GameSceneBuilder.CellSize, 200f, GameSceneBuilder.CellSize);
			Add<Terrain>(go, t => t.terrainData = data);
			return go;
		}

		/// <summary>
		/// An object grid cell: a group of trees shown within 1500 m (its SLOD group, activated by
		/// the cell's loader) and four bushes from the patch pool around the cell's centre.
		/// </summary>
		static GameObject ObjectCell(int x, int y)
		{
			GameObject go = Prefab(GameSceneBuilder.ObjectCellName(x, y));
			Vector3 center = GameSceneBuilder.CellCorner(x, y) + new Vector3(GameSceneBuilder.CellSize, 0f, GameSceneBuilder.CellSize) * 0.5f;
			go.transform.position = center;
			SLODGroup_v2 trees = Make<SLODGroup_v2>("Trees", go.transform, s =>
			{
				s.center = center;
				MeshRenderer tree = Make<MeshRenderer>("Tree", s.transform, r => r.enabled = false);
				s.lods = new SLODGroup_v2.LODLevel[] { Data.New<SLODGroup_v2.LODLevel>(l =>
				{
					l.maxDistance = 1500f;
					l.renderers.components = new Renderer[] { tree };
					l.renderers.streamers = new int[] { -1 };
					l.renderers.instances = new int[] { -1 };
				}) };
			});
			Add<SLODGroupsLoader>(go, l => l.LodGroups = new SLODGroup_v2[] { trees });
			FPoolInstancePatchManager.PrototypeInstance[] bushes = new FPoolInstancePatchManager.PrototypeInstance[4];
			for (int i = 0; i < bushes.Length; i++)
			{
				bushes[i] = new FPoolInstancePatchManager.PrototypeInstance { position = center + new Vector3(i % 2 == 0 ? -200f : 200f, 0f, i < 2 ? -200f : 200f), rotation = Quaternion.identity };
			}
			Add<FPoolInstancePatchManager>(go, p => p.poolInstances = new FPoolInstancePatchManager.PrototypeInstancePool[] { new FPoolInstancePatchManager.PrototypeInstancePool { instances = bushes } });
			return go;
		}

		/// <summary>
		/// A planet terrain cell as the cell pool clones it: its mesh and its renderer (the airfield's
		/// ground holds the planes).
		/// </summary>
		static GameObject PlanetCellPrefab()
		{
			GameObject go = Prefab("PlanetCell");
			Add<FTerrain.PoolableCell>(go, c =>
			{
				c.meshFilter = Add<MeshFilter>(go);
				c.meshRenderer = Add<MeshRenderer>(go, r => r.sharedMaterial = new Material(Shader.Find("Diffuse")));
			});
			return go;
		}

		/// <summary>
		/// A small prop with a renderer and a box (trees, bushes).
		/// </summary>
		static GameObject Prop(string name)
		{
			GameObject go = Prefab(name);
			Add<MeshRenderer>(go);
			Add<BoxCollider>(go, c => c.size = new Vector3(2f, 2f, 2f));
			return go;
		}
	}
}
