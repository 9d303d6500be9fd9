namespace GoogleMobileAds.Common
{
  /// <summary>
  /// An interface that defines the behavior of Mobile Ads SDK's client.
  /// </summary>
  public interface IMobileAdsClient
  {
    /// <summary>
    /// Initialize the Google Mobile Ads SDK.
    /// </summary>
    /// <param name="appId">Native Android APPLICATION_ID.</param>
    void Initialize(string appId);

    /// <summary>
    /// Sets the application's volume.
    /// </summary>
    /// <param name="volume">The application's volume.</param>
    void SetApplicationVolume(float volume);

    /// <summary>
    /// Mutes the application's volume.
    /// </summary>
    /// <param name="muted">Whether the application's volume is muted.</param>
    void SetApplicationMuted(bool muted);

    /// <summary>
    /// Sets a value indicating whether the Google Mobile Ads SDK should pause
    /// all ads on an application pause event.
    /// </summary>
    /// <param name="pause">Whether the SDK should pause on background.</param>
    void SetiOSAppPauseOnBackground(bool pause);
  }
}
