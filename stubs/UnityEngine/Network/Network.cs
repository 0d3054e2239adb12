// Stand-in for Unity's legacy Network class and its enums (UnityEngine): programs on this machine play server and clients over
// TCP on 127.0.0.1 (NetLink), pumped by the frame loop. The server listens on its port, a client joins it; RPCs, Network.Instantiate,
// Network.Destroy and OnSerializeNetworkView streams go through the server, which relays them to the other clients and keeps the
// buffered ones for later joiners. Connection messages go to every script, as in Unity. While connected (or waiting for a reply)
// the frame loop keeps to the wall clock, so the programs' clocks run alike. This program's address is 127.0.0.1 once it hosts
// or has joined, unassigned before; no facilitator, proxy or NAT is rebuilt: a host is reached at its address and port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
    public static class Network
    {
        const byte Hello = 1, Welcome = 2, Refused = 3, Rpc = 4, Spawn = 5, Unspawn = 6, State = 7, Bye = 8;
        const float ConnectTimeout = 5f;

        sealed class Peer
        {
            public NetLink link;
            public int index = -1;
        }

        sealed class Buffered
        {
            public int sender;
            public NetworkViewID[] views;
            public byte[] message;
        }

        static NetworkPeerType peer = NetworkPeerType.Disconnected;
        static TcpListener listener;
        static readonly List<Peer> peers = new List<Peer>();
        static readonly List<Buffered> buffer = new List<Buffered>();
        static readonly Dictionary<int, string> guids = new Dictionary<int, string>();
        static readonly Dictionary<int, int> ports = new Dictionary<int, int>();
        static int localIndex, nextIndex, nextViewId = 1, serverPort;
        static bool serverUsesNat;
        static float connectDeadline, nextStateSend;
        static ConnectionTesterStatus testerStatus = ConnectionTesterStatus.Undetermined;

        public static string incomingPassword { get; set; } = "";
        public static float sendRate { get; set; } = 15f;
        public static int maxConnections { get; set; }
        public static bool useProxy { get; set; }
        public static string proxyIP { get; set; } = "";
        public static int proxyPort { get; set; }
        public static string proxyPassword { get; set; } = "";
        public static string natFacilitatorIP { get; set; } = "127.0.0.1";
        public static int natFacilitatorPort { get; set; } = 50005;
        /// <summary>
        /// Defaults to this machine here, while Unity points it at its own public connection
        /// tester. Only a loopback address or "localhost" can be reached, so any other value makes
        /// TestConnection report Error.
        /// </summary>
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
            get { return new NetworkPlayer(localIndex); }
        }

        // The server lists its clients, a client the server.
        public static NetworkPlayer[] connections
        {
            get { return peers.Where(p => p.index >= 0).Select(p => new NetworkPlayer(p.index)).ToArray(); }
        }

        public static double time
        {
            get { return Time.realtimeSinceStartup; }
        }

        internal static int LocalIndex
        {
            get { return localIndex; }
        }

        internal static bool ServerUsesNat
        {
            get { return serverUsesNat; }
        }

        internal static bool Linked
        {
            get { return peer != NetworkPeerType.Disconnected; }
        }

        /// <summary>Stand-in only: while this program hosts or has joined, the frame loop keeps to the wall clock, so the programs'
        /// clocks run alike; a test whose only other peer is made up may turn it off.</summary>
        public static bool keepToWallClock = true;

        internal static bool PacesFrames
        {
            get { return (Linked && keepToWallClock) || MasterServer.Waiting; }
        }

        internal static string GuidOf(int index)
        {
            string g;
            return guids.TryGetValue(index, out g) ? g : null;
        }

        internal static void LearnGuid(int index, string guid)
        {
            if (index != localIndex && !string.IsNullOrEmpty(guid))
            {
                guids[index] = guid;
            }
        }

        internal static int PortOf(int index)
        {
            if (index == localIndex)
            {
                return isServer ? serverPort : 0;
            }
            int p;
            return ports.TryGetValue(index, out p) ? p : 0;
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
            try
            {
                listener = new TcpListener(IPAddress.Loopback, listenPort);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use? (" + e.Message + ")");
                listener = null;
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            peer = NetworkPeerType.Server;
            localIndex = 0;
            nextIndex = 1;
            maxConnections = connections;
            serverPort = ((IPEndPoint)listener.LocalEndpoint).Port;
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

        /// <summary>
        /// Empty in this stub. In Unity this turns on the security layer that encrypts the server's
        /// traffic, but here every link stays plain TCP.
        /// </summary>
        public static void InitializeSecurity()
        {
        }

        public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password)
        {
            if (peer != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            if (IPs == null || IPs.Length == 0)
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            peer = NetworkPeerType.Connecting;
            foreach (string ip in IPs)
            {
                try
                {
                    Peer server = new Peer { link = NetLink.Connect(ip, remotePort), index = -1 };
                    peers.Add(server);
                    server.link.Send(NetLink.Message(w => { w.Write(Hello); w.Write(0); w.Write(NetworkPlayer.ProcessGuid); w.Write(password ?? ""); }));
                    connectDeadline = Time.realtimeSinceStartup + ConnectTimeout;
                    return NetworkConnectionError.NoError;
                }
                catch (SocketException)
                {
                }
            }
            NextFrame.Post(() => FailConnect(NetworkConnectionError.ConnectionFailed));
            return NetworkConnectionError.NoError;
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

        static void FailConnect(NetworkConnectionError error)
        {
            if (peer != NetworkPeerType.Connecting)
            {
                return;
            }
            CloseAll();
            SendToAll("OnFailedToConnect", error);
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        /// <summary>
        /// timeout is ignored here, while Unity waits up to that many milliseconds for the
        /// disconnection notice to go out. Here Bye is queued, and CloseAll's Close flushes only
        /// what the non-blocking socket accepts at once.
        /// </summary>
        public static void Disconnect(int timeout)
        {
            NetworkPeerType was = peer;
            foreach (Peer p in peers)
            {
                p.link.Send(NetLink.Message(w => { w.Write(Bye); w.Write(localIndex); }));
            }
            CloseAll();
            if (was == NetworkPeerType.Server || was == NetworkPeerType.Client)
            {
                SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            }
        }

        static void CloseAll()
        {
            if (peer == NetworkPeerType.Server)
            {
                MasterServer.ServerClosed();
            }
            foreach (Peer p in peers)
            {
                p.link.Close();
            }
            peers.Clear();
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            buffer.Clear();
            guids.Clear();
            ports.Clear();
            peer = NetworkPeerType.Disconnected;
            localIndex = 0;
            serverPort = 0;
        }

        // The server drops a client: it is told (Bye) when sendDisconnectionNotification is set.
        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            // On a client this stub does nothing, while Unity lets a client close its connection
            // to the server. Only the server dropping one of its clients is rebuilt here.
            Peer p = peers.Find(x => x.index == target.Index);
            if (p == null || !isServer)
            {
                return;
            }
            if (sendDisconnectionNotification)
            {
                p.link.Send(NetLink.Message(w => { w.Write(Bye); w.Write(localIndex); }));
            }
            p.link.Close();
            PeerGone(p);
        }

        // Loopback connections answer at once.
        public static int GetAveragePing(NetworkPlayer player)
        {
            // Unity gives the measured average round trip in milliseconds. Here this player or any
            // connected one always gives 0, and any other player gives -1.
            return player == Network.player || peers.Any(p => p.index == player.Index) ? 0 : -1;
        }

        public static bool HavePublicAddress()
        {
            // Always false in this stub, while Unity checks whether this machine has a public IP
            // address.
            return false;
        }

        // The first call starts the test (Undetermined, as in Unity): the connection tester at connectionTesterIP/Port answers
        // (PublicIPIsConnectable) or not (Error); later calls give that answer, forceTest starts it again.
        public static ConnectionTesterStatus TestConnection()
        {
            return TestConnection(false);
        }

        public static ConnectionTesterStatus TestConnection(bool forceTest)
        {
            if (forceTest || testerStatus == ConnectionTesterStatus.Undetermined)
            {
                try
                {
                    NetLink.Connect(connectionTesterIP, connectionTesterPort).Close();
                    testerStatus = ConnectionTesterStatus.PublicIPIsConnectable;
                }
                catch (SocketException)
                {
                    testerStatus = ConnectionTesterStatus.Error;
                }
                return ConnectionTesterStatus.Undetermined;
            }
            return testerStatus;
        }

        static NetworkViewID AllocateViewID()
        {
            return new NetworkViewID(nextViewId++, localIndex, false);
        }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            if (peer != NetworkPeerType.Server && peer != NetworkPeerType.Client)
            {
                Debug.LogError("Failed Network.Instantiate because we are not connected.");
                return null;
            }
            GameObject source = prefab as GameObject ?? (prefab is Component ? ((Component)prefab).gameObject : null);
            if (source == null)
            {
                return Object.Instantiate(prefab, position, rotation);
            }
            NetworkViewID[] ids = source.GetComponentsInChildren<NetworkView>(true).Select(v => AllocateViewID()).ToArray();
            byte[] message = NetLink.Message(w =>
            {
                w.Write(Spawn);
                w.Write(localIndex);
                w.Write(PathOf(source.transform));
                Write(w, position);
                w.Write(rotation.x); w.Write(rotation.y); w.Write(rotation.z); w.Write(rotation.w);
                w.Write(group);
                w.Write(ids.Length);
                foreach (NetworkViewID id in ids)
                {
                    id.Write(w);
                }
            });
            if (isServer)
            {
                buffer.Add(new Buffered { sender = localIndex, views = ids, message = message });
            }
            Relay(message, -1);
            return MakeInstance(source, position, rotation, group, ids, localIndex);
        }

        static GameObject MakeInstance(GameObject prefab, Vector3 position, Quaternion rotation, int group, NetworkViewID[] ids, int sender)
        {
            GameObject go = Object.Instantiate(prefab, position, rotation);
            NetworkView[] views = go.GetComponentsInChildren<NetworkView>(true);
            for (int i = 0; i < views.Length && i < ids.Length; i++)
            {
                views[i].viewID = ids[i];
                views[i].group = group;
            }
            NetworkMessageInfo info = new NetworkMessageInfo(new NetworkPlayer(sender), time, views.Length > 0 ? views[0] : null);
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                EngineLoop.InvokeMessage(mb, "OnNetworkInstantiate", info);
            }
            return go;
        }

        public static void Destroy(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return;
            }
            NetworkView view = gameObject.GetComponent<NetworkView>();
            if (view != null && Linked)
            {
                NetworkViewID id = view.viewID;
                Relay(NetLink.Message(w => { w.Write(Unspawn); w.Write(localIndex); id.Write(w); }), -1);
            }
            Object.Destroy(gameObject);
        }

        // Objects this player made with Network.Instantiate, on every peer.
        public static void DestroyPlayerObjects(NetworkPlayer playerID)
        {
            foreach (NetworkView v in NetworkView.Live().ToArray())
            {
                NetworkViewID id = v.viewID;
                if (!id.IsScene && id.owner == playerID)
                {
                    Destroy(v.gameObject);
                }
            }
        }

        // The server forgets the buffered calls (Network.Instantiate included) of a player, or of a view.
        public static void RemoveRPCs(NetworkPlayer playerID)
        {
            buffer.RemoveAll(b => b.sender == playerID.Index);
        }

        public static void RemoveRPCs(NetworkViewID viewID)
        {
            buffer.RemoveAll(b => b.views.Contains(viewID));
        }

        /// <summary>Stand-in only: back to a fresh, disconnected state (sockets closed, no host entries, no pending messages) for tests.</summary>
        public static void ResetState()
        {
            CloseAll();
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

        // ---- sending ----

        /// <summary>An RPC from this program, routed as its mode (or target player) says; the server buffers the buffered ones.</summary>
        internal static void SendRpc(NetworkView view, string name, RPCMode mode, int target, object[] args)
        {
            NetworkViewID id = view.viewID;
            byte[] message = NetLink.Message(w =>
            {
                w.Write(Rpc);
                w.Write(localIndex);
                id.Write(w);
                w.Write(name);
                w.Write((int)mode);
                w.Write(target);
                WriteArgs(w, args);
            });
            bool toSelf = target >= 0 ? target == localIndex : mode == RPCMode.All || mode == RPCMode.AllBuffered;
            if (toSelf)
            {
                NextFrame.Post(() => view.Deliver(Read(message), localIndex));
            }
            if (target == localIndex)
            {
                return;
            }
            if (isServer)
            {
                if (target < 0 && (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered))
                {
                    buffer.Add(new Buffered { sender = localIndex, views = new[] { id }, message = message });
                }
                if (target > 0)
                {
                    SendTo(target, message);
                }
                else if (mode != RPCMode.Server)
                {
                    Relay(message, -1);
                }
            }
            else
            {
                Relay(message, -1);
            }
        }

        // A server sends to its clients (but one), a client to the server.
        static void Relay(byte[] message, int except)
        {
            foreach (Peer p in peers)
            {
                if (p.index >= 0 && p.index != except)
                {
                    p.link.Send(message);
                }
            }
        }

        static void SendTo(int index, byte[] message)
        {
            Peer p = peers.Find(x => x.index == index);
            if (p != null)
            {
                p.link.Send(message);
            }
        }

        // ---- the frame's pump ----

        /// <summary>Run by the frame loop before Update: takes in new clients and messages, then streams the views at sendRate.</summary>
        internal static void Pump()
        {
            MasterServer.Pump();
            if (peer == NetworkPeerType.Disconnected)
            {
                return;
            }
            while (listener != null && listener.Pending())
            {
                peers.Add(new Peer { link = new NetLink(listener.AcceptSocket()) });
            }
            foreach (Peer p in peers.ToArray())
            {
                foreach (byte[] m in p.link.Receive())
                {
                    if (!peers.Contains(p))
                    {
                        break;
                    }
                    Handle(p, m);
                }
                if (p.link.Closed && peers.Contains(p))
                {
                    Lost(p);
                }
            }
            if (peer == NetworkPeerType.Connecting && Time.realtimeSinceStartup > connectDeadline)
            {
                FailConnect(NetworkConnectionError.ConnectionFailed);
            }
            if ((isServer || isClient) && Time.realtimeSinceStartup >= nextStateSend && sendRate > 0f)
            {
                nextStateSend = Time.realtimeSinceStartup + 1f / sendRate;
                StreamViews();
            }
        }

        static void Lost(Peer p)
        {
            p.link.Close();
            if (peer == NetworkPeerType.Connecting)
            {
                FailConnect(NetworkConnectionError.ConnectionFailed);
            }
            else if (isServer)
            {
                PeerGone(p);
            }
            else if (isClient)
            {
                CloseAll();
                SendToAll("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
            }
        }

        static void PeerGone(Peer p)
        {
            peers.Remove(p);
            if (p.index < 0)
            {
                return;
            }
            MasterServer.PlayersChanged();
            SendToAll("OnPlayerDisconnected", new NetworkPlayer(p.index));
            guids.Remove(p.index);
            ports.Remove(p.index);
        }

        static void Handle(Peer from, byte[] m)
        {
            byte kind = m[0];
            if (isServer && from.index >= 0)
            {
                // The server stamps who sent it.
                BitConverter.GetBytes(from.index).CopyTo(m, 1);
            }
            BinaryReader r = new BinaryReader(new MemoryStream(m));
            r.ReadByte();
            int sender = r.ReadInt32();
            switch (kind)
            {
            case Hello:
                Admit(from, r.ReadString(), r.ReadString());
                break;
            case Welcome:
                localIndex = r.ReadInt32();
                from.index = 0;
                LearnGuid(0, r.ReadString());
                ports[0] = from.link.RemotePort;
                peer = NetworkPeerType.Client;
                SendToAll("OnConnectedToServer", null);
                break;
            case Refused:
                FailConnect((NetworkConnectionError)r.ReadInt32());
                break;
            case Bye:
                from.link.Close();
                if (isServer)
                {
                    PeerGone(from);
                }
                else
                {
                    CloseAll();
                    SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
                }
                break;
            case Rpc:
                ReceiveRpc(m, sender);
                break;
            case Spawn:
                ReceiveSpawn(r, m, sender);
                break;
            case Unspawn:
                NetworkViewID gone = NetworkViewID.Read(r);
                if (isServer)
                {
                    Relay(m, sender);
                }
                NetworkView v = NetworkView.Find(gone);
                if (v != null)
                {
                    Object.Destroy(v.gameObject);
                }
                break;
            case State:
                NetworkViewID id = NetworkViewID.Read(r);
                NetworkView view = NetworkView.Find(id);
                if (view != null)
                {
                    view.Serialize(new BitStream(r.ReadBytes(r.ReadInt32())), new NetworkPlayer(sender));
                }
                break;
            }
        }

        // The server lets a client in (or refuses it), gives it its index and the buffered calls.
        static void Admit(Peer p, string guid, string password)
        {
            NetworkConnectionError refusal = NetworkConnectionError.NoError;
            if (peers.Count(x => x.index >= 0) >= maxConnections)
            {
                refusal = NetworkConnectionError.TooManyConnectedPlayers;
            }
            else if (!string.IsNullOrEmpty(incomingPassword) && password != incomingPassword)
            {
                refusal = NetworkConnectionError.InvalidPassword;
            }
            if (refusal != NetworkConnectionError.NoError)
            {
                p.link.Send(NetLink.Message(w => { w.Write(Refused); w.Write(0); w.Write((int)refusal); }));
                p.link.Close();
                peers.Remove(p);
                return;
            }
            p.index = nextIndex++;
            guids[p.index] = guid;
            ports[p.index] = p.link.RemotePort;
            int index = p.index;
            p.link.Send(NetLink.Message(w => { w.Write(Welcome); w.Write(0); w.Write(index); w.Write(NetworkPlayer.ProcessGuid); }));
            foreach (Buffered b in buffer)
            {
                p.link.Send(b.message);
            }
            MasterServer.PlayersChanged();
            SendToAll("OnPlayerConnected", new NetworkPlayer(index));
        }

        static void ReceiveRpc(byte[] m, int sender)
        {
            NetworkViewID id;
            int target;
            RPCMode mode = ReadRouting(m, out id, out target);
            bool here = true;
            if (isServer)
            {
                here = target >= 0 ? target == localIndex : true;
                if (target > 0 && target != localIndex)
                {
                    SendTo(target, m);
                }
                else if (target < 0 && mode != RPCMode.Server)
                {
                    Relay(m, sender);
                    if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)
                    {
                        buffer.Add(new Buffered { sender = sender, views = new[] { id }, message = m });
                    }
                }
            }
            if (!here)
            {
                return;
            }
            NetworkView view = NetworkView.Find(id);
            if (view == null)
            {
                Debug.LogWarning("View ID " + id + " not found during lookup. Strange behaviour may occur");
                return;
            }
            view.Deliver(Read(m), sender);
        }

        static void ReceiveSpawn(BinaryReader r, byte[] m, int sender)
        {
            string path = r.ReadString();
            Vector3 position = ReadVector(r);
            Quaternion rotation = new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            int group = r.ReadInt32();
            NetworkViewID[] ids = new NetworkViewID[r.ReadInt32()];
            for (int i = 0; i < ids.Length; i++)
            {
                ids[i] = NetworkViewID.Read(r);
            }
            if (isServer)
            {
                Relay(m, sender);
                buffer.Add(new Buffered { sender = sender, views = ids, message = m });
            }
            GameObject prefab = FindPrefab(path);
            if (prefab == null)
            {
                Debug.LogError("Network.Instantiate: no prefab " + path + " in this program");
                return;
            }
            MakeInstance(prefab, position, rotation, group, ids, sender);
        }

        // Each view with an OnSerializeNetworkView script streams its owner's state: the owner writes (a server to its clients, a
        // client to the server) and the server writes again the clients' views it relays to the other clients.
        static void StreamViews()
        {
            foreach (NetworkView v in NetworkView.Live().ToArray())
            {
                NetworkViewID id = v.viewID;
                int except;
                if (id.owner == player)
                {
                    except = -1;
                }
                else if (isServer && peers.Any(p => p.index >= 0 && p.index != id.owner.Index))
                {
                    except = id.owner.Index;
                }
                else
                {
                    continue;
                }
                if (!peers.Any(p => p.index >= 0 && p.index != except))
                {
                    continue;
                }
                BitStream stream = new BitStream();
                if (!v.Serialize(stream, player))
                {
                    continue;
                }
                byte[] data = stream.ToArray();
                if (data.Length > 0)
                {
                    Relay(NetLink.Message(w => { w.Write(State); w.Write(localIndex); id.Write(w); w.Write(data.Length); w.Write(data); }), except);
                }
            }
        }

        // ---- message fields ----

        static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        // A prefab is known by its place among this program's objects (both programs build the same).
        static GameObject FindPrefab(string path)
        {
            return GameObject.all.FirstOrDefault(go => !go.destroyed && go.transform != null && PathOf(go.transform) == path);
        }

        static RPCMode ReadRouting(byte[] m, out NetworkViewID id, out int target)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m));
            r.ReadByte();
            r.ReadInt32();
            id = NetworkViewID.Read(r);
            r.ReadString();
            RPCMode mode = (RPCMode)r.ReadInt32();
            target = r.ReadInt32();
            return mode;
        }

        // Name and arguments of an RPC message.
        static NetworkView.Call Read(byte[] m)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m));
            r.ReadByte();
            r.ReadInt32();
            NetworkViewID.Read(r);
            string name = r.ReadString();
            r.ReadInt32();
            r.ReadInt32();
            object[] args = new object[r.ReadInt32()];
            for (int i = 0; i < args.Length; i++)
            {
                switch (r.ReadByte())
                {
                case 0:
                    args[i] = r.ReadString();
                    break;
                case 1:
                    int index = r.ReadInt32();
                    LearnGuid(index, r.ReadString());
                    args[i] = new NetworkPlayer(index);
                    break;
                }
            }
            return new NetworkView.Call { name = name, args = args };
        }

        // The argument kinds the game's RPCs send: strings and players.
        static void WriteArgs(BinaryWriter w, object[] args)
        {
            // Unity's RPCs also carry int, float, Vector3, Quaternion and NetworkViewID arguments,
            // but here those throw ArgumentException. A null argument is written as an empty
            // string and arrives as one.
            args = args ?? new object[0];
            w.Write(args.Length);
            foreach (object a in args)
            {
                if (a is NetworkPlayer)
                {
                    NetworkPlayer p = (NetworkPlayer)a;
                    w.Write((byte)1);
                    w.Write(p.Index);
                    w.Write(p.guid);
                }
                else if (a is string || a == null)
                {
                    w.Write((byte)0);
                    w.Write((string)a ?? "");
                }
                else
                {
                    throw new ArgumentException("RPC argument of an unsupported type: " + a.GetType());
                }
            }
        }

        static void Write(BinaryWriter w, Vector3 v)
        {
            w.Write(v.x);
            w.Write(v.y);
            w.Write(v.z);
        }

        static Vector3 ReadVector(BinaryReader r)
        {
            return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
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
