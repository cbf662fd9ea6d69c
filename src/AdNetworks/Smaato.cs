using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// A Smaato ad object: its Java object, with the publisher, ad space and request settings
  /// applied. Build it on the Android UI thread.
  /// </summary>
  public abstract class SmaatoAd {
    protected readonly AndroidJavaObject java;

    protected SmaatoAd(
      AndroidJavaObject java, long publisherId, int adSpaceId, bool coppa, string searchQuery,
      string keywordList
    ) {
      this.java = java;
      var adSettings = java.Call<AndroidJavaObject>("getAdSettings");
      adSettings.Call("setPublisherId", publisherId);
      adSettings.Call("setAdspaceId", (long) adSpaceId);
      var userSettings = java.Call<AndroidJavaObject>("getUserSettings");
      userSettings.Call("setCOPPA", coppa);
      userSettings.Call("setSearchQuery", searchQuery);
      userSettings.Call("setKeywordList", keywordList);
    }

    /// <summary>Requests a new ad; the listener tells how it went.</summary>
    public void load() => AndroidActivity.runOnUI(() => java.Call("asyncLoadNewBanner"));

    public void show() => AndroidActivity.runOnUI(() => java.Call("show"));
  }

  /// <summary>A Smaato full-screen interstitial.</summary>
  public class SmaatoInterstitial : SmaatoAd {
    public static Future<SmaatoInterstitial> a(
      SmaatoCfg cfg, SmaatoInterstitialAdListener listener
    ) => AndroidActivity.runOnUI(() => {
      var result = new SmaatoInterstitial(
        new AndroidJavaObject(
          "com.smaato.soma.interstitial.Interstitial", AndroidActivity.current.java
        ), cfg
      );
      result.java.Call("setInterstitialAdListener", listener);
      return result;
    });

    SmaatoInterstitial(AndroidJavaObject java, SmaatoCfg cfg) : base(
      java, cfg.publisherId, cfg.interstitialAdSpaceId, cfg.bannerEnableCoppa,
      cfg.bannerSearchQuery, cfg.bannerKeywordList
    ) { }
  }

  /// <summary>A Smaato rewarded video.</summary>
  public class SmaatoRewardedVideo : SmaatoAd {
    public static Future<SmaatoRewardedVideo> a(
      SmaatoCfg cfg, SmaatoRewardedVideoListener listener
    ) => AndroidActivity.runOnUI(() => {
      var result = new SmaatoRewardedVideo(
        new AndroidJavaObject(
          "com.smaato.soma.video.RewardedVideo", AndroidActivity.current.java
        ), cfg
      );
      result.java.Call("setRewardedVideoListener", listener);
      return result;
    });

    SmaatoRewardedVideo(AndroidJavaObject java, SmaatoCfg cfg) : base(
      java, cfg.publisherId, cfg.rewardedAdSpaceId, cfg.bannerEnableCoppa,
      cfg.bannerSearchQuery, cfg.bannerKeywordList
    ) { }
  }

  /// <summary>
  /// A Smaato banner in the game's Java banner holder, which places it at the top or bottom of
  /// the screen and reports its loads to an IUnitySmaatoListener.
  /// </summary>
  public class SmaatoBanner : SmaatoAd {
    public static Future<SmaatoBanner> a(
      SmaatoCfg cfg, bool isTop, SmaatoBannerAdListener listener,
      SmaatoBannerStateListener stateListener
    ) => AndroidActivity.runOnUI(() => {
      var result = new SmaatoBanner(
        new AndroidJavaObject(
          "com.beltelor.smaato.UnitySmaatoBanner", AndroidActivity.current.java, isTop, listener
        ), cfg
      );
      result.java.Call("setBannerStateListener", stateListener);
      return result;
    });

    SmaatoBanner(AndroidJavaObject java, SmaatoCfg cfg) : base(
      java, cfg.publisherId, cfg.bannerAdSpaceId, cfg.bannerEnableCoppa,
      cfg.bannerSearchQuery, cfg.bannerKeywordList
    ) { }

    public void hide() => AndroidActivity.runOnUI(() => java.Call("hide"));
  }
}
