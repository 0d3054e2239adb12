using System;
using System.Collections.Generic;
using Start;
using UnityEngine;
using Xunit;
using static Start.GameHost;

namespace Game.Tests
{
    /// <summary>
    /// Multiplayer (JOBS G1-G4, G6, G8) through the legacy-networking transport the program's kept
    /// managers hold. The engine stand-in runs one process: a second peer is a fake remote player
    /// whose packets are handed to FNetProtocol.NetworkReliableRecv.
    /// </summary>
    public class NetworkTests : ProgramTest
    {
        const string Pilot = DemoScript.PilotName;

        readonly List<string> status = new List<string>();
        readonly List<FNetStatus> disconnects = new List<FNetStatus>();
        readonly List<string> left = new List<string>();
        int findStarts, findCancels, hostLists, rematches;
        NetworkConnectionError? failedToConnect;
        GameObject network;

        public NetworkTests()
        {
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
            base.Dispose();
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
            if (e == MasterServerEvent.HostListReceived)
            {
                hostLists++;
            }
        }

        /// <summary>
        /// The program starts and reaches the menu with the pilot logged in; the menu's default match
        /// (scenario, mode, level) is selected.
        /// </summary>
        void StartInMenu()
        {
            BootAndLogIn();
            network = UnityEngine.Object.FindObjectOfType<FUnityNetProtocol>().gameObject;
            EngineLoop.RunFor(0.5f);
            FGameData.SetScenario(GameCatalogue.Scenario);
            FGameData.SetGameMode(GameCatalogue.FreeFlight);
            FGameData.SetTrack(GameCatalogue.Level);
        }

        FUnityNetHostController HostController(bool advertise)
        {
            FUnityNetHostController host = network.AddComponent<FUnityNetHostController>();
            host.advertise = advertise;
            FNetGameData.GameData2NetGameData(ref host.options.matchData);
            return host;
        }

        HostData[] HostList()
        {
            int before = hostLists;
            FUnityNetProtocol.RequestHostList(0, 0, null);
            Until(() => hostLists > before);
            return FUnityNetProtocol.PollHostList();
        }

        [Fact]
        public void HostingAMatchStartsAServerAndListsItWithItsMatchOnTheMasterServer()
        {
            StartInMenu();
            FUnityNetHostController host = HostController(true);

            host.HostGame();
            Until(() => host.IsHosting);

            Assert.True(FNetwork.Running);
            Assert.True(FNetwork.IsServer);
            Assert.Equal(FNetStatus.MatchMaking, FNetwork.Status);
            HostData listed = Assert.Single(HostList());
            Assert.Equal(Pilot, listed.gameName);
            Assert.Equal(host.options.maxPlayers, listed.playerLimit);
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

            FNetGUIController.MatchMakingEntryPoint();
            Assert.Equal("Find Match", window.titleLabel.Text);
            Click(window.acceptButton);

            Assert.Equal(1, findStarts);
            Assert.True(FNetMatchMaker.ActiveMatchMaker.IsMatchMaking);
            Until(() => FNetwork.Running && hostLists > 0);
            EngineLoop.RunFor(0.5f);
            Assert.True(FNetwork.IsServer);
            Assert.Contains("No match to join, hosting one...", status);
            HostData listed = Assert.Single(HostList());

            FNetGUIController.CancelMatchMaking();
            Assert.Equal(1, findCancels);
            Assert.False(FNetwork.Running);
            Assert.Empty(HostList());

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
            FGUINetMatchLobby lobby = EngineLoop.Build(() => Lobby(MainController.persistantGUI.acceptWindow.transform.parent));
            FNetMatchMaker.SelectActiveMatchMaker(FNetMatchMaker.MatchMakerType.Programmatic);
            FNetMatchMaker.ActiveMatchMaker.FindMatch();
            Until(() => FNetwork.Running && hostLists > 0);
            EngineLoop.RunFor(0.5f);
            lobby.ShowPanel();

            RemotePeer beta = new RemotePeer("Beta");
            beta.Announce();
            EngineLoop.RunFor(1.2f);

            Assert.Equal(new[] { Pilot + " [Host]|Hosting", "Beta|Connected" }, Rows(lobby));
            Assert.Equal("Start", lobby.button_startGame.Text);
            string console = lobby.fGUIConsoleBase.textDisplay.Text;
            Assert.Contains("Beta joined.", console);
            Assert.Contains("Match Maker: Nice. Will start the game asap", console);

            lobby.txtBox_message.Text = "hello all";
            lobby.txtBox_message.DoSubmit();
            Assert.Equal("", lobby.txtBox_message.Text);
            Assert.Contains(Pilot + ": hello all", lobby.fGUIConsoleBase.textDisplay.Text);

            UntilWith(beta, () => lobby.panel_countdown.enabled, 15f);
            Assert.Equal(FNetStatus.PeerReady, FNetwork.Status);
            Assert.Equal("Match start in 30 seconds", lobby.label_countdown.Text);
            UntilWith(beta, () => lobby.label_countdown.Text == "Match start in 20 seconds", 11f);
            Assert.Equal("Beta|Connected", Rows(lobby)[1]);
        }

        [Fact]
        public void ARemotePlayersSpawnEventAndItsRpcReachTheLocalPeer()
        {
            StartInMenu();
            Resources.Register("Players/NetPlayer", NetPlayerPrefab("Players/NetPlayer"));
            FUnityNetHostController host = HostController(false);
            host.HostGame();
            Until(() => host.IsHosting);
            RemotePeer beta = new RemotePeer("Beta");
            beta.Announce();
            EngineLoop.Step();

            FNetViewID viewId = FNetwork.AllocateViewID(beta.player);
            FNetSpawnEvent spawn = new FNetSpawnEvent(beta.player.NetworkId)
            {
                resource = "Players/NetPlayer",
                position = new Vector3(5f, 20f, 0f),
                rotation = Quaternion.identity,
                replicationId = 1,
                viewIDs = new[] { viewId },
                Args = new FNetPacket[] { new FVehicleSetup { playerName = "Beta", chosenColor = Color.red } }
            };
            beta.Send(FNetPacketType.NetworkInstantiateEvent, spawn.SerializedLength, spawn.Serialize);
            EngineLoop.Step();

            FPlayer remote = GameController.players.Find(p => p != null && p.PlayerName == "Beta");
            Assert.NotNull(remote);
            Assert.False(remote.isNetworkLocal);
            Assert.Equal(Color.red, remote.chosenColor);
            Assert.Equal(new Vector3(5f, 20f, 0f), remote.transform.position);
            Assert.Same(FNetwork.PlayerByNetworkID(beta.player.NetworkId), remote.netView.Owner);

            beta.Rpc(viewId, "RemoteSetPlayerName", "Beta Two");
            EngineLoop.Step();
            Assert.Equal("Beta Two", remote.PlayerName);
        }

        [Fact]
        public void LeavingANetworkMatchDropsTheSessionAndReturnsToTheMenu()
        {
            StartInMenu();
            FUnityNetHostController host = HostController(true);
            host.HostGame();
            Until(() => host.IsHosting);
            FNetwork.ForceAllPeersReady();
            Until(() => Application.loadedLevelName == GameCatalogue.Scenario && FNetwork.Status == FNetStatus.Ready, 120f);

            MainController.LoadMainMenu();
            FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
            Assert.Equal("Warning", window.titleLabel.Text);
            Assert.True(FNetwork.Running);
            Click(window.acceptButton);

            Assert.Equal(new[] { FNetStatus.Ready }, disconnects);
            Assert.False(FNetwork.Running);
            Assert.Equal(FNetStatus.Disconnected, FNetwork.Status);
            Until(() => Application.loadedLevelName == MenuScene, 60f);
            Assert.Empty(HostList());
        }

        [Fact]
        public void AHostOnlyOffersAMatchItCanLoadWaitsWhileAloneAndStartsAtOnceWhenFull()
        {
            StartInMenu();
            List<bool> results = new List<bool>();
            FUnityNetHostController host = HostController(true);
            host.onMatchFound += (found, h) => results.Add(found);
            host.options.maxPlayers = 2;

            host.options.matchData.levelName = "Nowhere";
            host.HostGame();
            Assert.Equal(new[] { false }, results);
            Assert.False(FNetwork.Running);

            FNetGameData.GameData2NetGameData(ref host.options.matchData);
            host.HostGame();
            Until(() => host.IsHosting);
            EngineLoop.RunFor(3f);
            Assert.True(host.IsHosting);
            Assert.Equal(new[] { false }, results);

            new RemotePeer("Beta").Announce();
            EngineLoop.Step();
            EngineLoop.Step();
            Assert.Equal(new[] { false, true }, results);
            Assert.False(host.IsHosting);
            Assert.True(FNetwork.Running);
            Assert.Empty(HostList());
        }

        [Fact]
        public void ReceivedPacketsWaitWhileTheQueueIsPausedAndOnlyThoseForThisPeerAreDispatched()
        {
            StartInMenu();
            FPlayer scenePlayer = EngineLoop.Build(() => Add<FPlayer>(Obj("ScenePlayer"), p => Add<FNetView>(p.gameObject)));
            FUnityNetHostController host = HostController(false);
            host.HostGame();
            Until(() => host.IsHosting);
            RemotePeer beta = new RemotePeer("Beta");
            beta.Announce();
            EngineLoop.Step();
            FNetViewID view = scenePlayer.netView.Id;

            FNetwork.isMessageQueueRunning = false;
            beta.Rpc(view, "RemoteSetPlayerName", "While loading");
            EngineLoop.Step();
            Assert.NotEqual("While loading", scenePlayer.PlayerName);
            FNetwork.isMessageQueueRunning = true;
            EngineLoop.Step();
            Assert.Equal("While loading", scenePlayer.PlayerName);

            beta.target = beta.player.NetworkId + 1;
            beta.Rpc(view, "RemoteSetPlayerName", "For someone else");
            beta.target = 0UL;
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
            gamma.player.status = FNetStatus.LoadingMatch;
            beta.Announce();
            gamma.Announce();
            EngineLoop.Step();
            Assert.Equal(3, FNetwork.players.Count);

            EngineLoop.RunFor(26f);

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
            Click(MainController.persistantGUI.acceptWindow.cancelButton);
            EngineLoop.RunFor(1f);
            Assert.True(FNetwork.Running);
            Assert.Empty(disconnects);

            FNetwork.Rematch();
            Assert.Equal(1, rematches);
            Assert.Equal(new[] { FNetStatus.MatchMaking }, disconnects);
            Assert.False(FNetwork.Running);
        }

        /// <summary>Runs frames until the condition holds while the remote peer keeps sending its state.</summary>
        static void UntilWith(RemotePeer remote, Func<bool> condition, float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (!condition())
            {
                Assert.True(Time.unscaledTime < end);
                remote.Announce();
                EngineLoop.RunUntil(() => condition(), Mathf.CeilToInt(1f / EngineLoop.frameDuration));
            }
        }

        static string[] Rows(FGUINetMatchLobby lobby)
        {
            List<string> rows = new List<string>();
            foreach (FGUINetMatchLobbyPlayerListElement row in lobby.scrollPlayerListPanel.GetComponentsInChildren<FGUINetMatchLobbyPlayerListElement>())
            {
                rows.Add(row.label_name.Text + "|" + row.label_status.Text);
            }
            return rows.ToArray();
        }

        /// <summary>The lobby panel on the persistent GUI, with the controls its prefab binds.</summary>
        static FGUINetMatchLobby Lobby(Transform ui)
        {
            FGUINetMatchLobby lobby = Panel<FGUINetMatchLobby>("MatchLobby", ui);
            Transform p = lobby.transform;
            lobby.playerListElement = PlayerRow();
            lobby.scrollPlayerListPanel = Control<dfScrollPanel>("Players", p, true);
            lobby.txtBox_message = Control<dfTextbox>("Message", p, true);
            lobby.button_sendMessage = GameHost.Button("SendButton", p, lobby.gameObject, "SendMessageToConsole");
            lobby.button_startGame = Control<dfButton>("StartButton", p, true);
            lobby.panel_countdown = Control<dfPanel>("Countdown", p, true);
            lobby.label_countdown = Control<dfLabel>("CountdownLabel", lobby.panel_countdown.transform, true);
            lobby.fGUIConsoleBase = Make<FGUIConsoleBase>("Console", p);
            lobby.fGUIConsoleBase.textDisplay = Control<dfLabel>("Text", lobby.fGUIConsoleBase.transform, true);
            lobby.fGUIConsoleBase.panelBackground = Control<dfPanel>("Background", lobby.fGUIConsoleBase.transform, true);
            lobby.fGUIConsoleBase.messageSettings = new[] { ConsoleLine(FConsole.MessageType.Chat), ConsoleLine(FConsole.MessageType.Status) };
            lobby.fGUINetMatchMaking = Add<FGUINetMatchMaking>(lobby.gameObject);
            lobby.fGUIMatchLobbyFilter = Panel<FGUINetMatchLobbyFilter>("Filter", p);
            return lobby;
        }

        static FGUIConsoleBase.FGUIFConsoleMessageTypeSettings ConsoleLine(FConsole.MessageType type)
        {
            FGUIConsoleBase.FGUIFConsoleMessageTypeSettings line = new FGUIConsoleBase.FGUIFConsoleMessageTypeSettings();
            line.wantedType = type;
            line.lifeTime = 120f;
            return line;
        }

        static GameObject PlayerRow()
        {
            FGUINetMatchLobbyPlayerListElement row = Panel<FGUINetMatchLobbyPlayerListElement>("PlayerRow", PrefabRoot.transform);
            row.panel_this = row.GetComponent<dfPanel>();
            row.label_name = Control<dfLabel>("Name", row.transform, true);
            row.label_status = Control<dfLabel>("Status", row.transform, true);
            return row.gameObject;
        }

        /// <summary>The player prefab a peer replicates: the game's FPlayer on a view that names its resource.</summary>
        static GameObject NetPlayerPrefab(string resource)
        {
            GameObject go = Obj("NetPlayer", PrefabRoot.transform);
            Add<FNetView>(go, v => v.resourcePath = resource);
            Add<FPlayer>(go);
            return go;
        }

        /// <summary>A second peer: its packets arrive as the transport hands received packets on.</summary>
        sealed class RemotePeer
        {
            public readonly FNetPlayer player = new FNetPlayer();
            public ulong target;

            public RemotePeer(string name)
            {
                player.Name = name;
                player.status = FNetStatus.MatchMaking;
            }

            public void Announce()
            {
                Send(FNetPacketType.NetworkPlayer, player.GetSerializedLength(), player.Serialize);
            }

            public void Send(byte type, int size, Action<RawBuffer> payload)
            {
                RawBuffer packet = FNetwork.AllocPacketOfSize(size);
                payload(packet);
                Receive(type, packet);
            }

            public void Rpc(FNetViewID view, string method, params object[] args)
            {
                FNetRPC rpc = new FNetRPC { ViewId = view, Method = method, UserArgs = args };
                Receive(FNetPacketType.NetworkRPC, new RawBuffer(FNetTools.PackObject(rpc, FNetwork.TotalHeaderSize)));
            }

            void Receive(byte type, RawBuffer packet)
            {
                packet.StreamPosition = 0;
                packet.Serialize(type);
                packet.Serialize(player.NetworkId);
                packet.Serialize(target);
                packet.Serialize(Time.realtimeSinceStartup);
                FNetProtocol.NetworkReliableRecv(packet);
            }
        }
    }
}
