/*
 * Prepares a vehicle and its AI driver once a game mode exists. Setup runs from Start when a game
 * mode is already set, and again whenever GameController raises onGameModeLoaded, which is
 * subscribed in Awake and removed in OnDestroy.
 */
using UnityEngine;

public class FScenarioCameraAiController : MonoBehaviour
{
    public VehicleController vehicle;

    public FVSAi aiCnt;
    public FRaceTrack aiTrack;
    public FAiTrackInfo trackInfo;
    public FPlayer player;

    /// <summary>
    /// Makes repeated Register and DeRegister calls no-ops, so the handler is added at most once.
    /// </summary>
    bool eventsRegistered;

    void RegisterEvents()
    {
        if (eventsRegistered)
        {
            return;
        }
        GameController.onGameModeLoaded += GameModeLoaded;
        eventsRegistered = true;
    }

    void DeRegisterEvents()
    {
        if (!eventsRegistered)
        {
            return;
        }
        GameController.onGameModeLoaded -= GameModeLoaded;
        eventsRegistered = false;
    }

    void Awake()
    {
        RegisterEvents();
    }

    void OnDestroy()
    {
        DeRegisterEvents();
    }

    public void Start()
    {
        if (GameController.gameMode != null)
        {
            Setup();
        }
    }

    void GameModeLoaded(FGameMode gm)
    {
        Setup();
    }

    public void Setup()
    {
        if (vehicle != null)
        {
            vehicle.stabilizer.SetDifficultyMode(FDifficultyMode.Beginner);
            vehicle.SetPlayer(player);
        }
        if (aiCnt != null)
        {
            aiCnt.actualPath = aiTrack;
            if (trackInfo == null)
            {
                Debug.LogError("FGameModeAiPlayer trackInfo is NULL");
            }
            // The race mode is looked up in the scene; without it the AI keeps whatever trackInfo
            // it had.
            FGameModeAiRace gmCnt_race = GameObject.FindObjectOfType<FGameModeAiRace>();
            if (gmCnt_race == null)
            {
                Debug.LogError("FGameModeAiPlayer: FGameModeAiRace NOT FOUND in current scene");
            }
            else if (trackInfo != null)
            {
                // Instantiate clones the trackInfo object, so the AI gets its own copy, kept under
                // the race mode's transform.
                FAiTrackInfo instItem = GameObject.Instantiate(trackInfo) as FAiTrackInfo;
                if (instItem == null)
                {
                    Debug.LogError("FGameModeAiPlayer trackInfo instantiate FAILED for AI " + aiCnt.name);
                }
                else
                {
                    instItem.gameObject.transform.parent = gmCnt_race.transform;
                    aiCnt.trackInfo = instItem;
                }
            }
            // These still run when trackInfo or the race mode is missing; those cases are only
            // logged.
            aiCnt.PlayerSetup(player);
            aiCnt.ResetPath();
        }
        if (vehicle != null)
        {
            // The vehicle is switched on last, after the AI has its path.
            vehicle.ToggleVehicle(true);
        }
    }
}
