/*
 * Runs the in-between scene used when switching scenes: it unloads the previous vehicle, syncs
 * account progress, optionally shows an interstitial ad, then loads
 * MainController.SceneToLoadAfterNeutral asynchronously. Ads are tried only when handleAds is set
 * and the stored NextAdTime has passed; the ad-load callback and a maxAdsWaitTime timeout both
 * lead to HandleInterstitialAdDisplay, and adsOverrideLock lets only the first through. Every path
 * ends by scheduling LoadNextScene after a delay. Debug builds can pause loading through a status
 * panel and log the cameras, meshes and GUI objects found in the scene.
 */
using UnityEngine;
using System.Collections;


public class SceneControllerNeutral : SceneController
{

    public string sceneToLoad;


    private bool cantLock = false;

    private bool loadLock = false;


    private bool altGuiShowed = false;


    public static event System.Action neutralSceneLoaded;


    public bool handleAds = false;

    /// <summary>
    /// Reset on each Start; set by the first HandleInterstitialAdDisplay call so the callback and
    /// the timeout do not both show an ad.
    /// </summary>
    bool adsOverrideLock = false;

    public bool allow_lockLoading = false;


    /// <summary>
    /// Derived in Start from minutes (20 gives 1200 s) and replaced by the Ad_Int value after an ad
    /// is shown.
    /// </summary>
    float minTimeBetweenAds_seconds = 0f;

    public float maxAdsWaitTime = 10f;
    public float minTimeBetweenAds_minutes = 20f;
    public override void Awake()
    {
        base.Awake();

    }

    public override void Start()
    {
        base.Start();

        cantLock = false;

        if(FGameData.actualVehicle != null)
        {
            FGameData.actualVehicle.UnloadAll();
        }

        minTimeBetweenAds_seconds = minTimeBetweenAds_minutes * 60;
;
        FAccountsManager.sharedManager.SyncOnlineAccountProgress();

        float nextAdTime = FPlayerPrefs.GetFloat("NextAdTime");

        adsOverrideLock = false;
        // NextAdTime is compared with the current run's real time; any case where ads are skipped
        // or not loaded schedules the scene load after setupWaitTime.
        if (handleAds && Time.realtimeSinceStartup > nextAdTime)
        {
            if (FAdsManager.instance != null)
            {
                if (FAdsManager.instance.LoadAds(AdLoadResult) == true)
                {

                    MainController.persistantGUI.ShowStatusPanelForTime("With the first InApp purchase, all ads will be removed", maxAdsWaitTime);
                    // Timeout fallback: if AdLoadResult has not fired within maxAdsWaitTime, the
                    // ad display is attempted anyway.
                    FMonoTools.FInvoke(HandleInterstitialAdDisplay, maxAdsWaitTime);
                }
                else
                {
                    FMonoTools.FInvoke(LoadNextScene, setupWaitTime);
                }
            }
            else
            {
                FMonoTools.FInvoke(LoadNextScene, setupWaitTime);
            }
        }
        else
        {
            FMonoTools.FInvoke(LoadNextScene, setupWaitTime);
        }

        if (allow_lockLoading && Debug.isDebugBuild)
        {
            if (MainController.persistantGUI != null)
                MainController.persistantGUI.ShowStatusPanel("Loading scene", true, AltLoading);
        }

        // Subscribers are notified after loading has been scheduled.
        if (neutralSceneLoaded != null)
            neutralSceneLoaded();

        if(Debug.isDebugBuild)
        {
            DoDebugStuff();

        }
    }

    public void DoDebugStuff()
    {
        FGameCamera[] cams = GameObject.FindObjectsOfType<FGameCamera>();
        if(cams != null)
        {
            for(int i = 0; i < cams.Length; i ++)
            {
                if (cams[i] != null)
                    Debug.Log(" FOUND FGameCamera " + cams[i].name);
            }
        }

        Camera[] cams_n = GameObject.FindObjectsOfType<Camera>();
        if (cams_n != null)
        {
            for (int i = 0; i < cams_n.Length; i++)
            {
                if (cams_n[i] != null)
                    Debug.Log(" FOUND Camera " + cams_n[i].name);
            }
        }

        Mesh[] meshes = GameObject.FindObjectsOfType<Mesh>();
        if (meshes != null)
        {
            for (int i = 0; i < meshes.Length; i++)
            {
                if (meshes[i] != null)
                    Debug.Log(" FOUND Mesh " + meshes[i].name + " vertices = "+meshes[i].vertexCount);
            }
        }

        SceneController[] scs = GameObject.FindObjectsOfType<SceneController>();
        if (scs != null)
        {
            for (int i = 0; i < scs.Length; i++)
            {
                if (scs[i] != null)
                    Debug.Log(" FOUND SceneCOntroller " + scs[i].name);
            }
        }

        dfGUIManager[] managers = GameObject.FindObjectsOfType<dfGUIManager>();
        if (managers != null)
        {
            for (int i = 0; i < managers.Length; i++)
            {
                if (managers[i] != null)
                    Debug.Log(" FOUND dfGUIManager " + managers[i].name);
            }
        }

        FGameGUIController[] gameGUIController = GameObject.FindObjectsOfType<FGameGUIController>();
        if (gameGUIController != null)
        {
            for (int i = 0; i < gameGUIController.Length; i++)
            {
                if (gameGUIController[i] != null)
                    Debug.Log(" FOUND FGameGUIController " + gameGUIController[i].name);
            }
        }
    }

    public void AdLoadResult()
    {
        HandleInterstitialAdDisplay();
    }
    public void HandleInterstitialAdDisplay()
    {
        if (adsOverrideLock)
            return;

        adsOverrideLock = true;

        if (FAdsManager.instance.ShowInterstitialAd() == true)
        {
            // Ad_Int is in minutes; a missing key gives int.MaxValue, and a value of 0 or less
            // keeps the previous interval, e.g. 15 gives 900 s.
            int minInterval =FGameDB.sharedDB.GameInfo.GetInt("Ad_Int", int.MaxValue);

            if (minInterval > 0)
                minTimeBetweenAds_seconds = minInterval * 60f;
            FPlayerPrefs.SetFloat("NextAdTime", Time.realtimeSinceStartup + minTimeBetweenAds_seconds, mergeCondition: LorsaVex.GameDatumMergeCondition.Always);
            // After a shown ad loading waits three extra seconds; when no ad is shown the wait is
            // setupWaitTime, or setupWaitTime plus four unless goodFellow is set.
            FMonoTools.FInvoke(LoadNextScene, setupWaitTime + 3.0f);
        }
        else if (FAdsManager.instance.goodFellow == true)
        {

            FMonoTools.FInvoke(LoadNextScene, Mathf.Abs(setupWaitTime));
        }
        else
        {
            FMonoTools.FInvoke(LoadNextScene, Mathf.Abs(setupWaitTime + 4.0f));
        }
    }

    void AltLoading(bool st)
    {
        // Cancels a LoadNextScene scheduled by name and asks the user to confirm before
        // ResumeLoading loads the next scene.
        CancelInvoke("LoadNextScene");

        MainController.persistantGUI.ShowAcceptWindow(ResumeLoading, "Resume loading", "resume loading", true);
    }


    void ResumeLoading(int sel)
    {
        Debug.Log("ResumeLoading");

        LoadNextScene();

    }


    void LoadNextScene()
    {
        StartCoroutine(LoadNextScene_Co());
    }

    IEnumerator LoadNextScene_Co()
    {
        // Waits frame by frame until the inherited unloadingAssets flag clears before switching
        // scenes.
        while (unloadingAssets == true)
            yield return null;

        if (MainController.persistantGUI != null)
        {
            MainController.persistantGUI.HideStatusPanel("bye", 0.0f);
        }

        // Without a target scene only an error is logged and the neutral scene stays loaded.
        if (!string.IsNullOrEmpty(MainController.SceneToLoadAfterNeutral))
        {
            Application.LoadLevelAsync(MainController.SceneToLoadAfterNeutral);
        }
        else
        {
            Debug.LogError("SceneController   huge error... no next scene to load");
        }
    }

    #region getters


    #endregion
}
