/*
 * Shows a red debug overlay of matchmaking progress while not connected. The overlay is driven by
 * three flags that matchmaking and network event handlers set. OnEnable subscribes the handlers
 * and OnDisable removes the same ones, so the flags change only while the component is enabled,
 * and OnGUI reads them on each GUI pass.
 */
using UnityEngine;


public class FGUIMatchmakingDebug : MonoBehaviour
{
    bool findingMatch;
    bool allPeersReady;
    bool connected;

    /// <summary>
    /// Unsubscribes every handler added in OnEnable, so a disabled component no longer reacts to
    /// the static events.
    /// </summary>
    void OnDisable(){
        FNetMatchMaker.onFindMatchStart -= OnFindMatch;
        FNetMatchMaker.onFindMatchCancel -= OnFindMatchCancel;

        FNetworkEvents.onAllPeersReadyToStart -= HandleonAllPeersReadyToStart;
        FNetworkEvents.onDisconnected  -= HandleOnDisconnected;
        FNetworkEvents.onConnected  -= HandleonConnected;
        FNetworkEvents.onRematch -= OnRematch;
    }
    void OnEnable(){
        FNetMatchMaker.onFindMatchStart += OnFindMatch;
        FNetMatchMaker.onFindMatchCancel += OnFindMatchCancel;
        FNetworkEvents.onAllPeersReadyToStart += HandleonAllPeersReadyToStart;
        FNetworkEvents.onDisconnected  += HandleOnDisconnected;
        FNetworkEvents.onConnected  += HandleonConnected;
        FNetworkEvents.onRematch += OnRematch;
    }

    void OnRematch ()
    {
        connected = false;
    }

    void OnFindMatchCancel ()
    {
        findingMatch = false;
    }

    /// <summary>
    /// Connecting clears allPeersReady, so a ready state from an earlier session is not carried
    /// over.
    /// </summary>
    void HandleonConnected ()
    {
        connected = true;
        allPeersReady = false;
    }

    void HandleOnDisconnected (FNetStatus netStatus)
    {
        allPeersReady = false;
        findingMatch = false;
        connected = false;
    }

    void HandleonAllPeersReadyToStart ()
    {
        findingMatch = false;
        allPeersReady = true;
    }

    void OnFindMatch()
    {
        findingMatch = true;
        allPeersReady = false;
    }

    void OnGUI(){
        // The overlay is drawn only while not connected: after HandleonConnected nothing shows
        // until a rematch or a disconnect clears connected.
        if(!connected)
        {
            Color old = GUI.color;
            GUI.color = Color.red;
            GUILayout.Space(50);
            if(findingMatch){
                GUILayout.Label("Finding match...");
            }

            // The player list appears only with at least two entries; a single entry shows
            // nothing.
            if(FNetwork.players.Count >= 2)
            {
                GUILayout.Space(20);
                GUILayout.Label("Players:");
                for(int i = 0; i < FNetwork.players.Count;++i)
                {
                    GUILayout.Label("\t " + FNetwork.players[i].Name);
                }
            }

            if(allPeersReady){
                GUILayout.Space(20);
                GUILayout.Label("Starting match!");
            }
            // Restores the previous GUI color so later GUI code is not tinted red.
            GUI.color = old;
        }

    }
}
