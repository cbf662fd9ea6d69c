using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>A partner's banner view.</summary>
  public interface IBannerAd {
    void load();
    void setVisibility(bool visible);
  }

  /// <summary>A partner's full-screen ad.</summary>
  public interface IInterstitialAd {
    void load();
    void show();
    bool ready { get; }
  }
}

namespace com.beltelor.LORVARELGame {
  /// <summary>
  /// What the partners share: their init result, ad-network logging, turning their load results
  /// into the waterfall's ad statuses, and debug console entries for their ad objects.
  /// </summary>
  public class AdNetworkProviderHelpers {
    /// <summary>Every banner position, in the order the debug consoles list them.</summary>
    public static readonly ImmutableArray<BannerCfg.Type> bannerTypes =
      ImmutableArray.Create(BannerCfg.Type.Top, BannerCfg.Type.Bottom);

    /// <summary>
    /// The init result of a partner that never asks the game to block input or mute sound.
    /// </summary>
    public static AdNetworkProvider.Factory<Data>.InitializerResult createData<Data>(Data data) =>
      new AdNetworkProvider.Factory<Data>.InitializerResult(
        data,
        new AdNetworkSignals(
          disableUiInput: RxVal.cached(false), disableGameSound: RxVal.cached(false)
        )
      );

    public static void log0(AdNetwork network, string name) =>
      Log.info($"[{network}] {name}");

    public static void log<A>(AdNetwork network, string name, A a) =>
      Log.info($"[{network}] {name}: {a}");

    public static Action logger0(AdNetwork network, string name) =>
      () => log0(network, name);

    public static Act<A> loggerAct<A>(AdNetwork network, string name) =>
      a => log(network, name, a);

    /// <summary>
    /// A load result becomes the status the waterfall gets. A reported ad counts only when
    /// <paramref name="check"/> confirms that the partner holds it.
    /// </summary>
    static IAdStatus<A> adStatus<A>(CacheResult result, Fn<bool> check, A ad) {
      switch (result) {
        case CacheResult.Ad:
          return check()
            ? (IAdStatus<A>) AdStatus<A>.GotAd.a(ad)
            : AdStatus<A>.Failure.generalInstance;
        case CacheResult.Fail: return AdStatus<A>.Failure.generalInstance;
        case CacheResult.NoFill: return AdStatus<A>.Failure.noFillInstance;
        case CacheResult.Expired: return AdStatus<A>.Expired.instance;
        default: return F.matchErr<IAdStatus<A>>(nameof(CacheResult), result.ToString());
      }
    }

    static readonly Fn<bool> noCheck = () => true;

    /// <summary>
    /// A banner whose reported loads are confirmed by <paramref name="hasAd"/> before they count.
    /// </summary>
    public static BannerFns bannerFns(
      AdNetwork network, Action fetch, Fn<bool> hasAd, Action show, Action hide,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) {
      var showHide = new BannerShowHideFns(show, hide);
      return new BannerFns(AdWaterfallInit.a(
        network, fetch, cacheResult.map(r => adStatus(r, hasAd, showHide))
      ));
    }

    /// <summary>A banner whose reported loads count as they come.</summary>
    public static BannerFns bannerFnsWithoutCheck(
      AdNetwork network, Action load, Action show, Action hide,
      LORVARELLib.Reactive.IObservable<CacheResult> bannerLoaded
    ) => bannerFns(network, load, noCheck, show, hide, bannerLoaded);

    public static InterstitialFns interstitialFns(
      AdNetwork network, Action load, Act<AdEventReport> show,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) {
      var showFn = new ShowInterstitialFn(show);
      return new InterstitialFns(AdWaterfallInit.a(
        network, load, cacheResult.map(r => adStatus(r, noCheck, showFn))
      ));
    }

    /// <summary>
    /// An interstitial whose events reach the report of the show that opened it.
    /// </summary>
    public static InterstitialFns standardInterstitialFns(
      AdNetwork network, IInterstitialAd ad,
      LORVARELLib.Reactive.IObservable<CacheResult> cacheResult,
      SingleSubscriberAdEventListeners listeners
    ) => interstitialFns(
      network, ad.load,
      report => {
        // Subscribed before showing, so the events of this show reach this report.
        listeners.subscribe(report);
        ad.show();
      },
      cacheResult
    );

    /// <summary>
    /// A rewarded ad whose reported loads are confirmed by <paramref name="available"/> before
    /// they count.
    /// </summary>
    public static RewardedFns rewardedFns(
      AdNetwork network, Action load, Fn<Future<bool>> showAndListenForResult,
      LORVARELLib.Reactive.IObservable<CacheResult> onAvailabilityChange, Fn<bool> available
    ) {
      var showFn = new ShowRewardedFn(showAndListenForResult);
      return new RewardedFns(AdWaterfallInit.a(
        network, load, onAvailabilityChange.map(r => adStatus(r, available, showFn))
      ));
    }

    /// <summary>
    /// Entries that create a banner of this partner and load, show and hide it. Each create
    /// replaces the banner the other entries act on.
    /// </summary>
    public static void registerBannerDConsole<A>(
      DConsoleRegistrar registrar, string name, Fn<A> create
    ) where A : IBannerAd {
      var banner = F.none<A>();
      var hasBanner = new HasObjFn<A>(() => banner);
      registrar.register($"{name}: create", () => { banner = F.some(create()); });
      registrar.register($"{name}: load", hasBanner, b => b.load());
      registrar.register($"{name}: show", hasBanner, b => b.setVisibility(true));
      registrar.register($"{name}: hide", hasBanner, b => b.setVisibility(false));
    }

    /// <summary>
    /// Entries that create an interstitial of this partner, load and show it and tell whether it
    /// is ready. Each create replaces the interstitial the other entries act on.
    /// </summary>
    public static void registerInterstitialDConsole<A>(
      DConsoleRegistrar registrar, string name, Fn<A> create
    ) where A : IInterstitialAd {
      var interstitial = F.none<A>();
      var hasInterstitial = new HasObjFn<A>(() => interstitial);
      registrar.register($"{name}: create", () => { interstitial = F.some(create()); });
      registrar.register($"{name}: load", hasInterstitial, i => i.load());
      registrar.register($"{name}: show", hasInterstitial, i => i.show());
      registrar.register($"{name}: ready?", () => interstitial.map(i => i.ready));
    }
  }
}
