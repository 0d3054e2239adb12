/*
 * Static entry points for starting and cancelling matchmaking from anywhere. If a matchmaker is
 * already searching, the search continues; otherwise the player picks Fast or Advanced in an
 * accept window, and StartMatchMaking selects the programmatic or the user-driven matchmaker and
 * starts it.
 */
using UnityEngine;

/// <summary>
/// 
/// This controller is statically available any where at any time to start a new match
/// or join one from the lobby
/// 
/// </summary>
public class FNetGUIController : MonoBehaviour {

    public static void MatchMakingEntryPoint ()
    {
        // Is there already a match making going on?
        if(FNetMatchMaker.ActiveMatchMaker && FNetMatchMaker.ActiveMatchMaker.IsMatchMaking)
        {
            // Continuing the active search avoids showing the choice window again while one is
            // already running.
            FNetMatchMaker.ActiveMatchMaker.FindMatch();
        }
        else
        {
            FGUIPersistantController gui = MainController.persistantGUI;

            FGUIWindowDelegate fun = new FGUIWindowDelegate(StartMatchMaking);

            // StartMatchMaking treats choice 2 as Advanced and 1 as Fast; any other value does
            // nothing.
            gui.ShowAcceptWindow(fun, "Find Match", "Choose Fast to automatically find a match, or Advanced to reach the server list.", "Advanced", "Fast");
        }
    }

    /// <summary>
    /// If the user chooses fast, the programmatic matchmaker will be invoked, the advanced maker will be started otherwise.
    /// </summary>
    static void StartMatchMaking(int choice)
    {
        // Pressed advanced, go for the user driven matchmaker, if available.
        if(choice == 2)
        {
            // SelectActiveMatchMaker returns false when that matchmaker type cannot be used, and
            // then nothing is started and an error is logged.
            if(FNetMatchMaker.SelectActiveMatchMaker(FNetMatchMaker.MatchMakerType.UserDriven))
                FNetMatchMaker.ActiveMatchMaker.FindMatch();
            else
                Debug.LogError("AOOOOOOOOOOOOOOOOOOOOOO 1");
        }
        // Pressed fast, go for the programmatic
        else if(choice == 1)
        {
            if(FNetMatchMaker.SelectActiveMatchMaker(FNetMatchMaker.MatchMakerType.Programmatic))
                FNetMatchMaker.ActiveMatchMaker.FindMatch();
            else
                Debug.LogError("AOOOOOOOOOOOOOOOOOOOOOO 2");
        }
    }

    /// <summary>
    /// Does nothing when no matchmaker has been selected.
    /// </summary>
    public static void CancelMatchMaking()
    {
        if(FNetMatchMaker.ActiveMatchMaker)
        {
            FNetMatchMaker.ActiveMatchMaker.FindMatchCancel();
        }
    }
}
