/*
 * Draws a Find Match button that hides while a match search runs or after the first remote player
 * joins. It shows again on cancel or disconnect. The handlers only flip bHide, which OnGUI checks
 * on each pass before drawing.
 */
using UnityEngine;

public class FGUINetFindMatchButtonDebug : MonoBehaviour
{
    bool bHide = false;
    void Start()
    {
        registerEvents();    
    }

    void unregisterEvents()
    {
            FNetMatchMaker.onFindMatchStart  -= HandleonFindMatchStart;
            FNetMatchMaker.onFindMatchCancel  -= HandleonFindMatchCancel;
            FNetworkEvents.onDisconnected -= OnDisconnect;
            FNetworkEvents.onFirstRemotePlayerJoined -= HandleonFirtPlayerJoined;
    }
    void registerEvents()
    {
        // Removing the handlers first keeps a repeated call from subscribing each one twice.
        unregisterEvents();
        
        FNetMatchMaker.onFindMatchStart  += HandleonFindMatchStart;
        FNetMatchMaker.onFindMatchCancel  += HandleonFindMatchCancel;
        FNetworkEvents.onDisconnected       += OnDisconnect;
        FNetworkEvents.onFirstRemotePlayerJoined  += HandleonFirtPlayerJoined;

    }

    void HandleonFindMatchCancel ()
    {
          bHide = false;  
    }

    void HandleonFindMatchStart ()
    {
        bHide = true;
    }

    /// <summary>
    /// The first remote player joining is treated like a connection, which hides the button.
    /// </summary>
    void HandleonFirtPlayerJoined (FNetPlayer obj)
    {
        OnConnect();
    }

    void OnDisconnect(FNetStatus inStatus)
    {
        bHide = false;
    }
    
    void OnConnect()
    {
        bHide = true;
    }
    
    void OnGUI () {
        
        if (bHide) return;
        GUILayout.Space(95);
        
        if(GUILayout.Button("Find Match", GUILayout.Height(50), GUILayout.Width(100)))
        {
            FNetGUIController.MatchMakingEntryPoint();
        }
    }
}
