// Stand-in for Stan's Assets' AndroidAdMobController (Android Native): there is never an ad, so loading an interstitial raises OnInterstitialFailedLoading on the next frame and showing shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidAdMobController : SA_Singleton<AndroidAdMobController>
{
    readonly List<int> pendingFailures = new List<int>();

    string bannersUnitId;
    string interstitialUnitId;

    public event Action OnInterstitialLoaded;
    public event Action OnInterstitialFailedLoading;

    public void Init(string bannersUnitId)
    {
        this.bannersUnitId = bannersUnitId;
    }

    public void SetInterstisialsUnitID(string unitId)
    {
        interstitialUnitId = unitId;
    }

    public void LoadInterstitialAd()
    {
        pendingFailures.Add(Time.frameCount);
    }

    public void ShowInterstitialAd()
    {
        Debug.Log("AndroidAdMobController: no interstitial loaded, nothing shown");
    }

    void Update()
    {
        int due = pendingFailures.RemoveAll(frame => frame < Time.frameCount);
        for (int i = 0; i < due; i++)
        {
            if (OnInterstitialFailedLoading != null)
            {
                OnInterstitialFailedLoading();
            }
        }
    }
}
