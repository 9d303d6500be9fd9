namespace GoogleMobileAds.Api
{
  /// <summary>
  /// A specification of the expected content of a native ad.
  /// </summary>
  public enum NativeAdType : int
  {
    /// <summary>
    /// A white-listed format for displaying native ads.
    /// </summary>
    CustomTemplate,
  }
}
