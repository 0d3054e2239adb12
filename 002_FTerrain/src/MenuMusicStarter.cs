/*
 * Starts the menu playlist when the object starts and later removes itself: five seconds after a
 * game mode is about to start, or when a menu scene loads for the second time. Each menu scene
 * load also switches player sounds and the engine audio layers back on.
 */
using UnityEngine;

public class MenuMusicStarter : MonoBehaviour
{
    public FGameModePlaylistManager playlistManager;

    private bool eventsRegistered;
    private int menuCount = 0;

    private void RegisterEvents()
    {
        if (eventsRegistered)
            return;

        GameController.onPreGameModeStart += GameModeMainSetup;

        eventsRegistered = true;
    }

    private void DeRegisterEvents()
    {
        if (!eventsRegistered)
            return;

        GameController.onPreGameModeStart -= GameModeMainSetup;

        eventsRegistered = false;
    }



    private void GameModeMainSetup()
    {
        Invoke("SelfDestroy", 5f);
    }

    // Use this for initialization
    void Start()
    {
        Debug.Log("MenuMusic Starter --- START FUNCTION()");
        if (playlistManager != null)
        {
            Debug.Log("Menu Music Starter --- PLAY!!!");
            playlistManager.Play();
        }

        RegisterEvents();
    }

    private void OnLevelWasLoaded(int id)
    {
        if (MainController.actualSceneType == FSceneType.Menu)
        {
            FMainAudioController.TogglePlayerSounds(true);
            FMainAudioController.ToggleLayer(FAudioLayer.Engines, true);
            FMainAudioController.ToggleLayer(FAudioLayer.AiEngines, true);

            // The first counted menu load keeps the object; the second destroys it.
            menuCount++;
            if (menuCount > 1)
            {
                SelfDestroy();
            }
                

        }
    }

    private void SelfDestroy()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        DeRegisterEvents();
    }
}
