using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Configuration {
  /// <summary>
  /// The game's configuration: which ad partners run with which formats, each partner's keys, the
  /// analytics whitelist and the device's geocoding. The game builds it.
  /// </summary>
  public sealed class LORVARELConfig {
    /// <summary>Partners to start at once, whatever their formats.</summary>
    public sealed class ForceInitAdNetworks {
      public readonly ImmutableHashSet<AdNetwork> networks;

      public ForceInitAdNetworks(ImmutableHashSet<AdNetwork> networks) {
        this.networks = networks;
      }
    }

    public sealed class AnalyticsEventWhitelist {
      /// <summary>Names of the events that may go to Google Analytics.</summary>
      public readonly ImmutableHashSet<string> gaWhitelist;

      public AnalyticsEventWhitelist(ImmutableHashSet<string> gaWhitelist) {
        this.gaWhitelist = gaWhitelist;
      }
    }

    /// <summary>True when this build is the latest sub-version the configuration knows.</summary>
    public readonly bool subVersionIsLatest;
    public readonly ForceInitAdNetworks forceInitAdNetworks;
    /// <summary>The partners that show banners, with the position of each.</summary>
    public readonly ImmutableDictionary<AdNetwork, BannerCfg.Type> bannerTypes;
    public readonly ImmutableHashSet<AdNetwork> interstitials, incentivized, offerwalls;
    public readonly AnalyticsEventWhitelist analyticsEventWhitelist;
    public readonly Option<GeocodeResult> deviceGeocoding;
    public readonly Tpl<
      LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg
    > loopMe;
    public readonly MobFoxCfg mobFox;
    public readonly RevMobCfg revmob;
    public readonly SmaatoCfg smaato;
    public readonly SuperAwesomeCfg superAwesome;

    public LORVARELConfig(
      bool subVersionIsLatest, ForceInitAdNetworks forceInitAdNetworks,
      ImmutableDictionary<AdNetwork, BannerCfg.Type> bannerTypes,
      ImmutableHashSet<AdNetwork> interstitials, ImmutableHashSet<AdNetwork> incentivized,
      ImmutableHashSet<AdNetwork> offerwalls,
      AnalyticsEventWhitelist analyticsEventWhitelist, Option<GeocodeResult> deviceGeocoding,
      Tpl<
        LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg, LoopMeCfg
      > loopMe,
      MobFoxCfg mobFox, RevMobCfg revmob, SmaatoCfg smaato, SuperAwesomeCfg superAwesome
    ) {
      this.subVersionIsLatest = subVersionIsLatest;
      this.forceInitAdNetworks = forceInitAdNetworks;
      this.bannerTypes = bannerTypes;
      this.interstitials = interstitials;
      this.incentivized = incentivized;
      this.offerwalls = offerwalls;
      this.analyticsEventWhitelist = analyticsEventWhitelist;
      this.deviceGeocoding = deviceGeocoding;
      this.loopMe = loopMe;
      this.mobFox = mobFox;
      this.revmob = revmob;
      this.smaato = smaato;
      this.superAwesome = superAwesome;
    }

    public Option<BannerCfg.Type> adNetBannerType(AdNetwork network) =>
      bannerTypes.TryGetValue(network, out var type) ? F.some(type) : F.none<BannerCfg.Type>();

    public bool adNetInterstitialsEnabled(AdNetwork network) => interstitials.Contains(network);
    public bool adNetIncentivizedEnabled(AdNetwork network) => incentivized.Contains(network);
    public bool adNetOfferwallEnabled(AdNetwork network) => offerwalls.Contains(network);
  }

  public static class BannerCfg {
    /// <summary>Where on the screen a banner sits.</summary>
    public enum Type { Top, Bottom }
  }
}
