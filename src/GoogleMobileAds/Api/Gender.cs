namespace GoogleMobileAds.Api
{
  /// <summary>
  /// The gender of the ad request.
  /// </summary>
  public enum Gender : int
  {
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown,

    /// <summary>
    /// Male
    /// </summary>
    Male,

    /// <summary>
    /// Female
    /// </summary>
    Female,
  }
}
