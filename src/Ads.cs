/*
 * Chooses AdMob and/or MoPub ad units for the current game mode and for pad versus phone, loads
 * interstitials and rewarded videos up front, and shows them on demand. The constructor measures
 * the screen, registers the SDK callbacks and starts the first loads. Each show method checks a
 * loaded or ready flag; if the last load failed, it requests again instead of showing.
 * Interstitials are held back by a cool-down kept in lastAdTime, which every shown ad resets.
 * Rewarded-video callbacks tell the MainGrid passed to ShowRewardBasedVideo whether to continue
 * play, using gotReward and the static isAwayInAd to track what happened while the ad was on
 * screen.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class Ads
{
	/// <summary>
	/// Set by the constructor to the instance it just built, so after more than one construction it
	/// points at the latest one.
	/// </summary>
	public static Ads ads = null;
	/// <summary>
	/// True when the screen diagonal exceeds 6.5 inches; it picks the pad or phone unit id in every
	/// mode switch below.
	/// </summary>
	private bool pad = false;
	/// <summary>
	/// Both networks are read from Options once, when the instance is created; if both are true,
	/// every show call goes to both networks.
	/// </summary>
	bool admob = Options.options().nextAdmob;
	bool mopub = Options.options().nextMopub;

	/// <summary>
	/// Each mode has one AdMob app id and, per network, a pad and a phone id for interstitials and
	/// for rewarded video; only the ids matching GameState.mode_s and pad are ever used.
	/// </summary>
	string admob_blitz_appid = "ADMOB_BLITZ_APP_ID";
	string mopub_blitz_inter1pad = "MOPUB_BLITZ_INTER_PAD_AD_UNIT_ID";
	string admob_blitz_inter1pad = "ADMOB_BLITZ_INTER_PAD_AD_UNIT_ID";
	string mopub_blitz_inter1phone = "MOPUB_BLITZ_INTER_PHONE_AD_UNIT_ID";
	string admob_blitz_inter1phone = "ADMOB_BLITZ_INTER_PHONE_AD_UNIT_ID";
	string mopub_blitz_reward1pad = "MOPUB_BLITZ_REWARD_PAD_AD_UNIT_ID";
	string admob_blitz_reward1pad = "ADMOB_BLITZ_REWARD_PAD_AD_UNIT_ID";
	string mopub_blitz_reward1phone = "MOPUB_BLITZ_REWARD_PHONE_AD_UNIT_ID";
	string admob_blitz_reward1phone = "ADMOB_BLITZ_REWARD_PHONE_AD_UNIT_ID";

	string admob_blast_appid = "ADMOB_BLAST_APP_ID";
	string mopub_blast_inter1pad = "MOPUB_BLAST_INTER_PAD_AD_UNIT_ID";
	string admob_blast_inter1pad = "ADMOB_BLAST_INTER_PAD_AD_UNIT_ID";
	string mopub_blast_inter1phone = "MOPUB_BLAST_INTER_PHONE_AD_UNIT_ID";
	string admob_blast_inter1phone = "ADMOB_BLAST_INTER_PHONE_AD_UNIT_ID";
	string mopub_blast_reward1pad = "MOPUB_BLAST_REWARD_PAD_AD_UNIT_ID";
	string admob_blast_reward1pad = "ADMOB_BLAST_REWARD_PAD_AD_UNIT_ID";
	string mopub_blast_reward1phone = "MOPUB_BLAST_REWARD_PHONE_AD_UNIT_ID";
	string admob_blast_reward1phone = "ADMOB_BLAST_REWARD_PHONE_AD_UNIT_ID";

	string admob_attack_appid = "ADMOB_ATTACK_APP_ID";
	string mopub_attack_inter1pad = "MOPUB_ATTACK_INTER_PAD_AD_UNIT_ID";
	string admob_attack_inter1pad = "ADMOB_ATTACK_INTER_PAD_AD_UNIT_ID";
	string mopub_attack_inter1phone = "MOPUB_ATTACK_INTER_PHONE_AD_UNIT_ID";
	string admob_attack_inter1phone = "ADMOB_ATTACK_INTER_PHONE_AD_UNIT_ID";
	string mopub_attack_reward1pad = "MOPUB_ATTACK_REWARD_PAD_AD_UNIT_ID";
	string admob_attack_reward1pad = "ADMOB_ATTACK_REWARD_PAD_AD_UNIT_ID";
	string mopub_attack_reward1phone = "MOPUB_ATTACK_REWARD_PHONE_AD_UNIT_ID";
	string admob_attack_reward1phone = "ADMOB_ATTACK_REWARD_PHONE_AD_UNIT_ID";

	string admob_defend_appid = "ADMOB_DEFEND_APP_ID";
	string mopub_defend_inter1pad = "MOPUB_DEFEND_INTER_PAD_AD_UNIT_ID";
	string admob_defend_inter1pad = "ADMOB_DEFEND_INTER_PAD_AD_UNIT_ID";
	string mopub_defend_inter1phone = "MOPUB_DEFEND_INTER_PHONE_AD_UNIT_ID";
	string admob_defend_inter1phone = "ADMOB_DEFEND_INTER_PHONE_AD_UNIT_ID";
	string mopub_defend_reward1pad = "MOPUB_DEFEND_REWARD_PAD_AD_UNIT_ID";
	string admob_defend_reward1pad = "ADMOB_DEFEND_REWARD_PAD_AD_UNIT_ID";
	string mopub_defend_reward1phone = "MOPUB_DEFEND_REWARD_PHONE_AD_UNIT_ID";
	string admob_defend_reward1phone = "ADMOB_DEFEND_REWARD_PHONE_AD_UNIT_ID";

	/// <summary>
	/// Filled once in the constructor; the MoPub request, show and expiry paths reuse these fields
	/// without checking the mode again.
	/// </summary>
	private string mopubInterAdUnit = string.Empty;
	private string mopubRewardAdUnit = string.Empty;

	/// <summary>
	/// Set by the MoPub loaded callback and cleared on show or expiry; the MoPub show methods
	/// refuse to show while these are false.
	/// </summary>
	private bool mopubInterReady = false;
	private bool mopubRewardReady = false;

	InterstitialAd admobInterstitial;
	private RewardBasedVideoAd admobRewardBasedVideo;
	/// <summary>
	/// These let a later show call re-request a unit whose load failed; each request method clears
	/// its own flag before loading.
	/// </summary>
	private bool admobInterFailed = false;
	private bool admobRewardFailed = false;
	private bool mopubInterFailed = false;
	private bool mopubRewardFailed = false;
	/// <summary>
	/// Receives the continue-or-end decision from the rewarded-video callbacks; assigned by
	/// ShowRewardBasedVideo.
	/// </summary>
	MainGrid mainGrid = null;

	/// <summary>
	/// Starts adPreWait seconds in the past, so the first interstitial waits only adWait minus
	/// adPreWait. For example, built at 10 s with adPreWait 30 and adWait 60, lastAdTime is -20 and
	/// adTimeOk first passes after 40 s.
	/// </summary>
	float lastAdTime = Time.time-Options.options().adPreWait;
	public Ads ()
	{
		Debug.Log ("Ad info "+lastAdTime+" "+Time.time+" "+Options.options().adPreWait+" "+Options.options().adWait);
        Debug.Log("Ad info " + admob + " " + mopub);

        // Example: 1080x1920 pixels gives a diagonal of about 2203 pixels, which at 440 dpi is
        // about 5.0 inches, so a phone. If Screen.dpi is 0, the float division gives infinity and
        // the device counts as a pad.
        var diagonalPixels = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
		var diagonalInches = diagonalPixels / Screen.dpi;

		// A generally accepted rule of thumb is any device with a diagonal screen size of 6.5 inches or larger is a tablet.
		pad = diagonalInches > 6.5f;

		ads = this;

		// The app id follows the game mode; a mode matching none of the four leaves it empty.
		if (admob) {
			string appId = string.Empty;
			if (GameState.mode_s == GameState.BLITZ) appId = admob_blitz_appid;
			if (GameState.mode_s == GameState.BLAST) appId = admob_blast_appid;
			if (GameState.mode_s == GameState.ATTACK) appId = admob_attack_appid;
			if (GameState.mode_s == GameState.DEFEND) appId = admob_defend_appid;

	        // Initialize the Google Mobile Ads SDK.
            MobileAds.SetiOSAppPauseOnBackground(true);
            MobileAds.Initialize (appId);

	        // Get singleton reward based video ad reference.
	        this.admobRewardBasedVideo = RewardBasedVideoAd.Instance;

	        // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
	        this.admobRewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
	        this.admobRewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
	        this.admobRewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
	        this.admobRewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
	        this.admobRewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
	        this.admobRewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
	        this.admobRewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;

	        // The first loads start here so that an ad can be ready when ShowInterstitial or
	        // ShowRewardBasedVideo is first called.
	        this.RequestInterstitialAdmob();
	        this.RequestRewardBasedVideoAdmob();

		}


		
		// Unlike AdMob, the MoPub unit ids are chosen once here and stored in fields, because the
		// request, show and expiry methods below read those fields.
		if (mopub) {
			mopubInterAdUnit = string.Empty;
			if (pad && GameState.mode_s == GameState.BLITZ) mopubInterAdUnit = mopub_blitz_inter1pad;
			if (!pad && GameState.mode_s == GameState.BLITZ) mopubInterAdUnit = mopub_blitz_inter1phone;
			if (pad && GameState.mode_s == GameState.BLAST) mopubInterAdUnit = mopub_blast_inter1pad;
			if (!pad && GameState.mode_s == GameState.BLAST) mopubInterAdUnit = mopub_blast_inter1phone;
			if (pad && GameState.mode_s == GameState.ATTACK) mopubInterAdUnit = mopub_attack_inter1pad;
			if (!pad && GameState.mode_s == GameState.ATTACK) mopubInterAdUnit = mopub_attack_inter1phone;
			if (pad && GameState.mode_s == GameState.DEFEND) mopubInterAdUnit = mopub_defend_inter1pad;
			if (!pad && GameState.mode_s == GameState.DEFEND) mopubInterAdUnit = mopub_defend_inter1phone;
			string[] interAdUnitArray = {mopubInterAdUnit};

			mopubRewardAdUnit = string.Empty;
			if (pad && GameState.mode_s == GameState.BLITZ) mopubRewardAdUnit = mopub_blitz_reward1pad;
			if (!pad && GameState.mode_s == GameState.BLITZ) mopubRewardAdUnit = mopub_blitz_reward1phone;
			if (pad && GameState.mode_s == GameState.BLAST) mopubRewardAdUnit = mopub_blast_reward1pad;
			if (!pad && GameState.mode_s == GameState.BLAST) mopubRewardAdUnit = mopub_blast_reward1phone;
			if (pad && GameState.mode_s == GameState.ATTACK) mopubRewardAdUnit = mopub_attack_reward1pad;
			if (!pad && GameState.mode_s == GameState.ATTACK) mopubRewardAdUnit = mopub_attack_reward1phone;
			if (pad && GameState.mode_s == GameState.DEFEND) mopubRewardAdUnit = mopub_defend_reward1pad;
			if (!pad && GameState.mode_s == GameState.DEFEND) mopubRewardAdUnit = mopub_defend_reward1phone;
			string[] rewardAdUnitArray = {mopubRewardAdUnit};

		
			// Make sure to request interstitial ads before showing them and revalidating them once they expire.
			MoPub.loadInterstitialPluginsForAdUnits(interAdUnitArray);
			// Make sure to request reward based video ads before showing them and revalidating them once they expire.
		    MoPub.loadRewardedVideoPluginsForAdUnits (rewardAdUnitArray);

		    MoPub.initializeRewardedVideo();
		    MoPub.reportApplicationOpen(Application.identifier);

			MoPub.enableLocationSupport(false);

			// Assign delegates for interstitial ad callbacks.
			MoPubManager.onInterstitialLoadedEvent += onInterstitialLoaded;
			MoPubManager.onInterstitialFailedEvent += onInterstitialFailed;
			MoPubManager.onInterstitialShownEvent += onInterstitialShown;
			MoPubManager.onInterstitialClickedEvent += onInterstitialClicked;
			MoPubManager.onInterstitialDismissedEvent += onInterstitialDismissed;
			MoPubManager.onInterstitialExpiredEvent += interstitialDidExpire;

			// Assign delegates for rewarded video ad callbacks.
		    MoPubManager.onRewardedVideoLoadedEvent += onRewardedVideoLoaded;
			MoPubManager.onRewardedVideoFailedEvent += onRewardedVideoFailed;
			MoPubManager.onRewardedVideoExpiredEvent += onRewardedVideoExpired;
			MoPubManager.onRewardedVideoShownEvent += onRewardedVideoShown;
			MoPubManager.onRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlay;
			MoPubManager.onRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedReward;
			MoPubManager.onRewardedVideoClosedEvent += onRewardedVideoClosed;
			MoPubManager.onRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplication;

			// The loads follow plugin loading and handler registration, so the loaded event cannot
			// arrive before a handler exists to set the ready flag.
			RequestInterstitialMopub();
			RequestRewardBasedVideoMopub();
		}
	}

	/// <summary>
	/// True once more than adWait seconds have passed since the last shown ad or focus change.
	/// </summary>
	bool adTimeOk() {
		return Time.time > lastAdTime+(Options.options().adWait);
	}

	/// <summary>
	/// Called on every show of either ad kind, so a rewarded video also postpones the next
	/// interstitial.
	/// </summary>
	void markAdTime() {
		lastAdTime = Time.time;
	}

	/// <summary>
	/// Any focus change restarts the cool-down, so an interstitial is not shown right after the
	/// player returns to the app. MainGrid passes the engine's focus message on.
	/// </summary>
	public void OnApplicationFocus(bool hasFocus) {
		markAdTime();
	}

    /// <summary>
    /// Each call builds a fresh InterstitialAd after destroying the old one, because an AdMob
    /// interstitial can be shown only once. It is called from the constructor, after an ad closes,
    /// and from ShowInterstitialAdmob when the last load failed.
    /// </summary>
    private void RequestInterstitialAdmob()
    {
		admobInterFailed = false;
		// The id is picked by mode and pad as in the constructor; if admob is off or the mode
		// matches none, the initial string is sent as is.
		string interAdUnit = "unused";
		if (admob) {
			if (pad && GameState.mode_s == GameState.BLITZ) interAdUnit = admob_blitz_inter1pad;
			if (!pad && GameState.mode_s == GameState.BLITZ) interAdUnit = admob_blitz_inter1phone;
			if (pad && GameState.mode_s == GameState.BLAST) interAdUnit = admob_blast_inter1pad;
			if (!pad && GameState.mode_s == GameState.BLAST) interAdUnit = admob_blast_inter1phone;
			if (pad && GameState.mode_s == GameState.ATTACK) interAdUnit = admob_attack_inter1pad;
			if (!pad && GameState.mode_s == GameState.ATTACK) interAdUnit = admob_attack_inter1phone;
			if (pad && GameState.mode_s == GameState.DEFEND) interAdUnit = admob_defend_inter1pad;
			if (!pad && GameState.mode_s == GameState.DEFEND) interAdUnit = admob_defend_inter1phone;
		}
        // Clean up interstitial before using it
        if (this.admobInterstitial != null) {
            this.admobInterstitial.Destroy();
        }

        // Create an interstitial.
        admobInterstitial = new InterstitialAd (interAdUnit);

        // Register for ad events.
        admobInterstitial.OnAdLoaded += this.HandleInterstitialLoaded;
        admobInterstitial.OnAdFailedToLoad += this.HandleInterstitialFailedToLoad;
        admobInterstitial.OnAdOpening += this.HandleInterstitialOpened;
        admobInterstitial.OnAdClosed += this.HandleInterstitialClosed;
        admobInterstitial.OnAdLeavingApplication += this.HandleInterstitialLeftApplication;

        // Load an interstitial ad.
        admobInterstitial.LoadAd(this.CreateAdRequestAdmob());
    }

	/// <summary>
	/// Loads into the shared RewardBasedVideoAd singleton, so unlike interstitials nothing is
	/// destroyed or re-registered; the unit id is chosen the same way.
	/// </summary>
	private void RequestRewardBasedVideoAdmob()
    {
		admobRewardFailed = false;
		string rewardAdUnit = "unused";
		if (admob) {
			if (pad && GameState.mode_s == GameState.BLITZ) rewardAdUnit = admob_blitz_reward1pad;
			if (!pad && GameState.mode_s == GameState.BLITZ) rewardAdUnit = admob_blitz_reward1phone;
		}
		if (admob) {
			if (pad && GameState.mode_s == GameState.BLAST) rewardAdUnit = admob_blast_reward1pad;
			if (!pad && GameState.mode_s == GameState.BLAST) rewardAdUnit = admob_blast_reward1phone;
		}
		if (admob) {
			if (pad && GameState.mode_s == GameState.ATTACK) rewardAdUnit = admob_attack_reward1pad;
			if (!pad && GameState.mode_s == GameState.ATTACK) rewardAdUnit = admob_attack_reward1phone;
		}
		if (admob) {
			if (pad && GameState.mode_s == GameState.DEFEND) rewardAdUnit = admob_defend_reward1pad;
			if (!pad && GameState.mode_s == GameState.DEFEND) rewardAdUnit = admob_defend_reward1phone;
		}

        // Load the rewarded video ad.
        admobRewardBasedVideo.LoadAd(this.CreateAdRequestAdmob(), rewardAdUnit);
    }

    /// <summary>
    /// Only requests the unit; mopubInterReady becomes true later, in onInterstitialLoaded.
    /// </summary>
    private void RequestInterstitialMopub ()
    {
		mopubInterFailed = false;
	    MoPub.requestInterstitialAd(mopubInterAdUnit, string.Empty);
    }

    private void RequestRewardBasedVideoMopub ()
    {
		mopubRewardFailed = false;
	    MoPub.requestRewardedVideo(mopubRewardAdUnit, null, null, 99999, 99999, null);
    }

    /// <summary>
    /// Every AdMob load uses this request: the listed test devices, a keyword, no child-directed
    /// tag, and a background-colour extra.
    /// </summary>
    private AdRequest CreateAdRequestAdmob()
    {
		Debug.Log ("CreateAdRequestAdmob");
        return new AdRequest.Builder()
                .AddTestDevice("SIMULATOR")
                .AddTestDevice("TEST_DEVICE_ID")
                .AddKeyword("game")
                .TagForChildDirectedTreatment(false)
                .AddExtra("color_bg", "000000")
                .Build();
    }

	/// <summary>
	/// Does nothing during the cool-down. When both networks are on, both show methods run, and
	/// each may display an ad.
	/// </summary>
	public void ShowInterstitial()
	{
		if (!adTimeOk())
			return;

		if (admob) ShowInterstitialAdmob ();
		if (mopub) ShowInterstitialMopub ();
	}

	/// <summary>
	/// True while an interstitial or rewarded video is on screen. Opened and shown events set it;
	/// closed, failed and leaving events clear it. The MoPub rewarded close handler reads it so
	/// that it reports only once.
	/// </summary>
	public static bool isAwayInAd = false;

	/// <summary>
	/// Must be called before any rewarded callback fires, because the closed and rewarded handlers
	/// use mainGrid without a null check.
	/// </summary>
	public void ShowRewardBasedVideo (MainGrid mainGrid)
	{
        this.mainGrid = mainGrid;
		if (admob) ShowRewardBasedVideoAdmob ();
		if (mopub) ShowRewardBasedVideoMopub ();
	}

    public void ShowInterstitialAdmob()
    {
		Debug.Log ("ShowInterstitialAdmob");
        // When the ad is not loaded, nothing is shown and the cool-down is untouched. A new
        // request is made only if the last load failed, since a load still pending will fire its
        // own loaded event.
        if (admobInterstitial.IsLoaded()) {
			markAdTime ();
            admobInterstitial.Show();
        } else {
            MonoBehaviour.print("Interstitial is not ready yet");
			if (admobInterFailed) RequestInterstitialAdmob ();
        }
    }

    public void ShowRewardBasedVideoAdmob()
    {
		Debug.Log ("ShowRewardBasedVideoAdmob");
        // If the video is still loading, nothing is reported to mainGrid from here; after a failed
        // load, this only queues a new load.
        if (admobRewardBasedVideo.IsLoaded()) {
			markAdTime ();
            admobRewardBasedVideo.Show();
        } else {
            Debug.Log("Reward based video ad is not ready yet");
			if (admobRewardFailed) RequestRewardBasedVideoAdmob ();
        }
    }

    public void ShowInterstitialMopub()
    {
		Debug.Log ("ShowInterstitialMopub");
		// The ready flag gates showing; after a failed load, a new request starts and this call
		// still returns without showing.
		if (!mopubInterReady) {
			if (mopubInterFailed) RequestInterstitialMopub ();
			return;
		}
		// Cleared before showing so the same loaded ad is not shown twice; it turns true again
		// only on the next loaded event.
		mopubInterReady = false;
		// Data from MoPubManager's event will not be returned when the interstitial is loaded this way.
		// So don't do anything with that data when you manually request and show ads when they're loaded.
		markAdTime ();
		MoPub.showInterstitialAd(mopubInterAdUnit);
    }

    public void ShowRewardBasedVideoMopub ()
    {
		Debug.Log ("ShowRewardBasedVideoMopub");
		if (!mopubRewardReady) {
			if (mopubRewardFailed) RequestRewardBasedVideoMopub ();
			return;
		}
		mopubRewardReady = false;
		// Data from MoPubManager's event will not be returned when the reward based video is loaded this way.
		// So don't do anything with that data when you manually request and show ads when they're loaded.
		markAdTime ();
		MoPub.showRewardedVideo(mopubRewardAdUnit);
    }

    /// <summary>
    /// This only clears the failure flag; whether the ad is ready is read from IsLoaded at show
    /// time.
    /// </summary>
    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleInterstitialLoaded event received");
		admobInterFailed = false;
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
		admobInterFailed = true;
        MonoBehaviour.print(
            "HandleInterstitialFailedToLoad event received with message: "
                             + args.Message);
    }

    public void HandleInterstitialOpened (object sender, EventArgs args)
    {
        isAwayInAd = true;
        MonoBehaviour.print("HandleInterstitialOpened event received");
    }

    /// <summary>
    /// A closed interstitial cannot be shown again, so the next one is requested right away.
    /// </summary>
    public void HandleInterstitialClosed (object sender, EventArgs args)
    {
        isAwayInAd = false;
        MonoBehaviour.print("HandleInterstitialClosed event received");
        RequestInterstitialAdmob();
    }

    public void HandleInterstitialLeftApplication (object sender, EventArgs args)
    {
        isAwayInAd = false;
        MonoBehaviour.print("HandleInterstitialLeftApplication event received");
    }

    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleRewardBasedVideoLoaded event received");
		admobRewardFailed = false;
    }

    /// <summary>
    /// This also fires for loads started in the background, before any grid is set, hence the null
    /// check; once a grid is set, it is told the ad failed.
    /// </summary>
    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
		admobRewardFailed = true;
        isAwayInAd = false;

		if (mainGrid != null) mainGrid.WantContGameAfterAdFail();
        MonoBehaviour.print(
            "HandleRewardBasedVideoFailedToLoad event received with message: "
                             + args.Message);
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
        isAwayInAd = true;
        MonoBehaviour.print("HandleRewardBasedVideoOpened event received");
    }

    /// <summary>
    /// gotReward is reset here so the closed handler judges only this playback.
    /// </summary>
    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
        isAwayInAd = true;
        gotReward = false;
        MonoBehaviour.print("HandleRewardBasedVideoStarted event received");
    }

    /// <summary>
    /// The order is: request the next video, tell the grid to continue or not based on gotReward,
    /// then reset the flag. HandleRewardBasedVideoRewarded has already called WantContGameAfterAd,
    /// so a rewarded view calls it twice.
    /// </summary>
    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        isAwayInAd = false;
        MonoBehaviour.print("HandleRewardBasedVideoClosed event received gotReward=" + gotReward);
        RequestRewardBasedVideoAdmob();

        if (gotReward) {
            mainGrid.WantContGameAfterAd();
        } else {
            mainGrid.WantNotContGameAfterAdFail();
        }
        gotReward = false;
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        string result = args.Type;
        double amount = args.Amount;
        MonoBehaviour.print(
            "HandleRewardBasedVideoRewarded event received for "
                        + amount.ToString() + " " + result);
        gotReward = true;

        mainGrid.WantContGameAfterAd ();
    }

    /// <summary>
    /// Shared by the AdMob and MoPub reward paths; set by the reward events and read by the closed
    /// handlers.
    /// </summary>
    bool gotReward = false;

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        isAwayInAd = false;
        MonoBehaviour.print("HandleRewardBasedVideoLeftApplication event received");
    }

    // Handle interstitial loaded event.
    private void onInterstitialLoaded(string adUnitId)
    {
        // Sets both the ready flag that ShowInterstitialMopub checks and the failure flag it uses
        // to decide on a new request.
        MonoBehaviour.print("onInterstitialLoaded");
        mopubInterReady = true;
		mopubInterFailed = false;
    }
	
    // Handle interstitial failed event.
    private void onInterstitialFailed(string errorMsg)
    {
        MonoBehaviour.print("onInterstitialFailed "+errorMsg);
		mopubInterFailed = true;
    }

    private void onInterstitialDismissed(string adUnitId)
    {
        isAwayInAd = false;
        RequestInterstitialMopub();
    }

	/// <summary>
	/// An expired interstitial can no longer be shown, so readiness drops and a new one is
	/// requested at once.
	/// </summary>
	private void interstitialDidExpire(string adUnitId)
	{
        mopubInterReady = false;
        RequestInterstitialMopub();
	}

    private void onInterstitialShown(string adUnitId)
    {
        isAwayInAd = true;
    }

    private void onInterstitialClicked(string adUnitId)
    {}

    // Handle reward based video loaded event.
    private void onRewardedVideoLoaded(string adUnitId)
    {
		mopubRewardReady = true;
		mopubRewardFailed = false;
        MonoBehaviour.print("onRewardedVideoLoaded");
    }
	
    // Handle reward based video failed event.
    private void onRewardedVideoFailed(string errorMsg)
    {
        MonoBehaviour.print("onRewardedVideoFailed " + errorMsg);
		mopubRewardFailed = true;
        isAwayInAd = false;

		if (mainGrid != null) mainGrid.WantContGameAfterAd();
    }

    /// <summary>
    /// Same as interstitial expiry: readiness drops and a fresh rewarded video is requested
    /// immediately.
    /// </summary>
    private void onRewardedVideoExpired(string adUnitId)
    {
        MonoBehaviour.print("onRewardedVideoExpired");
        mopubRewardReady = false;
        RequestRewardBasedVideoMopub();
    }

    private void onRewardedVideoShown(string adUnitId)
    {
        MonoBehaviour.print("onRewardedVideoShown");
        isAwayInAd = true;
    }

    /// <summary>
    /// Clears isAwayInAd, so a later closed event does not report to the grid a second time.
    /// </summary>
    private void onRewardedVideoFailedToPlay(string adUnitId)
    {
        MonoBehaviour.print("onRewardedVideoFailedToPlay");
        isAwayInAd = false;
        gotReward = false;
        mainGrid.WantNotContGameAfterAdFail();
    }

    private void onRewardedVideoReceivedReward(MoPubManager.RewardedVideoData rewardedVideoData)
    {
        MonoBehaviour.print("onRewardedVideoReceivedReward");
        gotReward = true;

        mainGrid.WantContGameAfterAd();
    }

    /// <summary>
    /// Reports only if isAwayInAd is still true from onRewardedVideoShown, since a failure to play
    /// has already cleared it and told the grid. A granted reward leads to WantContGameAfterAd;
    /// otherwise the grid is told the ad failed. The next rewarded video is requested either way.
    /// </summary>
    private void onRewardedVideoClosed(string adUnitId)
    {
        MonoBehaviour.print("onRewardedVideoClosed");
        RequestRewardBasedVideoMopub();
        if (isAwayInAd) {
            isAwayInAd = false;
            if (gotReward) {
                mainGrid.WantContGameAfterAd();
            }
            else {
                mainGrid.WantNotContGameAfterAdFail();
            }
        }
    }

    private void onRewardedVideoLeavingApplication(string adUnitId)
    {
    }
}
