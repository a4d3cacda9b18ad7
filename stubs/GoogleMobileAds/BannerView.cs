// Stand-in for Google Mobile Ads' BannerView (GoogleMobileAds.Api): an ad stand-in; LoadAd loads on the next frame, Show/Hide/Destroy print.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        /// <summary>Banners not destroyed yet, for tests; cleared on reset.</summary>
        public static readonly List<BannerView> Live = new List<BannerView>();
        public static bool AnyShowing { get { return Live.Exists(b => b.IsShowing); } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public string AdUnitId { get; private set; }
        public AdSize Size { get; private set; }
        public AdPosition Position { get; private set; }
        public bool IsLoaded { get; private set; }
        public bool IsShowing { get; private set; }
        public bool IsDestroyed { get; private set; }

        static BannerView() { Hooks.OnReset += () => Live.Clear(); }

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            AdUnitId = adUnitId; Size = size; Position = position;
            Live.Add(this);
        }

        public void LoadAd(AdRequest request)
        {
            if (IsDestroyed) return;
            Hooks.NextFrame(() =>
            {
                if (IsDestroyed) return;
                IsLoaded = true;
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Show()
        {
            if (IsDestroyed) return;
            IsShowing = true;
            UnityEngine.Debug.Log("Banner shown (" + Position + ")");
        }

        public void Hide()
        {
            if (IsDestroyed) return;
            IsShowing = false;
            UnityEngine.Debug.Log("Banner hidden");
        }

        public void Destroy()
        {
            if (IsDestroyed) return;
            IsDestroyed = true; IsShowing = false; IsLoaded = false;
            Live.Remove(this);
            UnityEngine.Debug.Log("Banner destroyed");
        }

        /// <summary>The player taps the banner and leaves the app.</summary>
        public void Click()
        {
            if (IsShowing) OnAdLeavingApplication?.Invoke(this, EventArgs.Empty);
        }
    }
}
