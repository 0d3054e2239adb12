using System;
using System.Collections.Generic;
using System.IO;
using FTerrain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// FTerrain planet terrain (JOBS.md F3): the elevation database file is read into the quadtree
    /// cells, their meshes are built around the camera, and the origin is re-centred as the camera
    /// moves off.
    /// </summary>
    public class TerrainTests : EngineTest
    {
        const double PlanetRadius = 6367444.65;

        public TerrainTests()
        {
            FTerrainController.cellPrototypeId = -1;
            FTerrainController._actualTerrain = null;
        }

        /// <summary>
        /// The planet's elevation database over the whole globe, read from data/world/file.bd
        /// (columns x rows 16-bit cells). elevation.bd: 36 x 18 ten-degree cells; the western
        /// hemisphere stands 1500 m high, the eastern one holds -9999 (no data).
        /// </summary>
        internal static Database ElevationDatabase(string file = "elevation", int columns = 36, int rows = 18)
        {
            Database db = new Database();
            db.name = "Elevation";
            db.dbType = Database.Type.Elevation;
            db.dbFormat = Database.Format.SingleInt16X1;
            db.path = Path.Combine(AppContext.BaseDirectory, "data", "world", file);
            db.pathExtension = ".bd";
            db.grid.size = new Vector2(columns, rows);
            db.grid.range = new Vector4(-180f, 180f, 90f, -90f);
            db.grid.cellSizeInMetersAtEquator = new Vector2(40030000f / columns, 40030000f / columns);
            return db;
        }

        static GameObject CellPrefab()
        {
            GameObject root = new GameObject("Prefabs");
            root.SetActive(false);
            GameObject go = new GameObject("TerrainCell");
            go.transform.parent = root.transform;
            PoolableCell cell = go.AddComponent<PoolableCell>();
            cell.meshFilter = go.AddComponent<MeshFilter>();
            cell.meshRenderer = go.AddComponent<MeshRenderer>();
            cell.meshRenderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
            cell.meshCollider = go.AddComponent<MeshCollider>();
            return go;
        }

        /// <summary>
        /// A 20 x 20 degree terrain on the equator split into four 10-degree cells, streamed around a
        /// terrain camera.
        /// </summary>
        static FTerrainController TerrainScene(out Transform camera)
        {
            Transform cam = null;
            FTerrainController controller = EngineLoop.Build(() =>
            {
                new GameObject("PoolManager").AddComponent<FPoolManager>();
                PlanetDatabaseController dbs = new GameObject("PlanetDatabase").AddComponent<PlanetDatabaseController>();
                dbs.subDatabases = new Database[] { ElevationDatabase() };

                FTerrainController tc = FTerrainController.Create();
                tc.m_DbController = dbs;
                tc.cellPrefab = CellPrefab();
                tc.numberOfCellInstances = 8;
                FTerrain.FTerrain t = tc.terrain;
                t.creationMode = FTerrain.FTerrain.CreationMode.SphericOnOrigin;
                t.meshCreationMode = FTerrain.FTerrain.MeshCreationMode.Runtime;
                t.notAdjustedCenterWorlCoordinates = new Vector2d(5.0, 5.0);
                t.notAdjustedSize = new Vector2(2223900f, 2223900f);
                t.SetElevationMeshResolution(new Vector2(9f, 9f));
                t.Subdivide(2, 2);
                t.quality = 0;
                t.SetCollisionType(Cell.CollisionType.MeshCollider, true);

                TerrainCameraController tcc = new GameObject("TerrainCamera").AddComponent<TerrainCameraController>();
                tcc.terrainController = tc;
                cam = tcc.transform;
                return tc;
            });
            camera = cam;
            return controller;
        }

        /// <summary>
        /// The height above the planet's surface of the inner vertices of the shown terrain cells
        /// (the outer ring is stitched to the coarser level), keyed by the cell's position east (+)
        /// or west (-) of the camera.
        /// </summary>
        static List<KeyValuePair<float, float>> ShownSurface()
        {
            List<KeyValuePair<float, float>> heights = new List<KeyValuePair<float, float>>();
            foreach (PoolableCell cell in UnityEngine.Object.FindObjectsOfType<PoolableCell>())
            {
                if (!cell.meshRenderer.enabled || cell.meshFilter.sharedMesh == null)
                {
                    continue;
                }
                Vector3[] vertices = cell.meshFilter.sharedMesh.vertices;
                for (int i = 0; i < vertices.Length; i++)
                {
                    if (i % 9 == 0 || i % 9 == 8 || i / 9 == 0 || i / 9 == 8)
                    {
                        continue;
                    }
                    Vector3 world = cell.transform.TransformPoint(vertices[i]);
                    double up = world.y + PlanetRadius;
                    double h = Math.Sqrt((double)world.x * world.x + up * up + (double)world.z * world.z) - PlanetRadius;
                    heights.Add(new KeyValuePair<float, float>(cell.transform.position.x, (float)h));
                }
            }
            return heights;
        }

        [Fact]
        public void TerrainIsBuiltFromTheElevationFileAndFollowsTheRecentredOrigin()
        {
            Transform camera;
            FTerrainController controller = TerrainScene(out camera);
            controller.LoadElevationDataFromDB();
            EngineLoop.RunFor(0.5f);

            List<KeyValuePair<float, float>> surface = ShownSurface();
            Assert.Equal(4 * 49, surface.Count);
            float westTop = float.MinValue, eastBottom = float.MaxValue;
            foreach (KeyValuePair<float, float> v in surface)
            {
                if (v.Key < 0f)
                {
                    westTop = Mathf.Max(westTop, v.Value);
                }
                else
                {
                    eastBottom = Mathf.Min(eastBottom, v.Value);
                }
            }
            Assert.InRange(westTop, 1499f, 1501f);
            Assert.InRange(eastBottom, -1f, 1f);

            Vector3 before = controller.terrain.center;
            camera.position = new Vector3(300f, 50f, 0f);
            EngineLoop.RunFor(0.2f);

            Assert.InRange(camera.position.x, -0.01f, 0.01f);
            Assert.Equal(50f, camera.position.y);
            // The shift is turned into degrees by the terrain's chord size, about 2% short of the arc
            // for a terrain this large.
            Assert.InRange(controller.terrain.center.x - before.x, -310f, -299f);
            Assert.InRange(controller.terrain.center.z - before.z, -1f, 1f);
        }
    }
}
