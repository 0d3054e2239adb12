/*
 * Runs a multiplayer session over Unity's legacy Network and MasterServer APIs and exposes it
 * through the FNetProtocol base class. The first instance becomes sharedProtocol and copies its
 * address fields into the global Network and MasterServer settings. OnGUI is an immediate-mode
 * panel that drives hosting, host-list refresh and connecting. Once a server initializes or a
 * client connects, CreateChannels spawns one reliable and one unreliable FUNPChannel over the
 * network, and outgoing packets go through those. Remote channels registered through
 * AddRemoteChannel hand incoming packets to the base receive methods, while Unity callbacks and
 * RPCs on masterView keep connections, guid2uid and the FNetwork player list in step as peers join
 * and leave.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// Unity adds a NetworkView to the object if it has none, so one is always present.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class FUnityNetTestProtocol : FNetProtocol {
	
	// GUI variables
	public    float      guiTop          = 320f;
	/// <summary>
	/// Static GUI mode flags shared by every instance. OnGUI checks them in the order login,
	/// account, net, so the first true flag decides what is drawn. Constructor and Destructor reset
	/// all three, so nothing is drawn until something sets one; OnNetworkDisconnected sets
	/// netGuiActive.
	/// </summary>
	protected static     bool       loginActive;
	protected static     bool       accountGuiActive;
	protected static     bool       netGuiActive;
	
	// other variables
	protected            List<NetworkPlayer>	     connections;
	/// <summary>
	/// Maps a NetworkPlayer guid to the FNetPlayer UniqueIdentifier. OnPlayerDataLoaded fills it
	/// and OnPlayerDisconnected reads and removes entries. Only the shared instance's Constructor
	/// creates it.
	/// </summary>
	protected            Dictionary<string,string>   guid2uid;
	/// <summary>
	/// NetworkView that carries every RPC this class sends, so it must be assigned before any peer
	/// connects.
	/// </summary>
	public               NetworkView                 masterView;
	/// <summary>
	/// Prefabs must hold an FUNPChannel and a NetworkView; CreateChannels instantiates them over
	/// the network.
	/// </summary>
	public               GameObject                  relChanPrefab;
	public               GameObject                  unrelChanPrefab;
	/// <summary>
	/// While false, OnGUI returns at once and no panel is drawn.
	/// </summary>
	public               bool                        guiEnabled           = false;
	
	// For more information see [[wiki:PortForwarding Port Forwarding on the wiki]]
	public               bool                        useProxy             = false;                  // We use NAT punchthrough when useProxy is false - try port forwarding or advanced server hosting if you can't connect without the proxy
	/// <summary>
	/// When set, StartupServer calls Network.InitializeSecurity before the server starts.
	/// </summary>
	public               bool                        networkLayerProtection = false;                // Use very simple encryption handshake for peers
	/// <summary>
	/// The address and port fields are read only by ConfigureNetwork during Constructor, so later
	/// edits are not applied. The exception is useProxy, which StartupServer and ConnectToServer
	/// apply again.
	/// </summary>
	public               string                      masterServerAddress  = "203.0.113.10";        // The recommended way to configure this is through the Network Preferences dialog box.
	public               int                         masterServerPort     = 30000;                  // The recommended way to configure this is through the Network Preferences dialog box.
	public               string                      natFacilitatorAddress = "203.0.113.10";        // The recommended way to configure this is through the Network Preferences dialog box.
	public               int                         natFacilitatorPort   = 30001;                  // The recommended way to configure this is through the Network Preferences dialog box.
	public               string                      proxyAddress         = "203.0.113.10";         // The recommended way to configure this is through the Network Preferences dialog box.
	public               string                      proxyPassword        = string.Empty;           // The recommended way to configure this is through the Network Preferences dialog box.
	public               int                         proxyPort            = 30002;                  // The recommended way to configure this is through the Network Preferences dialog box.
	public               string                      connectionTesterAddress = "203.0.113.10";      // The recommended way to configure this is through the Network Preferences dialog box.
	public               int                         connectionTesterPort = 29999;                  // The recommended way to configure this is through the Network Preferences dialog box.
	/// <summary>
	/// Listen port passed to Network.InitializeServer.
	/// </summary>
	public               int                         localServerPort      = 30000;                  // The recommended way to configure this is through the Network Preferences dialog box.
	/// <summary>
	/// Used both as the registration type and as the host-list filter, so a host and a client must
	/// use the same value to see each other.
	/// </summary>
	public               string                      gameTypeName         = "Blade Racer";
	public               string                      gameName             = "Test Game";
	public               string                      comment              = "Test Game Server";
	public               string                      serverPassword       = string.Empty;
	public               string                      clientPassword       = string.Empty;

	// remote channels
	protected            List<FUNPChannel>           remoteReliableChannels    = new List<FUNPChannel>(64);
	protected            List<FUNPChannel>           remoteUnreliableChannels  = new List<FUNPChannel>(64);
	
	// network channels
	protected            NetworkView                reliableView;
	protected            FUNPChannel                reliableChannel;
	protected            NetworkView                unreliableView;
	protected            FUNPChannel                unreliableChannel;
	
	// status variables
	protected            int                        minPlayers               = 1;
	protected            int                        maxPlayers               = 8;
	protected            int                        nMaxClients              = 8;
	/// <summary>
	/// Set only by a RegistrationSucceeded event. NetworkDisconnect unregisters the host only while
	/// this is true.
	/// </summary>
	protected            bool                       isRegisteredToMasterServer = false;
	/// <summary>
	/// Text shown at the start of the status line that OnGUI draws.
	/// </summary>
	protected            string                     sStatusLabel               = "Ready.";
	
	
	/// <summary>
	/// First constructed instance. Later instances skip all setup in Constructor, so their guid2uid
	/// stays null.
	/// </summary>
	public static FUnityNetTestProtocol sharedProtocol = null;
	
	
	/// <summary>
	/// Only the first instance claims the shared slot, resets the GUI flags, creates guid2uid and
	/// applies the network settings.
	/// </summary>
	protected override void Constructor() {
		if ( sharedProtocol == null ) {
			sharedProtocol = this;
			
			// GUI admin
			FUnityNetTestProtocol.loginActive = false;
			FUnityNetTestProtocol.accountGuiActive = false;
			FUnityNetTestProtocol.netGuiActive = false;
			
			// GUI network options
			guid2uid = new Dictionary<string, string>(64);
			
			ConfigureNetwork();
		}
	}
	
	/// <summary>
	/// Acts only for the shared instance. It resets the flags, drops the peer list and frees the
	/// slot so another instance can claim it, but it neither disconnects nor destroys channels.
	/// </summary>
	protected override void Destructor() {
		if ( sharedProtocol == this ) {
			// net GUI options
			FUnityNetTestProtocol.loginActive = false;
			FUnityNetTestProtocol.accountGuiActive = false;
			FUnityNetTestProtocol.netGuiActive = false;
			
			// peers
			if ( connections != null ) {
				connections.Clear();
			}
			connections = null;
			
			sharedProtocol = null;
		}
	}
	
	protected override void Internal_RegisterEvents() {
	}
	
	protected override void Internal_DeregisterEvents() {
	}
	
	/// <summary>
	/// Sorts a channel by chanType and subscribes the matching receive adapter. Returns true only
	/// when the channel is newly added; a duplicate or any other chanType returns false.
	/// </summary>
	public bool AddRemoteChannel(FUNPChannel chan) {
		if ( chan.chanType == FUNPChannel.ChanType.Unreliable ) {
			if ( !remoteUnreliableChannels.Contains(chan) ) {
				Debug.Log("Adding remote unreliable channel");
				remoteUnreliableChannels.Add(chan);
				chan.Recv(this.UNPUnreliableRecv);
				return true;
			}
		}
		else if ( chan.chanType == FUNPChannel.ChanType.Reliable ) {
			if ( !remoteReliableChannels.Contains(chan) ) {
				Debug.Log("Adding remote reliable channel");
				remoteReliableChannels.Add(chan);
				chan.Recv(this.UNPReliableRecv);
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Adapters that drop the channel argument and pass the packet to the base-class receive
	/// handlers.
	/// </summary>
	void UNPReliableRecv(FUNPChannel channel, RawBuffer packet) {
		NetworkReliableRecv(packet);
	}

	void UNPUnreliableRecv(FUNPChannel channel, RawBuffer packet) {
		NetworkUnreliableRecv(packet);
	}

	/// <summary>
	/// Clears the channel's receive callback before removing it, even if the channel was never
	/// listed. Returns true only when it was actually in the list.
	/// </summary>
	public bool RemoveRemoteChannel(FUNPChannel chan) {
		bool removed = false;
		
		if ( chan.chanType == FUNPChannel.ChanType.Unreliable ) {
			Debug.Log("Removing remote unreliable channel");
			chan.Recv(null);            
			removed = remoteUnreliableChannels.Remove(chan);
		}
		else if ( chan.chanType == FUNPChannel.ChanType.Reliable ) {
			Debug.Log("Removing remote reliable channel");
			chan.Recv(null);            
			removed = remoteReliableChannels.Remove(chan);
		}
		
		return ( removed );
	}
	
	/// <summary>
	/// Writes static, process-wide settings, so every later connection uses these values.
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
	
	/// <summary>
	/// Security must be initialized before InitializeServer. NAT punchthrough is requested only
	/// when there is no public address. On failure, NetworkDisconnect runs the disconnect cleanup
	/// right away, because peerType is still Disconnected.
	/// </summary>
	private void StartupServer() {
		if ( networkLayerProtection ) {
			Network.InitializeSecurity();
		}
		
		Network.incomingPassword    = serverPassword;
		Network.useProxy            = useProxy;
		NetworkConnectionError err  = Network.InitializeServer(nMaxClients - 1, localServerPort, !Network.HavePublicAddress());
		if ( err != NetworkConnectionError.NoError ) {
			Debug.LogError("Network error: " + err);
			NetworkDisconnect();
		}
	}
	
	/// <summary>
	/// Applies the current useProxy before connecting. A failed call goes through the same
	/// NetworkDisconnect cleanup as a failed server start.
	/// </summary>
	private void ConnectToServer(HostData hostData, string password) {
		Network.useProxy            = useProxy;
		NetworkConnectionError err  = Network.Connect(hostData, password);
		if ( err != NetworkConnectionError.NoError ) {
			Debug.LogError("Network error: " + err);
			NetworkDisconnect();
		}
	}
	
	/// <summary>
	/// Clears the cached list first so PollHostList in OnGUI cannot show stale hosts; the new list
	/// arrives asynchronously as HostListReceived.
	/// </summary>
	private void RefreshServerList() {
		MasterServer.ClearHostList();
		MasterServer.RequestHostList(gameTypeName);
	}
	
	/// <summary>
	/// Rows sit at refPoint.y - guiTop + top, and top grows by 20 per row. For example, on a
	/// 1920x1080 screen refPoint is (1536, 540), so rows start at x 1436 and y 540 - 320 = 220.
	/// </summary>
	private void OnGUI() {
		if ( !guiEnabled ) {
			return;
		}
		
		Vector2 refPoint = (new Vector2(Screen.width / 1.25f, Screen.height / 2f));
		float top        = 0f;
		
		// In login mode only these two buttons are drawn, and the net panel stays hidden.
		if ( loginActive ) {
			if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + 20, 200, 20), "LOGIN") ) {
			}
			else if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + 40, 200, 20), "CANCEL") ) {
			}
		}
		
		else if ( accountGuiActive ) {
			// The account state lasts a single frame: it switches to the net panel and requests
			// the host list once.
			sStatusLabel         = "Loggedin.";
			accountGuiActive     = false;
			netGuiActive             = true;
			RefreshServerList();
		}
		
		else if ( netGuiActive ) {
			top                  = 0f;
			
			string PlayerName    = FNetwork.LocalPlayer.Name;
			
			GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Name: " + PlayerName);
			
			top                 += 20f;
			GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Player CAP: " + nMaxClients.ToString());
			top                 += 20f;
			// The slider writes nMaxClients every frame, rounded to a whole number, within
			// minPlayers - 1 to maxPlayers - 1.
			nMaxClients          = Mathf.RoundToInt(GUI.HorizontalSlider(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), (float)nMaxClients, (float)minPlayers - 1, (float)maxPlayers - 1));
			
			// While disconnected, the panel shows the host settings, the HOST and REFRESH buttons,
			// and one block per listed server.
			if ( Network.peerType == NetworkPeerType.Disconnected ) {
				sStatusLabel    = "Disconnected.";
				
				top            += 20f;
				
				GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Game Type Name: ");
				
				top            += 20f;
				gameTypeName    = GUI.TextField(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), gameTypeName);
				
				top            += 20f;
				GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Game Name: ");
				
				top            += 20f;
				gameName        = GUI.TextField(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), gameName);
				
				top            += 20f;
				GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Comment: ");
				
				top            += 20f;
				comment         = GUI.TextField(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), comment);
				
				top            += 20f;
				GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Server pass: ");
				
				top            += 20f;
				serverPassword  = GUI.TextField(new Rect(refPoint.x - 100, refPoint.y - guiTop + 200, 200, 20), serverPassword);
				
				top            += 20f;
				networkLayerProtection  = GUI.Toggle(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), networkLayerProtection, "Encryption");
			
				top            += 20f;
				useProxy        = GUI.Toggle(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), useProxy, "Use proxy");
			
				top            += 20f;
				// If startup succeeds, Unity later calls OnServerInitialized, which registers the
				// host and creates the channels.
				if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "HOST") ) {
					sStatusLabel = "Initializing server...";
					StartupServer();
				}
				
				top            += 40f;
				if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "REFRESH SERVERS") ) {
					sStatusLabel = "Refreshing list...";
					RefreshServerList();
				}
				
				top            += 20f;
				if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "CANCEL") ) {
				}
				
				// Returns the list cached from the last RequestHostList; an empty list shows "No
				// servers found." instead.
				HostData[] servers      = MasterServer.PollHostList();
				if ( servers.Length > 0 ) {
					for ( int i = 0; i < servers.Length; i++ ) {
						
						top        += 20f;
						GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 350, 20), String.Format("{0} | {1} | {2} | {3}/{4} | pswd: {5}", servers[i].gameType,
							                                                                                                         servers[i].gameName,
							                                                                                                         servers[i].comment,
							                                                                                                         servers[i].connectedPlayers,
							                                                                                                         servers[i].playerLimit,
							                                                                                                         servers[i].passwordProtected));
					
						// A single clientPassword field is shared by every listed server; its
						// value is sent only to password-protected ones.
						if ( servers[i].passwordProtected ) {
							
							top    += 20f;
							GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "Password: ");
							
							top    += 20f;
							clientPassword = GUI.PasswordField(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), clientPassword, '*');
						}
						else {
							
							top    += 20f;
							GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "No pass required.");
						}
						
						top        += 20f;
						// Each per-server toggle writes the same useProxy field, so toggling one
						// entry changes all of them.
						useProxy    = GUI.Toggle(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), useProxy, "Use proxy");
						
						top        += 40f;
						if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "CONNECT") ) {
							// Protected servers get the typed password and the others get an empty
							// one.
							ConnectToServer(servers[i], servers[i].passwordProtected ? clientPassword : string.Empty);
						}
					}
				}
				else {
					top            += 20f;
					GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 350, 20), "No servers found.");
				}
			}
			else if ( Network.peerType == NetworkPeerType.Connecting ) {
				// Any peer type other than Disconnected or Connecting counts as connected, whether
				// server or client.
				sStatusLabel     = "Connecting...";
			}
			else {
				sStatusLabel     = "Connected.";

				// Start match button, server only
				if ( Network.peerType == NetworkPeerType.Server && Network.connections != null && Network.connections.Length > 0 ) {
					// The START MATCH row appears only on a server that has at least one peer.
					top          += 20f;
					if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "START MATCH") ) {
					}
				}
				
				top              += 20f;
				if ( GUI.Button(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 200, 20), "DISCONNECT") ) {
					NetworkDisconnect();
				}
			}
			
			// Clients count their connections list, while a server, whose list stays null, counts
			// Network.connections.
			int numConnections = connections != null ? connections.Count : Network.connections.Length;
			
			top       += 20f;
			GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 350, 20), (sStatusLabel + " [ " + numConnections + " / " + nMaxClients + " ]"));
			
			// The header appears only when FNetwork holds more than one player. Local entries are
			// skipped, and the rest are numbered from 1 by j.
			if ( FNetwork.players.Count > 1 ) {
				top       += 20f;
				GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 350, 20), "Connected players:");
				int j      = 1;
				for ( int i = 0; i < FNetwork.players.Count; i++ ) {
					if ( FNetwork.players[i].IsLocal == false ) {
						top       += 20f;
						GUI.Label(new Rect(refPoint.x - 100, refPoint.y - guiTop + top, 350, 20), string.Format("{0}: {1} ({2})", j, FNetwork.players[i].Name, FNetwork.players[i].status));
						j++;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Averages GetAveragePing, which is in milliseconds, over all connections and divides by 1000
	/// to get seconds. For example, pings of 40 and 60 give 50, which becomes 0.05. With no
	/// connections it returns 0.
	/// </summary>
	public override float AveragePing {
		get {
			float result = 0f;
			if ( Network.connections != null && Network.connections.Length > 0 ) {
				for ( int i = 0; i < Network.connections.Length; i++ ) {
					result += Network.GetAveragePing(Network.connections[i]);
				}
				
				result /= (float)(Network.connections.Length);
			}
			
			return ( result / 1000 );
		}
	}
	
	public override bool OverridesServerRole {
		get {
			return ( false );
		}
	}
	
	public override bool IsConnected {
		get {
			// True for both a running server and a connected client.
			return ( Network.isServer || Network.isClient );
		}
	}
	
	/// <summary>
	/// Unregisters from the master server first. If a connection exists, Network.Disconnect leads
	/// Unity to call OnDisconnectedFromServer, which runs the cleanup; otherwise the cleanup is
	/// called directly, so it runs in both cases.
	/// </summary>
	public override void NetworkDisconnect() {
		if ( isRegisteredToMasterServer ) {
			isRegisteredToMasterServer = false;
			MasterServer.UnregisterHost();
		}
		
		if ( Network.peerType != NetworkPeerType.Disconnected ) {
			Network.Disconnect();
		}
		else {
			OnNetworkDisconnected();
		}
	}
	
	/// <summary>
	/// Drops the peer list, destroys this peer's channels and returns the GUI to the net panel
	/// before the base class handles the disconnect.
	/// </summary>
	protected override void OnNetworkDisconnected() {
		if ( connections != null ) {
			connections.Clear();
			connections = null;
		}
		
		DestroyChannels();
		
		netGuiActive      = true;
		base.OnNetworkDisconnected();
	}
	
	/// <summary>
	/// Null and empty packets are both rejected with an exception. The channel exists only after
	/// CreateChannels has run.
	/// </summary>
	public override void NetworkReliableSend(RawBuffer packet) {
		if ( (packet.IsNull == false) && (packet.Length > 0) ) {
			reliableChannel.Send (packet);
		}
		else
			throw new System.NullReferenceException ("Null packet!!");
	}
	
	/// <summary>
	/// Follows the same rule as NetworkReliableSend, using the unreliable channel.
	/// </summary>
	public override void NetworkUnreliableSend(RawBuffer packet) {
		if ( (packet.IsNull == false) && (packet.Length > 0) ) {
			unreliableChannel.Send (packet);
		}
		else
			throw new System.NullReferenceException ("Null packet");
	}
	
	/// <summary>
	/// Network.Instantiate in group 0 spawns each channel on every peer. Only missing channels are
	/// created, and if the instantiated object is not a GameObject the fields stay null.
	/// </summary>
	private void CreateChannels() {
		if ( reliableChannel == null ) {
			Debug.Log("Creating reliable channel");
			GameObject go = Network.Instantiate(relChanPrefab, Vector3.zero, Quaternion.identity, 0) as GameObject;
			if ( go ) {
				reliableChannel	= go.GetComponent<FUNPChannel>();
				reliableView = go.networkView;
			}
		}
		if ( unreliableChannel == null ) {
			Debug.Log("Creating unreliable channel");
			GameObject go = Network.Instantiate(unrelChanPrefab, Vector3.zero, Quaternion.identity, 0) as GameObject;
			if (go) {
				unreliableChannel	= go.GetComponent<FUNPChannel>();
				unreliableView = go.networkView;
			}
		}
	}
	
	/// <summary>
	/// Destroy is deferred to the end of the frame. After that, Unity's overloaded null comparison
	/// makes the channel fields test null, so CreateChannels can create them again.
	/// </summary>
	private void DestroyChannels() {
		if ( reliableChannel != null ) {
			Debug.Log("Destroying reliable channel");
			Destroy(reliableView.gameObject);
		}
		if (unreliableChannel != null) {
			Debug.Log("Destroying unreliable channel");
			Destroy(unreliableView.gameObject);
		}
	}
	
	/* SERVER only methods */
	protected void OnServerInitialized(NetworkPlayer thisPlayer) {
		// Registers the host with the values currently in the GUI fields, then creates the
		// channels.
		MasterServer.RegisterHost(gameTypeName, gameName, comment);
		sStatusLabel = String.Format("Server ready, waiting for clients on {0}:{1}...", thisPlayer.ipAddress, thisPlayer.port);
		CreateChannels();
	}
	
	/* CLIENT only methods */
	protected void OnFailedToConnect(NetworkConnectionError error) {
		// Only updates the status text; no cleanup runs here.
		sStatusLabel = error.ToString();
	}
	
	private void OnConnectedToServer() {
		// Creates the channels, rebuilds connections from Network.connections, then sends this
		// player's serialized data to every other peer.
		CreateChannels();
		if ( connections == null ) {
			connections = new List<NetworkPlayer>();
		}
		else {
			connections.Clear();
		}
		connections.AddRange(Network.connections);
		masterView.RPC("OnPlayerDataLoaded", RPCMode.Others, Network.player, FNetwork.LocalPlayer.ToString());
	}
	
	private void OnDisconnectedFromServer(NetworkDisconnection info) {
		sStatusLabel = info.ToString();
		OnNetworkDisconnected();
	}
	
	/* SERVER and CLIENT only methods */
	[RPC]
	void OnPlayerConnected(NetworkPlayer player) {
		// Only the server enforces the cap and introduces the new peer to each existing one, in
		// both directions, by RPC. Clients receive those RPCs and fall into the else branch.
		if ( Network.isServer ) {
			// A new peer is dropped once the count exceeds nMaxClients, for example 9 > 8, and
			// CloseConnection notifies it.
			if ( (Network.connections.Length) > nMaxClients ) {
				Debug.Log("[ERROR] TOO MANY CONNECTED PLAYERS " + Network.connections.Length + "/" + nMaxClients);
				Network.CloseConnection(player,true);
				return;
			}
			
			// Send new player to everyone else.
			for ( int i = 0; i < Network.connections.Length; i++ ) {
				if ( (Network.connections[i] != player) ) {
					masterView.RPC("OnPlayerConnected", Network.connections[i], player);
					masterView.RPC("OnPlayerConnected", player, Network.connections[i]);
				}
			}
		}
		else {
			// Relies on connections having been created in OnConnectedToServer.
			connections.Add(player);
		}
		
		// Netplayer info request
		masterView.RPC("OnPlayerDataLoaded", RPCMode.Others, Network.player, FNetwork.LocalPlayer.ToString());
	}
	
	/// <summary>
	/// Each peer sends its player data on connect and on every join, so the same player can arrive
	/// several times. The guid2uid indexer and AddOrUpdateNetworkPlayer simply overwrite any
	/// earlier entry.
	/// </summary>
	[RPC]
	void OnPlayerDataLoaded(NetworkPlayer pl, string serialPlayer, NetworkMessageInfo info) {
		FNetPlayer player = null;
		
		try {
			player = FNetPlayer.Unserialize(serialPlayer);
		}
		catch ( Exception e ) {
			Debug.LogException(e);
		}
		
		guid2uid[pl.guid] = player.UniqueIdentifier;
		FNetwork.AddOrUpdateNetworkPlayer(player);
	}
	
	/// <summary>
	/// The server relays the departure, clears the player's buffered RPCs and destroys its
	/// network-instantiated objects, while clients just drop the peer from connections. The guid
	/// lookup expects OnPlayerDataLoaded to have run for that player, because the indexer throws if
	/// the key is missing.
	/// </summary>
	[RPC]
	protected void OnPlayerDisconnected(NetworkPlayer player) {
		if ( Network.isServer ) {
			masterView.RPC("OnPlayerDisconnected", RPCMode.Others, player);
			Network.RemoveRPCs(player);
			Network.DestroyPlayerObjects(player);
		}
		else {
			connections.Remove(player);
		}

		string puniqueId    = guid2uid[player.guid];
		guid2uid.Remove(player.guid);
		
		FNetPlayer p        = FNetwork.PlayerByUniqueIdentifier(puniqueId);
		FNetwork.RemoveNetworkPlayer(p);
	}
	
	/* MasterServer methods */
	private void OnFailedToConnectToMasterServer(NetworkConnectionError info) {
		// A failure to reach the master server is handled like a disconnect.
		sStatusLabel          = info.ToString();
		OnNetworkDisconnected();
	}

	/// <summary>
	/// Only registration results change state here. HostListReceived just logs, and OnGUI picks up
	/// the new list on its next PollHostList call.
	/// </summary>
	private void OnMasterServerEvent(MasterServerEvent msEvent) {
		switch ( msEvent ) {
			case MasterServerEvent.RegistrationSucceeded:
				Debug.Log("MasterServerEvent: Server registered");
				isRegisteredToMasterServer = true;
				break;
			case MasterServerEvent.RegistrationFailedGameName:
				Debug.Log("MasterServerEvent: Invalid game name");
				isRegisteredToMasterServer = false;
				break;
			case MasterServerEvent.RegistrationFailedGameType:
				Debug.Log("MasterServerEvent: Invalid game type");
				isRegisteredToMasterServer = false;
				break;
			case MasterServerEvent.RegistrationFailedNoServer:
				Debug.Log("MasterServerEvent: No server!");
				isRegisteredToMasterServer = false;
				break;
			case MasterServerEvent.HostListReceived:
				Debug.Log("MasterServerEvent: Host list received!");
				break;
			default:
				break;
		}
	}
}
