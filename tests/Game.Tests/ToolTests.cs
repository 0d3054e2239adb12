/*
 * Runs the game's developer tools inside the test engine and checks their visible effects: buttons
 * and labels the GUI records, files written under dataPath, and fields set on components. Each
 * test builds its GameObjects, advances the engine with EngineLoop.Step, RunFor or RunUntil, and
 * then asserts. GUI.Click marks a button as pressed for the next time the GUI draws, so a click is
 * always followed by a step or a direct MainWindowShow call before labels are read. Tests that
 * change process-wide state (Debug.isDebugBuild, OSMHandler.xapiMapUrl, log listeners, a master
 * server) put it back in finally blocks so later tests start clean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToolTests : ProgramTest
    {
        // ---- debug window ----

        [Fact]
        public void DebugWindowListsTheRegisteredTicket()
        {
            FDebugGUIController window = new GameObject("DebugGUI").AddComponent<FDebugGUIController>();
            SimpleVehicleSwitcher switcher = new GameObject("Switcher").AddComponent<SimpleVehicleSwitcher>();
            // The switcher registers its debug ticket here; the step that follows lets the window
            // take it in before the window is drawn.
            switcher.DebugGUISetup();

            EngineLoop.Step();
            GameController.debugGUIController.MainWindowShow(0);

            Assert.Same(window, GameController.debugGUIController);
            Assert.Contains("Switch Vehicle", GUI.drawnButtons);
        }

        [Fact]
        public void ToggleTicketShowsItsContentOnlyOnceTickedAndInactiveTicketsStayHidden()
        {
            FDebugGUIController window = new GameObject("DebugGUI").AddComponent<FDebugGUIController>();
            // A toggle ticket shows only a "- name" button until that button is clicked; its label
            // appears only on the draw after the click.
            FDebugGUITicket toggled = new FDebugGUITicket { name = "Input Controller", active = true };
            toggled.onGUIDelegate = () => GUILayout.Label("throttle 0.5");
            FDebugGUITicket inactive = new FDebugGUITicket(FDebugGUITicketType.FixedOn) { name = "Off" };
            inactive.onGUIDelegate = () => GUILayout.Label("hidden");
            window.RegisterDebugSpace(toggled);
            // A null registration sits between the two real tickets; the window is expected to
            // skip it without throwing and still draw the others.
            window.RegisterDebugSpace(null);
            window.RegisterDebugSpace(inactive);

            EngineLoop.Step();
            window.MainWindowShow(0);
            Assert.Contains("- Input Controller", GUI.drawnButtons);
            // Before the click no label has been drawn: the toggle's content is still folded away
            // and the FixedOn ticket is inactive, so "hidden" never shows.
            Assert.Empty(GUI.drawnLabels);

            EngineLoop.Step();
            // The click is queued after the step, so the following MainWindowShow draws the ticket
            // opened and only its own label.
            GUI.Click("- Input Controller");
            window.MainWindowShow(0);
            Assert.Equal(new[] { "throttle 0.5" }, GUI.drawnLabels);
        }

        // ---- in a development build (Start's --development) ----

        [Fact]
        public void ADevelopmentBuildsSceneLauncherLoadsItsSceneThroughTheNeutralScene()
        {
            // Set before Boot so the boot path takes its development-build branch, and reset in
            // finally so later tests in the same process run as a release build.
            Debug.isDebugBuild = true;
            try
            {
                Start.GameHost.Boot();
                // Both conditions must hold together: the menu scene is loaded and its GUI
                // controller exists, otherwise the scenario button would not be drawn yet.
                Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == Start.GameHost.MenuScene && GameController.menuGUIController != null, 3000));
                EngineLoop.Step();
                Assert.Contains(Start.GameCatalogue.Scenario, GUI.drawnButtons);

                GUI.Click(Start.GameCatalogue.Scenario);
                // The scenario is reached in two loads; the tighter limit checks that the neutral
                // scene comes first, before the scenario scene and its game mode appear.
                Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == Start.GameHost.NeutralScene, 300));
                Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == Start.GameCatalogue.Scenario && GameController.gameMode != null, 3000));
                Assert.NotNull(MainController.persistantGUI);
            }
            finally
            {
                Debug.isDebugBuild = false;
            }
        }

        [Fact]
        public void InADevelopmentBuildTheMemoryScavengerLogsEachFrameAndSnapshotsAJump()
        {
            Debug.isDebugBuild = true;
            try
            {
                EngineLoop.RegisterScene("Hangar", () => new GameObject("HangarFloor"));
                EngineLoop.LoadSceneNow("Hangar");
                MemoryScavenger scavenger = new GameObject("Scavenger").AddComponent<MemoryScavenger>();
                // With automatic snapshots on and a 1024 KB delta, any frame whose memory grows by
                // more than 1 MB is expected to write an object snapshot for the loaded scene.
                scavenger.automaticObjectSnapshotting = true;
                scavenger.aosMemDeltaLimitKB = 1024;
                // Half a second of frames gives the per-frame log its header and more than 20
                // lines by the time it is read.
                EngineLoop.RunFor(0.5f);
                // A frame whose memory falls, then one that jumps by 8 MB.
                GC.Collect();
                EngineLoop.Step();
                // 8 << 20 is 8,388,608 bytes, well above the 1024 KB delta set earlier, so this
                // frame is expected to trigger the Hangar snapshot.
                byte[] jump = new byte[8 << 20];
                EngineLoop.Step();
                // Keeps the array reachable until after the step, so the collector cannot free it
                // before the scavenger measures that frame.
                GC.KeepAlive(jump);
                scavenger.enabled = false;

                // Single asserts exactly one curve log was written for the whole run.
                string log = Directory.GetFiles(Path.Combine(dataPath, "mem.scavenger"), "memlog_memory_curve_*.csv").Single();
                string[] lines = File.ReadAllLines(log);
                Assert.StartsWith("Time; dT; Mono Used", lines[0]);
                Assert.True(lines.Length > 20);
                Assert.NotEmpty(Directory.GetFiles(dataPath, "obj_msnap_Hangar_*.csv"));
                EngineLoop.RunFor(0.5f);
                Assert.Equal(lines.Length, File.ReadAllLines(log).Length);
            }
            finally
            {
                Debug.isDebugBuild = false;
            }
        }

        // ---- memory profiling ----

        [Fact]
        public void MemorySnapshotIsWrittenAndALeakedObjectIsFound()
        {
            EngineLoop.RegisterScene("Hangar", () => new GameObject("HangarFloor"));
            GameObject tools = new GameObject("MemoryTools");
            tools.AddComponent<MemorySnapshooter>();
            // A one-second delay with 1.5 s runs after each load gives the finder time to act
            // after both loads.
            tools.AddComponent<LeakedObjectsFinder>().findDelayInSeconds = 1f;

            EngineLoop.LoadSceneNow("Hangar");
            EngineLoop.RunFor(1.5f);
            // The texture is made between the two loads and is never destroyed, so it outlives the
            // scene reload and must show up as a leak.
            new Texture2D(4, 4) { name = "LeakedTexture" };
            EngineLoop.LoadSceneNow("Hangar");
            EngineLoop.RunFor(1.5f);

            string[] general = Directory.GetFiles(Path.Combine(dataPath, "memsnap"), "gen_msnap_Hangar_*.csv");
            Assert.NotEmpty(general);
            Assert.StartsWith("Total;", File.ReadAllText(general[0]));
            // Sorting by name and taking the last is taken as the snapshot written after the
            // second load, the one that should hold the texture.
            string latest = Directory.GetFiles(Path.Combine(dataPath, "memsnap"), "obj_msnap_Hangar_*.csv").OrderBy(f => f).Last();
            Assert.Contains("LeakedTexture", File.ReadAllText(latest));
            string diff = File.ReadAllText(Directory.GetFiles(dataPath, "Unity.*.Hangar.Objects_DIFF*").Single());
            Assert.Contains("LeakedTexture", diff);
            // The diff is expected to list only what newly appeared; the tools' own object must
            // not count as a leak.
            Assert.DoesNotContain("MemoryTools", diff);
        }

        [Fact]
        public void SnapshooterSkipsLevelsOffItsWhitelistAndScavengerLeavesReleaseBuilds()
        {
            EngineLoop.RegisterScene("Menu", () => new GameObject("MenuRoot"));
            EngineLoop.RegisterScene("Track", () => new GameObject("TrackRoot"));
            EngineLoop.LoadSceneNow("Menu");
            // Only level 1 is whitelisted; the assertions expect nothing while Menu is loaded and
            // a single object snapshot once Track is.
            EngineLoop.Build(() => new GameObject("MemoryTools").AddComponent<MemorySnapshooter>().levelWhitelist = new[] { 1 });
            GameObject scavenger = new GameObject("Scavenger");
            scavenger.AddComponent<MemoryScavenger>();

            EngineLoop.Step();
            Assert.False(Directory.Exists(Path.Combine(dataPath, "memsnap")));
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // passes only if the scavenger removed its GameObject outside a debug build.
            Assert.True(scavenger == null);
            Assert.False(Directory.Exists(Path.Combine(dataPath, "mem.scavenger")));

            EngineLoop.LoadSceneNow("Track");
            EngineLoop.Step();
            Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "memsnap"), "obj_msnap_Track_*.csv"));
        }

        [Fact]
        public void RefsFinderListsTheObjectsThatReferenceATarget()
        {
            GameObject camera = new GameObject("MainCamera");
            SimpleVehicleSwitcher first = new GameObject("SwitcherA").AddComponent<SimpleVehicleSwitcher>();
            SimpleVehicleSwitcher second = new GameObject("SwitcherB").AddComponent<SimpleVehicleSwitcher>();
            SimpleVehicleSwitcher other = new GameObject("SwitcherC").AddComponent<SimpleVehicleSwitcher>();
            first.mainCamera = camera;
            second.mainCamera = camera;
            other.mainCamera = new GameObject("OtherCamera");
            RefsFinder finder = new GameObject("RefsFinder").AddComponent<RefsFinder>();
            // referenceTypeObj only sets which component type is searched; the finder is expected
            // to report its type name as SimpleVehicleSwitcher.
            finder.referenceTypeObj = other;
            finder.obj = camera;
            // Setting findRefs asks for a search that runs on the next frame, after which the
            // results are read.
            finder.findRefs = true;

            EngineLoop.Step();

            Assert.Equal("SimpleVehicleSwitcher", finder.targetTypeName);
            // The third switcher has the same type but points at a different camera, so only the
            // first two must be listed, compared in name order.
            Assert.Equal(new[] { "SwitcherA", "SwitcherB" }, finder.referencers.Select(r => r.target.name).OrderBy(n => n));
            // Each referencer is expected to name the field, the component type and the referenced
            // object with its type in parentheses.
            Assert.All(finder.referencers, r => Assert.Equal(new[] { "mainCamera.SimpleVehicleSwitcher (UnityEngine.GameObject)" }, r.props));
        }

        // ---- collider replacement ----

        [Fact]
        public void CollReplacerToolReplacesAMeshColliderByABox()
        {
            Mesh box = new Mesh { name = "Wall_Coll" };
            // A mesh name ending in "_C" marks the object for replacement; the tool looks in
            // wMeshes for the same base name ending in "_Coll".
            GameObject wall = MeshObject("Wall", "Wall_C");
            MeshCollider wallCollider = wall.AddComponent<MeshCollider>();
            CollReplacerTool tool = new GameObject("CollReplacer").AddComponent<CollReplacerTool>();
            // The unrelated tower mesh first checks that matching goes by name, not by position in
            // the array.
            tool.wMeshes = new[] { new Mesh { name = "Tower_Coll" }, box };

            tool.ReplaceColliders();

            Assert.Same(box, wallCollider.sharedMesh);
            // The existing MeshCollider is reused and given the new mesh; no second collider may
            // be added.
            Assert.Single(wall.GetComponents<MeshCollider>());
        }

        [Fact]
        public void CollReplacerAddsAMissingColliderAndLeavesUnmarkedOrUnmatchedMeshes()
        {
            Mesh roofBox = new Mesh { name = "Roof_Coll" };
            // Marked and matched but with no collider yet: the tool is expected to add a
            // MeshCollider using the "_Coll" mesh.
            GameObject roof = MeshObject("Roof", "Roof_C");
            // Has a matching "_Coll" mesh but no "_C" mark, so it must be left without a collider.
            GameObject rock = MeshObject("Rock", "Rock");
            // Marked, but wMeshes holds no matching collision mesh, so it too is left alone.
            GameObject shed = MeshObject("Shed", "Shed_C");
            CollReplacerTool tool = new GameObject("CollReplacer").AddComponent<CollReplacerTool>();
            tool.wMeshes = new[] { roofBox, new Mesh { name = "Rock_Coll" } };

            tool.ReplaceColliders();

            Assert.Same(roofBox, roof.GetComponent<MeshCollider>().sharedMesh);
            Assert.Null(rock.GetComponent<MeshCollider>());
            Assert.Null(shed.GetComponent<MeshCollider>());
        }

        // ---- screenshots ----

        [Fact]
        public void HiResShotWritesAPngOfTheAskedSize()
        {
            GameObject cam = new GameObject("ShotCamera");
            cam.AddComponent<Camera>();
            HiResScreenShots shots = cam.AddComponent<HiResScreenShots>();
            shots.resWidth = 64;
            shots.resHeight = 48;
            shots.finalPath = dataPath;

            // The shot is only requested here; the file is checked after the two frames that
            // follow.
            shots.TakeHiResShot();
            EngineLoop.Step();
            EngineLoop.Step();

            // The file name is expected to carry the requested width and height; Single asserts
            // exactly one such file.
            byte[] png = File.ReadAllBytes(Directory.GetFiles(dataPath, "screen_64x48_*.png").Single());
            // Checks the file's first four bytes before its header is read.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
            Assert.Equal((64, 48), PngSize(png));
        }

        [Fact]
        public void CameraCaptureWritesAPngOnlyFromACamera()
        {
            // The component sits on an object without a Camera, so Capture must write nothing.
            FCameraCapture noCamera = new GameObject("NoCamera").AddComponent<FCameraCapture>();
            noCamera.saveFolder = dataPath;
            noCamera.Capture();
            Assert.Empty(Directory.GetFiles(dataPath, "*.png"));

            GameObject cam = new GameObject("CaptureCamera");
            cam.AddComponent<Camera>();
            FCameraCapture capture = cam.AddComponent<FCameraCapture>();
            capture.saveFolder = dataPath;
            // The capture size comes from captureResolution, so the file must be 40 × 30 pixels.
            capture.captureResolution = new Vector2(40, 30);
            capture.Capture();

            byte[] png = File.ReadAllBytes(Directory.GetFiles(dataPath, "F-CameraCapture-*.png").Single());
            Assert.Equal((40, 30), PngSize(png));
        }

        // ---- local scoreboard tester ----

        [Fact]
        public void LocalScoreboardTesterStoresAndRanksScores()
        {
            FLocSbTest tester = new GameObject("LocSbTest").AddComponent<FLocSbTest>();
            // Clears boards kept in FilePrefs by earlier tests, so ranks start from this test's
            // entries only.
            Press("Delete All");
            Submit(tester, "lap", "Ann", "300");
            Submit(tester, "lap", "Bob", "250");
            Submit(tester, "lap", "Cid", "400");
            Press("Save");

            Press("Hi Scores");

            // The board sorts ascending by default: scores 300, 250, 400 rank as 250, 300, 400,
            // each label rank, name and score joined by tabs.
            Assert.Equal(new[] { "1\t\tBob\t\t\t250", "2\t\tAnn\t\t\t300", "3\t\tCid\t\t\t400" }, GUI.drawnLabels);
            Assert.Contains("Cid", FilePrefs.GetString("locsb/sc", ""));
            // The saved board is kept as text under the key "locsb/sc", with each player stored in
            // a playerId element.
            Assert.Contains("<playerId>Cid</playerId>", FilePrefs.GetString("locsb/sc", ""));

            // a descending board next to an ascending one keeps its own ranking
            Press("Delete All");
            // Order is read from the private field when a score is submitted, so each board keeps
            // the order it had when written to.
            Type(tester, "order", "-1");
            Submit(tester, "rodeo", "Ann", "300");
            Type(tester, "order", "0");
            Submit(tester, "sprint", "Bob", "250");
            Type(tester, "order", "-1");
            // sid is left at "rodeo", so the list shows only that board: 300 ranks above 100
            // there, and the "sprint" entry never appears.
            Submit(tester, "rodeo", "Cid", "100");
            Press("Hi Scores");
            Assert.Equal(new[] { "1\t\tAnn\t\t\t300", "2\t\tCid\t\t\t100" }, GUI.drawnLabels);
        }

        [Fact]
        public void ResubmittedScoreReplacesThePlayersEntryAndRankSlotsATypedScoreIn()
        {
            FLocSbTest tester = new GameObject("LocSbTest").AddComponent<FLocSbTest>();
            Press("Delete All");
            Submit(tester, "lap", "Ann", "300");
            Submit(tester, "lap", "Bob", "250");
            Submit(tester, "lap", "Cid", "400");
            // A second score from the same player replaces their 400 rather than adding a fourth
            // entry.
            Submit(tester, "lap", "Cid", "200");

            Press("Hi Scores");
            // After the replacement, 200 ranks first, above 250 and 300.
            Assert.Equal(new[] { "1\t\tCid\t\t\t200", "2\t\tBob\t\t\t250", "3\t\tAnn\t\t\t300" }, GUI.drawnLabels);

            Type(tester, "pname", "Dee");
            Type(tester, "score", "260");
            // Rank places the typed 260 between 250 and 300 in the drawn list, as rank 3 of 4.
            Press("Rank");
            Assert.Equal(new[] { "1\t\tCid\t\t\t200", "2\t\tBob\t\t\t250", "3\t\tDee\t\t\t260", "4\t\tAnn\t\t\t300" }, GUI.drawnLabels);
        }

        // ---- OpenStreetMap road import ----

        [Fact]
        public void OsmImportBuildsARoadSplineFromTheMapFile()
        {
            // Longitude 10.0 to 10.01 and latitude 45.0 to 45.01; Download reads the local map
            // file, not a server.
            OSM_Data data = Download(new Vector2d(10.0, 10.01), new Vector2d(45.0, 45.01));
            FRoadMap map = new FRoadMap { mainData = data, roadRoot = new GameObject("Roads") };
            FUnityTerrainCell cell = new GameObject("Cell").AddComponent<FUnityTerrainCell>();
            // The cell covers the same 0.01° square the data was asked for and sizes it as one
            // 1000 × 1000 terrain.
            cell.bottomLeft = new Vector2d(10.0, 45.0);
            cell.extents = new Vector2d(0.01, 0.01);
            cell.completeTerrainSize = new Vector2(1000, 1000);
            cell.completeTerrainCellSize = new Vector2(1000, 1000);

            foreach (OSMN_Way way in data.roads)
            {
                map.CreateSplineForWay(cell, way, new Vector2(6f, 0.2f));
            }

            FSingleRoadInfo road = Assert.Single(map.generatedRoads);
            Assert.Equal("Main Street", road.name);
            Assert.Same(map.roadRoot.transform, road.gameObject.transform.parent);
            Spline spline = Assert.IsType<Spline>(road.spline);
            // Three spline nodes are expected; the first and last positions are read off the
            // spline ends and the middle one from its node transform.
            Assert.Equal(3, spline.splineNodesArray.Count);
            AssertNear(new Vector3(-400, 0, -400), spline.GetPositionOnSpline(0f));
            AssertNear(new Vector3(0, 0, -300), spline.splineNodesArray[1].transform.position);
            AssertNear(new Vector3(400, 0, 300), spline.GetPositionOnSpline(1f));
            // The last spline node's GameObject is recorded on the OSM node it came from, node
            // "3", linking map data to the scene.
            Assert.Same(spline.splineNodesArray[2].gameObject, data.GetNode("3").splineNodes.Single());
        }

        [Fact]
        public void OsmFilterKeepsRoadsAndPlacesAndMarksNodesOutsideTheArea()
        {
            OSM_Data data = Download(new Vector2d(10.0, 10.01), new Vector2d(45.0, 45.01));

            // Only way "100" is kept as a road; other ways in the file are filtered out.
            Assert.Equal(new[] { "100" }, data.roads.Select(w => w.id));
            Assert.Equal(new[] { "3", "4" }, data.poiNodes.Select(n => n.cId));
            Assert.Equal(5, data.baseNodes.Length);
            // Node "5" stays among the five base nodes but lies outside the requested square, so
            // it is flagged as outside the area.
            Assert.False(data.GetNode("5").inDefinedArea);
            Assert.True(data.GetNode("4").inDefinedArea);
        }

        // ---- RPC tester ----

        [Fact]
        public void RpcTesterCallReachesItsOwnPeer()
        {
            List<string> log = new List<string>();
            LogCallback listen = (text, stack, type) => log.Add(text);
            // Log lines are collected through Unity's log event; the handler is removed in finally
            // so later tests do not keep appending to this list.
            Application.logMessageReceived += listen;
            try
            {
                GameObject peer = new GameObject("RpcTester");
                peer.AddComponent<FNetView>();
                peer.AddComponent<FNetRPCTester>();

                // One frame is expected to be enough for the tester to call itself through its own
                // net view and log both lines.
                EngineLoop.Step();
            }
            finally
            {
                Application.logMessageReceived -= listen;
            }

            Assert.Contains("AutoNetRPC()", log);
            Assert.Contains("NetworkEvent 1337 args: 0", log);
        }

        [Fact]
        public void MasterServerTesterSetToTheStandInHostsAndListsItsGame()
        {
            MasterServerStandIn.Server masterServer = new MasterServerStandIn.Server();
            // Port 0 lets the system choose a free port; the tester is then pointed at the port
            // the server reports.
            masterServer.Start(0);
            bool registered = false;
            // The flag becomes true once the server logs that it registered, and stays true after
            // that because of |=.
            LogCallback listen = (condition, stackTrace, type) => registered |= condition == "Server registered";
            Application.logMessageReceived += listen;
            try
            {
                UnityMasterServerTester tester = new GameObject("MasterServerTester").AddComponent<UnityMasterServerTester>();
                tester.masterServerAddress = tester.natFacilitatorAddress = tester.proxyAddress = tester.connectionTesterAddress = "127.0.0.1";
                tester.masterServerPort = masterServer.Port;
                // Port 0 for the local game server too, so parallel runs do not collide on a fixed
                // port.
                tester.localServerPort = 0;
                EngineLoop.Step();

                GUI.Click("HOST");
                Assert.True(EngineLoop.RunUntil(() => registered, 300));
                GUI.Click("REQUEST HOSTLIST");
                // The listed game is expected to show type name, game name, comment, 1 of 8
                // players, the password flag and the host, followed by a port.
                Assert.True(EngineLoop.RunUntil(() => GUI.drawnLabels.Any(l => l.StartsWith(tester.gameTypeName + " | Test Game | Test Game Server | 1/8 | pswd: True | 127.0.0.1:")), 300));
            }
            finally
            {
                Application.logMessageReceived -= listen;
                masterServer.Stop();
            }
        }

        // ---- helpers ----

        static GameObject MeshObject(string name, string meshName)
        {
            GameObject go = new GameObject(name);
            // Only a MeshFilter with a named mesh is added; colliders are left for the test or the
            // tool to add.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = meshName };
            return go;
        }

        /// <summary>
        /// Reads a PNG's width and height as big-endian 32-bit integers at offsets 16 and 20,
        /// inside the IHDR chunk that follows the 8-byte signature; 64 is stored as 0, 0, 0, 64.
        /// </summary>
        static (int, int) PngSize(byte[] png)
        {
            return ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }

        /// <summary>
        /// One step after the click lets the GUI draw with the button pressed, so the drawn labels
        /// are read afterward.
        /// </summary>
        static void Press(string button)
        {
            GUI.Click(button);
            EngineLoop.Step();
        }

        // The IMGUI stand-in cannot type into a text field: the text a user types is put into the field it edits.
        static void Type(FLocSbTest tester, string field, string text)
        {
            // Writes a private instance field by reflection; a wrong field name makes GetField
            // return null and SetValue throw a NullReferenceException.
            typeof(FLocSbTest).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tester, text);
        }

        static void Submit(FLocSbTest tester, string board, string player, string score)
        {
            // The board, player and score fields are all set before the press, since submitting
            // reads all three.
            Type(tester, "sid", board);
            Type(tester, "pname", player);
            Type(tester, "score", score);
            Press("Submit local score");
        }

        static OSM_Data Download(Vector2d lon, Vector2d lat)
        {
            // The URL is static and shared with other tests, so the old value is put back in
            // finally even if reading fails.
            string saved = OSMHandler.xapiMapUrl;
            // A file URI to the copied test data, so GetDataOnline reads roads.osm from the test
            // output folder.
            OSMHandler.xapiMapUrl = new Uri(Path.Combine(AppContext.BaseDirectory, "data", "tools", "roads.osm")).AbsoluteUri;
            try
            {
                return OSMHandler.GetDataOnline(lon, lat);
            }
            finally
            {
                OSMHandler.xapiMapUrl = saved;
            }
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Positions within 0.5 units of the expected point count as equal; the message shows
            // both vectors on failure.
            Assert.True((expected - actual).magnitude < 0.5f, "expected " + expected + " but was " + actual);
        }
    }
}
