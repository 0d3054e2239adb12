/*
 * Sets the local player's network identity and drives the load of a match the network has agreed
 * on. Awake subscribes to login and match-ready events and OnDestroy removes the same handlers.
 * When a match is ready it applies the scene, mode and track, checks the vehicle and waits for
 * every network player to have a game player. LoadMatch then pauses network traffic, OnSceneReset
 * turns sending back on and GameModeStartStatusChanged resumes the queue and finally calls the
 * stored callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FNetworkController : MonoBehaviour {

    /// <summary>
    /// Pool of suffixes for generated names such as "Player_Gamma" when no account or social login
    /// is available.
    /// </summary>
    static readonly string [] _player_names = new string [] { "Alpha", "Beta", "Gamma", "Delta", "Epsilon", "Zeta", "Eta", "Theta", "Yota", "Kappa", "Lambda" };

    FNetworkEvents.Callback GameLoadedCallback;
    /// <summary>
    /// True only between LoadMatch and the next OnSceneReset, so sending is re-enabled only after a
    /// load this controller started.
    /// </summary>
    bool loadingMatch = false;

    void Awake()
    {
        FNetworkEvents.externalLoadMatchEvent += OnNetMatchReady;

        FAccountsManager.onAccountDataLoaded += CloudLogin;
        FSocialPlatform.onLoginSuccess += SocialPlatformLogin;
    }

    void SocialPlatformLogin()
    {
        AutoConfigureLocalPlayer();
    }

    void CloudLogin() {
        AutoConfigureLocalPlayer();
    }

    void OnDestroy()
    {
        FNetworkEvents.externalLoadMatchEvent -= OnNetMatchReady;

        FAccountsManager.onAccountDataLoaded -= CloudLogin;
        FSocialPlatform.onLoginSuccess -= SocialPlatformLogin;
    }

    /// <summary>
    /// Priority is a real (non-default) account, then a logged-in social platform, then a random
    /// name with a null network id; the result is copied into MainController.localPlayer in every
    /// case.
    /// </summary>
    static void AutoConfigureLocalPlayer()
    {
        FAccountBase account = FAccountsManager.sharedManager.CurrentAccount;

        // if we have an current account and it is not the default one (like which specifies that there is no account)
        if (account != null && !account.IsDefaultAccount)
        {
            FNetwork.ConfigureLocalPlayer(account.UserAlias, account.UniqueNetworkID);
        }
        // Get autoconfig from social platform if user has not created an account and social platform is connected
        else if (FSocialPlatform.ActiveSocialPlatform && FSocialPlatform.ActiveSocialPlatform.IsLoggedIn)
        {
            FNetwork.ConfigureLocalPlayer(FSocialPlatform.ActiveSocialPlatform.User.Name, FSocialPlatform.ActiveSocialPlatform.User.Identifier);
        }
        // Generate a new User
        else
        {
            // Generate a random Player name
            FNetwork.ConfigureLocalPlayer(System.String.Format("Player_{0}", _player_names[UnityEngine.Random.Range(0, _player_names.Length)]), null);
        }

        MainController.localPlayer.Copy(FNetwork.LocalPlayer);
    }

    void OnNetMatchReady(FNetGameData match, FNetworkEvents.Callback gameLoadedCallback)
    {
        FGameData.SetScenario(match.sceneName);
        FGameData.SetGameMode(match.gameModeName);

        // Set the track and force the proper vehicle if we don't have one or it's invalid for the new track
        FGameData.SetTrack(match.levelName);

        // Checks the vehicle set for the actual track we just received
        if (!FGameData.CheckVehicleForActualTrack())
        {
            // If no vehicle fits the track, the controller disconnects before any loading screen
            // is shown or callback stored.
            if (!FGameData.SetAvailableVehicleForTrack(FGameData.actualTrack))
            {
                Debug.Log("[Network] Net match is INVALID due to invalid vehicle selection. Level: " + match.sceneDisplayName + " game mode: " + match.gameModeDisplayName + " level: " + match.levelName);
                FNetwork.Disconnect();
                return;
            }
        }

        Debug.Log("[Network] Net match is ready. Level: " + match.sceneDisplayName + " game mode: " + match.gameModeDisplayName);

        // Kept until GameModeStartStatusChanged reports status 4 or higher.
        GameLoadedCallback = gameLoadedCallback;

        MainController.persistantGUI.ShowLoadingScreen();

        StartCoroutine(WaitForPlayers());
    }

    IEnumerator WaitForPlayers()
    {
        Debug.Log("[Network] WaitForPlayers pl: " + GameController.HumanPlayerCount + " netpl: " + FNetwork.players.Count);
        
        // Allows about 50 one-second waits before giving up.
        int maxSec = 50;
        // More game humans than network players is only logged, and the wait loop below is then
        // skipped.
        if(GameController.HumanPlayerCount > FNetwork.players.Count)
        {
            Debug.LogError("There are more human players than there should be.");
            for(int x = 0; x < GameController.players.Count; x++){
                if(GameController.players[x].IsHumanPlayer)
                    Debug.LogError("PLAYER: " + GameController.players[x].PlayerName, GameController.players[x].gameObject);
            }
        }

        // Waits while fewer human players exist than network players; with 3 network players and 1
        // human it keeps waiting until both others appear or time runs out.
        while(GameController.HumanPlayerCount < FNetwork.players.Count)
        {
            yield return StartCoroutine(FTools.FWaitForSeconds(1.0f));

            maxSec--;
            // On timeout it disconnects and hides the loading screen, and the match is never
            // loaded.
            if(maxSec == 0)
            {
                Debug.Log("[Network] TIMEOUT: WaitForPlayers pl: " + GameController.HumanPlayerCount + " netpl: " + FNetwork.players.Count);
                FNetwork.Disconnect();
                MainController.persistantGUI.HideLoadingScreen();
                yield break;
            }
        }

        Debug.Log("[Network] Will Load Match now");

        // Players are sorted before the game loads.
        GameController.SortPlayers();
        LoadMatch();
    }

	void LoadMatch()
    {
        Debug.Log("[Network] LoadMatch with players: " + FNetwork.players.Count);

        // Tell he network to stop sending messages as we are about to load the match
        FNetwork.isMessageQueueRunning = false;
        // Incoming processing and outgoing sending are both stopped before the load so no messages
        // are handled while the scene is being replaced.
        FNetwork.sendingEnabled = false;
        
        // We have to make sure that messages are sent after the end of the level loading so we can get FPlayers
        FNetwork.discardIncomingUnreliablePackets = true;

        // Starts loading all things
        loadingMatch = true;

        // Both handlers are attached before MainController.LoadGame so that events raised during
        // loading reach them.
        GameController.onGameStartStatusChange += GameModeStartStatusChanged;
        GameController.onSceneReset += OnSceneReset;

        // By design the Match will Load...
        MainController.LoadGame();
        
        // ...and if everything goes well it will call GameModeStartStatusChanged
    }

    void OnSceneReset()
    {
        // Unsubscribes on the first call, so the handler runs once per LoadMatch.
        GameController.onSceneReset -= OnSceneReset;

        // This is the real destination point for load a scene
        if(loadingMatch)
            FNetwork.sendingEnabled = true;

        loadingMatch = false;
    }

    void GameModeStartStatusChanged(int status)
    {
        // Any positive status resumes the message queue and accepts unreliable packets again; only
        // status 4 or higher detaches this handler and fires the callback, so statuses 1 to 3 can
        // arrive several times first.
        if(status > 0)
        {
            // Tell the network to start sending messages back, since the match has been loaded
            FNetwork.isMessageQueueRunning = true;
            FNetwork.discardIncomingUnreliablePackets = false;
        }

        if(status >= 4)
        {
            GameController.onGameStartStatusChange -= GameModeStartStatusChanged;

            if(GameLoadedCallback != null)
            {
                GameLoadedCallback();
            } else {

                // The callback is null here only if OnNetMatchReady stored a null callback, which
                // is logged instead of invoked.
                Debug.LogError("<b>NetworkController: hum GameLoadedCallback == null is this a bug?</b>");
            }
        }
    }
}
