using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Static facade of the game's networking: the player list and the local player's status, the
/// registry of FNetViews, RPCs, events, spawn events and view state, all carried as packets over the
/// active FNetProtocol. A packet is a header (type, sender id, target id or 0 for all, sender time)
/// followed by its payload; received packets wait in a queue while isMessageQueueRunning is false.
/// </summary>
public static class FNetwork
{
    public const int TotalHeaderSize = sizeof(byte) + sizeof(ulong) + sizeof(ulong) + sizeof(float);

    // NetworkStart commands
    const byte kStartLoad = 0;
    const byte kStartRematch = 1;
    const int kPacketQueueSize = 2048;

    struct Loopback
    {
        public RawBuffer packet;
        public float due;
    }

    static FNetPlayer s_localPlayer;
    static readonly List<FNetPlayer> s_players = new List<FNetPlayer>();
    static readonly Dictionary<ulong, FNetView> s_views = new Dictionary<ulong, FNetView>();
    static readonly List<FNetRPC> s_rpcCache = new List<FNetRPC>();
    static readonly FNetPacketQueue s_reliableIn = new FNetPacketQueue(kPacketQueueSize);
    static readonly FNetPacketQueue s_unreliableIn = new FNetPacketQueue(kPacketQueueSize);
    static readonly List<Loopback> s_loopback = new List<Loopback>();
    static FNetConfig s_config = FNetConfig.DefaultConfig();
    static FNetSpawnEvent s_spawning;
    static Runner s_runner;
    static bool s_localDirty;
    static bool s_disconnectRequested;
    static bool s_sendingEnabled = true;
    static long s_syncToken;
    static int s_syncWaiting;
    static bool s_syncHold;
    static float s_nextStateSend;
    static float s_nextAliveCheck;
    static float s_rematchDropTime;

    /// <summary>
    /// Received packets are dispatched only while this is true (false while a match loads).
    /// </summary>
    public static bool isMessageQueueRunning = true;
    public static bool discardIncomingUnreliablePackets = false;

    #region Players and status
    public static FNetPlayer LocalPlayer
    {
        get
        {
            if(s_localPlayer == null) s_localPlayer = new FNetPlayer();
            return s_localPlayer;
        }
    }

    /// <summary>
    /// Every player of the session, the local one included, sorted so that the server comes first.
    /// </summary>
    public static List<FNetPlayer> players
    {
        get
        {
            if(s_players.Count == 0) s_players.Add(LocalPlayer);
            return s_players;
        }
    }

    /// <summary>
    /// Null on a client until the server's player is known when the transport decides the server.
    /// </summary>
    public static FNetPlayer ServerPlayer
    {
        get
        {
            if(!Running) return LocalPlayer;
            FNetProtocol transport = FNetProtocol.ActiveTransport;
            if(transport.OverridesServerRole && !transport.IsServer) return players.Find(p => p.serverOverride);
            return players[0];
        }
    }

    /// <summary>
    /// Offline this peer is its own server.
    /// </summary>
    public static bool IsServer
    {
        get { return ServerPlayer == LocalPlayer; }
    }

    public static bool Running
    {
        get
        {
            FNetProtocol transport = FNetProtocol.ActiveTransport;
            return transport != null && transport.IsConnected;
        }
    }

    public static FNetStatus Status
    {
        get { return LocalPlayer.status; }
    }

    public static float AveragePing
    {
        get { return Running ? FNetProtocol.ActiveTransport.AveragePing : 0f; }
    }

    public static bool sendingEnabled
    {
        get { return s_sendingEnabled; }
        set
        {
            s_sendingEnabled = value;
            // sending comes back on once the match scene has been reached
            if(value) MatchSceneReached();
        }
    }

    public static bool CanSendData
    {
        get { return Running && s_sendingEnabled; }
    }

    /// <summary>
    /// High priority data may go out while sending is paused for a match load.
    /// </summary>
    public static bool CanSendHighPriorityData
    {
        get { return Running; }
    }

    public static void ConfigureLocalPlayer(string name, string uniqueIdentifier)
    {
        FNetPlayer local = LocalPlayer;
        if(!string.IsNullOrEmpty(name)) local.Name = name;
        if(!string.IsNullOrEmpty(uniqueIdentifier)) local.UniqueIdentifier = uniqueIdentifier;
        SortPlayers();
        s_localDirty = true;
    }

    public static FNetPlayer PlayerByNetworkID(ulong networkId)
    {
        return players.Find(p => p.NetworkId == networkId);
    }

    public static FNetPlayer PlayerByUniqueIdentifier(string uniqueIdentifier)
    {
        return players.Find(p => p.UniqueIdentifier == uniqueIdentifier);
    }

    /// <summary>
    /// Adds a remote player, or copies a newer state of one already known into the known object.
    /// </summary>
    public static void AddOrUpdateNetworkPlayer(FNetPlayer player)
    {
        if(player == null || player.NetworkId == LocalPlayer.NetworkId) return;

        FNetPlayer known = PlayerByNetworkID(player.NetworkId) ?? PlayerByUniqueIdentifier(player.UniqueIdentifier);
        if(known == null)
        {
            known = player;
            known.lastAliveTime = Time.realtimeSinceStartup;
            players.Add(known);
            SortPlayers();
            FNetworkEvents.OnPlayerJoin(known);
            if(players.Count == 2) FNetworkEvents.OnFirstRemotePlayerJoined(known);
            RemotePlayerJoined(known);
        }
        else
        {
            FNetStatus was = known.status;
            known.CopyFrom(player);
            known.lastAliveTime = Time.realtimeSinceStartup;
            SortPlayers();
            if(was != known.status && known.status == FNetStatus.PeerReady && known.IsServer) FNetworkEvents.OnServerPeerReady();
            FNetworkEvents.OnPlayerUpdated(known);
        }
    }

    public static void RemoveNetworkPlayer(FNetPlayer player)
    {
        if(player == null || player == LocalPlayer || !s_players.Remove(player)) return;

        // objects that self-destruct when their owner leaves
        foreach(FNetView view in new List<FNetView>(s_views.Values))
        {
            if(view != null && view.Owner == player && view.networkDestroy) view.Dispose();
        }
        FNetworkEvents.OnPlayerLeave(player);
        if(s_players.Count == 1) FNetworkEvents.OnLastRemotePlayerLeft(player);
    }

    /// <summary>
    /// Lobby: the local peer is ready to start (the server's ready starts the lobby countdown).
    /// </summary>
    public static void SetLocalPeerReady()
    {
        if(Running && Status == FNetStatus.MatchMaking) SetStatus(FNetStatus.PeerReady);
    }

    /// <summary>
    /// Server: starts loading the match (FNetGameData.SharedData) on every peer, ready or not.
    /// </summary>
    public static void ForceAllPeersReady()
    {
        if(!Running || !IsServer || (Status != FNetStatus.MatchMaking && Status != FNetStatus.PeerReady)) return;

        FNetGameData data = FNetGameData.SharedData;
        RawBuffer packet = AllocPacketOfSize(sizeof(byte) + data.GetSerializedLength());
        packet.Serialize(kStartLoad);
        data.Serialize(packet);
        WriteHeader(packet, FNetPacketType.NetworkStart, 0UL);
        Send(packet, true, 0UL);
        StartMatchLoad(data);
    }

    /// <summary>
    /// Asks every peer for a rematch: an external handler takes it over if one is registered,
    /// otherwise each peer raises onRematch and drops the session, and the game mode retries.
    /// A peer drops the session a state send later (at once when alone): the asking peer's
    /// channels stream the request out first, and a peer that received it is past its dispatch.
    /// </summary>
    public static void Rematch()
    {
        bool others = Running && players.Count > 1;
        if(others && !FNetworkEvents.hasCustomRematchListener)
        {
            RawBuffer packet = AllocPacketOfSize(sizeof(byte));
            packet.Serialize(kStartRematch);
            WriteHeader(packet, FNetPacketType.NetworkStart, 0UL);
            Send(packet, true, 0UL);
        }
        RematchRequested(others ? 2f * s_config.sendRate : 0f);
    }

    /// <summary>
    /// Barrier: completes when every player has reached the same Sync call, or after the timeout.
    /// The packets that come after the one completing it wait for the next frame, so what the
    /// other players send once past it reaches this one past it too.
    /// </summary>
    public static IEnumerator Sync(Action<long, bool> onSynced)
    {
        long token = ++s_syncToken;
        FNetPlayer local = LocalPlayer;
        local.syncFlag = !local.syncFlag;
        s_localDirty = true;

        float timeout = s_config.timeout;
        s_syncWaiting++;
        while(Running && !AllPlayersSynced && timeout > 0f)
        {
            yield return null;
            timeout -= Time.unscaledDeltaTime;
        }
        s_syncWaiting--;
        if(onSynced != null) onSynced(token, Running && AllPlayersSynced);
    }

    public static void Disconnect()
    {
        s_disconnectRequested = true;
        FNetProtocol transport = FNetProtocol.ActiveTransport;
        if(transport != null) transport.NetworkDisconnect();
        else OnNetworkTransportDisconnected();
    }
    #endregion

    #region Transport hooks
    /// <summary>
    /// Called by the transport once this peer hosts or has joined a session.
    /// </summary>
    public static void OnNetworkTransportConnected()
    {
        FNetProtocol transport = FNetProtocol.ActiveTransport;
        FNetPlayer local = LocalPlayer;
        ResetSession();
        local.serverOverride = transport != null && transport.OverridesServerRole && transport.IsServer;
        local.syncFlag = false;
        local.lastAliveTime = Time.realtimeSinceStartup;
        EnsureRunner();
        SetStatus(FNetStatus.MatchMaking);
        s_localDirty = true;
        FNetworkEvents.OnConnected();
    }

    public static void OnNetworkTransportDisconnected()
    {
        FNetPlayer local = LocalPlayer;
        FNetStatus was = local.status;
        FNetProtocol transport = FNetProtocol.ActiveTransport;
        bool wasServer = (transport != null && transport.OverridesServerRole) ? local.serverOverride : (s_players.Count == 0 || s_players[0] == local);
        bool requested = s_disconnectRequested;
        s_disconnectRequested = false;

        foreach(FNetView view in new List<FNetView>(s_views.Values))
        {
            if(view != null && view.Owner != null && view.Owner != local && view.networkDestroy) view.Dispose();
        }
        ResetSession();
        local.status = FNetStatus.Disconnected;
        local.serverOverride = false;
        local.syncFlag = false;
        isMessageQueueRunning = true;
        s_sendingEnabled = true;
        discardIncomingUnreliablePackets = false;

        FNetworkEvents.OnNetworkTransportDisconnected();
        if(was != FNetStatus.Disconnected)
            FNetworkEvents.OnDisconnected(requested || wasServer ? was : FNetStatus.ServerDropped);
    }

    public static void ReliableRecv(RawBuffer packet)
    {
        EnsureRunner();
        s_reliableIn.Enqueue(packet);
    }

    public static void UnreliableRecv(RawBuffer packet)
    {
        if(discardIncomingUnreliablePackets) return;
        EnsureRunner();
        s_unreliableIn.Enqueue(packet);
    }
    #endregion

    #region Views, RPCs, events, spawning
    public static FNetViewID AllocateViewID()
    {
        // views of an object made from a received spawn event belong to the player who spawned it
        FNetViewID id = new FNetViewID();
        id.OwnerUid = s_spawning != null ? s_spawning.originatingPlayer : LocalPlayer.NetworkId;
        id.GenerateGuid();
        return id;
    }

    public static FNetViewID AllocateViewID(FNetPlayer player)
    {
        FNetViewID id = new FNetViewID();
        id.OwnerUid = player != null ? player.NetworkId : 0UL;
        id.GenerateGuid();
        return id;
    }

    /// <summary>
    /// False when another view already holds this id.
    /// </summary>
    public static bool AddNetworkView(FNetView view)
    {
        ulong guid = view.Id.guid;
        FNetView known = FindView(guid);
        if(known != null && !ReferenceEquals(known, view)) return false;
        s_views[guid] = view;
        return true;
    }

    public static void RemoveNetworkView(FNetView view)
    {
        if(view.Id == null) return;
        ulong guid = view.Id.guid;
        FNetView known;
        if(s_views.TryGetValue(guid, out known) && (ReferenceEquals(known, view) || known == null))
        {
            s_views.Remove(guid);
            s_rpcCache.RemoveAll(r => r.ViewId.guid == guid);
        }
    }

    /// <summary>
    /// RPCs go to the other peers (or to rpc.targetPlayer); cached ones are sent again to players
    /// who join later. High priority only decides whether it may be sent now (FNetView checks that).
    /// </summary>
    public static void Internal_SendRPC(FNetRPC rpc, bool highPriority)
    {
        if(rpc.ViewId == null)
        {
            Debug.LogError("FNetwork: cannot send RPC '" + rpc.Method + "' from a view without id");
            return;
        }
        if(rpc.targetPlayer == 0UL)
        {
            switch((FNetRPC.CacheMethod)rpc.cacheMethod)
            {
            case FNetRPC.CacheMethod.Cache:
                s_rpcCache.RemoveAll(r => r.ViewId.guid == rpc.ViewId.guid && r.subViewId == rpc.subViewId && r.Method == rpc.Method);
                s_rpcCache.Add(rpc);
                break;
            case FNetRPC.CacheMethod.Buffer:
                s_rpcCache.Add(rpc);
                break;
            }
        }
        SendRPCPacket(rpc, rpc.targetPlayer);
    }

    public static void Internal_SendEvent(FNetEvent netEvent, bool highPriority)
    {
        RawBuffer packet = AllocPacketOfSize(netEvent.SerializedLength);
        netEvent.Serialize(packet);
        WriteHeader(packet, FNetPacketType.NetworkEvent, 0UL);
        Send(packet, true, 0UL);
    }

    /// <summary>
    /// Tells the other peers (or targetPlayer) to instantiate resourcePath with the view ids of go.
    /// </summary>
    public static void RemoteInstantiateEvent(string resourcePath, GameObject go, Vector3 position, Quaternion rotation, int replicationId, FNetPlayer targetPlayer, params FNetPacket[] args)
    {
        // an object made from a received spawn event is not sent back
        if(s_spawning != null) return;

        ulong target = targetPlayer != null ? targetPlayer.NetworkId : 0UL;
        FNetSpawnEvent spawnEvent = new FNetSpawnEvent(LocalPlayer.NetworkId, target);
        spawnEvent.resource = resourcePath;
        spawnEvent.position = position;
        spawnEvent.rotation = rotation;
        spawnEvent.replicationId = replicationId;
        spawnEvent.viewIDs = RootViews(go).ConvertAll(v => v.Id).ToArray();
        spawnEvent.Args = (args != null && args.Length > 0) ? args : null;

        RawBuffer packet = AllocPacketOfSize(spawnEvent.SerializedLength);
        spawnEvent.Serialize(packet);
        WriteHeader(packet, FNetPacketType.NetworkInstantiateEvent, target);
        Send(packet, true, target);
    }
    #endregion

    #region Raw packets
    /// <summary>
    /// A packet with room for the header; StreamPosition is left at the first payload byte.
    /// </summary>
    public static RawBuffer AllocPacketOfSize(int payloadSize)
    {
        RawBuffer packet = new RawBuffer(TotalHeaderSize + payloadSize);
        packet.StreamPosition = TotalHeaderSize;
        return packet;
    }

    /// <summary>
    /// Sends a packet made by AllocPacketOfSize to the other peers and hands it back to this peer's
    /// receivers after loopbackDelay seconds.
    /// </summary>
    public static void SendLoopbackPacket(byte packetType, RawBuffer packet, bool reliable, float loopbackDelay)
    {
        WriteHeader(packet, packetType, 0UL);
        Send(packet, reliable, 0UL);
        EnqueueLoopback(packet, loopbackDelay);
    }
    #endregion

    #region Implementation
    static bool AllPlayersSynced
    {
        get
        {
            bool flag = LocalPlayer.syncFlag;
            return players.TrueForAll(p => p.syncFlag == flag);
        }
    }

    static void SetStatus(FNetStatus status)
    {
        FNetPlayer local = LocalPlayer;
        if(local.status == status) return;
        local.status = status;
        s_localDirty = true;
        if(status == FNetStatus.PeerReady && IsServer) FNetworkEvents.OnServerPeerReady();
    }

    static void SortPlayers()
    {
        players.Sort((a, b) => a.NetCompareTo(b));
    }

    static void ResetSession()
    {
        s_players.Clear();
        s_players.Add(LocalPlayer);
        s_reliableIn.Clear();
        s_unreliableIn.Clear();
        for(int i = 0; i < s_loopback.Count; i++) s_loopback[i].packet.Release();
        s_loopback.Clear();
        s_rpcCache.Clear();
        s_localDirty = false;
        s_rematchDropTime = 0f;
    }

    static FNetView FindView(ulong guid)
    {
        FNetView view;
        if(s_views.TryGetValue(guid, out view) && view != null) return view;
        return null;
    }

    static List<FNetView> RootViews(GameObject go)
    {
        List<FNetView> views = new List<FNetView>(go.GetComponentsInChildren<FNetView>(true));
        views.RemoveAll(v => v.IsSubView || v.Id == null);
        return views;
    }

    static void RemotePlayerJoined(FNetPlayer player)
    {
        // the newcomer learns about us, gets our objects and the cached RPCs
        SendPlayer(player.NetworkId);
        List<FNetView> views = new List<FNetView>(s_views.Values);
        foreach(FNetView view in views)
        {
            if(view != null && view.Owner == null && view.Id.OwnerUid == player.NetworkId) view.Internal_SetOwner(player);
        }
        foreach(FNetView view in views)
        {
            if(view != null) view.HandleAutoReplication(player, FNetView.AutoReplicationMask.OnRemotePlayerJoined);
        }
        foreach(FNetRPC rpc in s_rpcCache.ToArray())
        {
            SendRPCPacket(rpc, player.NetworkId);
        }
    }

    static void StartMatchLoad(FNetGameData data)
    {
        FNetGameData.SharedData.Copy(data);
        SetStatus(FNetStatus.LoadingMatch);
        FNetworkEvents.OnAllPeersReadyToStart();
        FNetworkEvents.OnWillLoadMatch(FNetGameData.SharedData);
        GameController.onGameStartStatusChange -= MatchStartStatusChanged;
        GameController.onGameStartStatusChange += MatchStartStatusChanged;
        FNetworkEvents.ExternalLoadMatchEvent(FNetGameData.SharedData, OnMatchLoaded);
    }

    /// <summary>
    /// The loading match's game mode has loaded (before Play): the match is ready to start. Once Play
    /// has raised GameModeReady the round has begun, and its start is not announced.
    /// </summary>
    static void MatchStartStatusChanged(int status)
    {
        if(status < FGameStartStatus.GameModeLoaded) return;
        GameController.onGameStartStatusChange -= MatchStartStatusChanged;
        if(Running && status == FGameStartStatus.GameModeLoaded) FNetworkEvents.OnMatchLoadedAndReadyToStart();
    }

    /// <summary>
    /// The loaded match's round runs: its start was announced when its game mode loaded.
    /// </summary>
    static void OnMatchLoaded()
    {
    }

    /// <summary>
    /// The loading match reached its scene: the match data is set up here, Ready follows once every
    /// peer is there too.
    /// </summary>
    static void MatchSceneReached()
    {
        if(Running && Status == FNetStatus.LoadingMatch) SetStatus(FNetStatus.ConnectedDataSetup);
    }

    static void RematchRequested(float dropDelay)
    {
        if(FNetworkEvents.hasCustomRematchListener)
        {
            FNetworkEvents.ExternalRematchEvent();
        }
        else
        {
            FNetworkEvents.OnRematch();
            if(dropDelay > 0f) s_rematchDropTime = Time.realtimeSinceStartup + dropDelay;
            else Disconnect();
        }
    }

    static void WriteHeader(RawBuffer packet, byte packetType, ulong target)
    {
        packet.StreamPosition = 0;
        packet.Serialize(packetType);
        packet.Serialize(LocalPlayer.NetworkId);
        packet.Serialize(target);
        packet.Serialize(Time.realtimeSinceStartup);
    }

    /// <summary>
    /// A packet for the local player is looped back; others go to the transport when anybody is
    /// there to receive them.
    /// </summary>
    static void Send(RawBuffer packet, bool reliable, ulong target)
    {
        packet.Retain();
        if(target != 0UL && target == LocalPlayer.NetworkId)
        {
            EnqueueLoopback(packet, 0f);
        }
        else if(Running && players.Count > 1)
        {
            if(reliable) FNetProtocol.ActiveTransport.NetworkReliableSend(packet);
            else FNetProtocol.ActiveTransport.NetworkUnreliableSend(packet);
        }
        packet.Release();
    }

    static void SendRPCPacket(FNetRPC rpc, ulong target)
    {
        RawBuffer packet = new RawBuffer(FNetTools.PackObject(rpc, TotalHeaderSize));
        WriteHeader(packet, FNetPacketType.NetworkRPC, target);
        Send(packet, true, target);
    }

    static void SendPlayer(ulong target)
    {
        FNetPlayer local = LocalPlayer;
        RawBuffer packet = AllocPacketOfSize(local.GetSerializedLength());
        local.Serialize(packet);
        WriteHeader(packet, FNetPacketType.NetworkPlayer, target);
        Send(packet, true, target);
    }

    static void SendStates(FNetView.DataTransferMode mode)
    {
        List<FNetView> views = new List<FNetView>();
        List<int> lengths = new List<int>();
        int size = sizeof(int);
        foreach(FNetView view in s_views.Values)
        {
            if(view == null || view.dataTransferMode != mode || !view.IsLocal) continue;
            int length = view.SerializedLength;
            if(length <= 0) continue;
            views.Add(view);
            lengths.Add(length);
            size += sizeof(ulong) + sizeof(int) + length;
        }
        if(views.Count == 0) return;

        RawBuffer packet = AllocPacketOfSize(size);
        packet.Serialize(views.Count);
        for(int i = 0; i < views.Count; i++)
        {
            packet.Serialize(views[i].Id.guid);
            packet.Serialize(lengths[i]);
            int start = packet.StreamPosition;
            views[i].Serialize(packet);
            packet.StreamPosition = start + lengths[i];
        }
        WriteHeader(packet, FNetPacketType.NetworkState, 0UL);
        Send(packet, mode == FNetView.DataTransferMode.Reliable, 0UL);
    }

    static void ReadStates(RawBuffer packet, float timeStamp)
    {
        int count = 0;
        packet.Unserialize(ref count);
        for(int i = 0; i < count; i++)
        {
            ulong guid = 0;
            int length = 0;
            packet.Unserialize(ref guid);
            packet.Unserialize(ref length);
            int start = packet.StreamPosition;
            FNetView view = FindView(guid);
            if(view != null && !view.IsLocal) view.Unserialize(packet, timeStamp);
            packet.StreamPosition = start + length;
        }
    }

    static void HandleSpawn(FNetSpawnEvent spawnEvent)
    {
        FNetViewID[] ids = spawnEvent.viewIDs ?? new FNetViewID[0];
        FNetView existing = ids.Length > 0 ? FindView(ids[0].guid) : null;
        if(existing != null && !existing.IsLocal) return; // already replicated

        GameObject prefab = Resources.Load(spawnEvent.resource) as GameObject;
        if(prefab == null)
        {
            Debug.LogError("FNetwork: cannot spawn '" + spawnEvent.resource + "', resource not found");
            return;
        }

        s_spawning = spawnEvent;
        try
        {
            GameObject go = UnityEngine.Object.Instantiate(prefab, spawnEvent.position, spawnEvent.rotation);
            List<FNetView> views = RootViews(go);
            for(int i = 0; i < views.Count && i < ids.Length; i++)
            {
                // a spawn looped back to its own peer keeps the ids it got, the originals hold these
                if(FindView(ids[i].guid) == null) views[i].Id = ids[i];
            }
            go.BroadcastMessage(FNetConstants.MSG_NET_AWAKE, spawnEvent, SendMessageOptions.DontRequireReceiver);
        }
        finally
        {
            s_spawning = null;
        }
        FNetworkEvents.OnEntityReplicated(spawnEvent.replicationId, spawnEvent);
    }

    static void Process(RawBuffer packet, bool loopback)
    {
        byte type = 0;
        ulong sender = 0, target = 0;
        float time = 0f;
        packet.StreamPosition = 0;
        packet.Unserialize(ref type);
        packet.Unserialize(ref sender);
        packet.Unserialize(ref target);
        packet.Unserialize(ref time);

        if(!loopback)
        {
            ulong local = LocalPlayer.NetworkId;
            if(sender == local || (target != 0UL && target != local)) return;
            FNetPlayer from = PlayerByNetworkID(sender);
            if(from != null) from.lastAliveTime = Time.realtimeSinceStartup;
        }

        try
        {
            switch(type)
            {
            case FNetPacketType.NetworkPlayer:
                FNetPlayer player = new FNetPlayer();
                player.Unserialize(packet);
                AddOrUpdateNetworkPlayer(player);
                break;
            case FNetPacketType.NetworkStart:
                byte command = 0;
                packet.Unserialize(ref command);
                if(command == kStartRematch)
                {
                    RematchRequested(s_config.sendRate);
                }
                else
                {
                    FNetGameData data = new FNetGameData();
                    data.Unserialize(packet);
                    StartMatchLoad(data);
                }
                break;
            case FNetPacketType.NetworkInstantiateEvent:
                FNetSpawnEvent spawnEvent = FNetPacket.CreateInstance<FNetSpawnEvent>(packet);
                if(spawnEvent != null) HandleSpawn(spawnEvent);
                break;
            case FNetPacketType.NetworkRPC:
                FNetRPC rpc = FNetTools.UnpackObject<FNetRPC>(packet.ToArray(), TotalHeaderSize);
                FNetView rpcView = (rpc != null && rpc.ViewId != null) ? FindView(rpc.ViewId.guid) : null;
                if(rpcView != null) rpcView.ProcessRPC(rpc);
                else Debug.LogWarning("FNetwork: RPC '" + (rpc != null ? rpc.Method : "?") + "' for an unknown view dropped");
                break;
            case FNetPacketType.NetworkEvent:
                FNetEvent netEvent = FNetPacket.CreateInstance<FNetEvent>(packet);
                FNetView eventView = netEvent != null ? FindView(netEvent.ViewId) : null;
                if(eventView != null) eventView.ProcessEvent(netEvent);
                else Debug.LogWarning("FNetwork: event for an unknown view dropped");
                break;
            case FNetPacketType.NetworkState:
                ReadStates(packet, time);
                break;
            default:
                packet.StreamPosition = TotalHeaderSize;
                FNetworkEvents.OnCustomPacketReceive(packet);
                break;
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }

    static void ProcessReceived(RawBuffer packet)
    {
        Process(packet, false);
    }

    static void ProcessReliable(RawBuffer packet)
    {
        if(s_syncHold)
        {
            s_reliableIn.Enqueue(packet);
            return;
        }
        bool synced = AllPlayersSynced;
        Process(packet, false);
        s_syncHold = s_syncWaiting > 0 && !synced && AllPlayersSynced;
    }

    static void EnqueueLoopback(RawBuffer packet, float delay)
    {
        EnsureRunner();
        Loopback entry;
        entry.packet = packet.Retain();
        entry.due = Time.realtimeSinceStartup + delay;
        s_loopback.Add(entry);
    }

    static void RunLoopback(float now)
    {
        for(int i = 0; i < s_loopback.Count; )
        {
            if(s_loopback[i].due <= now)
            {
                RawBuffer packet = s_loopback[i].packet;
                s_loopback.RemoveAt(i);
                Process(packet, true);
                packet.Release();
            }
            else i++;
        }
    }

    static void DropDeadPlayers(float now)
    {
        foreach(FNetPlayer player in players.ToArray())
        {
            // a peer loading the match sends nothing until its scene is up
            if(player != LocalPlayer && player.status != FNetStatus.LoadingMatch && now - player.lastAliveTime > s_config.playerIsDeadAfter)
            {
                Debug.LogWarning("FNetwork: " + player.Name + " timed out");
                RemoveNetworkPlayer(player);
            }
        }
    }

    static void Tick()
    {
        float now = Time.realtimeSinceStartup;
        if(isMessageQueueRunning)
        {
            s_syncHold = false;
            s_reliableIn.Receive(ProcessReliable);
            s_unreliableIn.Receive(ProcessReceived);
            RunLoopback(now);
        }
        if(!Running) return;
        if(s_rematchDropTime > 0f && now >= s_rematchDropTime) { s_rematchDropTime = 0f; Disconnect(); }

        if(now >= s_nextAliveCheck)
        {
            s_nextAliveCheck = now + s_config.checkDeadPlayersEvery;
            s_localDirty = true; // keep-alive
            if(isMessageQueueRunning) DropDeadPlayers(now);
        }
        if(s_localDirty && CanSendData)
        {
            s_localDirty = false;
            SendPlayer(0UL);
        }
        if(now >= s_nextStateSend && CanSendData && players.Count > 1)
        {
            s_nextStateSend = now + s_config.sendRate;
            SendStates(FNetView.DataTransferMode.Unreliable);
            SendStates(FNetView.DataTransferMode.Reliable);
        }

        if(Status == FNetStatus.ConnectedDataSetup && s_sendingEnabled && players.TrueForAll(p => p.status >= FNetStatus.ConnectedDataSetup))
            SetStatus(FNetStatus.Ready);
        if(IsServer && Status == FNetStatus.PeerReady && players.Count > 1 && players.TrueForAll(p => p.status == FNetStatus.PeerReady))
            ForceAllPeersReady();
    }

    static void EnsureRunner()
    {
        if(s_runner != null) return;
        GameObject go = new GameObject("FNetwork");
        go.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_runner = go.AddComponent<Runner>();
    }

    /// <summary>
    /// Gives FNetwork its frame and tells it when a level has been loaded.
    /// </summary>
    sealed class Runner : MonoBehaviour
    {
        void Update()
        {
            Tick();
        }

        void OnLevelWasLoaded(int level)
        {
            MatchSceneReached();
        }
    }
    #endregion
}
