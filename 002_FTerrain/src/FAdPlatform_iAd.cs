/*
 * Binds the iAdBannerController's static interstitial load and failure actions straight to the
 * base class's InterstitialSuccess and InterstitialFail. Load and show requests go to the
 * controller's singleton instance, and the adapter keeps no state of its own.
 */
#region

using UnityEngine;

#endregion

public class FAdPlatform_iAd : FAdPlatformBase
{
    protected override void Reset()
    {
        base.Reset();
        name = "iAd";
    }

    public override void RegisterAdEvents()
    {
        base.RegisterAdEvents();
        // The base methods are subscribed directly, so DeRegisterAdEvents must remove these same
        // methods for the handlers to detach.
        iAdBannerController.InterstitialAdDidLoadAction += InterstitialSuccess;
        iAdBannerController.InterstitialDidFailWithErrorAction += InterstitialFail;
    }

    public override void DeRegisterAdEvents()
    {
        base.DeRegisterAdEvents();
        iAdBannerController.InterstitialAdDidLoadAction -= InterstitialSuccess;
        iAdBannerController.InterstitialDidFailWithErrorAction -= InterstitialFail;
    }


    public override void LoadPlatformInterstitial()
    {
        ISN_Singleton<iAdBannerController>.instance.LoadInterstitialAd();
    }

    public override void ShowInterstitial_Platform()
    {
        ISN_Singleton<iAdBannerController>.instance.ShowInterstitialAd();
    }
}
