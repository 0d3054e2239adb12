using UnityEngine;
public class UnityMasterServerTester : MonoBehaviour
{
// BASIC PARAMETERS
public bool useProxy = false;
public bool networkLayerProtection = false;

//SERVERS ADDRESSES CONFIGURATION
// by default, we use our main servers, as you can see in our master server prefab
// via this public variables, you can override the default values and use your local testing master server
public string masterServerAddress = "203.0.113.10";
public int masterServerPort = 30000;

public string natFacilitatorAddress = "203.0.113.10";
public int natFacilitatorPort = 30001;

public string proxyAddress = "203.0.113.10";
public string proxyPassword = string.Empty;
public int proxyPort = 30002;

//SERVERS ADDRESSES CONFIGURATION
public string connectionTesterAddress = "203.0.113.10";
public int connectionTesterPort = 29999;

// GAME SERVER PARAMETRS
public int maxPlayers = 8;
public int localServerPort = 30000;
public string gameTypeName = "Blade Racer";
public string gameName = "Test Game";
public string comment = "Test Game Server";
public string serverPassword = "password";

private bool isRegisteredToMasterServer = false;

void Start()
{
// Runs before any host or connect button, so every server address is set before the first network
// call.
ConfigureNetwork();
}

/// Set up the network and security protocol and override the servers adresses if specified in the start script.
private void ConfigureNetwork()
{
MasterServer.ipAddress = masterServerAddress;
MasterServer.port = masterServerPort;
Network.natFacilitatorIP = natFacilitatorAddress;
Network.natFacilitatorPort = natFacilitatorPort;
Network.proxyIP = proxyAddress;
Network.proxyPassword = proxyPassword;
Network.proxyPort = proxyPort;
Network.useProxy = useProxy;
Network.connectionTesterIP = connectionTesterAddress;
Network.connectionTesterPort = connectionTesterPort;
// Enables RSA protection and AES Encryption of the network layer
if(networkLayerProtection)
Network.InitializeSecurity();
// The same password gates incoming connections when hosting and fills the password field shown for
// protected hosts.
Network.incomingPassword = serverPassword;
}

private void StartServer()
{
// start a server that allows all types of connexions
NetworkConnectionError error = Network.InitializeServer(maxPlayers-1, localServerPort, !useProxy && !Network.HavePublicAddress());
if (error != NetworkConnectionError.NoError)
{
Debug.LogError("Network error: " + error);
// On failure, any partial registration or connection is torn down.
Shutdown();
}
}

void OnServerInitialized()
{
//register to master server
Debug.Log("Unity network server initialized");
MasterServer.RegisterHost(gameTypeName, gameName, comment);
}

private void OnFailedToConnectToMasterServer(NetworkConnectionError info)
{
Debug.Log("Could not connect to master server: " + info);
}

void OnMasterServerEvent(MasterServerEvent msEvent)
{
if (msEvent == MasterServerEvent.RegistrationSucceeded)
{
Debug.Log("Server registered");
// Only a successful registration sets this, so Shutdown unregisters only a host that was actually
// registered.
isRegisteredToMasterServer = true;
}
else if (msEvent == MasterServerEvent.RegistrationFailedGameName)
Debug.Log("Invalid game name");
else if (msEvent == MasterServerEvent.RegistrationFailedGameType)
Debug.Log("Invalid game type");
else if (msEvent == MasterServerEvent.RegistrationFailedNoServer)
Debug.Log("No server!");
else if (msEvent == MasterServerEvent.HostListReceived)
Debug.Log("Host list received!");
}

void OnConnectedToServer()
{
Debug.Log("Connected to a server");
}

void OnDisconnectedFromServer(NetworkDisconnection info)
{
Debug.Log("Disconnected from server. reason: " + info + " peer: " + Network.peerType);
}

void OnFailedToConnect(NetworkConnectionError err)
{
Debug.Log("Network error: " + err);
}

private void OnPlayerConnected(NetworkPlayer player)
{
Debug.Log("Player connected from " + player.ipAddress + ":" + player.port);
}

private void OnPlayerDisconnected(NetworkPlayer player)
{
Debug.Log("Clean up after player " + player);
// Buffered RPCs go before the player's objects are destroyed, so later joiners do not replay calls
// from the departed player.
Network.RemoveRPCs(player);
Network.DestroyPlayerObjects(player);
}

private void Shutdown()
{
if (isRegisteredToMasterServer)
{
isRegisteredToMasterServer = false;
MasterServer.UnregisterHost();
}
if (Network.peerType != NetworkPeerType.Disconnected)
Network.Disconnect();
}

private void OnGUI()
{
//request list of hosts
if (GUILayout.Button ("REQUEST HOSTLIST", GUILayout.Height (50), GUILayout.Width (150))) {
// Clearing first makes PollHostList show only the reply to this request.
MasterServer.ClearHostList();
MasterServer.RequestHostList(gameTypeName);
}

//host
if (GUILayout.Button ("HOST", GUILayout.Height (50), GUILayout.Width (150))) {
StartServer();
}

// Polled every GUI pass, so the list updates when the master server answers.
HostData[] hostData = MasterServer.PollHostList();
// display the list of servers in the lobby with a connect button
if (hostData.Length > 0)
{
// Host List
for (int i = 0; i < hostData.Length; i++)
{
GUILayout.BeginHorizontal ("box");
GUILayout.Label(string.Format( "{0} | {1} | {2} | {3}/{4} | pswd: {5} | {6}:{7} | nat: {8}",
hostData[i].gameType, hostData[i].gameName, hostData[i].comment, hostData[i].connectedPlayers,
hostData [i].playerLimit, hostData[i].passwordProtected, hostData[i].ip[0], hostData[i].port,
hostData[i].useNat));

// Connect to selected host
if (hostData [i].passwordProtected)
{
GUILayout.Label("Password");
// A single shared field, so every protected host row edits the same password.
serverPassword = GUILayout.TextField(serverPassword);
}
if (GUILayout.Button ("Connect", GUILayout.Height(50), GUILayout.Width(150)))
ConnectToServer(hostData [i], serverPassword);

GUILayout.EndHorizontal();
}
}
}

void ConnectToServer(HostData hostData, string password)
{
NetworkConnectionError err = Network.Connect(hostData, password);
if (err != NetworkConnectionError.NoError)
{
Debug.LogError("Network error: " + err);
}

}
void OnDestroy()
{
// Unregisters and disconnects when the component goes away.
Shutdown();
}
}
