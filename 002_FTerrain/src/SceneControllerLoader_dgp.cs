/*
 * Startup controller variant that sends the access counter stat, stores the main menu scene name,
 * seeds the random generator, registers GameController events, and loads the main menu after
 * setupWaitTime unless loading is triggered externally.
 */
using UnityEngine;


public class SceneControllerLoader_dgp : SceneController
{

    public string sceneToLoad;

    public bool externalLoadScene = false;

    public override void Awake()
    {
        base.Awake();

    }

    public override void Start()
    {
        base.Start();

        FAccountsManager.sharedManager.SendAnonymousStat("general.access.counter", 1L);

        MainController.mainMenuSceneName = sceneToLoad;

        MainController.SetRandomSeed(Random.seed);

        GameController.RegisterEvents();

        if (!externalLoadScene)
            this.Invoke("LoadScene", setupWaitTime);
    }

    public void LoadScene()
    {
        MainController.LoadMainMenu();
    }
}
