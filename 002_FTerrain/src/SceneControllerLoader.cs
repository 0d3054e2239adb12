/*
 * Startup scene controller: on Start it records an access-counter stat, sends the graphics device
 * name as a stat once per install (a PlayerPrefs flag marks it sent), stores the main menu scene
 * name, seeds the random generator, resets NextAdTime to the current real time, and after
 * setupWaitTime loads the main menu unless externalLoadScene is set.
 */
using UnityEngine;


public class SceneControllerLoader : SceneController
{

    public string sceneToLoad;

    public bool externalLoadScene = false;

     public bool loadScene1 = false;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        FAccountsManager.sharedManager.SendAnonymousStat("general.access.counter", 1L);

        int sent_anon_stat = PlayerPrefs.GetInt("udevinfo.anon-stat-sent", 0);
        if (sent_anon_stat == 0)
        {
            PlayerPrefs.SetInt("udevinfo.anon-stat-sent", 1);
            string statName = string.Format("{0}", SystemInfo.graphicsDeviceName);
            FAccountsManager.sharedManager.SendAnonymousStat(statName, 1L);
        }

        MainController.mainMenuSceneName = sceneToLoad;

        MainController.SetRandomSeed(Random.seed);

        // realtimeSinceStartup restarts each launch, so the ad timer is rebased here to the
        // current run's clock.
        FPlayerPrefs.SetFloat("NextAdTime", Time.realtimeSinceStartup, mergeCondition : LorsaVex.GameDatumMergeCondition.Always);

        // With externalLoadScene true, loading is left to an outside call of LoadScene.
        if (!externalLoadScene)
            this.Invoke("LoadScene", setupWaitTime);
    }

    public void LoadScene()
    {
        MainController.LoadMainMenu();
    }
}
