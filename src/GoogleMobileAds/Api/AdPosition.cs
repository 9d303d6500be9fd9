namespace GoogleMobileAds.Api
{
  /// <summary>
  /// The position constants for advertisement.
  /// </summary>
  public enum AdPosition : int
  {
    /// <summary>
    /// Top
    /// </summary>
    Top,

    /// <summary>
    /// Bottom
    /// </summary>
    Bottom,

    /// <summary>
    /// Top Left
    /// </summary>
    TopLeft,

    /// <summary>
    /// Top Right
    /// </summary>
    TopRight,

    /// <summary>
    /// Bottom Left
    /// </summary>
    BottomLeft,

    /// <summary>
    /// Bottom Right
    /// </summary>
    BottomRight,

    /// <summary>
    /// Center
    /// </summary>
    Center,
  }
}
