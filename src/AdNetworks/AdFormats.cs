using System;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>What a partner offers to the game, format by format.</summary>
  public interface IAdNetworkProvider {
    AdNetwork network { get; }
    Option<LazyVal<BannerFns>> bannerFns { get; }
    Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    Option<LazyVal<RewardedFns>> rewardedFns { get; }
    Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    AdNetworkSignals signals { get; }
  }

  /// <summary>
  /// What a partner asks of the game while it shows an ad: block the UI, mute the game.
  /// </summary>
  public struct AdNetworkSignals {
    public readonly IRxVal<bool> disableUiInput, disableGameSound;

    public AdNetworkSignals(IRxVal<bool> disableUiInput, IRxVal<bool> disableGameSound) {
      this.disableUiInput = disableUiInput;
      this.disableGameSound = disableGameSound;
    }

    public override string ToString() =>
      $"{nameof(AdNetworkSignals)}[" +
      $"{nameof(disableUiInput)}: {disableUiInput}, " +
      $"{nameof(disableGameSound)}: {disableGameSound}" +
      "]";
  }

  /// <summary>
  /// Who the ads are for. None of the partners here target, so it carries nothing yet.
  /// </summary>
  public struct AdTargetingData { }

  /// <summary>Shows and hides a loaded banner.</summary>
  public struct BannerShowHideFns {
    public readonly Action show, hide;

    public BannerShowHideFns(Action show, Action hide) {
      this.show = show;
      this.hide = hide;
    }
  }

  /// <summary>A banner slot: the waterfall fetches it and gets show/hide once it has loaded.</summary>
  public struct BannerFns {
    public readonly AdWaterfallInit<BannerShowHideFns> init;

    public BannerFns(AdWaterfallInit<BannerShowHideFns> init) { this.init = init; }

    public override string ToString() => $"{nameof(BannerFns)}({init.network})";
  }

  /// <summary>Where the events of one shown ad go.</summary>
  public sealed class AdEventReport {
    public readonly Action shown, clicked, closed;

    public AdEventReport(Action shown, Action clicked, Action closed) {
      this.shown = shown;
      this.clicked = clicked;
      this.closed = closed;
    }
  }

  /// <summary>Shows a loaded interstitial, sending its events to the given report.</summary>
  public struct ShowInterstitialFn {
    public readonly Act<AdEventReport> show;

    public ShowInterstitialFn(Act<AdEventReport> show) { this.show = show; }
  }

  public struct InterstitialFns {
    public readonly AdWaterfallInit<ShowInterstitialFn> init;

    public InterstitialFns(AdWaterfallInit<ShowInterstitialFn> init) { this.init = init; }

    public override string ToString() => $"{nameof(InterstitialFns)}({init.network})";
  }

  /// <summary>
  /// Shows a loaded rewarded ad; the future tells whether the player earned the reward.
  /// </summary>
  public struct ShowRewardedFn {
    public readonly Fn<Future<bool>> show;

    public ShowRewardedFn(Fn<Future<bool>> show) { this.show = show; }
  }

  public struct RewardedFns {
    public readonly AdWaterfallInit<ShowRewardedFn> init;

    public RewardedFns(AdWaterfallInit<ShowRewardedFn> init) { this.init = init; }

    public override string ToString() => $"{nameof(RewardedFns)}({init.network})";
  }

  /// <summary>An offerwall: load it, watch whether it is there, show it.</summary>
  public sealed class LorvarelOfferwall {
    public readonly AdNetwork network;
    public readonly Action load;
    public readonly IRxVal<bool> available;
    public readonly Act<AdEventReport> show;

    public LorvarelOfferwall(
      AdNetwork network, Action load, IRxVal<bool> available, Act<AdEventReport> show
    ) {
      this.network = network;
      this.load = load;
      this.available = available;
      this.show = show;
    }

    public override string ToString() => $"{nameof(LorvarelOfferwall)}({network})";
  }

  /// <summary>
  /// The shown, clicked and closed events of a partner's ad, passed on to one report at a time:
  /// subscribing a new report (on each show) cuts off the previous one.
  /// </summary>
  public sealed class SingleSubscriberAdEventListeners {
    public readonly Subject<Unit>
      shown = new Subject<Unit>(),
      clicked = new Subject<Unit>(),
      closed = new Subject<Unit>();

    ISubscription[] subscriptions = new ISubscription[0];

    public void subscribe(AdEventReport report) {
      foreach (var s in subscriptions) s.unsubscribe();
      subscriptions = new[] {
        shown.subscribe(_ => report.shown()),
        clicked.subscribe(_ => report.clicked()),
        closed.subscribe(_ => report.closed())
      };
    }
  }
}
