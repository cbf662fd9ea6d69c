/*
 * Wraps the Smaato Android SDK through AndroidJavaObject: a factory builds the native video
 * interstitial on the UI thread, and listener classes receive Java callbacks and re-raise them as
 * C# events. Each listener passes the Java class name it stands for to BaseAdListener. Its
 * callback methods have no C# callers and are marked UsedImplicitly for that reason. The
 * interstitial listener also keeps a reactive flag telling whether an ad is showing; will-show
 * sets it and will-close clears it.
 */
using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class SmaatoInterstitialVideo : SmaatoAd {
    /// <summary>
    /// Returns a Future that completes once the lambda has run on the Android UI thread; the native
    /// Video object is created with the current activity, and cfg.videoAdSpaceId is its ad space.
    /// </summary>
    public static Future<SmaatoInterstitialVideo> a(
      SmaatoCfg cfg,
      SmaatoVASTAdListener listener
    ) {
      return AndroidActivity.runOnUI(() => {
        var result = new SmaatoInterstitialVideo(
          new AndroidJavaObject(
            "com.smaato.soma.video.Video",
            AndroidActivity.current.java
          ), cfg, cfg.videoAdSpaceId
        );
        // The VAST listener is attached before the object leaves the factory, so callers never
        // hold a video without a listener.
        result.setVastAdListener(listener);
        result.setVideoSkipInterval(5);
        return result;
      });
    }

    /// <summary>
    /// Publisher id comes from cfg, but the COPPA flag, search query and keyword list are read from
    /// the banner fields, so video ads share those settings with banners.
    /// </summary>
    protected SmaatoInterstitialVideo(
      AndroidJavaObject java, 
      SmaatoCfg cfg, 
      int adSpaceId
    ) : base(
      java, cfg.publisherId, 
      adSpaceId, 
      cfg.bannerEnableCoppa, 
      cfg.bannerSearchQuery, 
      cfg.bannerKeywordList
    ) { }

    /// <summary>
    /// Forwards the value unchanged to the native method of the same name; the factory passes 5.
    /// </summary>
    protected void setVideoSkipInterval(int interval) {
      java.Call("setVideoSkipInterval", interval);
    }

    void setVastAdListener(SmaatoVASTAdListener listener) {
      java.Call("setVastAdListener", listener);
    }
  }

  public class SmaatoInterstitialAdListener : BaseAdListener {
    /// <summary>
    /// Starts false and changes only in onWillShow and onWillClose; outside code sees it read-only
    /// through showing.
    /// </summary>
    readonly IRxRef<bool> _showing = RxRef.a(false);
    public IRxVal<bool> showing => _showing;

    public event Action readyToShow;
    public event Action willShow;
    public event Action willOpenLandingPage;
    public event Action willClose;
    public event Action failedToLoadAd;

    /// <summary>
    /// The protected constructor lets the VAST and rewarded listeners bind to their own Java class
    /// while reusing these callbacks.
    /// </summary>
    public SmaatoInterstitialAdListener() : this("com.smaato.soma.interstitial.InterstitialAdListener") { }

    protected SmaatoInterstitialAdListener(string className) : base(className) { }

    [UsedImplicitly]
    protected void onReadyToShow() {
      invoke(() => readyToShow);
    }

    [UsedImplicitly]
    protected void onFailedToLoadAd() {
      invoke(() => failedToLoadAd);
    }

    [UsedImplicitly]
    protected void onWillOpenLandingPage() {
      invoke(() => willOpenLandingPage);
    }

    [UsedImplicitly]
    protected void onWillClose() {
      // The flag is cleared before the event fires, so a willClose handler that reads showing
      // already sees false.
      _showing.value = false;
      invoke(() => willClose);
    }

    [UsedImplicitly]
    protected void onWillShow() {
      // Set before willShow fires, so handlers see true.
      _showing.value = true;
      invoke(() => willShow);
    }
  }

  public class SmaatoBannerStateListener : BaseAdListener {
    public event Action willOpenLandingPage;
    public event Action willCloseLandingPage;

    public SmaatoBannerStateListener() : base("com.smaato.soma.BannerStateListener") { }

    [UsedImplicitly]
    void onWillOpenLandingPage(AndroidJavaObject paramBaseView) {
      invoke(() => willOpenLandingPage);
    }

    [UsedImplicitly]
    void onWillCloseLandingPage(AndroidJavaObject paramBaseView) {
      invoke(() => willCloseLandingPage);
    }
  }

  public class SmaatoBannerAdListener : BaseAdListener {
    public event Action bannerReady;
    public event Action bannerNoFill;
    /// <summary>
    /// Carries the error code string that the Java side passes to onBannerLoadFailed.
    /// </summary>
    public event Act<string> bannerLoadFailed;

    /// <summary>
    /// Binds to a Java interface outside the com.smaato packages, unlike the other listeners.
    /// </summary>
    public SmaatoBannerAdListener() : base("com.beltelor.smaato.IUnitySmaatoListener") { }

    [UsedImplicitly]
    void onBannerReady() => invoke(() => bannerReady);
    
    [UsedImplicitly]
    void onBannerLoadFailed(string errorCode) =>
      invoke(() => bannerLoadFailed, errorCode);

    [UsedImplicitly]
    void onNoFill() => invoke(() => bannerNoFill);
  }

  /// <summary>
  /// Adds no callbacks; it inherits the interstitial ones and only changes the Java class name.
  /// </summary>
  public class SmaatoVASTAdListener : SmaatoInterstitialAdListener {
    public SmaatoVASTAdListener() : base("com.smaato.soma.video.VASTAdListener") { }

    protected SmaatoVASTAdListener(string className) : base(className) { }
  }

  /// <summary>
  /// Adds start, quartile and completion events on top of the interstitial callbacks inherited
  /// through the VAST listener.
  /// </summary>
  public class SmaatoRewardedVideoListener : SmaatoVASTAdListener {
    public event Action rewardedVideoStarted;
    public event Action firstQuartileCompleted;
    public event Action secondQuartileCompleted;
    public event Action thirdQuartileCompleted;
    public event Action rewardedVideoCompleted;

    public SmaatoRewardedVideoListener() : base("com.smaato.soma.video.RewardedVideoListener") { }

    [UsedImplicitly]
    void onRewardedVideoStarted() {
      invoke(() => rewardedVideoStarted);
    }

    [UsedImplicitly]
    void onFirstQuartileCompleted() {
      invoke(() => firstQuartileCompleted);
    }
    [UsedImplicitly]
    void onSecondQuartileCompleted() {
      invoke(() => secondQuartileCompleted);
    }
    [UsedImplicitly]
    void onThirdQuartileCompleted() {
      invoke(() => thirdQuartileCompleted);
    }
    [UsedImplicitly]
    void onRewardedVideoCompleted() {
      invoke(() => rewardedVideoCompleted);
    }
  }
}
