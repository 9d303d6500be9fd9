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
            /// <summary>
            /// The builder drops test devices, keywords, the child-directed tag and extras, and
            /// Build gives an empty request, while the plug-in's builder carries them into the
            /// request it builds.
            /// </summary>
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

    /// <summary>What both ads share: a load that answers at once, and the show of a loaded ad.</summary>
    public abstract class StandInAd
    {
        internal string adUnitId;
        internal bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        internal abstract string Kind { get; }

        /// <summary>
        /// The answer comes at once, inside the LoadAd call, whereas the plug-in answers later,
        /// once the network replies.
        /// </summary>
        internal void Load()
        {
            loaded = !AdStandIn.NoFill;
            AdStandIn.Print("AdMob", Kind + (loaded ? " loaded" : " failed to load"), adUnitId);
            if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
            else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public bool IsLoaded() => loaded;

        /// <summary>Opens the ad if one is loaded.</summary>
        internal bool Open()
        {
            if (!loaded) return false;
            loaded = false;
            AdStandIn.Print("AdMob", Kind + " shown", adUnitId);
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            return true;
        }

        internal void Close()
        {
            AdStandIn.Print("AdMob", Kind + " closed", adUnitId);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InterstitialAd : StandInAd
    {
        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        internal override string Kind => "interstitial";

        public void LoadAd(AdRequest request) => Load();

        public void Show()
        {
            // The ad closes right after it opens; with the plug-in, OnAdClosed comes only when the
            // user dismisses the ad.
            if (Open()) Close();
        }

        public void Destroy() { loaded = false; }
    }

    public class RewardBasedVideoAd : StandInAd
    {
        internal static RewardBasedVideoAd instance;

        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());

        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;

        internal override string Kind => "rewarded video";

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            Load();
        }

        public void Show()
        {
            if (!Open()) return;
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            if (AdStandIn.Watched)
            {
                AdStandIn.Print("AdMob", "rewarded video rewarded", adUnitId);
                OnAdRewarded?.Invoke(this, new Reward { Type = "life", Amount = 1 });
            }
            Close();
        }
    }
}
