/*
 * Sets up the RevMob ad network for Android. The init function builds shared state once: a
 * persistent callbacks listener object, a started RevMob session and the config. The banner,
 * interstitial and rewarded builders all read that state. Every ad kind listens to the same
 * RevMobCallbacks streams, so each matches a result to its own request by order: banners use a
 * fetching flag, and fullscreen ads take a one-event subscription. Interstitial and rewarded loads
 * wait for sessionStarted before creating an ad, and debug console entries are registered when the
 * console is shown.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.LORVARELLib.Logger.Log;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Components.DebugConsole;

namespace com.beltelor.LORVARELGame.AdNetworks {
internal class RevMobAdNet : AdNetworkProviderHelpers {
  internal struct RevMobFactoryData {
    public readonly Configuration.RevMobCfg config;
    public readonly RevMob revmob;
    public readonly RevMobCallbacks callbacks;

    public RevMobFactoryData(Configuration.RevMobCfg config, RevMob revmob, RevMobCallbacks callbacks) {
      this.config = config;
      this.revmob = revmob;
      this.callbacks = callbacks;
    }
  }

  public const AdNetwork NETWORK = AdNetwork.RevMob;
  /// <summary>
  /// The factory takes the network, the supported platforms, an init function that builds
  /// RevMobFactoryData, and then the banner, interstitial and rewarded builders, all of which
  /// receive that data.
  /// </summary>
  public static readonly AdNetworkProvider.Factory<RevMobFactoryData> factory =
    new AdNetworkProvider.Factory<RevMobFactoryData>(
      NETWORK, new [] { RuntimePlatform.Android },
      initData => {
        var config = initData.cfg;
        // The listener's name is passed to RevMob.Start below. DontDestroyOnLoad keeps the
        // listener alive across scene loads, so its callback streams stay valid for every builder.
        var listenerGo = new GameObject("RevMob Callbacks Listener");
        var revmobCallbacks = listenerGo.AddComponent<RevMobCallbacks>();
        UnityEngine.Object.DontDestroyOnLoad(listenerGo);
#pragma warning disable 618
        var revmob = RevMob.Start(new Dictionary<string, string> {
          { "Android", config.revmob.appId }
        }, listenerGo.name);

        // Add debug options.
        DConsole.instance.onShow += dc => {
          var reg = dc.registrarFor(NETWORK.ToString());
          reg.register("Print Env Info", revmob.PrintEnvironmentInformation);
          // These locals are captured by the debug closures, so each console entry works on the
          // same preloaded banner; hasBanner gates the show, hide and unload entries on it being
          // set.
          RevMobBanner debugPreloadedBanner = null;
          var hasBanner = new HasObjFn<RevMobBanner>(() => F.opt(debugPreloadedBanner));
          // One preload entry is added per banner type, each using the rectangle rectSolver picks
          // from the RevMob config.
          foreach (var type in bannerTypes) {
            var rect = rectSolver(type, config.revmob);
            reg.register(
              $"Preload banner {type}",
              () => debugPreloadedBanner = revmob.CreateBanner(
                (int) rect.xMin, (int) rect.yMin, (int) rect.width, (int) rect.height
              )
            );
          }
          reg.register("Show preloaded banner", hasBanner, b => b.Show());
          reg.register("Hide preloaded banner", hasBanner, b => b.Hide());
          reg.register("Unload preloaded banner", hasBanner, b => {
            b.Release();
            // Clearing the reference after Release empties the option that hasBanner reads.
            debugPreloadedBanner = null;
          });

          RevMobFullscreen interstitial = null;
          var hasInterstitial = new HasObjFn<RevMobFullscreen>(() => F.opt(interstitial));
          reg.register("Create interstitial", () => interstitial = revmob.CreateFullscreen());
          reg.register("Show Interstitial", hasInterstitial, f => f.Show());
          reg.register("Show Video Interstitial", hasInterstitial, f => f.ShowVideo());
          reg.register("Hide Interstitial", hasInterstitial, f => f.Hide());
          reg.register("Release Interstitial", hasInterstitial, i => {
            i.Release();
            interstitial = null;
          });

          RevMobFullscreen rewarded = null;
          var hasRewarded = new HasObjFn<RevMobFullscreen>(() => F.opt(rewarded));
          reg.register("Create Rewarded Video", () => rewarded = revmob.CreateRewardedVideo());
          reg.register("Show Rewarded Video", hasRewarded, f => f.ShowRewardedVideo());
          reg.register("Release Rewarded Video", hasRewarded, v => {
            v.Release();
            rewarded = null;
          });
        };

        return AdNetworkProviderHelpers.createData(new RevMobFactoryData(config.revmob, revmob, revmobCallbacks));
#pragma warning restore 618
      },
      (data, type) => {
        // This becomes true only when bannerReceived arrives for a pending fetch, and a reloading
        // hide sets it back to false.
        var hasBanner = false;
        var bannerOpt = F.none<RevMobBanner>();
        
        var rect = rectSolver(type, data.config);
        if (isDebug) rdebug($"Creating revmob banner for {type}");
        // The float rectangle is truncated to ints, so an xMin of 10.7 becomes 10.
        Fn<RevMobBanner> createBanner = () => data.revmob.CreateBanner((int) rect.xMin, (int) rect.yMin, (int) rect.width, (int) rect.height);

        // Set by a fetch until its result comes; the listener's events carry no banner, so only a
        // fetch still waiting takes one.
        var fetching = false;
        Action fetch = () => {
          // The banner of an earlier fetch is released before it is replaced.
          foreach (var b in bannerOpt) b.Release();
          fetching = true;
          // bannerOpt is set at once, before the load result arrives; show still checks hasBanner,
          // so a banner that is not yet loaded is never shown.
          bannerOpt = createBanner().some();
        };

        var showHideFns = new BannerShowHideFns(
          show: () => {
            if (hasBanner) foreach (var b in bannerOpt) b.Show();
          }, 
          hide: () => {
            // With reloadBannerOnHide the banner is released and hasBanner cleared, so show does
            // nothing until a later fetch gets bannerReceived.
            if (data.config.reloadBannerOnHide) {
              foreach (var b in bannerOpt) b.Release();
              hasBanner = false;
            }
            else {
              foreach (var b in bannerOpt) b.Hide();
            }
          }
        );

        var cacheResult = new Subject<CacheResult>();
        // These subscriptions are shared callbacks, so a banner load on this listener counts for
        // this banner only while its fetch waits, and each fetch pushes one result.
        data.callbacks.bannerReceived.subscribe(_ => {
          // Events arriving while no fetch waits are ignored. Clearing the flag means a second
          // event for the same fetch pushes no second result.
          if (!fetching) return;
          fetching = false;
          hasBanner = true;
          cacheResult.push(CacheResult.Ad);
        });
        data.callbacks.bannerFailed.subscribe(_ => {
          if (!fetching) return;
          fetching = false;
          cacheResult.push(CacheResult.Fail);
        }); 

        // The banner debug entries are registered only once the RevMob session has started.
        data.callbacks.sessionStarted.onComplete(_ => {
          DConsole.instance.onShow += dc => {
            var reg = dc.registrarFor($"{NETWORK} setupBanners");
            reg.register("Fetch Banner", () => fetch());
            reg.register("Has Banner?", () => hasBanner);
            reg.register("Show", () => {
              foreach (var banner in bannerOpt) banner.Show();
            });
            reg.register("Hide", () => {
              foreach (var banner in bannerOpt) banner.Hide();
            });
          };
        });

        // bannerFns receives fetch, the availability check, show, hide and the stream of cache
        // results for this banner.
        return bannerFns(NETWORK, fetch, () => hasBanner, showHideFns.show, showHideFns.hide, cacheResult);
      },
      data => {
        // Received and failed events are merged into one stream: true means an interstitial loaded
        // and false means it failed.
        var interstitialResult = data.callbacks.interstitialReceived
          .map(_ => true)
          .join(data.callbacks.interstitialFailed.map(_ => false));

        var cacheResult = new Subject<IAdStatus<ShowInterstitialFn>>();

        return new InterstitialFns(
          AdWaterfallInit.a(
            NETWORK, () => {
              // Each fetch waits for the session, then creates a fullscreen ad and takes the next
              // load result from the shared stream.
              data.callbacks.sessionStarted.onComplete(_ => {
                var interstitial = data.revmob.CreateFullscreen();

                interstitialResult.subscribeForOneEvent(
                  cached => {
                    if (cached) cacheResult.push(AdStatus<ShowInterstitialFn>.GotAd.a(new ShowInterstitialFn(report => {
                      interstitial.Show();
                      // The interstitial is released after a delay of 10 once Show is called.
                      ASync.WithDelay(10f, () => interstitial.Release());
                    })));
                    else {
                      // A failed load is released at once and reported with the shared general
                      // failure status.
                      interstitial.Release();
                      cacheResult.push(AdStatus<ShowInterstitialFn>.Failure.generalInstance);
                    }
                  }
                );
              }); 
            }, 
            cacheResult
          )
        );
      },
      data => {
        // Same merge as for interstitials, but over the incentivized received and failed events.
        var incentivizedResult = data.callbacks.incentivizedReceived
          .map(_ => true)
          .join(data.callbacks.incentivizedFailed.map(_ => false));

        var cacheResult = new Subject<IAdStatus<ShowRewardedFn>>();

        Action fetch = () => {
          data.callbacks.sessionStarted.onComplete(_ => {
            var rewarded = data.revmob.CreateRewardedVideo();

            incentivizedResult.subscribeForOneEvent(
              cached => {
                if (cached) cacheResult.push(AdStatus<ShowRewardedFn>.GotAd.a(new ShowRewardedFn(() => {
                  // The future is taken before ShowRewardedVideo so an incentivizedFinished event
                  // raised during the show is not missed; it completes with true when the video
                  // finishes, or with false when the user closes it first.
                  var gaveReward = data.callbacks.incentivizedFinished.map(__ => true)
                    .join(data.callbacks.adClosed.map(__ => false)).toFuture();

                  rewarded.ShowRewardedVideo();
                  // The rewarded ad is released after a delay of 10, while the returned future
                  // still waits for finished or closed.
                  ASync.WithDelay(10f, () => rewarded.Release());
                  return gaveReward;
                })));
                else {
                  // A failed load is released at once and reported with the shared general failure
                  // status.
                  rewarded.Release();
                  cacheResult.push(AdStatus<ShowRewardedFn>.Failure.generalInstance);
                }
              }
            );
          });
        };

        return new RewardedFns(
          AdWaterfallInit.a(NETWORK, fetch, cacheResult)
        );
      }
    );

  /// <summary>
  /// Maps Bottom and Top to their configured rectangles; any other type throws an ArgumentException
  /// through F.throws.
  /// </summary>
  static Rect rectSolver(Configuration.BannerCfg.Type type, Configuration.RevMobCfg config) {
    switch (type) {
      case Configuration.BannerCfg.Type.Bottom:
        return config.bottomBannerRect;
      case Configuration.BannerCfg.Type.Top:
        return config.topBannerRect;
      default:
        return F.throws<Rect>(new ArgumentException("Unknown banner type: " + type));
    }
  }
}
}
