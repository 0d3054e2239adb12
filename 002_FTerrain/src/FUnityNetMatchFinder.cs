/*
 * Finds and joins a game as a client. It asks the master server for a host list filtered by rank
 * and match data and discards hosts that cannot be joined. The remaining hosts are sorted by
 * closeness of player rank, then network rank, then player count, and the first one is connected
 * to. If that connection fails, the list is shifted and the next host is tried until none remain.
 * Handlers on static FUnityNetProtocol events remove themselves when they fire, and the joining
 * flag lets Abort disconnect only an attempt still in progress.
 */
using UnityEngine;
using System;

public class FUnityNetMatchFinder : MonoBehaviour {
    /// <summary>
    /// Raised with true once connected to a host, or with false when the request, the list or every
    /// connection attempt fails.
    /// </summary>
    public delegate void MatchFoundHandler(bool found, FUnityNetMatchFinder finder);
    public event MatchFoundHandler onMatchFound;
    
    public bool useProxy;
    public int playerRank;
    public int networkRank;
    public int minPlayers = 2;
    /// <summary>
    /// HostMatchesFilter skips hosts that already have this many connected players.
    /// </summary>
    public int maxPlayers = 8;
    public FNetGameData matchData = new FNetGameData();
	
    /// <summary>
    /// Filled by HostListReceived and then changed in place: filtering nulls out rejected hosts,
    /// and each failed join shifts the array left.
    /// </summary>
    private HostData[] hostlist;
    /// <summary>
    /// True only from the start of a ConnectToServer call until its success or failure callback
    /// runs.
    /// </summary>
    private bool joining;

    private void OnMatchFound(bool found) {
        if (this.onMatchFound != null) this.onMatchFound(found, this);
    }

    void Reset() {
        // Reset runs in the editor, so adding this component outside play mode logs an error.
        if (Application.isPlaying == false) Debug.LogError("FUnityNetMatchFinder: Thou shalt not use me!");
    }

    private void OnDestroy() {
        Abort();
    }

    private void Abort() {
        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onFailedToConnectToMasterServer -= OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent_RequestHostListWithFilter;
        FUnityNetProtocol.onConnectedToServer -= OnConnectedToServer_JoinBestMatch;
        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_JoinBestMatch;
        
        // Only an attempt still in progress is disconnected; a completed join stays connected.
        if (this.joining) FNetProtocol.ActiveTransport.NetworkDisconnect();

        this.joining = false;
    }

    public void FindMatch() {
        this.Internal_FindMatch();
    }

    private void Internal_FindMatch() {
        // Clears any earlier request so a repeated FindMatch does not stack handlers.
        this.Abort();

        this.RequestHostListWithFilter();
    }

    private void RequestHostListWithFilter() {
        Debug.Log("FUnityNetMatchFinder: Request Host List With Filter");

        FUnityNetProtocol.ClearHostList();

        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onFailedToConnectToMasterServer -= OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent_RequestHostListWithFilter;

        FUnityNetProtocol.onFailedToConnect += OnFailedToConnect_RequestHostListWithFilter;
        // One handler serves both failure events because they share the NetworkConnectionError
        // signature.
        FUnityNetProtocol.onFailedToConnectToMasterServer += OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onMasterServerEvent += OnMasterServerEvent_RequestHostListWithFilter;

        FUnityNetProtocol.RequestHostList(playerRank, networkRank, this.matchData);
    }

    private void OnMasterServerEvent_RequestHostListWithFilter(MasterServerEvent msEvent) {
        // Other master-server events are logged and leave the handlers in place.
        if (msEvent == MasterServerEvent.HostListReceived) {
            FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_RequestHostListWithFilter;
            FUnityNetProtocol.onFailedToConnectToMasterServer -= OnFailedToConnect_RequestHostListWithFilter;
            FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent_RequestHostListWithFilter;
            HostListReceived();
        } else Debug.Log(this + " ignoring ms event: " + msEvent);
    }

    private void OnFailedToConnect_RequestHostListWithFilter(NetworkConnectionError error) {
        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onFailedToConnectToMasterServer -= OnFailedToConnect_RequestHostListWithFilter;
        FUnityNetProtocol.onMasterServerEvent -= OnMasterServerEvent_RequestHostListWithFilter;

        this.OnMatchFound(false);
    }

    private void HostListReceived() {
        this.hostlist = FUnityNetProtocol.PollHostList();

        // An empty list fails at once.
        if (this.hostlist.Length == 0) {
            Debug.Log("FUnityNetMatchFinder: empty host list received.");
            OnMatchFound(false);
        } else {
            Debug.Log("FUnityNetMatchFinder: host list received, trying to join a match.");
            this.JoinBestMatch();
        }
    }

    private void JoinBestMatch() {
        Debug.Log("FUnityNetMatchFinder: JoinBestMatch");
        this.joining = false;
        this.JoinBestMatch_GreenLight();
    }

    private void JoinBestMatch_GreenLight() {
        Debug.Log("FUnityNetMatchFinder: JoinBestMatch_GreenLight");
        HostData host = this.FindBestMatch();
        // FindBestMatch returns null when every host was filtered out, which ends the search as a
        // failure.
        if (host == null) {
            this.OnMatchFound(false);
        } else {
            FUnityNetProtocol.ConnectionInfo connectionInfo = new FUnityNetProtocol.ConnectionInfo();
            connectionInfo.hostData = host;
            connectionInfo.useProxy = useProxy;

            FUnityNetProtocol.onConnectedToServer -= OnConnectedToServer_JoinBestMatch;
            FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_JoinBestMatch;

            FUnityNetProtocol.onConnectedToServer += OnConnectedToServer_JoinBestMatch;
            FUnityNetProtocol.onFailedToConnect += OnFailedToConnect_JoinBestMatch;

            this.joining = true;

            FUnityNetProtocol.ConnectToServer(connectionInfo);
        }
    }

    private HostData FindBestMatch() {
        if (this.hostlist == null || this.hostlist.Length == 0) return null;

        for (int i = 0; i < this.hostlist.Length; i++) {
            // A rejected host becomes null rather than being removed, so the array keeps its
            // length.
            if (!this.HostMatchesFilter(this.hostlist[i])) this.hostlist[i] = null;
        }

        // HostSorter puts nulls last, so index 0 holds the best host, or null if none passed.
        System.Array.Sort(this.hostlist, HostSorter);

        return this.hostlist[0];
    }

    /// <summary>
    /// Rate hosts depending on how closely their rank match to our rank.
    /// </summary>
    private int HostSorter(HostData a, HostData b) {

        // A null sorts after any real host.
        if (a == null && b == null) return 0;

        if (a == null) return 1;

        if (b == null) return -1;

        HostDataOptions aa = a.GetOptions();
        HostDataOptions bb = b.GetOptions();

        int r;
        // Sort hosts by rank
        int aaRank = Math.Abs(aa.playerRank - playerRank);
        // A smaller distance from our playerRank sorts first. Example: with playerRank 10, a host
        // at 12 (distance 2) comes before one at 7 (distance 3).
        int bbRank = Math.Abs(bb.playerRank - playerRank);
        r = aaRank.CompareTo(bbRank);

        // On equal distance, b and a are swapped in the comparisons, so a higher networkRank and
        // then more connected players sort first.
        if (r == 0) {
            // Sort hosts by network rank, then by num of players
            r = bb.networkRank.CompareTo(aa.networkRank);
            if (r == 0) {
                r = b.connectedPlayers.CompareTo(a.connectedPlayers);
            }
        }

        return r;
    }

    private bool HostMatchesFilter(HostData hostData) {
		// filter empty hosts
        if (hostData == null) return false;

        // A host with no connected players is rejected.
        int connected = hostData.connectedPlayers;
		// filter if unitialized
        if (connected == 0) return false;

        // A host counts as full only when connected exactly equals playerLimit.
        int playerLimit = hostData.playerLimit;
		// filter if full
        if (connected == playerLimit) return false;
        
		// filter password protected games
		if(hostData.passwordProtected){
			return false;
		}
		
		// filter hosts that already have as many players as we may play with.
        if (connected >= maxPlayers) return false;
		
		// filter hosts with shared external ip (own games running on our pc)
		int hostIPCount = hostData.ip.Length;
		string ip;	// array index at ip
		string externalIp = Network.player.externalIP;	// ours
		string ipAddr = Network.player.ipAddress;
		// A host that lists any address equal to our external or local address is rejected, which
		// skips games run from this machine.
		for(int i=0; i < hostIPCount; i++){
			ip = hostData.ip[i];
			if(ip == externalIp || ip == ipAddr){
				if(Debug.isDebugBuild) Debug.Log(ip + " == " + externalIp +" || "+ ip + " == " + ipAddr);
				return false;
			}
		}
		
		HostDataOptions options = hostData.GetOptions();
		// The scenario must also be loadable here, the same check the host makes before hosting.
		if( !FGameData.instance.CanLoadGame(options.sceneName, options.gameModeName, options.levelName) ){
			return false; 
		}
		
		// A host whose hostUID equals ours is also rejected.
		if(string.Equals(options.hostUID, FUnityNetProtocol.HostUID)){
			Debug.LogWarning(this + " filtering ourselves from host list. (hostUid == '"+FUnityNetProtocol.HostUID+"')");
			return false;
		}

        return true;
    }


    #region JoinMatch Callbacks
    private void OnConnectedToServer_JoinBestMatch() {
        FUnityNetProtocol.onConnectedToServer -= OnConnectedToServer_JoinBestMatch;
        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_JoinBestMatch;

        this.joining = false;

        this.OnMatchFound(true);
    }

    private void OnFailedToConnect_JoinBestMatch(NetworkConnectionError error) {
        FUnityNetProtocol.onConnectedToServer -= OnConnectedToServer_JoinBestMatch;
        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_JoinBestMatch;

        this.joining = false;
        // check if we can use more of the host list
        int notNullHosts = 0;
        // A one-element list counts as a single host so the search ends; with no list the count
        // stays 0.
        if (this.hostlist != null) {
            if (this.hostlist.Length > 1) {
                // count elements not null.
                for (int i = 0; i < this.hostlist.Length; i++) {
                    if (this.hostlist[i] != null) notNullHosts++;
                }
            } else { // array of 1 element only, no use of continuing.
                notNullHosts = 1;
            }
        }

        // The failed host sits at index 0, so shifting drops it, and the retry filters and sorts
        // what remains again. Example: [A, B, null] with A failing becomes [B, null, null] and B
        // is tried; if B fails too, only one non-null entry is left and the search fails.
        if (notNullHosts > 1) {
            // try to join a different machine of the received host list
            for (int i = 1; i < this.hostlist.Length; i++) {
                this.hostlist[i - 1] = this.hostlist[i];
            }
            this.hostlist[this.hostlist.Length - 1] = null;
            this.JoinBestMatch_GreenLight();
        } else {
            OnMatchFound(false); // received host list but couldn't connect to anyone
        }
    }
    private void OnDisconnect_FailToJoin_JoinBestMatch(NetworkDisconnection info) {
        FUnityNetProtocol.onConnectedToServer -= OnConnectedToServer_JoinBestMatch;
        FUnityNetProtocol.onFailedToConnect -= OnFailedToConnect_JoinBestMatch;
        FUnityNetProtocol.onDisconnectedFromServer -= OnDisconnect_FailToJoin_JoinBestMatch;

        this.joining = false;
        OnMatchFound(false);
    }
    #endregion
}
