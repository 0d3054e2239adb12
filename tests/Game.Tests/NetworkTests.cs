/*
 * Exercises the program's multiplayer flow: matchmaking, hosting, joining, the lobby, the match,
 * leaving and rematch. Each test starts a local master server, points the program at it through
 * environment variables, records the program's static network events in the lists and counters
 * below, and runs engine frames until the state it asserts on is reached. Most tests make up the
 * second peer in-process: RemotePeer builds packets itself and hands them to
 * FNetProtocol.NetworkReliableRecv as the transport would. One test launches a separate copy of
 * the program through SecondProgram and checks its console output. The constructor and Dispose
 * subscribe and unsubscribe the same handlers, because the events are static and outlive each test
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Start;
using UnityEngine;
using Xunit;
using static Start.GameHost;

namespace Game.Tests
{
    /// <summary>
    /// Multiplayer (matchmaking, hosting, joining, the lobby, the match, leaving and rematch) through the legacy-networking transport the program's kept managers
    /// hold, with the master server stand-in started for each test. One test runs a second program
    /// as the host; the others make up the second peer, whose packets are handed to
    /// FNetProtocol.NetworkReliableRecv.
    /// </summary>
    public class NetworkTests : ProgramTest
    {
        /// <summary>
        /// The name BootAndLogIn logs in with by default; host listings, lobby rows and scores are
        /// expected under it.
        /// </summary>
        const string Pilot = DemoScript.PilotName;

        /// <summary>
        /// Filled only by the event handlers below. xUnit builds a new instance for every test, so
        /// each test starts with these empty and the counters at zero.
        /// </summary>
        readonly List<string> status = new List<string>();
        readonly List<FNetStatus> disconnects = new List<FNetStatus>();
        readonly List<string> left = new List<string>();
        /// <summary>
        /// Counters that tests compare against an earlier value; HostList, for one, waits until
        /// hostLists has grown past what it was before its request.
        /// </summary>
        int findStarts, findCancels, hostLists, rematches;
        /// <summary>
        /// Nullable so that "no failure reported yet" differs from every error value; the
        /// failed-join test waits on HasValue.
        /// </summary>
        NetworkConnectionError? failedToConnect;
        /// <summary>
        /// The GameObject that carries FUnityNetProtocol, set by StartInMenu. HostController adds
        /// its component here, so StartInMenu must have run first.
        /// </summary>
        GameObject network;

        readonly MasterServerStandIn.Server masterServer = new MasterServerStandIn.Server();

        public NetworkTests()
        {
            // The port actually taken is read back from Port and passed on through
            // MASTER_SERVER_PORT, so the program and any second program meet at the same server.
            masterServer.Start(0);
            Environment.SetEnvironmentVariable("MASTER_SERVER_PORT", masterServer.Port.ToString());
            // The hosted game server gets port "0" in the same way.
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", "0");
            // Off for the in-process tests. The two-program test switches it back on because the
            // other program runs at real speed, and Dispose leaves it on.
            Network.keepToWallClock = false;
            FConsole.onStatusLog += OnStatus;
            FNetworkEvents.onDisconnected += OnDisconnected;
            FNetMatchMaker.onFindMatchStart += OnFindMatchStart;
            FNetMatchMaker.onFindMatchCancel += OnFindMatchCancel;
            FUnityNetProtocol.onMasterServerEvent += OnMasterServerEvent;
            FUnityNetProtocol.onFailedToConnect += OnFailedToConnect;
            FNetworkEvents.onPlayerLeave += OnPlayerLeave;
            FNetworkEvents.onRematch += OnRematch;
        }

        public override void Dispose()
        {
            // A test may already have dropped the session (leave, rematch, cancel), so Disconnect
            // is called only while the network still runs.
            if (FNetwork.Running)
            {
                FNetwork.Disconnect();
            }
            FConsole.onStatusLog -= OnStatus;
            FNetworkEvents.onDisconnected -= OnDisconnected;
            FNetMatchMaker.onFindMatchStart -= OnFindMatchStart;
            FNetMatchMaker.onFindMatchCancel -= OnFindMatchCancel;
            FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent;
            FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect;
            FNetworkEvents.onPlayerLeave -= OnPlayerLeave;
            FNetworkEvents.onRematch -= OnRematch;
            // The session is closed and the handlers removed before base.Dispose tears the engine
            // down. The master server stops last.
            base.Dispose();
            Network.keepToWallClock = true;
            // Setting a variable to null removes it from this process, so the next test class
            // starts without these ports.
            Environment.SetEnvironmentVariable("MASTER_SERVER_PORT", null);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", null);
            masterServer.Stop();
        }

        void OnStatus(string s) { status.Add(s); }
        void OnDisconnected(FNetStatus s) { disconnects.Add(s); }
        void OnFindMatchStart() { findStarts++; }
        void OnFindMatchCancel() { findCancels++; }
        void OnFailedToConnect(NetworkConnectionError e) { failedToConnect = e; }
        void OnPlayerLeave(FNetPlayer p) { left.Add(p.Name); }
        void OnRematch() { rematches++; }

        void OnMasterServerEvent(MasterServerEvent e)
        {
            // Only received host lists count; HostList relies on this to tell that an answer to
            // its own request came in.
            if (e == MasterServerEvent.HostListReceived)
            {
                hostLists++;
            }
        }

        /// <summary>
        /// The program starts and reaches the menu with the pilot logged in; the menu's default match
        /// (scenario, mode, level) is selected.
        /// </summary>
        void StartInMenu(string pilot = Pilot)
        {
            // Boots to the menu and logs the given pilot in. The two-program test passes the
            // wingman's name, because the second program logs in as Pilot.
            BootAndLogIn(null, pilot);
            network = UnityEngine.Object.FindObjectOfType<FUnityNetProtocol>().gameObject;
            // Half a second of frames lets the menu settle before the match is chosen.
            EngineLoop.RunFor(0.5f);
            // These three choices are what GameData2NetGameData copies into a host's match data;
            // the hosting test reads them back from the master server's listing.
            FGameData.SetScenario(GameCatalogue.Scenario);
            FGameData.SetGameMode(GameCatalogue.FreeFlight);
            FGameData.SetTrack(GameCatalogue.Level);
        }

        FUnityNetHostController HostController(bool advertise)
        {
            FUnityNetHostController host = network.AddComponent<FUnityNetHostController>();
            // Decides whether the hosted match is registered on the master server. Tests that look
            // it up with HostList pass true, and the packet tests pass false.
            host.advertise = advertise;
            // Fills host.options.matchData in place from the match chosen in StartInMenu.
            FNetGameData.GameData2NetGameData(ref host.options.matchData);
            return host;
        }

        HostData[] HostList()
        {
            // The count is taken before the request, so the wait below ends only on a list
            // received after it, not on one left over from matchmaking.
            int before = hostLists;
            FUnityNetProtocol.RequestHostList(0, 0, null);
            Until(() => hostLists > before);
            // The list is polled once the counter shows a fresh one has arrived.
            return FUnityNetProtocol.PollHostList();
        }

        /// <summary>
        /// The second program (Start --script --host) chooses Multiplayer, finds no match and hosts;
        /// this one, as the wingman, sees it on the server list (Advanced), then joins it with Fast.
        /// In the lobby both players are listed and each sees the other's chat line; Ready loads the
        /// host's Death Match here; the host's vehicle, under its pilot's name, flies, and its
        /// microphone (a tone) comes out of the voice speaker. The host picks its missiles, locks on the
        /// wingman's vehicle at its home (its marker shows the lock) and fires: the wingman's HUD shows
        /// an arrow to the missile, which explodes at the vehicle and shoots it down; each sees the
        /// other's name over its vehicle; the kill and the death count on both. The wingman crashes
        /// once more, loses and asks for a rematch; the host answers it: the session drops and each
        /// plays a fresh round.
        /// </summary>
        [Fact]
        public void TwoProgramsOnThisMachineFindEachOtherPlayTogetherAndPartWays()
        {
            // The second program runs in real time, so this one keeps to the wall clock too.
            Network.keepToWallClock = true;
            // Disposing the SecondProgram kills it if the test fails before Exit.
            using (SecondProgram host = new SecondProgram(dataPath, server.BaseUrl, "--host"))
            {
                StartInMenu(DemoScript.WingmanName);
                // Waits until the other program has found no match and hosts; without this wait
                // the wingman could find nothing and host as well.
                host.Until("hosting", () => host.Output.Contains("[demo] no match found: hosting"));
                DemoScript.ChooseAndPlay(GameCatalogue.Duel, "MultiplayerButton");

                FUnityNetServerList servers = UnityEngine.Object.FindObjectOfType<FUnityNetServerList>();
                // The Advanced path: the server list rather than fast matchmaking.
                Click(DemoScript.StartPanel().multiplayerConnectButton);
                Click(Gui.acceptWindow.generalButton);
                Until(() => servers.hostList.Items.Length > 0, 10f);
                // A listing reads "host pilot - mode level (players/limit)"; only the host has
                // joined, hence "(1/8)".
                Assert.Equal(new[] { Pilot + " - " + GameCatalogue.Duel + " " + GameCatalogue.DuelLevel + " (1/8)" }, servers.hostList.Items);
                Click(servers.transform.Find("CancelButton").GetComponent<dfButton>());
                // Cancel closes the list panel without joining.
                Assert.False(servers.panel.IsVisible);

                DemoScript.JoinMatch(false);
                // The server player is the other program's pilot.
                Assert.Equal(Pilot, FNetwork.ServerPlayer.Name);
                // Up to 30 s for the wingman's own row to come back from the host.
                Until(() => DemoScript.LobbyRows().Length == 2, 30f);
                // Each row is "name|status"; the host's name carries " [Host]".
                Assert.Equal(new[] { Pilot + " [Host]|Hosting", DemoScript.WingmanName + "|Connected" }, DemoScript.LobbyRows());
                DemoScript.Lobby("hello from the wingman", Pilot);
                // The start panel's countdown to the networked start ticks.
                Assert.NotNull(Rig.GuiSound("CntFX"));
                Assert.Contains(Pilot + ": hello from " + Pilot, DemoScript.MatchLobby.fGUIConsoleBase.textDisplay.Text);
                // Ready has loaded the host's scenario, mode and level here.
                Assert.Equal(GameCatalogue.Scenario, Application.loadedLevelName);
                Assert.Equal(GameCatalogue.Duel, FGameData.actualGameMode.name);
                Assert.Equal(GameCatalogue.DuelLevel, FGameData.actualTrack.name);

                // PlayMatch returns the host's player as seen on this side.
                FPlayer remote = DemoScript.PlayMatch(Pilot);
                // The wingman's team starts at the hangar, whose sign takes the local pilot's colour.
                FAirstripSign sign = ((FVehicleHomeLandingStrip)GameController.localPlayer.actualVehicle.home).airstripSign;
                Assert.Equal(sign.colors[0], sign.coloredRenderers[0].material.color);
                DemoScript.WatchOther(remote, 1f);
                // The start position for the check that the host's vehicle flies more than 50
                // units in the next 3 s.
                Vector3 from = remote.actualVehicle.this_transform.position;
                AudioSource speaker = UnityEngine.Object.FindObjectOfType<FNetVoipSpeaker>().GetComponent<AudioSource>();
                // One buffer of the speaker's output is read after every step; the loudest sample
                // and the most sign changes in any one buffer are kept.
                float[] heard = new float[1024];
                float loudest = 0f;
                int crossings = 0;
                // Play was pressed as soon as the match loaded: no countdown runs in the round.
                dfLabel countdown = GameController.sceneGUIController.pauseMenu.networkReadyTimerLabel;
                // The countdown label's text and whether its tick sound plays are tracked over the
                // same 3 s; neither may change.
                string counted = countdown.Text;
                AudioSource tick = Rig.GuiSound("CntFX");
                bool ticked = false;
                // 30 steps of 0.1 s, 3 s of frames in all.
                for (int i = 0; i < 30; i++)
                {
                    EngineLoop.RunFor(0.1f);
                    ticked |= tick.isPlaying;
                    speaker.GetOutputData(heard, 0);
                    loudest = Mathf.Max(loudest, heard.Max(Mathf.Abs));
                    // Counts adjacent samples whose signs differ. A buffer of silence gives 0, a
                    // sine gives about two per cycle.
                    crossings = Math.Max(crossings, Enumerable.Range(1, heard.Length - 1).Count(k => (heard[k - 1] < 0f) != (heard[k] < 0f)));
                }
                Assert.True((remote.actualVehicle.this_transform.position - from).magnitude > 50f);
                Assert.False(ticked);
                Assert.Equal(counted, countdown.Text);
                // The tone was written at half of 16-bit full scale, so its peak should come out
                // near 0.5.
                Assert.InRange(loudest, 0.4f, 0.6f);
                // The tone's pitch: two sign changes a cycle in a buffer of heard.Length frames at the output rate.
                Assert.InRange(crossings * AudioSettings.outputSampleRate / 2f / heard.Length, 400f, 480f);

                // The host locks its missiles on the wingman's vehicle and fires: here the HUD shows an
                // arrow to the missile, which explodes at the vehicle; each sees the other's name over
                // its vehicle.
                List<string> said = new List<string>();
                LogCallback listen = (text, stack, type) => said.Add(text);
                // The listener is removed in finally, so a failing ShotDown does not leave it
                // attached to the static log event for later tests.
                Application.logMessageReceived += listen;
                try
                {
                    DemoScript.ShotDown(remote);
                }
                finally
                {
                    Application.logMessageReceived -= listen;
                }
                // The same score line is expected on both programs.
                string scores = Pilot + " 1 kills 0 deaths, " + DemoScript.WingmanName + " 0 kills 1 deaths";
                Assert.Equal(scores, DemoScript.Scores());
                Assert.Contains(said, l => l.StartsWith("[demo] '" + Pilot + "' shows over " + Pilot + "'s vehicle"));
                Assert.Contains(said, l => l.StartsWith("[demo] a missile of " + Pilot + " locked on: the HUD's arrow to it"));
                Assert.NotNull(Rig.GuiSound("LockAlarm"));
                string boom = said.Find(l => l.StartsWith("[demo] an explosion "));
                // With the line split on spaces, index 3 is the value right after "[demo] an
                // explosion"; it must lie between 0 and 60.
                Assert.InRange(float.Parse(boom.Split(' ')[3]), 0f, 60f);
                // The host may count the kill later than this side does, so its output is waited
                // on before it is checked.
                host.Until("counting the kill", () => host.Output.Contains("[demo] shot down " + DemoScript.WingmanName + ": "));
                Assert.Contains("[demo] shot down " + DemoScript.WingmanName + ": " + scores, host.Output);
                Assert.Contains("[demo] addon cycled to the " + Prefabs.MissileLauncher + " (MissileLauncher)", host.Output);
                Assert.Matches(@"\[demo\] locked on " + DemoScript.WingmanName + " \\d+ away, \\d+ up, its marker Locked", host.Output);
                Assert.Contains("[demo] missile 1 fired", host.Output);
                // Only one missile was fired for the kill.
                Assert.DoesNotContain("[demo] missile 2 fired", host.Output);
                Assert.Contains("[demo] '" + DemoScript.WingmanName + "' shows over " + DemoScript.WingmanName + "'s vehicle", host.Output);

                // After the rematch the session is down and only the local player remains in
                // FNetwork.players.
                DemoScript.AskRematch();
                Assert.False(FNetwork.Running);
                Assert.Equal(new[] { DemoScript.WingmanName }, FNetwork.players.ConvertAll(p => p.Name));
                // The host ends on its own after answering the rematch; exit code 0 is its
                // success.
                Assert.Equal(0, host.Exit());
                Assert.Contains("[demo] lobby console:", host.Output);
                Assert.Contains(DemoScript.WingmanName + ": hello from the wingman", host.Output);
                Assert.Contains("[demo] rematch answered", host.Output);
            }
        }

        [Fact]
        public void HostingAMatchStartsAServerAndListsItWithItsMatchOnTheMasterServer()
        {
            StartInMenu();
            FUnityNetHostController host = HostController(true);

            host.HostGame();
            // HostGame starts the server asynchronously; IsHosting turns true once it is up.
            Until(() => host.IsHosting);

            Assert.True(FNetwork.Running);
            Assert.True(FNetwork.IsServer);
            // A host waiting for players stays in MatchMaking.
            Assert.Equal(FNetStatus.MatchMaking, FNetwork.Status);
            // Exactly one listing, named after the host pilot, with the host's player limit.
            HostData listed = Assert.Single(HostList());
            Assert.Equal(Pilot, listed.gameName);
            Assert.Equal(host.options.maxPlayers, listed.playerLimit);
            // GetOptions reads the match data back from the listing.
            HostDataOptions match = listed.GetOptions();
            Assert.Equal(GameCatalogue.Scenario, match.sceneName);
            Assert.Equal(GameCatalogue.FreeFlight, match.gameModeName);
            Assert.Equal(GameCatalogue.Level, match.levelName);
        }

        [Fact]
        public void FastMatchmakingHostsWhenNoOtherGameIsListedAndAFailedJoinIsReportedToThePlayer()
        {
            StartInMenu();
            FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;

            // The entry point opens the accept window titled "Find Match"; accepting it starts the
            // matchmaker.
            FNetGUIController.MatchMakingEntryPoint();
            Assert.Equal("Find Match", window.titleLabel.Text);
            Click(window.acceptButton);

            Assert.Equal(1, findStarts);
            Assert.True(FNetMatchMaker.ActiveMatchMaker.IsMatchMaking);
            // The matchmaker first asks the master server for hosts; finding none, it hosts, so
            // both a host list and a running network are expected.
            Until(() => FNetwork.Running && hostLists > 0);
            // Half a second lets the new host's registration reach the master server before
            // HostList asks.
            EngineLoop.RunFor(0.5f);
            Assert.True(FNetwork.IsServer);
            Assert.Contains("No match to join, hosting one...", status);
            HostData listed = Assert.Single(HostList());

            // Cancelling stops the server and removes its listing.
            FNetGUIController.CancelMatchMaking();
            Assert.Equal(1, findCancels);
            Assert.False(FNetwork.Running);
            Assert.Empty(HostList());

            // Joining the listing kept from before cancelling fails; the failure is raised as an
            // event and written to the status log.
            FUnityNetProtocol.ConnectToServer(new FUnityNetProtocol.ConnectionInfo { hostData = listed });
            Until(() => failedToConnect.HasValue);
            Assert.Equal(NetworkConnectionError.ConnectionFailed, failedToConnect);
            Assert.Contains("Could not connect to the match: ConnectionFailed", status);
            Assert.False(FNetwork.Running);
        }

        [Fact]
        public void LobbyListsThePlayersShowsTheChatAndCountsDownOnceTheHostIsReady()
        {
            StartInMenu();
            FGUINetMatchLobby lobby = DemoScript.MatchLobby;
            // The Programmatic matchmaker hosts when nothing is listed, so its host controller is
            // looked up rather than added.
            FNetMatchMaker.SelectActiveMatchMaker(FNetMatchMaker.MatchMakerType.Programmatic);
            FNetMatchMaker.ActiveMatchMaker.FindMatch();
            FUnityNetHostController host = UnityEngine.Object.FindObjectOfType<FUnityNetHostController>();
            Until(() => host.IsHosting);
            EngineLoop.RunFor(0.5f);
            // The lobby opens as soon as hosting starts.
            Assert.True(lobby.actualStatus);

            RemotePeer beta = new RemotePeer("Beta");
            // One announce adds Beta; 1.2 s of frames let the lobby show it and the matchmaker
            // answer.
            beta.Announce();
            EngineLoop.RunFor(1.2f);

            Assert.Equal(new[] { Pilot + " [Host]|Hosting", "Beta|Connected" }, DemoScript.LobbyRows());
            Assert.Equal("Start", lobby.button_startGame.Text);
            string console = lobby.fGUIConsoleBase.textDisplay.Text;
            Assert.Contains("Beta joined.", console);
            Assert.NotNull(Rig.GuiSound("JoinFx3"));
            Assert.Contains("Match Maker: Nice. Will start the game asap", console);

            lobby.txtBox_message.Text = "hello all";
            lobby.txtBox_message.DoSubmit();
            // Submitting sends the line and clears the box.
            Assert.Equal("", lobby.txtBox_message.Text);
            Assert.Contains(Pilot + ": hello all", lobby.fGUIConsoleBase.textDisplay.Text);
            Assert.NotNull(Rig.GuiSound("ChatFx"));

            // UntilWith keeps Beta announcing while waiting, since a remote player that falls
            // silent is dropped (see ASilentRemotePlayerIsDroppedUnlessItIsLoadingTheMatch).
            UntilWith(beta, () => lobby.panel_countdown.enabled, 15f);
            Assert.Equal(FNetStatus.PeerReady, FNetwork.Status);
            // The countdown starts at 30 and must reach 20 within 11 s, about one label change per
            // second.
            Assert.Equal("Match start in 30 seconds", lobby.label_countdown.Text);
            UntilWith(beta, () => lobby.label_countdown.Text == "Match start in 20 seconds", 11f);
            // Beta stays Connected all through the countdown.
            Assert.Equal("Beta|Connected", DemoScript.LobbyRows()[1]);
        }

        [Fact]
        public void ANetworkMatchStartsOnceByItsCountdownAndLeavingItDropsTheSessionAndReturnsToTheMenu()
        {
            StartInMenu();
            FUnityNetHostController host = HostController(true);
            host.HostGame();
            Until(() => host.IsHosting);
            // The host is alone, so every peer is forced ready to start the match.
            FNetwork.ForceAllPeersReady();
            // Up to 120 s to load the scenario and reach Ready.
            Until(() => Application.loadedLevelName == GameCatalogue.Scenario && FNetwork.Status == FNetStatus.Ready, 120f);
            // The start panel's countdown presses Play by itself, and does not run again in the round.
            Until(() => GameController.gameMode != null && GameController.gameMode.gameStarted, 40f);
            // Two more seconds after the round starts to show the start panel's timer stays
            // hidden.
            EngineLoop.RunFor(2f);
            Assert.False(GameController.sceneGUIController.pauseMenu.networkReadyTimerLabel.IsVisible);

            // Leaving a running network match first asks with a Warning; the session is still up
            // until it is accepted.
            MainController.LoadMainMenu();
            FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
            Assert.Equal("Warning", window.titleLabel.Text);
            Assert.True(FNetwork.Running);
            Click(window.acceptButton);

            // onDisconnected reports the status held when the session dropped: Ready, since the
            // match was under way.
            Assert.Equal(new[] { FNetStatus.Ready }, disconnects);
            Assert.False(FNetwork.Running);
            Assert.Equal(FNetStatus.Disconnected, FNetwork.Status);
            Until(() => Application.loadedLevelName == MenuScene, 60f);
            // The dropped host is no longer listed.
            Assert.Empty(HostList());
        }

        [Fact]
        public void AHostOnlyOffersAMatchItCanLoadWaitsWhileAloneAndStartsAtOnceWhenFull()
        {
            StartInMenu();
            List<bool> results = new List<bool>();
            FUnityNetHostController host = HostController(true);
            host.onMatchFound += (found, h) => results.Add(found);
            // A limit of two means one joining peer fills the match.
            host.options.maxPlayers = 2;

            // A level that cannot be loaded makes HostGame report false at once without starting a
            // server.
            host.options.matchData.levelName = "Nowhere";
            host.HostGame();
            Assert.Equal(new[] { false }, results);
            Assert.False(FNetwork.Running);

            // The real selection restored, hosting succeeds; alone for 3 s, it keeps hosting and
            // reports nothing more.
            FNetGameData.GameData2NetGameData(ref host.options.matchData);
            host.HostGame();
            Until(() => host.IsHosting);
            EngineLoop.RunFor(3f);
            Assert.True(host.IsHosting);
            Assert.Equal(new[] { false }, results);

            new RemotePeer("Beta").Announce();
            // Two steps let the announce be handled and the full match reported.
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.Equal(new[] { false, true }, results);
            // Once full, the host stops hosting and unlists the match but keeps the session.
            Assert.False(host.IsHosting);
            Assert.True(FNetwork.Running);
            Assert.Empty(HostList());
        }

        [Fact]
        public void ReceivedPacketsWaitWhileTheQueueIsPausedAndOnlyThoseForThisPeerAreDispatched()
        {
            StartInMenu();
            // A player with an FNetView, so it has a view id that RPCs can address.
            FPlayer scenePlayer = EngineLoop.Build(() => Add<FPlayer>(Obj("ScenePlayer"), p => Add<FNetView>(p.gameObject)));
            FUnityNetHostController host = HostController(false);
            host.HostGame();
            Until(() => host.IsHosting);
            RemotePeer beta = new RemotePeer("Beta");
            beta.Announce();
            // One step handles Beta's announce so that its RPCs are accepted.
            EngineLoop.Step();
            FNetViewID view = scenePlayer.netView.Id;

            // While the queue is paused, received RPCs are held; they run on the first step after
            // it resumes.
            FNetwork.isMessageQueueRunning = false;
            beta.Rpc(view, "RemoteSetPlayerName", "While loading");
            EngineLoop.Step();
            Assert.NotEqual("While loading", scenePlayer.PlayerName);
            FNetwork.isMessageQueueRunning = true;
            EngineLoop.Step();
            Assert.Equal("While loading", scenePlayer.PlayerName);

            // Aimed at a different peer id than 0, this RPC must not be dispatched here. target
            // goes back to 0 before the next send.
            beta.target = beta.player.NetworkId + 1;
            beta.Rpc(view, "RemoteSetPlayerName", "For someone else");
            beta.target = 0UL;
            // A view id newly allocated for Beta belongs to no object here, so this RPC reaches no
            // player either.
            beta.Rpc(FNetwork.AllocateViewID(beta.player), "RemoteSetPlayerName", "To no view");
            EngineLoop.Step();
            Assert.Equal("While loading", scenePlayer.PlayerName);
        }

        [Fact]
        public void ASilentRemotePlayerIsDroppedUnlessItIsLoadingTheMatch()
        {
            StartInMenu();
            FUnityNetHostController host = HostController(false);
            host.HostGame();
            Until(() => host.IsHosting);
            RemotePeer beta = new RemotePeer("Beta");
            RemotePeer gamma = new RemotePeer("Gamma");
            // Gamma is marked as loading the match before it announces, which spares it from the
            // drop.
            gamma.player.status = FNetStatus.LoadingMatch;
            beta.Announce();
            gamma.Announce();
            EngineLoop.Step();
            // The host and both remote players.
            Assert.Equal(3, FNetwork.players.Count);

            // 26 s of frames with no further announces from either peer.
            EngineLoop.RunFor(26f);

            // Only Beta is dropped and reported as leaving; the host and Gamma remain.
            Assert.Equal(new[] { "Beta" }, left);
            Assert.Equal(new[] { Pilot, "Gamma" }, FNetwork.players.ConvertAll(p => p.Name));
        }

        [Fact]
        public void DecliningTheLeaveWarningKeepsTheSessionAndARematchDropsIt()
        {
            StartInMenu();
            FUnityNetHostController host = HostController(false);
            host.HostGame();
            Until(() => host.IsHosting);

            MainController.LoadMainMenu();
            // Cancelling the leave warning keeps the session; no disconnect is reported.
            Click(MainController.persistantGUI.acceptWindow.cancelButton);
            EngineLoop.RunFor(1f);
            Assert.True(FNetwork.Running);
            Assert.Empty(disconnects);

            // A rematch raises onRematch and drops the session while it is still in MatchMaking.
            FNetwork.Rematch();
            Assert.Equal(1, rematches);
            Assert.Equal(new[] { FNetStatus.MatchMaking }, disconnects);
            Assert.False(FNetwork.Running);
        }

        /// <summary>Runs frames until the condition holds while the remote peer keeps sending its state.</summary>
        static void UntilWith(RemotePeer remote, Func<bool> condition, float seconds)
        {
            // The deadline runs on unscaled time, so it ends after the same span whatever the time
            // scale.
            float end = Time.unscaledTime + seconds;
            while (!condition())
            {
                // Fails once the deadline has passed with the condition still false.
                Assert.True(Time.unscaledTime < end);
                remote.Announce();
                // Each round announces once, then runs up to one second of frames, e.g. 50 frames
                // at a frameDuration of 0.02, stopping early when the condition holds.
                EngineLoop.RunUntil(() => condition(), Mathf.CeilToInt(1f / EngineLoop.frameDuration));
            }
        }

        /// <summary>
        /// The Start program built beside the tests, playing one peer's demo steps (--script and the
        /// peer's flag) against this test's master server and account server; its microphone hears
        /// a 440 Hz tone at half scale. Killed if still running when disposed.
        /// </summary>
        sealed class SecondProgram : IDisposable
        {
            /// <summary>
            /// The output events run on other threads, so every access to output is under its lock.
            /// </summary>
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();

            public SecondProgram(string dataPath, string accountServer, string peer)
            {
                // The tone is written under dataPath and handed to the second program through
                // MICROPHONE_WAV.
                string wav = Path.Combine(dataPath, "tone.wav");
                WriteTone(wav);
                // The dotnet host that runs the tests, if that variable is set, else "dotnet" from
                // the PATH.
                ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                // Start.dll from the test build's own directory.
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
                start.ArgumentList.Add("--script");
                start.ArgumentList.Add(peer);
                // The same master server as this program, so the two can find each other.
                start.Environment["MASTER_SERVER_PORT"] = Environment.GetEnvironmentVariable("MASTER_SERVER_PORT");
                start.Environment["GAME_SERVER_PORT"] = "0";
                start.Environment["MICROPHONE_WAV"] = wav;
                // A data folder of its own, so the two programs keep separate saved data.
                start.Environment["PERSISTENT_DATA_PATH"] = Path.Combine(dataPath, "second");
                // The account server this test runs, so the second program's login goes to it as
                // well.
                start.Environment["LORSAVEX_SERVER_URL"] = accountServer;
                process = Process.Start(start);
                // The handlers are attached before BeginOutputReadLine, and the events fire only
                // after it, so no line is lost.
                process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.ErrorDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            public string Output
            {
                // A copy taken under the lock; callers may read it while lines still arrive.
                get { lock (output) { return output.ToString(); } }
            }

            /// <summary>Waits (wall clock, a minute at most) while the program runs.</summary>
            public void Until(string what, Func<bool> condition)
            {
                // Measured on a Stopwatch, because the other program runs apart from this engine's
                // loop.
                Stopwatch wait = Stopwatch.StartNew();
                while (!condition())
                {
                    // Stops at once if the program has exited, or after 60 s, with all of its
                    // output in the message.
                    Assert.False(process.HasExited || wait.Elapsed.TotalSeconds > 60, "the second program is not " + what + ":\n" + Output);
                    Thread.Sleep(100);
                }
            }

            public int Exit()
            {
                Assert.True(process.WaitForExit(60000), "the second program did not finish:\n" + Output);
                // The second, untimed WaitForExit makes sure the asynchronous output handlers have
                // finished, so Output is complete for the checks after Exit.
                process.WaitForExit();
                return process.ExitCode;
            }

            public void Dispose()
            {
                // Kill only a process that still runs.
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.Dispose();
            }

            static void WriteTone(string path)
            {
                // A one-second WAV: mono 16-bit PCM at 44100 Hz. The data chunk holds rate × 2 =
                // 88200 bytes, and the RIFF size is that plus the 36 header bytes after the size
                // field.
                const int rate = 44100;
                using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                {
                    w.Write(Encoding.ASCII.GetBytes("RIFF"));
                    w.Write(36 + rate * 2);
                    w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                    w.Write(16);
                    w.Write((short)1);
                    w.Write((short)1);
                    w.Write(rate);
                    w.Write(rate * 2);
                    w.Write((short)2);
                    w.Write((short)16);
                    w.Write(Encoding.ASCII.GetBytes("data"));
                    w.Write(rate * 2);
                    for (int i = 0; i < rate; i++)
                    {
                        // 16384 is half of 16-bit full scale; sample i takes the sine of 2π × 440
                        // × i / rate.
                        w.Write((short)(16384 * Math.Sin(2 * Math.PI * 440 * i / rate)));
                    }
                }
            }
        }

        /// <summary>A second peer: its packets arrive as the transport hands received packets on.</summary>
        sealed class RemotePeer
        {
            /// <summary>
            /// The player record sent by Announce; a test may change its status before announcing.
            /// </summary>
            public readonly FNetPlayer player = new FNetPlayer();
            /// <summary>
            /// Written into the header of every packet; 0 except where a test aims one packet at
            /// another peer.
            /// </summary>
            public ulong target;

            public RemotePeer(string name)
            {
                player.Name = name;
                player.status = FNetStatus.MatchMaking;
            }

            public void Announce()
            {
                // Sends the player record as a NetworkPlayer packet; repeating it keeps the peer
                // from being dropped as silent.
                Send(FNetPacketType.NetworkPlayer, player.GetSerializedLength(), player.Serialize);
            }

            public void Send(byte type, int size, Action<RawBuffer> payload)
            {
                // The payload is written first into the buffer from AllocPacketOfSize; Receive
                // then writes the header from position 0.
                RawBuffer packet = FNetwork.AllocPacketOfSize(size);
                payload(packet);
                Receive(type, packet);
            }

            public void Rpc(FNetViewID view, string method, params object[] args)
            {
                FNetRPC rpc = new FNetRPC { ViewId = view, Method = method, UserArgs = args };
                // PackObject is given FNetwork.TotalHeaderSize together with the RPC, and Receive
                // writes the header in front of it in the same way.
                Receive(FNetPacketType.NetworkRPC, new RawBuffer(FNetTools.PackObject(rpc, FNetwork.TotalHeaderSize)));
            }

            void Receive(byte type, RawBuffer packet)
            {
                // Header order: packet type, sender's NetworkId, target, send time.
                packet.StreamPosition = 0;
                packet.Serialize(type);
                packet.Serialize(player.NetworkId);
                packet.Serialize(target);
                packet.Serialize(Time.realtimeSinceStartup);
                // The packet enters the same receive path as one from the transport.
                FNetProtocol.NetworkReliableRecv(packet);
            }
        }
    }
}
