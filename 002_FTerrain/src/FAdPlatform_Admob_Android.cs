/*
 * Connects the Android AdMob controller singleton to the FAdPlatformBase interstitial flow. Start
 * passes the banner and interstitial unit ids to the controller, and RegisterAdEvents hooks its
 * load success and failure callbacks. The interstitialLoaded flag is set by the load callback and
 * cleared when an ad is shown. While it is set, load requests are skipped; while it is clear,
 * showing only logs an error.
 */
#region

using UnityEngine;

#endregion

#region

#endregion

public class FAdPlatform_AdMob_Android : FAdPlatformBase
{
    /// <summary>
    /// Set only in InterstitialLoadSuccess and cleared in ShowInterstitial_Platform, so at most one
    /// loaded ad is tracked at a time.
    /// </summary>
    bool interstitialLoaded;

    public string adMobInsterstitialUnitId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";

    public string MY_BANNERS_AD_UNIT_ID = "YOUR_ADMOB_BANNER_UNIT_ID";

    protected override void Reset()
    {
        base.Reset();
        name = "AdMob";
    }

    // Use this for initialization
    void Start()
    {
        SA_Singleton<AndroidAdMobController>.Instance.Init(MY_BANNERS_AD_UNIT_ID);
        SA_Singleton<AndroidAdMobController>.Instance.SetInterstisialsUnitID(adMobInsterstitialUnitId);
    }

    public override void RegisterAdEvents()
    {
        base.RegisterAdEvents();
        SA_Singleton<AndroidAdMobController>.Instance.OnInterstitialLoaded += InterstitialLoadSuccess;
        SA_Singleton<AndroidAdMobController>.Instance.OnInterstitialFailedLoading += AdMobInterstitialAdFail;
    }

    public override void DeRegisterAdEvents()
    {
        base.DeRegisterAdEvents();
        SA_Singleton<AndroidAdMobController>.Instance.OnInterstitialLoaded -= InterstitialLoadSuccess;
        SA_Singleton<AndroidAdMobController>.Instance.OnInterstitialFailedLoading -= AdMobInterstitialAdFail;
    }

    public override void LoadPlatformInterstitial()
    {
        // A loaded ad that has not been shown is kept, and no second request is sent.
        if (interstitialLoaded) { }
        else
        {
            SA_Singleton<AndroidAdMobController>.Instance.LoadInterstitialAd();
        }
    }

    public override void ShowInterstitial_Platform()
    {
        if (interstitialLoaded)
        {
            // Cleared before showing, so the next LoadPlatformInterstitial call requests a fresh
            // ad.
            interstitialLoaded = false;
            SA_Singleton<AndroidAdMobController>.Instance.ShowInterstitialAd();
        }
        else
        {
            Debug.LogError("FAdPlatform_AdMob_Android ShowInterstitial >>>> NO INTERSTITIAL LOADED BUT SHOULD HAVE BEEN <<<<<<");
        }
    }


    public override void InterstitialLoadSuccess()
    {
        // The flag is set before the base notification, so anything the base class triggers
        // already sees a loaded ad.
        interstitialLoaded = true;
        base.InterstitialLoadSuccess();
    }

    protected void AdMobInterstitialAdFail()
    {
        Debug.Log("FAdPlatform_AdMob_Android  AdMobInterstitialAdLoadFail");
        InterstitialFail();
    }
}
