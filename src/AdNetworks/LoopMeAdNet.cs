/*
 * Connects the LoopMe SDK to the game's ad network provider framework, on Android only. The
 * initializer reads the LoopMe config and creates one listener each for banners, interstitials and
 * rewarded ads. It bundles these listeners with the config into FactoryData, which the setup
 * callbacks later receive and subscribe to. Each setup callback turns listener events into Subject
 * pushes or Future completions for the shared helper functions. Ads created from the debug console
 * are given the same listeners as the regular ads.
 */
using System;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public class LoopMeAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Attaches a logging handler, prefixed with the ad kind, to each listener event named here;
    /// only adLoadFailed passes its message to the log, and onExpire is not logged.
    /// </summary>
    private static void setupDebugListeners(AdNetwork NETWORK, string prefix, LoopMeAdListener listener) {
      listener.adLoadSucceeded += logger0(NETWORK, prefix + " adLoadSucceeded");
      listener.adDismissed += logger0(NETWORK, prefix + " adDismissed");
      listener.adDisplayed += logger0(NETWORK, prefix + " adDisplayed");
      listener.adInteraction += logger0(NETWORK, prefix + " adInteraction");
      listener.adLoadFailed += message => log(NETWORK, prefix + " adLoadFailed", message);
      listener.adRewardActionCompleted += logger0(NETWORK, prefix + " adRewardActionCompleted");
      listener.userLeftApplication += logger0(NETWORK, prefix + " userLeftApplication");
      listener.adReceived += logger0(NETWORK, prefix + " adReceived");
      listener.adDisplayFailed += logger0(NETWORK, prefix + " adDisplayFailed");
      listener.adWillDisplay += logger0(NETWORK, prefix + " adWillDisplay");
    }

    public static AdNetworkProvider.IFactory factory(
      AdNetwork NETWORK, Fn<LORVARELConfig, LoopMeCfg> getCfg
    ) => new AdNetworkProvider.Factory<FactoryData>(
      NETWORK,

      supportedPlatforms: new[] { RuntimePlatform.Android },

      initializer: initData => {
        var cfg = getCfg(initData.cfg);
        var bannerListener = new LoopMeAdListener();
        var interstitialListener = new LoopMeAdListener();
        var rewardedListener = new LoopMeAdListener();

        // The flag is checked once at initialization, so turning logging on or off later neither
        // adds nor removes these handlers.
        if (LORVARELGame.adNetworkLogging.value) {
          setupDebugListeners(NETWORK, "banner", bannerListener);
          setupDebugListeners(NETWORK, "interstitial", interstitialListener);
          setupDebugListeners(NETWORK, "rewarded", rewardedListener);
        }

        // Runs each time the console is shown; isTopBanner is a fresh local for each showing and
        // starts as false.
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor(NETWORK.ToString());

          var isTopBanner = false;
          foreach (var b in DConsole.bools) {
            // Each entry captures its own b, since C# foreach variables are per iteration; the
            // banner factory below reads isTopBanner only when invoked, so the latest choice
            // applies.
            registrar.register($"top banner={b}", () => { isTopBanner = b; });
          }

          registerBannerDConsole(registrar, "banner",
            () => new LoopMeBanner(cfg.bannerAppKey, isTopBanner, bannerListener));

          registerInterstitialDConsole(registrar, "interstitial",
            () => new LoopMeInterstitial(cfg.interstitialAppKey, interstitialListener));

          registerInterstitialDConsole(registrar, "rewarded",
            () => new LoopMeInterstitial(cfg.rewardedAppKey, rewardedListener));
        };

        return createData(new FactoryData(
          bannerListener, interstitialListener, rewardedListener, cfg
        ));
      },

      // Banner
      setupBanners: (data, type) => {
        // The banner, isShowing and the subject are created per call, but the handlers attach to
        // the banner listener shared through FactoryData.
        var isTop = type == BannerCfg.Type.Top;
        bool isShowing = false;
        var banner = new LoopMeBanner(data.cfg.bannerAppKey, isTop, data.bannerListener);
        Subject<CacheResult> bannerLoaded = new Subject<CacheResult>();
        // Load results are pushed only while the banner is hidden, so a load that completes while
        // it is visible is not reported to bannerLoaded.
        data.bannerListener.adLoadSucceeded += () => { if(!isShowing)bannerLoaded.push(CacheResult.Ad); };
        data.bannerListener.adLoadFailed += _ => { if(!isShowing)bannerLoaded.push(CacheResult.Fail); };

        return bannerFnsWithoutCheck(NETWORK,
          // load:
          banner.load,
          // show:
          () => {
            banner.setVisibility(true);
            isShowing = true;
          },
          // hide:
          () => {
            banner.setVisibility(false);
            isShowing = false;
          },
          bannerLoaded
        );
      },
      
      // Interstitial
      setupInterstitials: data => {
        var cacheResult = new Subject<CacheResult>();
        var interstitial = new LoopMeInterstitial(
          data.cfg.interstitialAppKey, data.interstitialListener
        );
        data.interstitialListener.adLoadFailed += _ => cacheResult.push(CacheResult.Fail);
        data.interstitialListener.adLoadSucceeded += () => cacheResult.push(CacheResult.Ad);
        data.interstitialListener.onExpire += () => cacheResult.push(CacheResult.Expired);
        // Display, click and dismiss events become shown, clicked and closed pushes that
        // standardInterstitialFns consumes.
        var listeners = new SingleSubscriberAdEventListeners();
        data.interstitialListener.adDisplayed += () => listeners.shown.push(F.unit);
        data.interstitialListener.adInteraction += () => listeners.clicked.push(F.unit);
        data.interstitialListener.adDismissed += () => listeners.closed.push(F.unit);
        return standardInterstitialFns(NETWORK, interstitial, cacheResult, listeners); 
      },

      // Rewarded
      setupRewarded: data => {
        var rewarded = new LoopMeInterstitial(data.cfg.rewardedAppKey, data.rewardedListener);
        var onAvailabilityChange = new Subject<CacheResult>();
        // Each show subscribes fresh handlers: a completed reward action resolves the future with
        // true and a dismissal with false, and tryComplete keeps whichever arrives first, so
        // reward then dismiss yields true.
        Fn<Future<bool>> showAndListenForResult = () =>
          Future<bool>.async((p, f) => {
            Action onCompleted = () => p.tryComplete(true);
            Action onDismiss = () => p.tryComplete(false);

            data.rewardedListener.adDismissed += onDismiss;
            data.rewardedListener.adRewardActionCompleted += onCompleted;
            // Unsubscribes once the future completes, so handlers from an earlier show never act
            // on a later one.
            f.onComplete(_ => {
              data.rewardedListener.adDismissed -= onDismiss;
              data.rewardedListener.adRewardActionCompleted -= onCompleted;
            });

            // Called after subscribing, so any event that show raises is already being listened
            // for.
            rewarded.show();
          });
        data.rewardedListener.adLoadSucceeded += () => onAvailabilityChange.push(CacheResult.Ad);
        data.rewardedListener.adLoadFailed += _ => onAvailabilityChange.push(CacheResult.Fail);
        data.rewardedListener.onExpire += () => onAvailabilityChange.push(CacheResult.Expired);

        return rewardedFns(
          NETWORK,
          load: () => rewarded.load(),
          showAndListenForResult: showAndListenForResult,
          onAvailabilityChange: onAvailabilityChange,
          available: () => rewarded.ready
        );
      }
    );

    /// <summary>
    /// Immutable bundle that carries the listeners and config from the initializer to every setup
    /// callback.
    /// </summary>
    private struct FactoryData {
      public readonly LoopMeAdListener bannerListener, interstitialListener, rewardedListener;
      public readonly LoopMeCfg cfg;

      public FactoryData(
        LoopMeAdListener bannerListener, LoopMeAdListener interstitialListener,
        LoopMeAdListener rewardedListener, LoopMeCfg cfg
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
      }
    }
  }
}
