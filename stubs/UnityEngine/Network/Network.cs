// Stand-in for Unity's legacy Network class and its enums (UnityEngine): one process, no sockets; this process can host, nobody can join.
using System;

namespace UnityEngine
{
    public static class Network
    {
        static NetworkPeerType peer = NetworkPeerType.Disconnected;
        static int serverPort;
        static bool serverUsesNat;
        static int nextViewId = 1;
        static int connectAttempt;
        static ConnectionTesterStatus testerStatus = ConnectionTesterStatus.Undetermined;

        /// <summary>Where this process last tried to connect (stand-in only; every attempt fails: no second process exists).</summary>
        public static string lastConnectTarget { get; private set; }

        public static string incomingPassword { get; set; } = "";
        public static float sendRate { get; set; } = 15f;
        public static int maxConnections { get; set; }
        public static bool useProxy { get; set; }
        public static string proxyIP { get; set; } = "";
        public static int proxyPort { get; set; }
        public static string proxyPassword { get; set; } = "";
        public static string natFacilitatorIP { get; set; } = "127.0.0.1";
        public static int natFacilitatorPort { get; set; } = 50005;
        public static string connectionTesterIP { get; set; } = "127.0.0.1";
        public static int connectionTesterPort { get; set; } = 10737;

        public static NetworkPeerType peerType
        {
            get { return peer; }
        }

        public static bool isServer
        {
            get { return peer == NetworkPeerType.Server; }
        }

        public static bool isClient
        {
            get { return peer == NetworkPeerType.Client; }
        }

        public static NetworkPlayer player
        {
            get { return new NetworkPlayer(NetworkPlayer.LocalIndex); }
        }

        // No peer can connect to this process, so the list is always empty.
        public static NetworkPlayer[] connections
        {
            get { return new NetworkPlayer[0]; }
        }

        public static double time
        {
            get { return Time.realtimeSinceStartup; }
        }

        internal static int ServerPort
        {
            get { return isServer ? serverPort : 0; }
        }

        internal static bool ServerUsesNat
        {
            get { return serverUsesNat; }
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (peer != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            if (connections < 0 || listenPort < 0 || listenPort > 65535)
            {
                return NetworkConnectionError.IncorrectParameters;
            }
            peer = NetworkPeerType.Server;
            maxConnections = connections;
            serverPort = listenPort;
            serverUsesNat = useNat;
            NetworkPlayer self = player;
            NextFrame.Post(() =>
            {
                if (peer == NetworkPeerType.Server)
                {
                    SendToAll("OnServerInitialized", self);
                }
            });
            return NetworkConnectionError.NoError;
        }

        public static void InitializeSecurity()
        {
        }

        public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password)
        {
            bool empty = IPs == null || IPs.Length == 0;
            return StartConnect(empty ? "" : string.Join(",", IPs) + ":" + remotePort, empty);
        }

        public static NetworkConnectionError Connect(HostData hostData)
        {
            return Connect(hostData, "");
        }

        public static NetworkConnectionError Connect(HostData hostData, string password)
        {
            if (hostData == null)
            {
                throw new NullReferenceException();
            }
            return Connect(hostData.ip, hostData.port, password);
        }

        // The attempt starts like Unity's, then fails at the next frame: a process cannot be its own client and there is no other.
        static NetworkConnectionError StartConnect(string target, bool empty)
        {
            if (peer != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            if (empty)
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            lastConnectTarget = target;
            peer = NetworkPeerType.Connecting;
            int attempt = ++connectAttempt;
            NextFrame.Post(() =>
            {
                if (peer == NetworkPeerType.Connecting && attempt == connectAttempt)
                {
                    peer = NetworkPeerType.Disconnected;
                    SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                }
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        public static void Disconnect(int timeout)
        {
            NetworkPeerType was = peer;
            peer = NetworkPeerType.Disconnected;
            connectAttempt++;
            if (was == NetworkPeerType.Server)
            {
                MasterServer.ServerClosed();
            }
            if (was == NetworkPeerType.Server || was == NetworkPeerType.Client)
            {
                SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            }
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            // No peer is ever connected, so there is no connection to close.
        }

        public static int GetAveragePing(NetworkPlayer player)
        {
            return player == Network.player ? 0 : -1;
        }

        public static bool HavePublicAddress()
        {
            return false;
        }

        // The first call starts the test (Undetermined, as in Unity); later calls report that this process can host,
        // which is what the stand-in does (InitializeServer always succeeds). forceTest starts it again.
        public static ConnectionTesterStatus TestConnection()
        {
            return TestConnection(false);
        }

        public static ConnectionTesterStatus TestConnection(bool forceTest)
        {
            if (forceTest || testerStatus == ConnectionTesterStatus.Undetermined)
            {
                testerStatus = ConnectionTesterStatus.PublicIPIsConnectable;
                return ConnectionTesterStatus.Undetermined;
            }
            return testerStatus;
        }

        public static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(nextViewId++, NetworkPlayer.LocalIndex, false);
        }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            if (peer != NetworkPeerType.Server && peer != NetworkPeerType.Client)
            {
                Debug.LogError("Failed Network.Instantiate because we are not connected.");
                return null;
            }
            Object clone = Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject ?? (clone is Component ? ((Component)clone).gameObject : null);
            if (go == null)
            {
                return clone;
            }
            NetworkView[] views = go.GetComponentsInChildren<NetworkView>(true);
            foreach (NetworkView v in views)
            {
                v.viewID = AllocateViewID();
                v.group = group;
            }
            NetworkMessageInfo info = new NetworkMessageInfo(player, time, views.Length > 0 ? views[0] : null);
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                EngineLoop.InvokeMessage(mb, "OnNetworkInstantiate", info);
            }
            return clone;
        }

        public static void Destroy(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }

        // Objects this player made with Network.Instantiate (allocated view ids it owns).
        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
            foreach (NetworkView v in NetworkView.All())
            {
                NetworkViewID id = v.viewID;
                if (!id.IsScene && id != NetworkViewID.unassigned && id.owner == playerID)
                {
                    Object.Destroy(v.gameObject);
                }
            }
        }

        // Buffered RPCs only matter to peers that join later; none can join, so nothing is kept to remove.
        public static void RemoveRPCs(NetworkPlayer playerID)
        {
        }

        public static void RemoveRPCs(NetworkViewID viewID)
        {
        }

        /// <summary>Stand-in only: back to a fresh, disconnected state (no host entries, no pending messages) for tests.</summary>
        public static void ResetState()
        {
            peer = NetworkPeerType.Disconnected;
            serverPort = 0;
            serverUsesNat = false;
            connectAttempt++;
            lastConnectTarget = null;
            testerStatus = ConnectionTesterStatus.Undetermined;
            MasterServer.ResetState();
            NextFrame.Clear();
        }

        internal static void SendToAll(string message, object arg)
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                if (o)
                {
                    EngineLoop.InvokeMessage(o, message, arg);
                }
            }
        }
    }

    public enum NetworkConnectionError
    {
        InternalDirectConnectFailed = -5, EmptyConnectTarget = -4, IncorrectParameters = -3, CreateSocketOrThreadFailure = -2,
        AlreadyConnectedToAnotherServer = -1, NoError = 0, ConnectionFailed = 15, AlreadyConnectedToServer = 16,
        TooManyConnectedPlayers = 18, RSAPublicKeyMismatch = 21, ConnectionBanned = 22, InvalidPassword = 23,
        NATTargetNotConnected = 69, NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
    }

    public enum NetworkDisconnection
    {
        LostConnection = 20, Disconnected = 19
    }

    public enum ConnectionTesterStatus
    {
        Error = -2, Undetermined = -1, PrivateIPNoNATPunchthrough = 0, PrivateIPHasNATPunchThrough = 1, PublicIPIsConnectable = 2,
        PublicIPPortBlocked = 3, PublicIPNoServerStarted = 4, LimitedNATPunchthroughPortRestricted = 5,
        LimitedNATPunchthroughSymmetric = 6, NATpunchthroughFullCone = 7, NATpunchthroughAddressRestrictedCone = 8
    }

    public enum NetworkPeerType
    {
        Disconnected = 0, Server = 1, Client = 2, Connecting = 3
    }

    public enum RPCMode
    {
        Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6
    }

}
