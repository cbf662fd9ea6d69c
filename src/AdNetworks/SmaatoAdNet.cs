/*
 * Registers two Android-only factories that adapt Smaato Java ads to the provider's function
 * bundles: SmaatoAdNet for banners and interstitials, and SmaatoVideoAdNet for skippable videos
 * used as interstitials and for rewarded videos. Each setup first creates the listener proxy and
 * attaches loggers if logging is on. It then turns the listener's callbacks into a CacheResult
 * subject that carries load outcomes. The ad itself is a Future built on the UI thread, so load,
 * show and hide are chained with onComplete and run once that ad exists. Both factories share
 * smaatoInterstitialFns, which is generic over the ad type.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>Smaato banners and interstitials.</summary>
  public class SmaatoAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Smaato;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<SmaatoCfg>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => createData(initData.cfg.smaato),
        setupBanners: (cfg, type) => {
          var listener = new SmaatoBannerAdListener();
          var stateListener = new SmaatoBannerStateListener();
          // The logging flag is read once, at setup, so switching it on later adds no loggers to
          // this listener.
          if (LORVARELGame.adNetworkLogging.value) {
            listener.bannerReady += logger0(NETWORK, "banner bannerReady");
            listener.bannerNoFill += logger0(NETWORK, "banner bannerNoFill");
            listener.bannerLoadFailed += loggerAct<string>(NETWORK, "banner bannerLoadFailed");
            stateListener.willOpenLandingPage += logger0(NETWORK, "banner willOpenLandingPage");
            stateListener.willCloseLandingPage += logger0(NETWORK, "banner willCloseLandingPage");
          }
          // Banners keep no fill and a load error apart (NoFill vs Fail), whereas the interstitial
          // path below only has ready and failed.
          var cacheResult = new Subject<CacheResult>();
          listener.bannerReady += () => cacheResult.push(CacheResult.Ad);
          listener.bannerNoFill += () => cacheResult.push(CacheResult.NoFill);
          listener.bannerLoadFailed += _ => cacheResult.push(CacheResult.Fail);
          // Only BannerCfg.Type.Top puts the banner at the top; every other type places it at the
          // bottom.
          var banner = SmaatoBanner.a(cfg, type == BannerCfg.Type.Top, listener, stateListener);
          // Unlike the SuperAwesome banner setup, no availability function is passed here, so load
          // outcomes reach the caller only through cacheResult.
          return bannerFnsWithoutCheck(
            NETWORK,
            load: () => banner.onComplete(b => b.load()),
            show: () => banner.onComplete(b => b.show()),
            hide: () => banner.onComplete(b => b.hide()),
            bannerLoaded: cacheResult
          );
        },
        setupInterstitials: cfg => {
          var listener = new SmaatoInterstitialAdListener();
          return smaatoInterstitialFns(
            NETWORK, "interstitial", SmaatoInterstitial.a(cfg, listener), listener
          );
        }
      );

    /// <summary>
    /// Interstitials of either Smaato partner: the listener's ready and failed callbacks are the
    /// load results, its show, landing page and close callbacks the events of a show.
    /// </summary>
    internal static InterstitialFns smaatoInterstitialFns<A>(
      AdNetwork network, string name, Future<A> ad, SmaatoInterstitialAdListener listener
    ) where A : SmaatoAd {
      if (LORVARELGame.adNetworkLogging.value) logListener(network, name, listener);
      var cacheResult = new Subject<CacheResult>();
      listener.readyToShow += () => cacheResult.push(CacheResult.Ad);
      listener.failedToLoadAd += () => cacheResult.push(CacheResult.Fail);
      // One set of event subjects serves every show of this interstitial; each show hands its own
      // report to it.
      var events = new SingleSubscriberAdEventListeners();
      listener.willShow += () => events.shown.push(F.unit);
      listener.willOpenLandingPage += () => events.clicked.push(F.unit);
      listener.willClose += () => events.closed.push(F.unit);
      return interstitialFns(
        network,
        () => ad.onComplete(a => a.load()),
        report => {
          // The report is subscribed before show is queued, so the willShow of this show already
          // has a subscriber.
          events.subscribe(report);
          ad.onComplete(a => a.show());
        },
        cacheResult
      );
    }

    /// <summary>
    /// Adds one logger per interstitial callback, labelled with name, so interstitial, video and
    /// rewarded entries can be told apart in the log.
    /// </summary>
    internal static void logListener(
      AdNetwork network, string name, SmaatoInterstitialAdListener listener
    ) {
      listener.readyToShow += logger0(network, $"{name} readyToShow");
      listener.failedToLoadAd += logger0(network, $"{name} failedToLoadAd");
      listener.willShow += logger0(network, $"{name} willShow");
      listener.willOpenLandingPage += logger0(network, $"{name} willOpenLandingPage");
      listener.willClose += logger0(network, $"{name} willClose");
    }
  }

  /// <summary>
  /// Smaato videos: skippable videos as interstitials, and rewarded videos.
  /// </summary>
  public class SmaatoVideoAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.SmaatoVideo;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<SmaatoCfg>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => createData(initData.cfg.smaato),
        setupInterstitials: cfg => {
          // The VAST listener is passed where a SmaatoInterstitialAdListener is expected, so
          // videos reuse the interstitial wiring unchanged.
          var listener = new SmaatoVASTAdListener();
          return SmaatoAdNet.smaatoInterstitialFns(
            NETWORK, "video", SmaatoInterstitialVideo.a(cfg, listener), listener
          );
        },
        setupRewarded: cfg => {
          var listener = new SmaatoRewardedVideoListener();
          if (LORVARELGame.adNetworkLogging.value) {
            SmaatoAdNet.logListener(NETWORK, "rewarded", listener);
            listener.rewardedVideoCompleted += logger0(NETWORK, "rewarded rewardedVideoCompleted");
          }
          var video = SmaatoRewardedVideo.a(cfg, listener);
          // A loaded video stays ready until it is shown or a later load fails.
          var ready = false;
          var onAvailabilityChange = new Subject<CacheResult>();
          listener.readyToShow += () => {
            ready = true;
            onAvailabilityChange.push(CacheResult.Ad);
          };
          listener.failedToLoadAd += () => {
            ready = false;
            onAvailabilityChange.push(CacheResult.Fail);
          };
          // ready drops as soon as a show starts, so one loaded video is not offered twice:
          // readyToShow then willShow leaves available() false until the next readyToShow.
          listener.willShow += () => { ready = false; };

          Fn<Future<bool>> showAndListenForResult = () =>
            Future<bool>.async((p, f) => {
              // Completion comes before close, so a watched video yields true and a video closed
              // early yields false.
              Action onCompleted = () => p.tryComplete(true);
              // tryComplete lets only the first of the two count: completed then close gives true,
              // and the later false is ignored.
              Action onClose = () => p.tryComplete(false);
              listener.rewardedVideoCompleted += onCompleted;
              listener.willClose += onClose;
              // Once the result is set, both handlers are removed, so callbacks from a later show
              // cannot reach this promise and handlers do not pile up on the listener.
              f.onComplete(_ => {
                listener.rewardedVideoCompleted -= onCompleted;
                listener.willClose -= onClose;
              });
              // The handlers are attached before show is queued on the video's future, so no
              // callback of this show is missed.
              video.onComplete(v => v.show());
            });

          // available reads the flag kept by the callbacks above rather than asking the Java
          // object.
          return rewardedFns(
            NETWORK,
            load: () => video.onComplete(v => v.load()),
            showAndListenForResult: showAndListenForResult,
            onAvailabilityChange: onAvailabilityChange,
            available: () => ready
          );
        }
      );
  }
}
