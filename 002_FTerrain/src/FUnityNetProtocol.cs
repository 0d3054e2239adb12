/*
 * Implements the FNetProtocol transport on Unity's legacy Network and MasterServer APIs. The first
 * instance to construct becomes sharedProtocol, which the static hosting, joining and listing
 * helpers all go through. Each helper reapplies the address settings with ConfigureNetwork before
 * it calls Unity. When the server starts or a client connects, each peer network-instantiates one
 * reliable and one unreliable FUNPChannel. Channels owned by other peers come in through
 * AddRemoteChannel, and their packets feed NetworkReliableRecv or NetworkUnreliableRecv. Each
 * Unity peer guid is mapped to the player identifier that peer announces over RPC, so the server
 * can tell the others who left; a disconnect clears that map and destroys every channel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// FNetProtocol over Unity's legacy networking: a Unity server hosts the session, the master server
/// lists it, and packets travel through the network-instantiated FUNPChannels (the server relays).
/// Unity's connection and master server messages are raised again as the static events below.
/// Every server address is a setting and points at this machine by default.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class FUnityNetProtocol : FNetProtocol {

	/// <summary>
	/// Input to ConnectToServer: the master server entry to join, and whether to go through a
	/// proxy. With a proxy, the host's advertised proxy address is used when the host lists one.
	/// </summary>
	public struct ConnectionInfo {
		public HostData hostData;
		public bool     useProxy;
	}

	/// <summary>
	/// maxPlayers counts the host, which is why HostGame asks Unity for maxPlayers - 1 connections.
	/// DefaultOptions allows 2 to 8 players and leaves both ranks at 0.
	/// </summary>
	[Serializable]
	public struct HostedGameOptions {
		public FNetGameData matchData;
		public int          minPlayers;
		public int          maxPlayers;
		public int          playerRank;
		public int          networkRank;

		public static HostedGameOptions DefaultOptions() {
			HostedGameOptions options = new HostedGameOptions();
			options.matchData  = new FNetGameData();
			options.minPlayers = 2;
			options.maxPlayers = 8;
			return options;
		}
	}

	/// <summary>
	/// A bit set built by ConnectionCapabilitiesByConnectionStatus; for example, Join |
	/// NatPunchthrough is 5.
	/// </summary>
	[Flags]
	public enum ConnectionCapabilities {
		None            = 0,
		Join            = 1,
		Host            = 2,
		NatPunchthrough = 4,
	}

	/// <summary>
	/// These are raised from the Unity message handlers below, so listeners need no reference to
	/// the component.
	/// </summary>
	public static event Action                          onConnectedToServer;
	public static event Action<NetworkDisconnection>    onDisconnectedFromServer;
	public static event Action<NetworkConnectionError>  onFailedToConnect;
	public static event Action<NetworkConnectionError>  onFailedToConnectToMasterServer;
	public static event Action<MasterServerEvent>       onMasterServerEvent;
	public static event Action<NetworkPlayer>           onServerInitialized;

	/// <summary>
	/// Set by the first instance's Constructor and cleared only by that same instance's Destructor;
	/// later instances leave it alone.
	/// </summary>
	public static FUnityNetProtocol sharedProtocol = null;

	/// <summary>
	/// Generated once per process as 32 hex digits with no hyphens (the "N" format).
	/// </summary>
	static readonly string hostUID = Guid.NewGuid().ToString("N");

	public               NetworkView                 masterView;
	public               GameObject                  relChanPrefab;
	public               GameObject                  unrelChanPrefab;
	public               bool                        useProxy             = false;
	/// <summary>
	/// When true, HostGame calls Network.InitializeSecurity before it starts the server.
	/// </summary>
	public               bool                        networkLayerProtection = false;
	public               string                      masterServerAddress  = "127.0.0.1";
	public               int                         masterServerPort     = 23466;
	public               string                      natFacilitatorAddress = "127.0.0.1";
	public               int                         natFacilitatorPort   = 50005;
	public               string                      proxyAddress         = "127.0.0.1";
	public               string                      proxyPassword        = string.Empty;
	public               int                         proxyPort            = 10746;
	public               string                      connectionTesterAddress = "127.0.0.1";
	public               int                         connectionTesterPort = 10737;
	public               int                         localServerPort      = 25000;
	public               string                      gameTypeName         = "FTerrain RC";

	// remote channels
	protected            List<FUNPChannel>           remoteReliableChannels    = new List<FUNPChannel>(64);
	/// <summary>
	/// Channels owned by other peers, kept in one list per type. AddRemoteChannel rejects a channel
	/// it already holds, and RemoveRemoteChannel unhooks its receive callback.
	/// </summary>
	protected            List<FUNPChannel>           remoteUnreliableChannels  = new List<FUNPChannel>(64);

	// network channels
	protected            FUNPChannel                reliableChannel;
	/// <summary>
	/// This peer's own channels, created by CreateChannels on connect and null while disconnected.
	/// The send methods skip sending while the matching channel is null.
	/// </summary>
	protected            FUNPChannel                unreliableChannel;

	/// <summary>
	/// Maps a Unity peer guid to FNetPlayer.UniqueIdentifier. OnPlayerDataLoaded fills it and
	/// OnPlayerDisconnected consumes it.
	/// </summary>
	protected            Dictionary<string,string>  guid2uid = new Dictionary<string, string>(64);
	/// <summary>
	/// Set by a RegistrationSucceeded event, and cleared by UnregisterHost or by any master server
	/// event other than a host list.
	/// </summary>
	protected            bool                       isRegisteredToMasterServer = false;

	/// <summary>
	/// Identifies this process' listing, so the match finder can skip its own game.
	/// </summary>
	public static string HostUID {
		get { return hostUID; }
	}

	/// <summary>
	/// Only the first instance takes the shared role: it falls back to its own networkView
	/// (guaranteed by RequireComponent), applies its address settings and applies the default
	/// FNetConfig.
	/// </summary>
	protected override void Constructor() {
		if ( sharedProtocol == null ) {
			sharedProtocol = this;
			if ( masterView == null ) {
				masterView = networkView;
			}
			ConfigureNetwork();
			FNetConfig.DefaultConfig().ApplyConfiguration();
		}
	}

	protected override void Destructor() {
		if ( sharedProtocol == this ) {
			sharedProtocol = null;
		}
	}

	protected override void Internal_RegisterEvents() {
	}

	protected override void Internal_DeregisterEvents() {
	}

	/// <summary>
	/// Copies the inspector fields into Unity's static network settings. Every operation calls this
	/// first, so a field changed at runtime takes effect on the next call; ConnectToServer may then
	/// override the proxy.
	/// </summary>
	private void ConfigureNetwork() {
		MasterServer.ipAddress      = masterServerAddress;
		MasterServer.port           = masterServerPort;
		Network.natFacilitatorIP    = natFacilitatorAddress;
		Network.natFacilitatorPort  = natFacilitatorPort;
		Network.proxyIP             = proxyAddress;
		Network.proxyPassword       = proxyPassword;
		Network.proxyPort           = proxyPort;
		Network.useProxy            = useProxy;
		Network.connectionTesterIP  = connectionTesterAddress;
		Network.connectionTesterPort= connectionTesterPort;
	}

	#region Hosting and joining
	public static NetworkConnectionError HostGame(HostedGameOptions options) {
		FUnityNetProtocol protocol = sharedProtocol;
		if ( protocol == null ) {
			Debug.LogError("FUnityNetProtocol: no active protocol to host a game");
			// With no protocol, no server is started and the failure is reported as
			// CreateSocketOrThreadFailure.
			return NetworkConnectionError.CreateSocketOrThreadFailure;
		}
		protocol.ConfigureNetwork();
		if ( protocol.networkLayerProtection ) {
			Network.InitializeSecurity();
		}
		// the hosted match is what ForceAllPeersReady will start
		FNetGameData.SharedData.Copy(options.matchData);
		// An empty password lets clients join without one.
		Network.incomingPassword = string.Empty;
		// For example, maxPlayers 8 allows 7 client connections. NAT punchthrough is requested
		// only when this machine has no public address.
		return Network.InitializeServer(options.maxPlayers - 1, protocol.localServerPort, !Network.HavePublicAddress());
	}

	public static void ConnectToServer(ConnectionInfo info) {
		FUnityNetProtocol protocol = sharedProtocol;
		NetworkConnectionError err = NetworkConnectionError.CreateSocketOrThreadFailure;
		// With no protocol or no hostData, err stays CreateSocketOrThreadFailure and is reported
		// below as a failure.
		if ( protocol != null && info.hostData != null ) {
			protocol.ConfigureNetwork();
			if ( info.useProxy ) {
				HostDataOptions hostOptions = info.hostData.GetOptions();
				// The host's advertised proxy replaces the configured one only when the listing
				// contains one.
				if ( !string.IsNullOrEmpty(hostOptions.proxyIp) ) {
					Network.proxyIP   = hostOptions.proxyIp;
					Network.proxyPort = hostOptions.proxyPort;
				}
			}
			Network.useProxy = info.useProxy;
			err = Network.Connect(info.hostData);
		}
		// Unity sends no OnFailedToConnect for an attempt that could not start
		if ( err != NetworkConnectionError.NoError ) {
			FailedToConnect(err);
		}
	}

	/// <summary>
	/// Lists the running server on the master server; the match options travel in the comment.
	/// </summary>
	public static void RegisterHost(HostedGameOptions options) {
		FUnityNetProtocol protocol = sharedProtocol;
		if ( protocol == null ) {
			Debug.LogError("FUnityNetProtocol: no active protocol to register a host");
			return;
		}
		// The listing comment is this object's ToString text, and FUnityNetServerList reads it
		// back with GetOptions. The game name shown in the list is the local player's name.
		HostDataOptions hostOptions = new HostDataOptions();
		hostOptions.description  = options.matchData.levelDisplayName;
		hostOptions.sceneName    = options.matchData.sceneName;
		hostOptions.gameModeName = options.matchData.gameModeName;
		hostOptions.levelName    = options.matchData.levelName;
		hostOptions.playerRank   = options.playerRank;
		hostOptions.networkRank  = options.networkRank;
		// A proxy address is advertised only when this host itself routes through a proxy.
		if ( Network.useProxy ) {
			hostOptions.proxyIp   = Network.proxyIP;
			hostOptions.proxyPort = Network.proxyPort;
		}
		hostOptions.hostUID = HostUID;

		protocol.ConfigureNetwork();
		// Unity answers asynchronously with OnMasterServerEvent, which sets
		// isRegisteredToMasterServer on success.
		MasterServer.RegisterHost(protocol.gameTypeName, FNetwork.LocalPlayer.Name, hostOptions.ToString());
	}

	/// <summary>
	/// Clears the flag right away, without waiting for the master server to confirm.
	/// </summary>
	public static void UnregisterHost() {
		MasterServer.UnregisterHost();
		if ( sharedProtocol != null ) {
			sharedProtocol.isRegisteredToMasterServer = false;
		}
	}

	/// <summary>
	/// The master server filters by game type only; FUnityNetMatchFinder ranks and filters the list.
	/// </summary>
	public static void RequestHostList(int playerRank, int networkRank, FNetGameData matchData) {
		FUnityNetProtocol protocol = sharedProtocol;
		if ( protocol == null ) {
			Debug.LogError("FUnityNetProtocol: no active protocol to request the host list");
			// Listeners waiting for a list are told of the failure through the same event that a
			// real master server error uses.
			if ( onFailedToConnectToMasterServer != null ) onFailedToConnectToMasterServer(NetworkConnectionError.CreateSocketOrThreadFailure);
			return;
		}
		protocol.ConfigureNetwork();
		// The list arrives later as a HostListReceived master server event, and PollHostList then
		// reads it.
		MasterServer.RequestHostList(protocol.gameTypeName);
	}

	/// <summary>
	/// Returns the list Unity has cached from the most recent request.
	/// </summary>
	public static HostData[] PollHostList() {
		return MasterServer.PollHostList();
	}

	public static void ClearHostList() {
		MasterServer.ClearHostList();
	}

	/// <summary>
	/// For example, LimitedNATPunchthroughSymmetric gives Join | NatPunchthrough: the peer can join
	/// through punchthrough but cannot host. Undetermined and error statuses fall through to None.
	/// </summary>
	public static ConnectionCapabilities ConnectionCapabilitiesByConnectionStatus(ConnectionTesterStatus status) {
		switch ( status ) {
			case ConnectionTesterStatus.PublicIPIsConnectable:
			case ConnectionTesterStatus.PublicIPNoServerStarted:
				return ConnectionCapabilities.Join | ConnectionCapabilities.Host;
			case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
			case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
			case ConnectionTesterStatus.NATpunchthroughFullCone:
			case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
				return ConnectionCapabilities.Join | ConnectionCapabilities.Host | ConnectionCapabilities.NatPunchthrough;
			case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
				return ConnectionCapabilities.Join | ConnectionCapabilities.NatPunchthrough;
			case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
			case ConnectionTesterStatus.PublicIPPortBlocked:
				return ConnectionCapabilities.Join;
			default:
				return ConnectionCapabilities.None;
		}
	}
	#endregion

	#region Channels
	/// <summary>
	/// The list is chosen by chanType. A channel already present returns false and is not hooked a
	/// second time. A new one is kept across scene loads and routed to the matching receive
	/// handler.
	/// </summary>
	public bool AddRemoteChannel(FUNPChannel chan) {
		List<FUNPChannel> channels = chan.chanType == FUNPChannel.ChanType.Reliable ? remoteReliableChannels : remoteUnreliableChannels;
		if ( channels.Contains(chan) ) {
			return false;
		}
		channels.Add(chan);
		// channels live as long as the connection, across match loads
		DontDestroyOnLoad(chan.gameObject);
		if ( chan.chanType == FUNPChannel.ChanType.Reliable ) chan.Recv(this.UNPReliableRecv);
		else chan.Recv(this.UNPUnreliableRecv);
		return true;
	}

	/// <summary>
	/// The callback is unhooked first. Because of the ||, the unreliable list is searched only when
	/// the channel is not in the reliable list; the result is false when it is in neither.
	/// </summary>
	public bool RemoveRemoteChannel(FUNPChannel chan) {
		chan.Recv(null);
		return remoteReliableChannels.Remove(chan) || remoteUnreliableChannels.Remove(chan);
	}

	void UNPReliableRecv(FUNPChannel channel, RawBuffer packet) {
		NetworkReliableRecv(packet);
	}

	void UNPUnreliableRecv(FUNPChannel channel, RawBuffer packet) {
		NetworkUnreliableRecv(packet);
	}

	/// <summary>
	/// Creates only the channels that are missing, so calling this again while connected does
	/// nothing.
	/// </summary>
	private void CreateChannels() {
		if ( reliableChannel == null ) reliableChannel = CreateChannel(relChanPrefab);
		if ( unreliableChannel == null ) unreliableChannel = CreateChannel(unrelChanPrefab);
	}

	private static FUNPChannel CreateChannel(GameObject prefab) {
		// A missing prefab, a failed instantiation or a prefab without an FUNPChannel component
		// yields null, and sends on that channel are then skipped.
		GameObject go = prefab != null ? Network.Instantiate(prefab, Vector3.zero, Quaternion.identity, 0) as GameObject : null;
		if ( go == null ) return null;
		DontDestroyOnLoad(go);
		return go.GetComponent<FUNPChannel>();
	}

	/// <summary>
	/// Destroys the game objects of this peer's own channels and of every known remote channel,
	/// skipping null entries for objects that are already destroyed.
	/// </summary>
	private void DestroyChannels() {
		if ( reliableChannel != null ) Destroy(reliableChannel.gameObject);
		if ( unreliableChannel != null ) Destroy(unreliableChannel.gameObject);
		reliableChannel = null;
		unreliableChannel = null;
		foreach ( FUNPChannel chan in remoteReliableChannels.ToArray() ) if ( chan != null ) Destroy(chan.gameObject);
		foreach ( FUNPChannel chan in remoteUnreliableChannels.ToArray() ) if ( chan != null ) Destroy(chan.gameObject);
	}
	#endregion

	#region FNetProtocol
	/// <summary>
	/// Averages Unity's per-peer ping in milliseconds and returns seconds. For example, pings of 40
	/// and 60 give 50, so the result is 0.05. With no connections the result is 0.
	/// </summary>
	public override float AveragePing {
		get {
			float result = 0f;
			NetworkPlayer[] peers = Network.connections;
			if ( peers.Length > 0 ) {
				for ( int i = 0; i < peers.Length; i++ ) {
					result += Network.GetAveragePing(peers[i]);
				}
				result /= (float)peers.Length;
			}
			return ( result / 1000 );
		}
	}

	/// <summary>
	/// The Unity server is the game's server.
	/// </summary>
	public override bool OverridesServerRole {
		get { return true; }
	}

	public override bool IsConnected {
		get { return ( Network.isServer || Network.isClient ); }
	}

	public override bool IsServer {
		get { return Network.isServer; }
	}

	/// <summary>
	/// A listing on the master server is removed first, so the game is not advertised after this
	/// peer leaves.
	/// </summary>
	public override void NetworkDisconnect() {
		if ( isRegisteredToMasterServer ) {
			UnregisterHost();
		}
		// The peer type is read before Network.Disconnect, because disconnecting changes it.
		NetworkPeerType was = Network.peerType;
		if ( was != NetworkPeerType.Disconnected ) {
			// Unity answers with OnDisconnectedFromServer, except for an attempt still connecting
			Network.Disconnect();
		}
		// No Unity message follows in these two states, so cleanup runs here; in every other state
		// OnDisconnectedFromServer does it.
		if ( was == NetworkPeerType.Disconnected || was == NetworkPeerType.Connecting ) {
			OnNetworkDisconnected();
		}
	}

	/// <summary>
	/// The guid map and every channel are cleared before the base class handles the disconnect.
	/// </summary>
	protected override void OnNetworkDisconnected() {
		guid2uid.Clear();
		DestroyChannels();
		base.OnNetworkDisconnected();
	}

	/// <summary>
	/// A null or empty packet throws. A valid packet is dropped when no reliable channel exists
	/// yet.
	/// </summary>
	public override void NetworkReliableSend(RawBuffer packet) {
		if ( (packet.IsNull == false) && (packet.Length > 0) ) {
			if ( reliableChannel != null ) reliableChannel.Send(packet);
		}
		else
			throw new System.NullReferenceException("Null packet!!");
	}

	/// <summary>
	/// Same checks as the reliable send, but the packet goes through the unreliable channel.
	/// </summary>
	public override void NetworkUnreliableSend(RawBuffer packet) {
		if ( (packet.IsNull == false) && (packet.Length > 0) ) {
			if ( unreliableChannel != null ) unreliableChannel.Send(packet);
		}
		else
			throw new System.NullReferenceException("Null packet");
	}

	/// <summary>
	/// Chat line for the other peers; the sender shows it itself.
	/// </summary>
	public void Chat(string msg) {
		// Sent only while connected, and only to the other peers.
		if ( IsConnected ) {
			masterView.RPC("OnChatMessage", RPCMode.Others, msg);
		}
	}
	#endregion

	#region Unity network messages
	/// <summary>
	/// Called by Unity on the host once InitializeServer succeeds. Channels are created before
	/// FNetwork is notified, so packets can flow as soon as it reacts.
	/// </summary>
	private void OnServerInitialized(NetworkPlayer thisPlayer) {
		CreateChannels();
		FNetwork.OnNetworkTransportConnected();
		if ( onServerInitialized != null ) onServerInitialized(thisPlayer);
	}

	/// <summary>
	/// Called by Unity on a client once it joins. After creating channels, the client announces
	/// itself to the other peers, including the server, which records its guid.
	/// </summary>
	private void OnConnectedToServer() {
		CreateChannels();
		FNetwork.OnNetworkTransportConnected();
		// The player is sent as its ToString text, and receivers rebuild it with
		// FNetPlayer.Unserialize.
		masterView.RPC("OnPlayerDataLoaded", RPCMode.Others, Network.player, FNetwork.LocalPlayer.ToString());
		if ( onConnectedToServer != null ) onConnectedToServer();
	}

	private void OnFailedToConnect(NetworkConnectionError error) {
		FailedToConnect(error);
	}

	/// <summary>
	/// Static, so ConnectToServer can report a failure even when no protocol instance exists.
	/// </summary>
	static void FailedToConnect(NetworkConnectionError error) {
		FConsole.LogStatus("Could not connect to the match: " + error);
		if ( onFailedToConnect != null ) onFailedToConnect(error);
	}

	/// <summary>
	/// Called by Unity when the connection ends; cleanup runs before listeners are told.
	/// </summary>
	private void OnDisconnectedFromServer(NetworkDisconnection info) {
		OnNetworkDisconnected();
		if ( onDisconnectedFromServer != null ) onDisconnectedFromServer(info);
	}

	/* SERVER: a peer left, the others are told who it was */
	private void OnPlayerDisconnected(NetworkPlayer player) {
		// Removes the peer's buffered RPCs and its network-instantiated objects, which include its
		// channels.
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
		string uid;
		// Only a peer that announced itself can be reported. The server tells the others through
		// OnPeerLeft and also removes the player locally, because RPCMode.Others excludes the
		// server.
		if ( guid2uid.TryGetValue(player.guid, out uid) ) {
			guid2uid.Remove(player.guid);
			masterView.RPC("OnPeerLeft", RPCMode.Others, uid);
			FNetwork.RemoveNetworkPlayer(FNetwork.PlayerByUniqueIdentifier(uid));
		}
	}

	private void OnFailedToConnectToMasterServer(NetworkConnectionError info) {
		FConsole.LogStatus("Could not reach the master server: " + info);
		if ( onFailedToConnectToMasterServer != null ) onFailedToConnectToMasterServer(info);
	}

	/// <summary>
	/// RegistrationSucceeded sets the flag and HostListReceived leaves it unchanged; any other
	/// event, such as a failed registration, clears it.
	/// </summary>
	private void OnMasterServerEvent(MasterServerEvent msEvent) {
		if ( msEvent == MasterServerEvent.RegistrationSucceeded ) {
			isRegisteredToMasterServer = true;
		}
		else if ( msEvent != MasterServerEvent.HostListReceived ) {
			isRegisteredToMasterServer = false;
		}
		if ( onMasterServerEvent != null ) onMasterServerEvent(msEvent);
	}
	#endregion

	#region RPCs
	/// <summary>
	/// Runs on the other peers when a client connects. An unreadable player string is logged and
	/// dropped. Otherwise the sender's guid maps to the player's identifier, a repeated
	/// announcement overwrites the entry, and the player is added or updated.
	/// </summary>
	[RPC]
	void OnPlayerDataLoaded(NetworkPlayer pl, string serialPlayer, NetworkMessageInfo info) {
		FNetPlayer player = null;
		try {
			player = FNetPlayer.Unserialize(serialPlayer);
		}
		catch ( Exception e ) {
			Debug.LogException(e);
			return;
		}
		guid2uid[pl.guid] = player.UniqueIdentifier;
		FNetwork.AddOrUpdateNetworkPlayer(player);
	}

	/// <summary>
	/// Runs on clients when the server reports a departure; the player is looked up by identifier
	/// and removed.
	/// </summary>
	[RPC]
	void OnPeerLeft(string uniqueIdentifier) {
		FNetwork.RemoveNetworkPlayer(FNetwork.PlayerByUniqueIdentifier(uniqueIdentifier));
	}

	/// <summary>
	/// Shows a chat line received from another peer; the sender does not receive its own line.
	/// </summary>
	[RPC]
	void OnChatMessage(string msg) {
		FNetFeatures.Chat.ReceiveChatMessage(msg);
	}
	#endregion
}
