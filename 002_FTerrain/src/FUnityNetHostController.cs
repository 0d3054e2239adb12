/*
 * Runs the host side of matchmaking. It starts a server, first disconnecting if connected as a
 * client, and registers the server with the master server when advertise is set. It then waits for
 * players until the count reaches options.maxPlayers, or until a deadline set by joins passes with
 * at least two players, and reports the result through onMatchFound. Each asynchronous step
 * subscribes a handler to a static FUnityNetProtocol or FNetworkEvents event just before the call
 * that raises it, and that handler removes itself when it fires. The state field decides whether
 * Update polls for the start condition, and Abort strips every handler so a new HostGame or
 * destruction starts from scratch.
 */
using UnityEngine;
using System;

/// <summary>
/// Handles the hosting process.
/// 	- launch server
/// 	- wait for min_players
/// 		- players joining increase the timeout
/// 	- hand over to game event router
///  
/// </summary>
public class FUnityNetHostController : MonoBehaviour {
	/// <summary>
	/// Static, so every instance shares it; with the default of 1 only warnings and errors reach
	/// the console, because each helper prints only when debuglevel is at least its own level.
	/// </summary>
	public static int debuglevel = 1;
	public const int DEBUG_LEVEL_ERROR = 0;		// always shown
	public const int DEBUG_LEVEL_WARNING = 1;	// shown if debuglevel > 0
	public const int DEBUG_LEVEL_LOG = 2; 		// shown if debuglevel > 1
	public const int DEBUG_LEVEL_DEBUG = 3;		// shown if debuglevel > 2
	
    /// <summary>
    /// Raised with true when the game should start and with false on any failure, passing the
    /// controller that raised it.
    /// </summary>
    public delegate void MatchFoundHandler(bool matchFound, FUnityNetHostController hostCtrl);
    public event MatchFoundHandler onMatchFound;
    public bool advertise;
    /// <summary>
    /// Deadline used after a join that leaves the count below options.minPlayers; once the minimum
    /// is reached, the shorter value below replaces it.
    /// </summary>
    public float lessThanMinPlayersTimeoutInSec = 120;
	public float moreThanMinPlayersTimeoutInSec = 10;
	
	/// <summary>
	/// Only the join handler sets this, so it keeps its previous value (0 at first) until someone
	/// joins.
	/// </summary>
	private float hostTimeoutTime = 0;	// time at which to stop waiting players and to start the game.
	
	// options to create the game service with
    public FUnityNetProtocol.HostedGameOptions options = FUnityNetProtocol.HostedGameOptions.DefaultOptions();
	
	// -----------------------------------------------
	// chat messages
	private const string kMatchMakerChatTag = "Match Maker";
	
	// -----------------------------------------------
	#region FSMControllerStates
	private int state = kStateNormal;
	private const int kStateNormal = 0;
	private const int kStateWaitingPlayers = 1;
	#endregion

	private void OnMatchFound(bool found){
        if (this.onMatchFound != null) this.onMatchFound(found, this);
    }
	
	/// <summary>
	/// True only between a successful host and the start or failure of the match; once
	/// WaitForPlayers_GameHosted or the disconnect handler resets the state, it reads false again.
	/// </summary>
	public bool IsHosting {
		get {
			return state == kStateWaitingPlayers;
		}
	}
	
	// -----------------------------------------------
	// Logging
	private static void debug(string format, params object[] obj){
		if (debuglevel >= DEBUG_LEVEL_DEBUG) Debug.Log(string.Format("<b>HostController</b>: {0}", string.Format(format,obj)));
	}
	private static void log(string format, params object[] obj){
		if (debuglevel >= DEBUG_LEVEL_LOG) Debug.Log(string.Format("<b>HostController</b>: {0}", string.Format(format,obj)));
	}
	private static void warn(string format, params object[] obj){
		if (debuglevel >= DEBUG_LEVEL_WARNING) Debug.LogWarning(string.Format("<b>HostController</b>: {0}", string.Format(format,obj)));
	}
	private static void error(string format, params object[] obj){
		if (debuglevel >= DEBUG_LEVEL_ERROR) Debug.LogError(string.Format("<b>HostController</b>: {0}", string.Format(format,obj)));
	}
	
	// -----------------------------------------------
	// MonoBehaviour functions
	void Reset () {
		// Reset runs in the editor when the component is added or reset, so attaching it outside
		// play mode logs this error.
		if(!Application.isPlaying) Debug.LogError("Thou shalt not use me!" );
	}
	void OnDestroy () {
		// Unsubscribing here keeps the static events from calling back into a destroyed object.
		Abort();
	}
	
	// -----------------------------------------------
	private void Abort(){
		// server initialized
        FUnityNetProtocol.onServerInitialized -= OnServerInitialized_HostGame;
        
		// register host
        FUnityNetProtocol.onFailedToConnectToMasterServer -= RegisterHostFailed_FailedToConnect;
        // Removing a handler that is not subscribed does nothing, so Abort can run at any point in
        // the flow and clears every handler this class might have added.
        FUnityNetProtocol.onMasterServerEvent -= MasterServerEvent_RegisterHost;
		
		// waiting players
		FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_InitHost;
        FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Timedout_NoPlayers;
        FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Generic;
        FNetworkEvents.onPlayerJoin -= OnRemotePlayerJoin_GameHosted;
		
		// stop server if we're waiting for players
		if(this.state == kStateWaitingPlayers){
			// The running server is shut down only in the waiting state; in other states the
			// connection is left as it is.
			FNetProtocol.ActiveTransport.NetworkDisconnect();
		}
	}
	
	public void HostGame(){
		// Cancels any earlier attempt so its handlers cannot fire into this one.
		Abort();
		
		log("Hosting a game.");
		
		// The scenario named in options.matchData must be loadable locally, otherwise the attempt
		// ends at once with onMatchFound(false).
		if(!FGameData.instance.CanLoadGame(options.matchData.sceneName, options.matchData.gameModeName, options.matchData.levelName)){
			Debug.LogWarning(string.Format("HostController: Only available scenarios can be used to host a game. {0} {1} {2}", options.matchData.sceneName, options.matchData.gameModeName, options.matchData.levelName)); 
			this.OnMatchFound(false);
			return;
		}
		
		TransitionToState(kStateNormal);
		if(FNetProtocol.ActiveTransport.IsConnected){
			if(FNetProtocol.ActiveTransport.IsServer){
				debug("Already connected as server.");
				// An existing server connection is reused without calling
				// FUnityNetProtocol.HostGame again.
				HostInitialized();
			}
			else {
				debug("Already connected as client.");
	            // Removing before adding keeps the handler attached once even if HostGame runs
	            // repeatedly; InitHost runs only after the disconnect completes.
	            FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_InitHost;
	            FUnityNetProtocol.onDisconnectedFromServer += OnDisconnectedFromServer_InitHost;
				FNetProtocol.ActiveTransport.NetworkDisconnect();
			}
		} else {
			InitHost();			
		} 
	}
    private void OnDisconnectedFromServer_InitHost(NetworkDisconnection info) {
        FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_InitHost;
		InitHost();
    }
	
	private void InitHost(){
		debug("Init host.");
		
        FUnityNetProtocol.onServerInitialized -= OnServerInitialized_HostGame;
        // Subscribed before the server is started so its initialization event cannot be missed.
        FUnityNetProtocol.onServerInitialized += OnServerInitialized_HostGame;
		
        NetworkConnectionError err = FUnityNetProtocol.HostGame(options);
        if (err != NetworkConnectionError.NoError) {
			FailedToInitServer(err);
        } else {
			// do nothing, OnServerInitialized_HostGame will be invoked.
		}
	}
    private void OnServerInitialized_HostGame(NetworkPlayer thisPlayer) {
        // One-shot: the handler removes itself before moving on.
        FUnityNetProtocol.onServerInitialized -= OnServerInitialized_HostGame;
		HostInitialized();
    }
	
	private void HostInitialized(){
		debug("Host initialized.");

        // An advertised game goes through master-server registration first and reaches GameHosted
        // only on RegistrationSucceeded.
        if (advertise) {
			RegisterHostedGame();
        } else {
			GameHosted();
        }
	}
	private void FailedToInitServer(NetworkConnectionError err){
		error("Failed to initialize host with error {0}", err);
        // Any partial connection is closed before the failure is reported.
        if (FNetProtocol.ActiveTransport.IsConnected) {
            Debug.LogError("[ERROR] Is connected!");
            FNetProtocol.ActiveTransport.NetworkDisconnect();
        }
        this.OnMatchFound(false);
		
	}
	
    private void RegisterHostedGame() {
		debug("Registering hosted game...");
        // Registration needs an active connection; without one this returns without raising
        // onMatchFound.
        if (!FNetProtocol.ActiveTransport.IsConnected) {
            Debug.LogError("[ERROR] Host a game first!");
			return;
		}
		
        FUnityNetProtocol.onFailedToConnectToMasterServer -= RegisterHostFailed_FailedToConnect;
        FUnityNetProtocol.onMasterServerEvent -= MasterServerEvent_RegisterHost;
        FUnityNetProtocol.onFailedToConnectToMasterServer += RegisterHostFailed_FailedToConnect;
        FUnityNetProtocol.onMasterServerEvent += MasterServerEvent_RegisterHost;
		
		FUnityNetProtocol.RegisterHost(options);
    }
	
    private void MasterServerEvent_RegisterHost(MasterServerEvent msEvent) {
        // Other master-server events match neither branch and leave both handlers subscribed,
        // still waiting for a registration result.
        if (msEvent == MasterServerEvent.RegistrationSucceeded) {
            FUnityNetProtocol.onFailedToConnectToMasterServer -= RegisterHostFailed_FailedToConnect;
            FUnityNetProtocol.onMasterServerEvent -= MasterServerEvent_RegisterHost;
			GameHosted();
		} else if(
			msEvent == MasterServerEvent.RegistrationFailedGameName || 
			msEvent == MasterServerEvent.RegistrationFailedGameType || 
			msEvent == MasterServerEvent.RegistrationFailedNoServer){
            FUnityNetProtocol.onFailedToConnectToMasterServer -= RegisterHostFailed_FailedToConnect;
            FUnityNetProtocol.onMasterServerEvent -= MasterServerEvent_RegisterHost;
			FailedToRegisterHost(msEvent);
		}
    }
	private void FailedToRegisterHost(MasterServerEvent msEvent){
		error("Failed to register host with event {0}", msEvent);
		if(FNetProtocol.ActiveTransport.IsConnected) {
			FNetProtocol.ActiveTransport.NetworkDisconnect();
		}
		this.OnMatchFound(false);
	}
	
    private void RegisterHostFailed_FailedToConnect(NetworkConnectionError error) {
        FUnityNetProtocol.onFailedToConnectToMasterServer -= RegisterHostFailed_FailedToConnect;
        FUnityNetProtocol.onMasterServerEvent -= MasterServerEvent_RegisterHost;
		// The running server is shut down before the failure is reported.
		FNetProtocol.ActiveTransport.NetworkDisconnect();
		
		this.OnMatchFound(false);
    }
	
	private void GameHosted(){
		log("Game hosted successfully.");
		// The same remove-then-add pattern keeps the join and disconnect handlers attached once
		// each.
		FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Generic;
		FNetworkEvents.onPlayerJoin -= OnRemotePlayerJoin_GameHosted;
		FUnityNetProtocol.onDisconnectedFromServer += OnDisconnectedFromServer_GameHosted_Generic;
		FNetworkEvents.onPlayerJoin += OnRemotePlayerJoin_GameHosted;
		
		// From here on, Update calls WaitForPlayers_GameHosted every frame.
		TransitionToState(kStateWaitingPlayers);
	}
	
	private void OnRemotePlayerJoin_GameHosted(FNetPlayer netPlayer){
		// A null player is ignored and does not move the deadline.
		if(netPlayer == null) return;
		
		if(FNetwork.players.Count < options.maxPlayers){
			debug("{0} joined. Waiting for other players to join...", netPlayer.Name);	
		}
		
		// Each join pushes the deadline forward from the current unscaled time. Example: with
		// minPlayers 2, a second player joining at t=50 gives hostTimeoutTime 60, while a lone
		// player at t=50 gives 170.
		if(FNetwork.players.Count >= options.minPlayers){
			debug("Min player count reached, timeout will be smaller.");
			hostTimeoutTime = Time.unscaledTime + moreThanMinPlayersTimeoutInSec;
			// The chat line is sent only on the join that brings the count to exactly two.
			if(FNetwork.players.Count == 2){
				FNetFeatures.Chat.SendChatMessage(kMatchMakerChatTag, "Nice. Will start the game asap, let's wait for other players a bit.");
			}
		}else{
			hostTimeoutTime = Time.unscaledTime + lessThanMinPlayersTimeoutInSec;
		}
	}

	private void TransitionToState(int s){
		if(s == kStateWaitingPlayers) debug("Waiting for players to join...");
		state = s;
	}
	
	// =======================================
	// Main
	// =======================================
	
	void Update () {
		switch(state){
		case kStateNormal:
			break;
		case kStateWaitingPlayers:
			WaitForPlayers_GameHosted();
			break;
		default:
			Debug.LogError("invalid state");
			break;
		}
	}
	
	private void WaitForPlayers_GameHosted(){
		int numPlayers = FNetwork.players.Count;
		int maxPlayers = options.maxPlayers;
		// Reaching maxPlayers starts the game without regard to the deadline.
		if(numPlayers >= maxPlayers){
			log("Player count ({0}) reached max players ({1}), go go.", numPlayers, maxPlayers);
			// cleanup and start game
			FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Generic;
			FNetworkEvents.onPlayerJoin -= OnRemotePlayerJoin_GameHosted;
			TransitionToState(kStateNormal);
            // The listing is withdrawn from the master server only if it was registered.
            if(this.advertise) FUnityNetProtocol.UnregisterHost();
			this.OnMatchFound(true);
		} else {
			// check if we timed out
			if(Time.unscaledTime >= this.hostTimeoutTime && numPlayers > 1){
				log("Host wait players timed out, we have {0} players, let's go.", numPlayers);
				FNetFeatures.Chat.SendChatMessage(kMatchMakerChatTag, "Well, waited enough. Let's start the game!");
				FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Generic;
				FNetworkEvents.onPlayerJoin -= OnRemotePlayerJoin_GameHosted;
				TransitionToState(kStateNormal);
	            if(this.advertise) FUnityNetProtocol.UnregisterHost();
				this.OnMatchFound(true);
			}
		}
	}
	
    private void OnDisconnectedFromServer_GameHosted_Timedout_NoPlayers(NetworkDisconnection info) {
		FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Timedout_NoPlayers;
		this.OnMatchFound(false);
    }
    /// <summary>
    /// A dropped connection while waiting ends the attempt as a failure, after the same cleanup as
    /// a normal start.
    /// </summary>
    private void OnDisconnectedFromServer_GameHosted_Generic(NetworkDisconnection info) {
		warn("Disconnected while hosting. info: {0}", info);
		FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnectedFromServer_GameHosted_Generic;
		FNetworkEvents.onPlayerJoin -= OnRemotePlayerJoin_GameHosted;
		TransitionToState(kStateNormal);
        if(this.advertise) FUnityNetProtocol.UnregisterHost();
		this.OnMatchFound(false);
    }
}
