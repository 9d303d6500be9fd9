/*
 * Contract for a loaded custom native template ad: callers read its template ID and its text and
 * image assets by name, then report impressions and clicks back through it.
 */
namespace GoogleMobileAds.Common
{
  using System.Collections.Generic;

  /// <summary>
  /// ICustomNativeTemplateClient definition. IClient class for CustomNativeAd.
  /// </summary>
  public interface ICustomNativeTemplateClient
  {
    /// <summary>
    /// Identifies which custom template this ad was built from.
    /// </summary>
    string GetTemplateId();

    /// <summary>
    /// Returns the image stored under an asset name as raw bytes; names come from
    /// GetAvailableAssetNames.
    /// </summary>
    byte[] GetImageByteArray(string key);

    /// <summary>
    /// Gets the all asset names.
    /// </summary>
    /// <returns>The all asset names.</returns>
    List<string> GetAvailableAssetNames();

    /// <summary>
    /// Retrieves the text for a specified string resource.
    /// </summary>
    /// <param name="key">The name of the string resource.</param>
    /// <returns>The text of the resource, if it exists; otherwise,
    /// <see langword="null"/></returns>
    string GetText(string key);

    /// <summary>
    /// Performs click action represented by the passed assetName.
    /// </summary>
    /// <param name="assetName">Asset name.</param>
    void PerformClick(string assetName);

    /// <summary>
    /// Records the impression.
    /// </summary>
    void RecordImpression();
  }
}
