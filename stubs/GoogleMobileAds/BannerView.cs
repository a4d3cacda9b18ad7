// Stand-in for Google Mobile Ads' BannerView (GoogleMobileAds.Api): an ad stand-in; LoadAd loads on the next frame, Show/Destroy print.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        /// <summary>Banners not destroyed yet, for tests; cleared on reset.</summary>
        public static readonly List<BannerView> Live = new List<BannerView>();
        public static bool AnyShowing { get { return Live.Exists(b => b.showing); } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        readonly AdPosition position;
        bool showing, destroyed;

        static BannerView() { Hooks.OnReset += () => Live.Clear(); }

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.position = position;
            Live.Add(this);
        }

        public void LoadAd(AdRequest request)
        {
            Hooks.NextFrame(() => { if (!destroyed) OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        }

        public void Show()
        {
            showing = true;
            UnityEngine.Debug.Log("Banner shown (" + position + ")");
        }

        public void Destroy()
        {
            destroyed = true; showing = false;
            Live.Remove(this);
            UnityEngine.Debug.Log("Banner destroyed");
        }
    }
}
