using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// The GameObject component that the RevMob SDK calls back by name (SendMessage), turned into
  /// the session future and the load and finish streams of each ad kind.
  /// </summary>
  public class RevMobCallbacks : MonoBehaviour {
    const AdNetwork NETWORK = AdNetwork.RevMob;
    // The adType argument of the banner and fullscreen callbacks.
    const string BANNER = "Banner", FULLSCREEN = "Fullscreen";

    readonly Promise<Unit> sessionStartedPromise;
    /// <summary>Completes when the SDK session has started; ads can be created from then on.</summary>
    public readonly Future<Unit> sessionStarted;

    readonly Subject<Unit>
      _bannerReceived = new Subject<Unit>(), _bannerFailed = new Subject<Unit>(),
      _interstitialReceived = new Subject<Unit>(), _interstitialFailed = new Subject<Unit>(),
      _incentivizedReceived = new Subject<Unit>(), _incentivizedFailed = new Subject<Unit>(),
      _incentivizedFinished = new Subject<Unit>(), _adClosed = new Subject<Unit>();

    public IObservable<Unit> bannerReceived => _bannerReceived;
    public IObservable<Unit> bannerFailed => _bannerFailed;
    public IObservable<Unit> interstitialReceived => _interstitialReceived;
    public IObservable<Unit> interstitialFailed => _interstitialFailed;
    public IObservable<Unit> incentivizedReceived => _incentivizedReceived;
    public IObservable<Unit> incentivizedFailed => _incentivizedFailed;
    /// <summary>A rewarded video was watched to its end.</summary>
    public IObservable<Unit> incentivizedFinished => _incentivizedFinished;
    /// <summary>The user closed an ad; a rewarded video closed before its end gives no reward.</summary>
    public IObservable<Unit> adClosed => _adClosed;

    public RevMobCallbacks() {
      sessionStarted = Future<Unit>.async(out sessionStartedPromise);
    }

    static void log(string callback, string arg) {
      if (LORVARELGame.adNetworkLogging.value)
        AdNetworkProviderHelpers.log(NETWORK, callback, arg);
    }

    [UsedImplicitly]
    void SessionIsStarted(string arg) {
      log(nameof(SessionIsStarted), arg);
      sessionStartedPromise.tryComplete(F.unit);
    }

    [UsedImplicitly]
    void SessionNotStarted(string error) {
      // Nothing can be created without a session, so this is worth a warning.
      Log.warn($"[{NETWORK}] session not started: {error}");
    }

    [UsedImplicitly]
    void AdDidReceive(string adType) {
      log(nameof(AdDidReceive), adType);
      switch (adType) {
        case BANNER: _bannerReceived.push(F.unit); break;
        case FULLSCREEN: _interstitialReceived.push(F.unit); break;
      }
    }

    [UsedImplicitly]
    void AdDidFail(string adType) {
      log(nameof(AdDidFail), adType);
      switch (adType) {
        case BANNER: _bannerFailed.push(F.unit); break;
        case FULLSCREEN: _interstitialFailed.push(F.unit); break;
      }
    }

    [UsedImplicitly]
    void RewardedVideoLoaded(string arg) {
      log(nameof(RewardedVideoLoaded), arg);
      _incentivizedReceived.push(F.unit);
    }

    [UsedImplicitly]
    void RewardedVideoNotCompletelyLoaded(string arg) {
      log(nameof(RewardedVideoNotCompletelyLoaded), arg);
      _incentivizedFailed.push(F.unit);
    }

    [UsedImplicitly]
    void RewardedVideoFinished(string arg) {
      log(nameof(RewardedVideoFinished), arg);
      _incentivizedFinished.push(F.unit);
    }

    [UsedImplicitly]
    void UserClosedTheAd(string adType) {
      log(nameof(UserClosedTheAd), adType);
      _adClosed.push(F.unit);
    }

    // The SDK sends these too; the game only logs them.
    [UsedImplicitly] void AdDisplayed(string adType) => log(nameof(AdDisplayed), adType);
    [UsedImplicitly] void UserClickedInTheAd(string adType) => log(nameof(UserClickedInTheAd), adType);
    [UsedImplicitly] void VideoStarted(string arg) => log(nameof(VideoStarted), arg);
    [UsedImplicitly] void RewardedVideoStarted(string arg) => log(nameof(RewardedVideoStarted), arg);
  }
}
