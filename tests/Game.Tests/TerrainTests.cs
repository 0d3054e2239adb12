using System;
using System.IO;
using System.Linq;
using FTerrain;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// FTerrain planet terrain in the planet scenario as GameSceneBuilder builds it: the
    /// quadtree's cells are built around the camera, and the origin is moved back to the camera as
    /// it flies off; a village's detail follows the terrain's depth.
    /// </summary>
    public class TerrainTests : WorldTest
    {
        public TerrainTests()
        {
            FTerrainController.cellPrototypeId = -1;
            FTerrainController._actualTerrain = null;
        }

        /// <summary>
        /// A planet database of the globe read from data/world/file.bd (columns x rows 16-bit cells).
        /// </summary>
        internal static Database ElevationDatabase(string file, int columns, int rows)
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

        [Fact]
        public void PlanetIsBuiltAroundTheCameraAndMovesBackToItAsThePlaneFliesOff()
        {
            VehicleController plane = StartFlight(null, GameSceneBuilder.PlanetScene);
            FTerrainController planet = FTerrainController.actualTerrain;
            Transform camera = GameController.actualCameraTransform;
            PoolableCell[] shown = UnityEngine.Object.FindObjectsOfType<PoolableCell>().Where(c => c.meshRenderer.enabled && c.meshFilter.sharedMesh != null).ToArray();
            Assert.Equal(25, shown.Count(c => new Vector2(c.transform.position.x - camera.position.x, c.transform.position.z - camera.position.z).magnitude < 6000f));
            Vector3 center = planet.terrain.center;

            FlyUntil(() => planet.offsetInDegrees.y > 0.0, 30f);
            Assert.InRange(center.z - planet.terrain.center.z, GameSceneBuilder.OriginShift, GameSceneBuilder.OriginShift + 300f);
            Assert.InRange(camera.position.z, -50f, 50f);
            Assert.InRange(plane.this_transform.position.z - camera.position.z, 0f, 150f);

            // The village south of the field is a block from here and as it comes into sight (the
            // camera draws 3000); flown towards, it has its houses before the plane reaches it, and
            // flown away, its block again while still in sight.
            Transform village = GameObject.Find(GameSceneBuilder.Village).transform;
            GameObject houses = village.Find("Houses").gameObject, block = village.Find("Block").gameObject;
            Assert.True(block.activeSelf && !houses.activeSelf);
            Func<float, bool> housesAt = d =>
            {
                HudTests.FlyTo(plane, village.position + new Vector3(0f, 50f, d));
                EngineLoop.RunFor(0.3f);
                return houses.activeSelf && !block.activeSelf;
            };
            Assert.False(housesAt(2900f));
            Assert.True(Enumerable.Range(1, 13).Select(i => 2900f - i * 200f).Aggregate(false, (_, d) => housesAt(d)));
            Assert.False(Enumerable.Range(1, 13).Select(i => 300f + i * 200f).Aggregate(false, (_, d) => housesAt(d)));
        }
    }
}
