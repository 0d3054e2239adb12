using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Lighting per streaming area (JOBS.md F4): entering an area loads its lightmaps and its
    /// reflection cubemap, which the area's listeners take; the area left behind gives them up.
    /// </summary>
    public class LightingTests : EngineTest
    {
        const int CameraLayer = 20;

        public LightingTests()
        {
            LayerMask.SetLayerName(CameraLayer, StreamingArea.cameraLayer);
            LayerMask.SetLayerName(CameraLayer + 1, StreamingArea.layerName);
            FLightmapsManager.ClearLightmapArray();
            StreamingArea.mainArea = null;
            StreamingArea.previousArea = null;
            // BundleURL puts "file:///" before the path; the stand-in WWW reads "file:////tmp/..." as a
            // network share, so the path is given without its leading slash.
            ResourcesStreamer.StreamingAssetsPath = dataPath.TrimStart('/');
            FDaytime.SetTimeOfDay(12, 0, 0);
        }

        public override void Dispose()
        {
            ResourcesStreamer.StreamingAssetsPath = null;
            AssetBundle.ClearRegistered();
            LayerMask.SetLayerName(CameraLayer, "");
            LayerMask.SetLayerName(CameraLayer + 1, "");
            base.Dispose();
        }

        /// <summary>
        /// A streamed asset: its bundle file under the streaming assets and the bundle's content.
        /// </summary>
        void Bundle(string id, Object asset)
        {
            File.WriteAllBytes(Path.Combine(dataPath, id + ResourcesStreamer.DotBundleExt), new byte[1]);
            AssetBundle bundle = new AssetBundle();
            bundle.Add(id, asset);
            AssetBundle.Register(ResourcesStreamer.BundleURL(id), bundle);
        }

        /// <summary>
        /// A 100 x 100 area at x with the lightmap of one static renderer and a cubemap streamer, for
        /// the whole day, or for day (6-18) and night when night assets are given.
        /// </summary>
        Renderer Area(string name, float x, Texture2D lightmap, Cubemap cubemap, Texture2D nightLightmap = null, Cubemap nightCubemap = null)
        {
            GameObject go = new GameObject(name);
            go.layer = CameraLayer + 1;
            go.transform.position = new Vector3(x, 0f, 0f);
            StreamingArea area = go.AddComponent<StreamingArea>();
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(100f, 100f, 100f);
            area.areaColliders.Add(box);
            go.AddComponent<StreamingAreaCollider>().streamingArea = area;

            Renderer building = new GameObject(name + "_Building").AddComponent<MeshRenderer>();
            building.transform.position = new Vector3(x, 0f, 20f);
            LightmappedArea lightmapped = go.AddComponent<LightmappedArea>();
            lightmapped.localStreamingAreas = new StreamingArea[] { area };
            area.lightmappedArea = lightmapped;

            FSACubemapStreamer cubes = go.AddComponent<FSACubemapStreamer>();
            cubes.streamingArea = area;
            cubes.isMainAreaCubemapStreamer = true;
            area.genericObjects.Add(cubes);

            DaytimeSpan day = nightLightmap == null ? DaytimeSpan.WholeDay : new DaytimeSpan(6 * 3600, 18 * 3600);
            Daytime(name + "_day", day, lightmap, cubemap, building, lightmapped, cubes);
            if (nightLightmap != null)
            {
                Daytime(name + "_night", new DaytimeSpan(18 * 3600, 6 * 3600), nightLightmap, nightCubemap, building, lightmapped, cubes);
            }
            return building;
        }

        void Daytime(string id, DaytimeSpan span, Texture2D lightmap, Cubemap cubemap, Renderer building, LightmappedArea lightmapped, FSACubemapStreamer cubes)
        {
            Bundle(id + "_lightmap", lightmap);
            Bundle(id + "_cube", cubemap);
            LightmappedArea.StreamedLightmapData map = new LightmappedArea.StreamedLightmapData();
            map.lightmapFar = id + "_lightmap";
            map.daytimeSpan = span;
            FLightmappingUtils.AtlasInfo atlas = new FLightmappingUtils.AtlasInfo(building);
            atlas.lightmapIndex = 0;
            map.renderersInfo.Add(atlas);
            lightmapped.highResAreaMaps.Add(map);

            FSACubemapStreamer.DaytimeCubemap cube = new FSACubemapStreamer.DaytimeCubemap();
            cube.cubemapId = id + "_cube";
            cube.dayTime = span;
            cubes.daytimeCubemaps.Add(cube);
        }

        /// <summary>
        /// The plane's body, whose paint reflects the cubemap of the area it is in.
        /// </summary>
        static Renderer PlaneBody()
        {
            Renderer body = new GameObject("PlaneBody").AddComponent<MeshRenderer>();
            Material paint = new Material(Shader.Find("Reflective/Diffuse"));
            paint.SetTexture("_Cube", new Cubemap(4, TextureFormat.RGB24, false));
            body.sharedMaterial = paint;
            FDynamicCubemapHandler handler = body.gameObject.AddComponent<FDynamicCubemapHandler>();
            handler.childRenderers = new Renderer[] { body };
            handler.objectsToNotifyOnMatChange = new GameObject[0];
            FDynamicCubemapHandler.MaterialInfo info = new FDynamicCubemapHandler.MaterialInfo();
            info.cubemapProperty = "_Cube";
            info.sharedMaterials = new Material[] { paint };
            handler.materialsToHandle = new FDynamicCubemapHandler.MaterialInfo[] { info };
            return body;
        }

        static Transform StreamingCamera()
        {
            GameObject cam = new GameObject("Camera");
            cam.layer = CameraLayer;
            cam.AddComponent<SphereCollider>().radius = 1f;
            cam.AddComponent<Rigidbody>().isKinematic = true;
            cam.transform.position = new Vector3(0f, 0f, 500f);
            return cam.transform;
        }

        static Cubemap Cube()
        {
            return new Cubemap(4, TextureFormat.RGB24, false);
        }

        static int LightmapSlot(Texture2D lightmap)
        {
            LightmapData[] maps = LightmapSettings.lightmaps;
            for (int i = 0; maps != null && i < maps.Length; i++)
            {
                if (maps[i] != null && ReferenceEquals(maps[i].lightmapFar, lightmap))
                {
                    return i;
                }
            }
            return -1;
        }

        [Fact]
        public void EnteringAnAreaSwapsTheListenersCubemapAndTheLightmaps()
        {
            Texture2D lightmapA = new Texture2D(4, 4), lightmapB = new Texture2D(4, 4);
            Cubemap cubeA = Cube(), cubeB = Cube();
            Renderer buildingA = null, buildingB = null, body = null;
            Transform camera = null;
            EngineLoop.Build(() =>
            {
                new GameObject("Streaming").AddComponent<ResourcesStreamer>();
                buildingA = Area("AreaA", -50f, lightmapA, cubeA);
                buildingB = Area("AreaB", 50f, lightmapB, cubeB);
                camera = StreamingCamera();
                body = PlaneBody();
            });

            camera.position = new Vector3(-50f, 0f, 0f);
            EngineLoop.RunFor(2f);
            Assert.Same(cubeA, body.sharedMaterial.GetTexture("_Cube"));
            Assert.NotEqual(-1, LightmapSlot(lightmapA));
            Assert.Equal(LightmapSlot(lightmapA), buildingA.lightmapIndex);

            camera.position = new Vector3(50f, 0f, 0f);
            EngineLoop.RunFor(3f);
            Assert.Same(cubeB, body.sharedMaterial.GetTexture("_Cube"));
            Assert.NotEqual(-1, LightmapSlot(lightmapB));
            Assert.Equal(LightmapSlot(lightmapB), buildingB.lightmapIndex);
            Assert.Equal(-1, LightmapSlot(lightmapA));
            Assert.Equal(FLightmapsManager.ID_NOLIGHTMAP, buildingA.lightmapIndex);
        }

        [Fact]
        public void NightfallSwapsTheAreasCubemapAndLightmapForTheNightOnes()
        {
            Texture2D day = new Texture2D(4, 4), night = new Texture2D(4, 4);
            Cubemap dayCube = Cube(), nightCube = Cube();
            Renderer building = null, body = null;
            Transform camera = null;
            EngineLoop.Build(() =>
            {
                new GameObject("Streaming").AddComponent<ResourcesStreamer>();
                building = Area("Airfield", 0f, day, dayCube, night, nightCube);
                camera = StreamingCamera();
                body = PlaneBody();
            });
            camera.position = Vector3.zero;
            EngineLoop.RunFor(2f);
            Assert.Same(dayCube, body.sharedMaterial.GetTexture("_Cube"));
            Assert.Equal(LightmapSlot(day), building.lightmapIndex);

            FDaytime.SetTimeOfDay(19, 0, 0);
            EngineLoop.RunFor(2f);
            Assert.Same(nightCube, body.sharedMaterial.GetTexture("_Cube"));
            Assert.NotEqual(-1, LightmapSlot(night));
            Assert.Equal(LightmapSlot(night), building.lightmapIndex);
            Assert.Equal(-1, LightmapSlot(day));
        }
    }
}
