// Stand-in for the Chartboost SDK's Chartboost class: there is never an ad, so caching or showing an interstitial raises didFailToLoadInterstitial (NoAdFound) on the next frame, from a hidden object kept across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK
{
    public class Chartboost : MonoBehaviour
    {
        static Chartboost runner;

        readonly List<KeyValuePair<int, CBLocation>> pendingFailures = new List<KeyValuePair<int, CBLocation>>();

        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        /// <summary>
        /// This stub never raises this event or didDisplayInterstitial, whereas the SDK raises them
        /// when an interstitial is cached or shown.
        /// </summary>
        public static event Action<CBLocation> didCacheInterstitial;
        public static event Action<CBLocation> didDisplayInterstitial;

        public static void cacheInterstitial(CBLocation location)
        {
            FailNextFrame(location);
        }

        public static void showInterstitial(CBLocation location)
        {
            FailNextFrame(location);
        }

        static void FailNextFrame(CBLocation location)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("Chartboost");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                runner = go.AddComponent<Chartboost>();
            }
            runner.pendingFailures.Add(new KeyValuePair<int, CBLocation>(Time.frameCount, location));
        }

        void Update()
        {
            List<KeyValuePair<int, CBLocation>> due = pendingFailures.FindAll(p => p.Key < Time.frameCount);
            pendingFailures.RemoveAll(p => p.Key < Time.frameCount);
            foreach (KeyValuePair<int, CBLocation> p in due)
            {
                if (didFailToLoadInterstitial != null)
                {
                    didFailToLoadInterstitial(p.Value, CBImpressionError.NoAdFound);
                }
            }
        }
    }

    public class CBLocation
    {
        /// <summary>
        /// This is the only location in this stub, whereas the SDK's CBLocation offers further
        /// named locations.
        /// </summary>
        public static readonly CBLocation Default = new CBLocation("Default");

        readonly string name;

        CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public enum CBImpressionError
    {
        /// <summary>
        /// This stub has only this value, whereas the SDK's enum has further error kinds.
        /// </summary>
        NoAdFound
    }
}
