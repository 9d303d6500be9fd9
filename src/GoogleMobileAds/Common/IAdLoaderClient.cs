/*
 * LoadAd starts a request; its outcome arrives through the failure or custom-native-template
 * loaded event.
 */
namespace GoogleMobileAds.Common
{
  using System;
  using GoogleMobileAds.Api;

  public interface IAdLoaderClient
  {
    event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

    void LoadAd(AdRequest request);
  }
}
