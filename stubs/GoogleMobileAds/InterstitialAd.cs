// Stand-in for Google Mobile Ads' InterstitialAd (GoogleMobileAds.Api): an ad stand-in; loads on the next frame, a shown ad is counted and closed on the next frame.
using System;
using UnityStandIn;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        /// <summary>Interstitials shown since the last reset, for tests.</summary>
        public static int ShownCount;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        bool loaded, showing, destroyed;

        static InterstitialAd() { Hooks.OnReset += () => ShownCount = 0; }

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            Hooks.NextFrame(() =>
            {
                if (destroyed) return;
                loaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded() { return loaded; }

        /// <summary>Shows a loaded ad; the player closes it on the next frame. An ad shows once, then needs a new load.</summary>
        public void Show()
        {
            if (destroyed || !loaded)
            {
                UnityEngine.Debug.Log("Interstitial not ready");
                return;
            }
            loaded = false; showing = true;
            ShownCount++;
            UnityEngine.Debug.Log("Interstitial shown");
            Hooks.NextFrame(() =>
            {
                if (!showing) return;
                showing = false;
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Destroy()
        {
            if (destroyed) return;
            destroyed = true; loaded = false; showing = false;
            UnityEngine.Debug.Log("Interstitial destroyed");
        }
    }
}
