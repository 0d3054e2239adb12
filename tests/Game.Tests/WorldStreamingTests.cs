/*
 * Tests world streaming by starting a flight, driving the engine loop, and reading the streaming
 * state directly. The helpers look up terrain cells and object-grid cells with the same row-major
 * index. The first test flies the plane north past z 1200 and checks that the detailed terrain
 * level, loaded object cells and shown pooled bushes move with it. The second test picks the next
 * start location and flies until the hangar's walls render.
 */
using System.Linq;
using Start;
using UnityEngine;
using Xunit;
using static Start.GameSceneBuilder;

namespace Game.Tests
{
    /// <summary>
    /// World streaming in the airfield as GameSceneBuilder builds it: the terrain
    /// cells change level and unload, and the object grid's cells (trees and pooled bushes) load and
    /// unload, around the plane as it flies; a streaming area's building shows its detail when seen
    /// up close.
    /// </summary>
    public class WorldStreamingTests : WorldTest
    {
        static FUnityTerrainCell Cell(int x, int y)
        {
            // Row-major lookup: cell (2, 4) is at index 2 + 4 * GridCells.
            return Object.FindObjectOfType<FUnityTerrainRoot>().cells[x + y * GridCells];
        }

        static bool ObjectsLoaded(int x, int y)
        {
            return FGridStreamer.GetStreamer(MainStreamer).cells[x + y * GridCells].streamer.m_isLoaded;
        }

        static int BushesShown(float fromZ)
        {
            // Only pool-enabled bushes strictly beyond fromZ count, so subtracting two calls
            // counts a band of z.
            return Object.FindObjectsOfType<FPoolableBehaviour>().Count(b => b.poolEnabled && b.name.StartsWith("Bush") && b.transform.position.z > fromZ);
        }

        [Fact]
        public void FlyingAcrossACellBoundaryMovesTheLoadedTerrainLevelsAndObjectsWithThePlane()
        {
            VehicleController plane = StartFlight();
            // At the start, the cell under the plane is at level 0 and cell (2, 0) is one level
            // coarser.
            Assert.Equal(0, Cell(2, 2).actualLodLevel);
            Assert.Equal(1, Cell(2, 0).actualLodLevel);
            Assert.Equal(65, Cell(2, 2).terrain.terrainData.heightmapResolution);
            Assert.True(ObjectsLoaded(2, 1));
            Assert.False(ObjectsLoaded(2, 4));
            Assert.Equal(0, BushesShown(3000f));

            FlyUntil(() => plane.this_transform.position.z > 1200f, 30f);
            // Cutting the throttle lets the plane coast while streaming catches up; the second
            // argument limits how long the wait runs.
            MainController.inputController.SetInput(InputId.Throttle, 0f);
            Assert.True(EngineLoop.RunUntil(() => Cell(2, 4).actualLodLevel == 0 && ObjectsLoaded(2, 4) && !ObjectsLoaded(2, 1), 1200));
            // Level -1 with a null terrain means the cell left behind was unloaded, not just made
            // coarser.
            Assert.Equal(-1, Cell(2, 0).actualLodLevel);
            Assert.Null(Cell(2, 0).terrain);
            // Pooled bushes are enabled after their cell loads, so the check waits briefly first.
            EngineLoop.RunFor(0.5f);
            Assert.Equal(12, BushesShown(3000f));
            // Counts bushes with z above -3000 and at most -1000, which must all be back in the
            // pool.
            Assert.Equal(0, BushesShown(-3000f) - BushesShown(-1000f));
            // Moves the plane's z into grid rows, adding half the grid because world z 0 is the
            // grid's centre.
            int row = Mathf.FloorToInt(plane.this_transform.position.z / CellSize + GridCells * 0.5f);
            GameObject under = FGridStreamer.GetStreamer(MainStreamer).cells[2 + row * GridCells].streamer.m_Root;
            Assert.True(under.transform.Find("Trees/Tree").GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void TheHangarSeenUpCloseShowsItsDetailedLevelAndKeepsItsCollisionMesh()
        {
            VehicleController plane = StartFlight();
            StreamableLODGroup hangar = GameObject.Find(HangarArea + "/" + HangarArea + "Building").GetComponent<StreamableLODGroup>();
            Renderer walls = hangar.transform.Find("Walls").GetComponent<Renderer>();
            Assert.False(walls.enabled);

            FGUIStartLocationPanel homes = GameObject.Find("GameGUI/UI Root/StartLocationPanel").GetComponent<FGUIStartLocationPanel>();
            homes.ShowSubPanel();
            EngineLoop.RunFor(0.4f);
            Assert.True(homes.nextButton.DoClick());
            EngineLoop.RunFor(0.4f);
            Assert.True(homes.goButton.DoClick());
            FlyUntil(() => walls.enabled, 10f);
            // The detail must switch on near the start, not only after a long approach.
            Assert.InRange(plane.this_transform.position.z, 0f, 400f);
            Assert.False(hangar.transform.Find("Block").GetComponent<Renderer>().enabled);
            // The cast throws if the LOD collider is not a MeshCollider, which fails the test.
            MeshCollider shape = (MeshCollider)hangar.LODCollider.GetComponent<Collider>();
            Assert.True(shape.gameObject.activeInHierarchy && shape.sharedMesh != null && shape.sharedMesh.name == HangarMesh, "the hangar lost its collision mesh");
        }
    }
}
