using System.Linq;
using Start;
using UnityEngine;
using Xunit;
using static Start.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// World streaming (JOBS.md F1, F2) in the airfield as GameSceneBuilder builds it: the terrain
    /// cells change level and unload, and the object grid's cells (trees and pooled bushes) load and
    /// unload, around the plane as it flies.
    /// </summary>
    public class WorldStreamingTests : WorldTest
    {
        static FUnityTerrainCell Cell(int x, int y)
        {
            return Object.FindObjectOfType<FUnityTerrainRoot>().cells[x + y * GridCells];
        }

        static bool ObjectsLoaded(int x, int y)
        {
            return FGridStreamer.GetStreamer(MainStreamer).cells[x + y * GridCells].streamer.m_isLoaded;
        }

        static int BushesShown(float fromZ)
        {
            return Object.FindObjectsOfType<FPoolableBehaviour>().Count(b => b.poolEnabled && b.name.StartsWith("Bush") && b.transform.position.z > fromZ);
        }

        [Fact]
        public void FlyingAcrossACellBoundaryMovesTheLoadedTerrainLevelsAndObjectsWithThePlane()
        {
            VehicleController plane = StartFlight();
            Assert.Equal(0, Cell(2, 2).actualLodLevel);
            Assert.Equal(1, Cell(2, 0).actualLodLevel);
            Assert.Equal(65, Cell(2, 2).terrain.terrainData.heightmapResolution);
            Assert.True(ObjectsLoaded(2, 1));
            Assert.False(ObjectsLoaded(2, 4));
            Assert.Equal(0, BushesShown(3000f));

            FlyUntil(() => plane.this_transform.position.z > 1200f, 30f);
            MainController.inputController.SetInput(InputId.Throttle, 0f);
            Assert.True(EngineLoop.RunUntil(() => Cell(2, 4).actualLodLevel == 0 && ObjectsLoaded(2, 4) && !ObjectsLoaded(2, 1), 1200));
            Assert.Equal(-1, Cell(2, 0).actualLodLevel);
            Assert.Null(Cell(2, 0).terrain);
            EngineLoop.RunFor(0.5f);
            Assert.Equal(12, BushesShown(3000f));
            Assert.Equal(0, BushesShown(-3000f) - BushesShown(-1000f));
            int row = Mathf.FloorToInt(plane.this_transform.position.z / CellSize + GridCells * 0.5f);
            GameObject under = FGridStreamer.GetStreamer(MainStreamer).cells[2 + row * GridCells].streamer.m_Root;
            Assert.True(under.transform.Find("Trees/Tree").GetComponent<MeshRenderer>().enabled);
        }
    }
}
