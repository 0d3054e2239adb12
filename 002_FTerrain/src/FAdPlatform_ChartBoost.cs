/*
 * Drives interstitials through the static Chartboost SDK, always at the Default location. Loading
 * caches an interstitial, and the SDK's cache callback reports success to the base class. Its
 * load-failure callback reports failure, and showing displays at the same location. No local
 * loaded flag gates loading or showing. RegisterAdEvents and DeRegisterAdEvents add and remove the
 * same three static handlers, so they must be called in pairs, or handlers stay attached or are
 * added twice.
 */
#region

using UnityEngine;

#endregion

public class FAdPlatform_ChartBoost : FAdPlatformBase
{
    protected override void Reset()
    {
        base.Reset();
        name = "ChartBoost";
    }

    public override void CInitialize()
    {
        base.CInitialize();
    }

    /// <summary>
    /// Only the cache callback leads to InterstitialSuccess; the display callback is logged, so an
    /// ad already shown is not reported as loaded again.
    /// </summary>
    public override void RegisterAdEvents()
    {
        base.RegisterAdEvents();
        ChartboostSDK.Chartboost.didFailToLoadInterstitial += InterstitialFail_ChartBoost;
        ChartboostSDK.Chartboost.didCacheInterstitial += InterstitialSuccess_ChartBoost;
        ChartboostSDK.Chartboost.didDisplayInterstitial += InterstitialDisplaySuccess_ChartBoost;
    }

    public override void DeRegisterAdEvents()
    {
        base.DeRegisterAdEvents();
        ChartboostSDK.Chartboost.didFailToLoadInterstitial -= InterstitialFail_ChartBoost;
        ChartboostSDK.Chartboost.didCacheInterstitial -= InterstitialSuccess_ChartBoost;
        ChartboostSDK.Chartboost.didDisplayInterstitial -= InterstitialDisplaySuccess_ChartBoost;
    }

    public override void LoadPlatformInterstitial()
    {
        Debug.Log("FAsPlatform_Chartboost LoadPlatformInterstitial");
        // This caches at the same Default location that ShowInterstitial_Platform shows from; if
        // one location changed without the other, the shown ad would not be the cached one.
        ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.Default);
    }

    public override void ShowInterstitial_Platform()
    {
        ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.Default);
    }

    protected void AdMobInterstitialAdFail(string obj)
    {
        InterstitialFail();
    }

    void InterstitialFail_ChartBoost(ChartboostSDK.CBLocation location, ChartboostSDK.CBImpressionError error)
    {
        // Both the error and the location are logged before the base class is told the load
        // failed.
        Debug.Log(string.Format("FaD ChartBoost  didFailToLoadInterstitial: {0} at location {1}", error, location));
        InterstitialFail();
    }

    void InterstitialSuccess_ChartBoost(ChartboostSDK.CBLocation location)
    {
        Debug.Log("FaD " + name + " didDisplayInterstitial: " + location);
        InterstitialSuccess();
    }

    void InterstitialDisplaySuccess_ChartBoost(ChartboostSDK.CBLocation location)
    {
        Debug.Log("FaD " + name + " InterstitialDisplaySuccess_ChartBoost: " + location);
    }
}
