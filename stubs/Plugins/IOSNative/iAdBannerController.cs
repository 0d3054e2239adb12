// Stand-in for Stan's Assets' iAdBannerController (iOS Native): there is never an ad, so loading or showing an interstitial raises InterstitialDidFailWithErrorAction on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class iAdBannerController : ISN_Singleton<iAdBannerController>
{
    readonly List<int> pendingFailures = new List<int>();

    public static event Action InterstitialAdDidLoadAction;
    public static event Action InterstitialDidFailWithErrorAction;

    public void LoadInterstitialAd()
    {
        pendingFailures.Add(Time.frameCount);
    }

    // iAd loads the interstitial before showing it, so showing fails the same way.
    public void ShowInterstitialAd()
    {
        pendingFailures.Add(Time.frameCount);
    }

    void Update()
    {
        int due = pendingFailures.RemoveAll(frame => frame < Time.frameCount);
        for (int i = 0; i < due; i++)
        {
            if (InterstitialDidFailWithErrorAction != null)
            {
                InterstitialDidFailWithErrorAction();
            }
        }
    }
}
