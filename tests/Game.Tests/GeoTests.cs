using FTerrain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Geo coordinates: a longitude and latitude found in the planet database through its
    /// GeoGrid, as the terrain reads its elevation.
    /// </summary>
    public class GeoTests : EngineTest
    {
        /// <summary>
        /// data/world/northsouth.bd: 8 x 4 cells of 45 degrees; the two northern rows stand 1000 m
        /// high, the southern ones hold -9999.
        /// </summary>
        [Fact]
        public void ElevationDatabaseReadsItsFirstRowsAsNorth()
        {
            PlanetDatabaseController dbs = EngineLoop.Build(() =>
            {
                PlanetDatabaseController c = new GameObject("PlanetDatabase").AddComponent<PlanetDatabaseController>();
                c.subDatabases = new Database[] { TerrainTests.ElevationDatabase("northsouth", 8, 4) };
                return c;
            });
            Database db = dbs[Database.Type.Elevation];
            db.OpenStream();
            float north = db.GetDataAtCoordsBilinear(new Vector2d(20.0, 85.0));
            float south = db.GetDataAtCoordsBilinear(new Vector2d(20.0, -85.0));
            db.CloseStream();

            Assert.Equal(1000f, north);
            Assert.Equal(0f, south);
        }
    }
}
