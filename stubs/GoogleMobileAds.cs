/*
 * Stand-in for the AdMob plug-in (GoogleMobileAds.Api; no ad network is reached): loads and shows
 * answer at once, as ADS_STANDIN says (see AdStandIn.cs), raising the events the plug-in raises.
 */
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { AdStandIn.Print("AdMob", "initialize", appId); }

        public static void SetiOSAppPauseOnBackground(bool pause) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) => this;
            public Builder AddKeyword(string keyword) => this;
            public Builder TagForChildDirectedTreatment(bool tag) => this;
            public Builder AddExtra(string key, string value) => this;
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs { }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        public void LoadAd(AdRequest request)
        {
            loaded = !AdStandIn.NoFill;
            AdStandIn.Print("AdMob", loaded ? "interstitial loaded" : "interstitial failed to load", adUnitId);
            if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            AdStandIn.Print("AdMob", "interstitial shown", adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            AdStandIn.Print("AdMob", "interstitial closed", adUnitId);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() { loaded = false; }
    }

    public class RewardBasedVideoAd
    {
        internal static RewardBasedVideoAd instance;
        string adUnitId;
        bool loaded;

        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdStarted, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            loaded = !AdStandIn.NoFill;
            AdStandIn.Print("AdMob", loaded ? "rewarded video loaded" : "rewarded video failed to load", adUnitId);
            if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            AdStandIn.Print("AdMob", "rewarded video opened", adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            if (AdStandIn.Watched)
            {
                AdStandIn.Print("AdMob", "rewarded video rewarded", adUnitId);
                OnAdRewarded?.Invoke(this, new Reward { Type = "life", Amount = 1 });
            }
            AdStandIn.Print("AdMob", "rewarded video closed", adUnitId);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
