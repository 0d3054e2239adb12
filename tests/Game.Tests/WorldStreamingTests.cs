using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// World streaming (JOBS.md F1, F2): the grid streamer and the mass object grid load what lies
    /// around a moving viewer and unload what it leaves behind.
    /// </summary>
    public class WorldStreamingTests : EngineTest
    {
        public WorldStreamingTests()
        {
            FGridStreamer.StopLODing();
            FGridStreamer.ToggleLODLock(true);
            FGridStreamer.updateType = FGridStreamer.UpdateType.Camera;
            LodGrid.fastLoading = false;
        }

        /// <summary>
        /// A 5 x 5 grid of 100-unit cells centred on the origin, in SetActiveState mode: each cell is
        /// an inactive object the streamer switches on and off.
        /// </summary>
        static GameObject[] GridScene(out Transform viewer, out FGridStreamer streamer, int radius = 1, bool useViewDirection = false)
        {
            GameObject[] cells = new GameObject[25];
            Transform view = null;
            streamer = EngineLoop.Build(() =>
            {
                new GameObject("GridStreamerController").AddComponent<FGridStreamerController>();
                view = new GameObject("Viewer").transform;
                FGridStreamerPositionUpdater updater = view.gameObject.AddComponent<FGridStreamerPositionUpdater>();
                updater.autoUpdate = true;
                updater.cameraTransformOverride = view;
                updater.updateRate = 0f;

                GameObject root = new GameObject("ObjectGrid");
                FGridStreamer s = root.AddComponent<FGridStreamer>();
                s.mode = FGridStreamer.Mode.SetActiveState;
                s.gridSize = new Vector2(500f, 500f);
                s.gridResolution = new Vector2(5f, 5f);
                s.lodRadius = new int[] { radius };
                s.lodLoadBatchLength = 4;
                s.lodUnloadBatchLength = 4;
                s.lodDontUseViewDir = !useViewDirection;
                s.cells = new FGridCellList(25);
                for (int i = 0; i < 25; i++)
                {
                    GameObject cell = new GameObject("Cell" + i);
                    cell.transform.parent = root.transform;
                    cell.transform.position = new Vector3(-200f + 100f * (i % 5), 0f, -200f + 100f * (i / 5));
                    cell.SetActive(false);
                    cells[i] = cell;
                    s.cells[i] = new FGridCell(cell);
                }
                return s;
            });
            viewer = view;
            return cells;
        }

        static List<int> ActiveCells(GameObject[] cells)
        {
            List<int> active = new List<int>();
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].activeSelf)
                {
                    active.Add(i);
                }
            }
            return active;
        }

        [Fact]
        public void GridStreamerLoadsTheCellsAroundTheViewerAndUnloadsThoseLeftBehind()
        {
            Transform viewer;
            FGridStreamer streamer;
            GameObject[] cells = GridScene(out viewer, out streamer);

            viewer.position = new Vector3(-180f, 10f, -180f);
            EngineLoop.RunFor(1f);
            Assert.Equal(new[] { 0, 1, 5, 6 }, ActiveCells(cells));

            viewer.position = new Vector3(190f, 10f, 190f);
            EngineLoop.RunFor(1f);
            Assert.Equal(new[] { 18, 19, 23, 24 }, ActiveCells(cells));
            Assert.Equal(0, streamer.CountCellsToLoad() + streamer.CountCellsToUnload());
        }

        [Fact]
        public void GridStreamerSkipsCellsBehindTheViewerAndKeepsItsCellsThroughAnOriginShift()
        {
            Transform viewer;
            FGridStreamer streamer;
            GameObject[] cells = GridScene(out viewer, out streamer, 2, true);
            viewer.position = new Vector3(10f, 10f, 10f);
            EngineLoop.RunFor(1f);
            List<int> ahead = ActiveCells(cells);
            Assert.Equal(20, ahead.Count);
            Assert.DoesNotContain(ahead, i => i / 5 == 0);

            Vector3 shift = new Vector3(100f, 0f, 0f);
            GameController.OnGeneralPositionOffsetUpdate(shift);
            viewer.position -= shift;
            EngineLoop.RunFor(1f);
            Assert.Equal(ahead, ActiveCells(cells));
        }

        /// <summary>
        /// A baked SLOD group: one LOD level whose renderer starts disabled.
        /// </summary>
        static MeshRenderer SlodGroup(string name, Vector3 center, Transform parent, List<SLODGroup_v2> groups)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.position = center;
            MeshRenderer rend = go.AddComponent<MeshRenderer>();
            rend.enabled = false;
            SLODGroup_v2 group = go.AddComponent<SLODGroup_v2>();
            group.center = center;
            SLODGroup_v2.LODLevel lod = new SLODGroup_v2.LODLevel();
            lod.maxDistance = 5000f;
            lod.renderers.components = new Renderer[] { rend };
            lod.renderers.streamers = new int[] { -1 };
            lod.renderers.instances = new int[] { -1 };
            group.lods = new SLODGroup_v2.LODLevel[] { lod };
            groups.Add(group);
            return rend;
        }

        [Fact]
        public void MassObjectGridActivatesTheSlodGroupsNearTheViewer()
        {
            Transform viewer = null;
            MeshRenderer near = null, far = null;
            EngineLoop.Build(() =>
            {
                new GameObject("GridStreamerController").AddComponent<FGridStreamerController>();
                FMassSLODHandler handler = new GameObject("MassSLODHandler").AddComponent<FMassSLODHandler>();
                handler.cellSizeInUnits = new Vector2(100f, 100f);
                handler.workGridSizeInUnits = new Vector2(300f, 300f);
                handler.indexGridSizeInUnits = new Vector2(3100f, 3100f);
                handler.cellPoolPreAllocSize = 16;
                handler.unloadBufferCapacity = 16;
                handler.estimatedObjectsPerCell = 4;
                handler.frustumCulling = false;
                handler.perPriorityLoadSize = new int[] { 8, 8 };
                handler.perPriorityUnloadSize = new int[] { 8, 8 };

                Camera cam = new GameObject("Main Camera").AddComponent<Camera>();
                cam.gameObject.tag = "MainCamera";
                viewer = cam.transform;
                FGridStreamerPositionUpdater updater = cam.gameObject.AddComponent<FGridStreamerPositionUpdater>();
                updater.autoUpdate = true;
                updater.cameraTransformOverride = viewer;
                updater.updateRate = 0f;

                GameObject grid = new GameObject("SlodGrid");
                FGridStreamer streamer = grid.AddComponent<FGridStreamer>();
                streamer.mode = FGridStreamer.Mode.StreamLODGroups;
                streamer.gridSize = new Vector2(3000f, 3000f);
                streamer.gridResolution = new Vector2(1f, 1f);
                streamer.lodRadius = new int[] { 1 };
                streamer.lodDontUseViewDir = true;
                streamer.cells = new FGridCellList(1);
                GameObject cellRoot = new GameObject("Cell0");
                cellRoot.transform.parent = grid.transform;
                List<SLODGroup_v2> groups = new List<SLODGroup_v2>();
                near = SlodGroup("Hangar", new Vector3(20f, 0f, 30f), cellRoot.transform, groups);
                far = SlodGroup("Tower", new Vector3(1050f, 0f, 1050f), cellRoot.transform, groups);
                cellRoot.AddComponent<SLODGroupsLoader>().LodGroups = groups.ToArray();
                streamer.cells[0] = new FGridCell(cellRoot);
            });

            viewer.position = new Vector3(0f, 20f, 0f);
            EngineLoop.RunFor(1f);
            Assert.True(near.enabled);
            Assert.False(far.enabled);

            viewer.position = new Vector3(1000f, 20f, 1000f);
            EngineLoop.RunFor(1f);
            Assert.False(near.enabled);
            Assert.True(far.enabled);
        }
    }
}
