using System;
using JetBrains.Annotations;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Proxy for the game's Java LoopMe listener, which the Java banner and interstitial of
  /// com.beltelor.loopme report to; calls are routed by method name.
  /// </summary>
  public class LoopMeAdListener : BaseAdListener {
    public event Action
      adLoadSucceeded, adDismissed, adDisplayed, adInteraction, adRewardActionCompleted,
      userLeftApplication, adReceived, adDisplayFailed, adWillDisplay, onExpire;
    public event Act<string> adLoadFailed;

    public LoopMeAdListener() : base("com.beltelor.loopme.LoopMeAdListener") { }

    [UsedImplicitly] void onAdLoadSucceeded() => invoke(() => adLoadSucceeded);
    [UsedImplicitly] void onAdLoadFailed(string message) => invoke(() => adLoadFailed, message);
    [UsedImplicitly] void onAdDismissed() => invoke(() => adDismissed);
    [UsedImplicitly] void onAdDisplayed() => invoke(() => adDisplayed);
    [UsedImplicitly] void onAdInteraction() => invoke(() => adInteraction);
    [UsedImplicitly] void onAdRewardActionCompleted() => invoke(() => adRewardActionCompleted);
    [UsedImplicitly] void onUserLeftApplication() => invoke(() => userLeftApplication);
    [UsedImplicitly] void onAdReceived() => invoke(() => adReceived);
    [UsedImplicitly] void onAdDisplayFailed() => invoke(() => adDisplayFailed);
    [UsedImplicitly] void onAdWillDisplay() => invoke(() => adWillDisplay);
    [UsedImplicitly] void onAdExpired() => invoke(() => onExpire);
  }

  /// <summary>
  /// Wraps the Java LoopMe banner, placed at the top or bottom of the screen; every call is
  /// marshalled to the Android UI thread.
  /// </summary>
  public class LoopMeBanner : IBannerAd {
    AndroidJavaObject banner;

    public LoopMeBanner(string appKey, bool isTop, LoopMeAdListener listener) {
      // Built on the UI thread; load and visibility changes are queued behind it.
      AndroidActivity.runOnUI(() => {
        banner = new AndroidJavaObject(
          "com.beltelor.loopme.LoopMeBanner",
          AndroidActivity.current.java, appKey, isTop, listener
        );
      });
    }

    public void load() => AndroidActivity.runOnUI(() => banner.Call("load"));

    public void setVisibility(bool visible) =>
      AndroidActivity.runOnUI(() => banner.Call("setVisibility", visible));
  }

  /// <summary>
  /// Wraps the Java LoopMe interstitial (also used for rewarded ads); every call is marshalled to
  /// the Android UI thread.
  /// </summary>
  public class LoopMeInterstitial : IInterstitialAd {
    AndroidJavaObject interstitial;

    public LoopMeInterstitial(string appKey, LoopMeAdListener listener) {
      AndroidActivity.runOnUI(() => {
        interstitial = new AndroidJavaObject(
          "com.beltelor.loopme.LoopMeInterstitial",
          AndroidActivity.current.java, appKey, listener
        );
      });
    }

    public void load() => AndroidActivity.runOnUI(() => interstitial.Call("load"));

    public void show() => AndroidActivity.runOnUI(() => interstitial.Call("show"));

    /// <summary>False until the UI thread has built the Java object.</summary>
    public bool ready => interstitial != null && interstitial.Call<bool>("isReady");
  }
}
