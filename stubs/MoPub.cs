/*
 * Stand-in for the MoPub plug-in (MoPub and MoPubManager; no ad network is reached): requests and
 * shows answer at once through MoPubManager's events, as ADS_STANDIN says (see AdStandIn.cs).
 */
using System;
using System.Collections.Generic;

public static class MoPub
{
    static readonly HashSet<string> ready = new HashSet<string>();

    public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds) { }

    public static void loadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }

    public static void initializeRewardedVideo() { }

    public static void reportApplicationOpen(string iTunesAppId) { }

    public static void enableLocationSupport(bool shouldUseLocation) { }

    public static void requestInterstitialAd(string adUnitId, string keywords)
    {
        Request(adUnitId, "interstitial", MoPubManager.onInterstitialLoadedEvent, MoPubManager.onInterstitialFailedEvent);
    }

    /// <summary>
    /// Mediation settings, keywords, location and customer id are ignored, and the answer comes at
    /// once, inside this call, rather than after the network replies.
    /// </summary>
    public static void requestRewardedVideo(string adUnitId, object mediationSettings, string keywords,
        double latitude, double longitude, string customerId)
    {
        Request(adUnitId, "rewarded video", MoPubManager.onRewardedVideoLoadedEvent, MoPubManager.onRewardedVideoFailedEvent);
    }

    static void Request(string adUnitId, string kind, Action<string> loaded, Action<string> failed)
    {
        if (AdStandIn.NoFill)
        {
            AdStandIn.Print("MoPub", kind + " failed to load", adUnitId);
            failed?.Invoke("No fill");
            return;
        }
        ready.Add(adUnitId);
        AdStandIn.Print("MoPub", kind + " loaded", adUnitId);
        loaded?.Invoke(adUnitId);
    }

    public static void showInterstitialAd(string adUnitId)
    {
        if (!ready.Remove(adUnitId)) return;
        AdStandIn.Print("MoPub", "interstitial shown", adUnitId);
        // Dismissal follows straight after showing, where the plug-in waits for the user to close
        // the ad.
        MoPubManager.onInterstitialShownEvent?.Invoke(adUnitId);
        AdStandIn.Print("MoPub", "interstitial dismissed", adUnitId);
        MoPubManager.onInterstitialDismissedEvent?.Invoke(adUnitId);
    }

    public static void showRewardedVideo(string adUnitId)
    {
        if (!ready.Remove(adUnitId)) return;
        AdStandIn.Print("MoPub", "rewarded video shown", adUnitId);
        MoPubManager.onRewardedVideoShownEvent?.Invoke(adUnitId);
        if (AdStandIn.Watched)
        {
            AdStandIn.Print("MoPub", "rewarded video rewarded", adUnitId);
            // The reward is always one "life" here, while the plug-in reports whatever reward the
            // ad network gives.
            MoPubManager.onRewardedVideoReceivedRewardEvent?.Invoke(new MoPubManager.RewardedVideoData { adUnitId = adUnitId, label = "life", amount = 1 });
        }
        AdStandIn.Print("MoPub", "rewarded video closed", adUnitId);
        MoPubManager.onRewardedVideoClosedEvent?.Invoke(adUnitId);
    }

    internal static void Clear() { ready.Clear(); }
}

public class MoPubManager
{
    public class RewardedVideoData
    {
        public string adUnitId;
        public string label;
        public float amount;
    }

    public static Action<string> onInterstitialLoadedEvent, onInterstitialFailedEvent, onInterstitialShownEvent,
        onInterstitialClickedEvent, onInterstitialDismissedEvent, onInterstitialExpiredEvent;

    public static Action<string> onRewardedVideoLoadedEvent, onRewardedVideoFailedEvent, onRewardedVideoExpiredEvent,
        onRewardedVideoShownEvent, onRewardedVideoFailedToPlayEvent, onRewardedVideoClosedEvent,
        onRewardedVideoLeavingApplicationEvent;

    public static Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;

    internal static void Clear()
    {
        MoPub.Clear();
        onInterstitialLoadedEvent = onInterstitialFailedEvent = onInterstitialShownEvent = null;
        onInterstitialClickedEvent = onInterstitialDismissedEvent = onInterstitialExpiredEvent = null;
        onRewardedVideoLoadedEvent = onRewardedVideoFailedEvent = onRewardedVideoExpiredEvent = null;
        onRewardedVideoShownEvent = onRewardedVideoFailedToPlayEvent = onRewardedVideoClosedEvent = null;
        onRewardedVideoLeavingApplicationEvent = null;
        onRewardedVideoReceivedRewardEvent = null;
    }
}
