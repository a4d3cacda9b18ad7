/*
 * Drives one AdMob banner and one interstitial. The banner is created on the first Show, loads at
 * the bottom of the screen and shows itself when loading completes; Hide and Destory discard it,
 * so the next Show requests a new one. The interstitial is preloaded when the singleton is
 * constructed, shown on every fourth ShowInterstitial call, and reloaded without showing after
 * each close. Banner and interstitial taps are logged through JalsaVia.Instance.
 */
using UnityEngine;
using System;

public class GoogleAdmob : Singleton<GoogleAdmob>
{
	private GoogleMobileAds.Api.BannerView bannerView;
	private GoogleMobileAds.Api.InterstitialAd interstitial;

	/// <summary>
	/// bAdShowing turns true when a banner finishes loading; bAdInterDirectShow tells the load
	/// handler whether to show the interstitial at once; CountInterstitial counts ShowInterstitial
	/// calls since the last show attempt.
	/// </summary>
	private bool bAdShowing = false;
	private bool bAdInterDirectShow = false;
	private int CountInterstitial = 0;

	public GoogleAdmob ()
	{
		if (interstitial == null) {
			RequestInterstitial (false);
		}
	}

	public void Show ()
	{
		// A requested banner that has not finished loading gets Show called again; once loaded,
		// bAdShowing is true and nothing more happens here.
		if (bannerView == null)
        {
			RequestBanner ();
        }
        else if (!bAdShowing)
        {
			bannerView.Show ();
		}
	}

	public void Hide ()
	{
		if (bannerView != null)
        {
			bannerView.Destroy ();
			bannerView = null;
		}
		bAdShowing = false;
	}

	public void Destory ()
	{
		if (bannerView != null)
        {
			bannerView.Destroy ();
			bannerView = null;
		}
		bAdShowing = false;
	}

	public void ShowInterstitial ()
	{
		SelvezaLogger.Log ("CountInterstitial = " + CountInterstitial);

		CountInterstitial++;

		// Calls 1 to 3 only count; call 4 resets the count to 0 and shows an ad or starts loading
		// one, so an ad appears at most on every fourth call.
		if (CountInterstitial > 3)
        {
			CountInterstitial = 0;

			// With no interstitial loaded yet, it loads one and shows it as soon as it arrives.
			if (interstitial == null || !interstitial.IsLoaded ())
            {
				RequestInterstitial (true);
			}
            else
            {
				interstitial.Show ();
			}
		}
	}

    public void HideInterstitial()
    {
        // Dropping the reference makes the next RequestInterstitial create a fresh ad and hook its
        // events again.
        if (interstitial != null)
        {
            interstitial.Destroy();
            interstitial = null;
        }
    }

	public void ShowWithSize (int width, int height)
	{
		if (bannerView == null) {
			RequestBanner ();
		} else if (!bAdShowing) {
			bannerView.Show ();
		}
	}

	private void RequestBanner ()
	{
		string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_AD_UNIT_ID";

        bannerView = new GoogleMobileAds.Api.BannerView(adUnitId, GoogleMobileAds.Api.AdSize.SmartBanner, GoogleMobileAds.Api.AdPosition.Bottom);

        // Called when an ad request has successfully loaded.

        bannerView.OnAdLoaded += HandleAdLoaded;
        bannerView.OnAdLeavingApplication += HandleBannerClick;

        // Load a banner ad.
        bannerView.LoadAd (createAdRequest());
	}

	private GoogleMobileAds.Api.AdRequest createAdRequest ()
	{
		GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder ().Build ();

		return request;
	}

	private void HandleAdLoaded (object sender, EventArgs args)
	{
		bAdShowing = true;

		if (bannerView != null) {
			bannerView.Show ();
		}
	}

	private void RequestInterstitial (bool bDirectShow)
	{
		string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_AD_UNIT_ID";

        // Create an interstitial.

		if (interstitial == null) {
			interstitial = new GoogleMobileAds.Api.InterstitialAd (adUnitId);
			// Called when an ad request has successfully loaded.
			interstitial.OnAdLoaded += HandleInterstitialLoaded;
			interstitial.OnAdClosed += HandleInterstitialClosing;
			interstitial.OnAdLeavingApplication += HandleInterstitialClick;
		}

        SelvezaLogger.Log("RequestInterstitial:interstitial.IsLoaded() = " + interstitial.IsLoaded());

        // An ad that is already loaded is kept rather than loaded again.
        if (!interstitial.IsLoaded())
        {
			// Load an interstitial ad
			interstitial.LoadAd (createAdRequest ());
		}

		// Set after LoadAd, so HandleInterstitialLoaded reads the flag of the most recent request;
		// a later request with false cancels a pending direct show.
		bAdInterDirectShow = bDirectShow;
	}

	private void HandleInterstitialLoaded (object sender, EventArgs args)
	{
		SelvezaLogger.Log ("HandleInterstitialLoaded");

		if (interstitial != null && bAdInterDirectShow) {
			interstitial.Show ();
		}
	}

	/// <summary>
	/// Starts loading the next ad right after a close, with direct show off, so a later fourth call
	/// can show it at once.
	/// </summary>
	private void HandleInterstitialClosing (object sender, EventArgs args)
	{
		RequestInterstitial (false);
	}

	private void HandleBannerClick (object sender, EventArgs args)
	{
		JalsaVia.Instance.LogEvent ("admob", "touched", "banner", null);
	}

	private void HandleInterstitialClick (object sender, EventArgs args)
	{
		JalsaVia.Instance.LogEvent ("admob", "touched", "interstitial", null);
	}

}
