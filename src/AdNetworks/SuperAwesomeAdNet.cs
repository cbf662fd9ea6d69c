/*
 * Adapts SuperAwesome SDK objects to the provider's bundles through two Android-only factories:
 * one for banners, interstitials and the app wall, and one for rewarded videos. Each ad object is
 * built with the configured parental-gate flag and with the game's test-mode flag, read once at
 * setup. loadResults splits each ad's single event stream into load outcomes. Show events go to
 * single-subscriber listeners or, for rewarded video, to a per-show subscription that decides
 * whether the reward is earned.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>SuperAwesome banners, interstitials and the app wall (offerwall).</summary>
  public class SuperAwesomeAdNet : SuperAwesomeHelpers {
    const AdNetwork NETWORK = AdNetwork.SuperAwesome;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<SuperAwesomeCfg>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => createData(initData.cfg.superAwesome),
        setupBanners: (cfg, type) => {
          var testMode = LORVARELGame.adNetworkTestMode.value;
          // One SABanner is made per configured banner entry, each of the type being set up, and
          // the aggregator's methods stand for the whole group in bannerFns.
          var aggregator = new SABannerAggregator(
            cfg.banners.Select(b =>
              new SABanner(b.id, type, b.size, cfg.parentalGate, testMode)
            ).ToImmutableArray()
          );
          return bannerFns(
            NETWORK, aggregator.load, aggregator.hasAdAvailable,
            () => { aggregator.play(); }, aggregator.close, aggregator.loadResult
          );
        },
        setupInterstitials: cfg => {
          var interstitial = new SAInterstitial(
            cfg.interstitialId, cfg.parentalGate, LORVARELGame.adNetworkTestMode.value
          );
          // The listeners are created once; each show subscribes its report before play, so the
          // events of that show reach it.
          var listeners = createSingleSubscriberAdEventListeners(interstitial);
          return interstitialFns(
            NETWORK, interstitial.load,
            report => {
              listeners.subscribe(report);
              interstitial.play();
            },
            loadResults(interstitial.events)
          );
        },
        setupOfferwall: (cfg, report) => {
          var appWall = new SAAppWallInstance(
            cfg.appWallId, cfg.parentalGate, LORVARELGame.adNetworkTestMode.value
          );
          var listeners = createSingleSubscriberAdEventListeners(appWall);
          // Load outcomes go straight to the offerwall report: Ad becomes Done, and the only other
          // value loadResults emits, Fail, becomes Fail.
          loadResults(appWall.events).subscribe(result => report(
            NETWORK, result == CacheResult.Ad ? AdFetchReportState.Done : AdFetchReportState.Fail
          ));
          return new LorvarelOfferwall(
            NETWORK,
            load: () => {
              // Reported before loading, so the start comes before the SDK's answer.
              report(NETWORK, AdFetchReportState.Start);
              appWall.load();
            },
            available: appWall.hasAd,
            show: r => {
              listeners.subscribe(r);
              appWall.play();
            }
          );
        }
      );

    /// <summary>The load results among a SuperAwesome ad's events.</summary>
    internal static LORVARELLib.Reactive.IObservable<CacheResult> loadResults(
      LORVARELLib.Reactive.IObservable<SuperAwesome.SAEvent> events
    ) {
      // Each call makes a new subject and a new subscription on events, so every caller gets its
      // own stream.
      var results = new Subject<CacheResult>();
      events.subscribe(evt => {
        switch (evt) {
          // A load of an ad that is already there answers at once that it is there.
          case SuperAwesome.SAEvent.adLoaded:
          case SuperAwesome.SAEvent.adAlreadyLoaded:
            results.push(CacheResult.Ad);
            break;
          // Only these three events are mapped; every other event is dropped, so the stream
          // carries just Ad and Fail.
          case SuperAwesome.SAEvent.adFailedToLoad:
            results.push(CacheResult.Fail);
            break;
        }
      });
      return results;
    }
  }

  /// <summary>SuperAwesome rewarded videos.</summary>
  public class SuperAwesomeVideoAdNet : SuperAwesomeHelpers {
    const AdNetwork NETWORK = AdNetwork.SuperAwesomeVideo;

    public static readonly AdNetworkProvider.IFactory factory =
      new AdNetworkProvider.Factory<SuperAwesomeCfg>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => createData(initData.cfg.superAwesome),
        setupRewarded: cfg => {
          var video = new SAVideo(
            cfg.videoId, cfg.parentalGate, LORVARELGame.adNetworkTestMode.value
          );
          Fn<Future<bool>> showAndListenForResult = () =>
            Future<bool>.async((p, f) => {
              // The video ends before it is closed, so a watched video yields true and one closed
              // early yields false, as does one that the SDK fails to show.
              var subscription = video.events.subscribe(evt => {
                // tryComplete keeps the first decision, so after adEnded the later adClosed cannot
                // turn the result into false.
                if (evt == SuperAwesome.SAEvent.adEnded) p.tryComplete(true);
                else if (evt == SuperAwesome.SAEvent.adClosed || evt == SuperAwesome.SAEvent.adFailedToShow)
                  p.tryComplete(false);
              });
              // The subscription lasts only until the result is set, so events of later shows
              // never reach this promise.
              f.onComplete(_ => subscription.unsubscribe());
              // Subscribing comes before play, so no event of this show can arrive ahead of the
              // subscription.
              video.play();
            });
          return rewardedFns(
            NETWORK,
            load: video.load,
            showAndListenForResult: showAndListenForResult,
            onAvailabilityChange: SuperAwesomeAdNet.loadResults(video.events),
            available: video.hasAvailable
          );
        }
      );
  }
}
