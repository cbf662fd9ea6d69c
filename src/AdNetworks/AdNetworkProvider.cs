/*
 * Builds, for each ad network, a provider that bundles lazily created banner, interstitial,
 * rewarded and offerwall functions with UI-input and sound signals. A static factory list holds
 * one factory per network; a factory's create checks the platform, then decides per ad type from
 * config and a player-pref dev override whether that type is on, switching off any enabled type
 * the factory cannot set up. When no type is on and no force-init applies it returns none.
 * Otherwise every function and both signals are derived from one lazy initializer value, and the
 * outcome is reported to analytics.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  public sealed class AdNetworkProvider : IAdNetworkProvider {
    /// <summary>
    /// Dev-only set of networks, kept in player prefs, to force-init. Membership also forces bottom
    /// banners and every ad type the factory supports in create, unlike the config force-init list,
    /// which only forces the initializer to run.
    /// </summary>
    public static readonly PrefVal<ImmutableHashSet<AdNetwork>> devForceInitAdNetworks =
      PrefVal.player.hashSet<AdNetwork>(
        "AdNetworkProvider_devForceInitAdNetworks_v2", AdNetwork_.serializedRW
      );

    /// <summary>
    /// Every network the provider knows, one factory each. LoopMe is listed eight times, each with
    /// its own AdNetwork value and a selector picking the matching config slot.
    /// </summary>
    public static readonly ImmutableList<IFactory> factories =
      Scope.locally<ImmutableList<IFactory>>(null, () => {
        var b = ImmutableList.CreateBuilder<IFactory>();
        b.Add(TestAdNet.factory);
        b.Add(AdMobAdNet.factory);
        b.Add(AdBuddizAdNet.factory);
        b.Add(AmazonAdNet.factory);
        b.Add(AppLovinAdNet.factory);
        b.Add(AdColonyAdNet.factory);
        b.Add(ChartboostAdNet.factory);
        b.Add(RevMobAdNet.factory);
        b.Add(UnityAdsAdNet.factory);
        b.Add(EpomAdNet.factory);
        b.Add(InMobiAdNet.factory);
        b.Add(InneractiveAdNet.factory);
        b.Add(MoPubAdNet.factory);
        b.Add(SmaatoAdNet.factory);
        b.Add(SmaatoVideoAdNet.factory);
        b.Add(SupersonicAdNet.factory);
        b.Add(KidozAdNet.factory);
        b.Add(AppNextAdNet.factory);
        b.Add(OGuryAdNet.factory);
        b.Add(InLocoMediaAdNet.factory);
        b.Add(SuperAwesomeAdNet.factory);
        b.Add(SuperAwesomeVideoAdNet.factory);
        b.Add(MobFoxAdNet.factory);
        b.Add(MediaBrixAdNet.factory);
        b.Add(AirPushAdNet.factory);
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe1, a=>a.loopMe._1));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe2, a=>a.loopMe._2));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe3, a=>a.loopMe._3));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe4, a=>a.loopMe._4));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe5, a=>a.loopMe._5));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe6, a=>a.loopMe._6));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe7, a=>a.loopMe._7));
        b.Add(LoopMeAdNet.factory(AdNetwork.LoopMe8, a=>a.loopMe._8));
        b.Add(AerservAdNet.factory);
        b.Add(YouAPPiAdNet.factory);
        b.Add(YouAPPiVideoAdNet.factory);
        return b.ToImmutable();
      });

    /// <summary>
    /// Deletes the pref stored under the key without the _v2 suffix, so only the _v2 key above is
    /// read; runs once before the class is first used.
    /// </summary>
    static AdNetworkProvider() {
      PlayerPrefs.DeleteKey("AdNetworkProvider_devForceInitAdNetworks");
    }

    public AdNetwork network { get; }
    /// <summary>
    /// Each Option below is None when that ad type is disabled or unsupported; the LazyVal defers
    /// the network's initializer until the functions are first read.
    /// </summary>
    public Option<LazyVal<BannerFns>> bannerFns { get; }
    public Option<LazyVal<InterstitialFns>> interstitialFns { get; }
    public Option<LazyVal<RewardedFns>> rewardedFns { get; }
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }
    public AdNetworkSignals signals { get; }

    public AdNetworkProvider(
      AdNetwork network, Option<LazyVal<BannerFns>> bannerFns,
      Option<LazyVal<InterstitialFns>> interstitialFns,
      Option<LazyVal<RewardedFns>> rewardedFns,
      Option<LazyVal<LorvarelOfferwall>> offerwall, AdNetworkSignals signals
    ) {
      this.network = network;
      this.bannerFns = bannerFns;
      this.interstitialFns = interstitialFns;
      this.rewardedFns = rewardedFns;
      this.offerwall = offerwall;
      this.signals = signals;
    }

    public override string ToString() =>
    $"{GetType().Name}[\n" +
    $"  {nameof(network)}: {network}, \n" +
    $"  {nameof(bannerFns)}: {bannerFns}, \n" +
    $"  {nameof(interstitialFns)}: {interstitialFns}, \n" +
    $"  {nameof(rewardedFns)}: {rewardedFns}, \n" +
    $"  {nameof(offerwall)}: {offerwall}, \n" +
    $"  {nameof(signals)}: {signals}\n" +
    "]";

    /// <summary>
    /// The ad types left enabled after config, the dev override and the support checks, handed to
    /// the initializer so it can set up only those.
    /// </summary>
    public struct FactoryInitEnabledModes {
      public readonly bool banners, interstitials, rewarded, offerwall;

      public FactoryInitEnabledModes(
        bool banners, bool interstitials, bool rewarded, bool offerwall
      ) {
        this.banners = banners;
        this.interstitials = interstitials;
        this.rewarded = rewarded;
        this.offerwall = offerwall;
      }
    }

    public struct FactoryInitData {
      public readonly FactoryInitDependencies deps;
      public readonly FactoryInitEnabledModes enabled;
      public LORVARELConfig cfg => deps.cfg;
      public LORVARELAnalytics analytics => deps.analytics;

      public FactoryInitData(
        FactoryInitDependencies deps, FactoryInitEnabledModes enabled
      ) {
        this.deps = deps;
        this.enabled = enabled;
      }
    }

    public struct FactoryInitDependencies {
      public readonly LORVARELConfig cfg;
      public readonly LORVARELAnalytics analytics;
      public readonly AdTargetingData targetingData;

      public FactoryInitDependencies(
        LORVARELConfig cfg, LORVARELAnalytics analytics, AdTargetingData targetingData
      ) {
        this.targetingData = targetingData;
        this.cfg = cfg;
        this.analytics = analytics;
      }
    }

    /// <summary>
    /// create returns none when the network is unsupported on this platform, has nothing enabled,
    /// or threw while being built.
    /// </summary>
    public interface IFactory {
      AdNetwork adNetwork { get; }
      Option<IAdNetworkProvider> create(
        FactoryInitDependencies deps, Option<ITiming> timing
      );
      bool supports(AdType type);
    }

    /**
     * This class _may_ initialize the ad network itself, but it does not have to.
     **/
    public class Factory<Data> : IFactory {
      public readonly System.Collections.Generic.IEnumerable<RuntimePlatform> supportedPlatforms;
      public AdNetwork adNetwork { get; }
      /// <summary>
      /// Runs the network's own setup once its lazy value is read; its Data feeds every setup
      /// function below and its signals feed the provider's signals.
      /// </summary>
      public readonly Fn<FactoryInitData, InitializerResult> initializer;
      public readonly Option<CreateBannerFns> setupBanners;
      public readonly Option<Fn<Data, InterstitialFns>> setupInterstitials;
      public readonly Option<Fn<Data, RewardedFns>> setupRewarded;
      public readonly Option<Fn<Data, AdFetchReport, LorvarelOfferwall>> setupOfferwall;

      /// <summary>
      /// A type counts as supported only when its setup function was given; an AdType outside the
      /// four cases throws.
      /// </summary>
      public bool supports(AdType type) {
        switch (type) {
          case AdType.Banner: return setupBanners.isSome;
          case AdType.Interstitial: return setupInterstitials.isSome;
          case AdType.Rewarded: return setupRewarded.isSome;
          case AdType.Offerwall: return setupOfferwall.isSome;
          default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
      }

      /// <summary>
      /// Omitted setup functions default to null and F.opt turns them into None, so leaving one out
      /// marks that ad type unsupported.
      /// </summary>
      public Factory(
        AdNetwork adNetwork, System.Collections.Generic.IEnumerable<RuntimePlatform> supportedPlatforms,
        Fn<FactoryInitData, InitializerResult> initializer,
        CreateBannerFns setupBanners = null, Fn<Data, InterstitialFns> setupInterstitials = null,
        Fn<Data, RewardedFns> setupRewarded = null, Fn<Data, AdFetchReport, LorvarelOfferwall> setupOfferwall = null
      ) {
        this.adNetwork = adNetwork;
        this.supportedPlatforms = supportedPlatforms;
        this.initializer = initializer;
        this.setupBanners = F.opt(setupBanners);
        this.setupInterstitials = F.opt(setupInterstitials);
        this.setupRewarded = F.opt(setupRewarded);
        this.setupOfferwall = F.opt(setupOfferwall);
      }

      public Option<IAdNetworkProvider> create(
        FactoryInitDependencies deps, Option<ITiming> timing
      ) {
        // Checked first, so an unlisted platform logs at info and returns none without reading
        // config or prefs.
        if (!supportedPlatforms.Contains(Application.platform)) {
          Log.info(
            $"Ad network provider {adNetwork} is not supported on platform {Application.platform}."
          );
          return F.none<IAdNetworkProvider>();
        }
        
        // timing is an Option, so each foreach runs zero or one time and scopes are only recorded
        // when a timer was passed.
        foreach (var t in timing) t.openScope("checking shouldSetup");
        var cfg = deps.cfg;
        var forceInitCfg = cfg.forceInitAdNetworks.networks.Contains(adNetwork);
        var forceInitDev = devForceInitAdNetworks.value.Contains(adNetwork);
        var forceInit = forceInitCfg || forceInitDev;

        // The config's banner type is combined via | with a Bottom fallback that exists only when
        // the factory has setupBanners and the dev override lists this network.
        var bannerType =
          cfg.adNetBannerType(adNetwork)
          | setupBanners.filter(_ => forceInitDev)  // Force bottom banners inits in dev. 
              .map(_ => BannerCfg.Type.Bottom);
        // When banners are enabled but setupBanners is None, bannerType is reset to None; the
        // mismatch logs at error if the config sub-version is latest, else at info.
        checkIfSubsystemIsSupported(
          "banners", ref bannerType, _ => _.isSome, F.none<BannerCfg.Type>(), setupBanners,
          deps.cfg.subVersionIsLatest
        );
        // && binds tighter than ||, so the dev override enables a type only when it is supported,
        // while the config alone may enable an unsupported one; the check below then turns it off.
        // Example: config true, setupInterstitials None gives false plus a log line.
        var interstitialsEnabled =
          setupInterstitials.isSome && forceInitDev
          || cfg.adNetInterstitialsEnabled(adNetwork);
        checkIfSubsystemIsSupported(
          "interstitials", ref interstitialsEnabled, setupInterstitials, deps.cfg.subVersionIsLatest
        );
        var incentivizedEnabled =
          setupRewarded.isSome && forceInitDev
          || cfg.adNetIncentivizedEnabled(adNetwork);
        checkIfSubsystemIsSupported(
          "incentivized", ref incentivizedEnabled, setupRewarded, deps.cfg.subVersionIsLatest
        );
        var offerwallEnabled =
          setupOfferwall.isSome && forceInitDev
          || cfg.adNetOfferwallEnabled(adNetwork);
        checkIfSubsystemIsSupported(
          "offerwall", ref offerwallEnabled, setupOfferwall, deps.cfg.subVersionIsLatest
        );

        // Built after all the checks so the initializer sees the final flags, the same ones that
        // decide which functions are created below.
        var initData = new FactoryInitData(
          deps, new FactoryInitEnabledModes(
            bannerType.isSome, interstitialsEnabled,
            incentivizedEnabled, offerwallEnabled
          )
        );

        // forceInit alone keeps setup going: with every type off, the result is a provider whose
        // four function options are all None but whose initializer is still forced.
        var shouldSetup = forceInit || bannerType.isSome || interstitialsEnabled 
                                    || incentivizedEnabled || offerwallEnabled;
        foreach (var t in timing) t.closeScope();

        if (!shouldSetup) {
          if (Log.isDebug)
            Log.rdebug(
              $"{adNetwork} not setting up: " +
              $"{nameof(forceInitCfg)}={forceInitCfg} " +
              $"{nameof(forceInitDev)}={forceInitDev} " +
              $"{nameof(bannerType)}={bannerType} " +
              $"{nameof(interstitialsEnabled)}={interstitialsEnabled} " +
              $"{nameof(incentivizedEnabled)}={incentivizedEnabled} " +
              $"{nameof(offerwallEnabled)}={offerwallEnabled}"
            );
          return F.none<IAdNetworkProvider>();
        }

        try {
          foreach (var t in timing) t.openScope("creating lazy");
          // All ad-type functions and the signals are mapped from this single lazy value, so they
          // share one initializer result rather than each calling initializer.
          var lazyInit = F.lazy(() => initializer(initData));
          var lazyData = lazyInit.map(_ => _.data);
          foreach (var t in timing) t.closeScope();

          // Forcing the value here runs the network's setup now instead of on first ad use; an
          // exception it throws lands in the catch below and is reported as a failed init.
          if (forceInitCfg || forceInitDev) {
            foreach (var t in timing) t.openScope("force init");
            { var _ = lazyInit.get; } // Force evaluate it
            foreach (var t in timing) t.closeScope();
          }

          foreach (var t in timing) t.openScope("bannerFns");
          // Some only when both bannerType and setupBanners are Some; setup receives the data and
          // the chosen banner type only when the lazy value is read.
          var bannerFns = bannerType.flatMap(
            type => setupBanners.map(
              setup => lazyData.map(data => setup(data, type))
            )
          );
          foreach (var t in timing) t.closeScope();

          foreach (var t in timing) t.openScope("interstitialFns");
          var interstitialFns = interstitialsEnabled
            ? setupInterstitials.map(f => lazyData.map(f))
            : Option<LazyVal<InterstitialFns>>.None;
          foreach (var t in timing) t.closeScope();

          foreach (var t in timing) t.openScope("incentivizedFns");
          var incentivizedFns = incentivizedEnabled
            ? setupRewarded.map(f => lazyData.map(f))
            : Option<LazyVal<RewardedFns>>.None;
          foreach (var t in timing) t.closeScope();

          foreach (var t in timing) t.openScope("offerwallFns");
          // A new AdFetchReport for offerwalls is created with the analytics instance when this
          // lazy value is evaluated.
          var offerwallFns = offerwallEnabled
            ? setupOfferwall.map(f =>
              lazyData.map(data => f(data, AdFetchReport_.create(deps.analytics, AdType.Offerwall)))
            )
            : Option<LazyVal<LorvarelOfferwall>>.None;
          foreach (var t in timing) t.closeScope();

          foreach (var t in timing) t.openScope("signals & provider");
          var signals = extractSignals(lazyInit);

          var provider = new AdNetworkProvider(
            adNetwork, bannerFns, interstitialFns, incentivizedFns, offerwallFns, signals
          );
          foreach (var t in timing) t.closeScope();

          foreach (var t in timing) t.openScope("dconsole");
          // On every console show, registers two entries for this network: one reporting whether
          // the lazy init has run and one that triggers it through lazyInit.get.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor("AdNet Factory");
            registrar.register(
              $"{adNetwork} initialized?", () => lazyInit.initialized
            );
            registrar.register(
              $"{adNetwork} init", () => lazyInit.get
            );
          };
          foreach (var t in timing) t.closeScope();

          // Debug level logs the provider's full ToString; info level logs just the network name.
          if (Log.isDebug)
            Log.rdebug($"Ad network setup complete: {provider}");
          else if (Log.isInfo)
            Log.info($"Ad network setup complete: {Str.s(provider.network, AdNetwork_.str)}");

          foreach (var t in timing) t.openScope("analytics");
          // Reported only after the provider is fully built; any exception in this block instead
          // reports a false init event and returns none, so the caller gets none rather than an
          // exception.
          deps.analytics.report(
            new AE_LORVARELAds_AdNetworkInit(adNetwork, true)
          );
          foreach (var t in timing) t.closeScope();

          return provider.some<IAdNetworkProvider>();
        } catch (Exception ex) {
          Log.error($"Error while creating {adNetwork}, skipping", ex);
          deps.analytics.report(
            new AE_LORVARELAds_AdNetworkInit(adNetwork, false)
          );
          return F.none<IAdNetworkProvider>();
        }
      }

      /// <summary>
      /// Turns the lazy initializer into an Option-valued reactive value. While it holds None both
      /// signals read the shared false value; once it holds the initializer's signals, each signal
      /// switches to the network's own reactive value.
      /// </summary>
      static AdNetworkSignals extractSignals(
        LazyVal<InitializerResult> lazyInit
      ) {
        var signalsFuture = 
          lazyInit.asFuture().map(_ => _.signals).toRxVal();
        // One constant false value is shared as the fallback for both signals.
        var cache = RxVal.cached(false); 
        return new AdNetworkSignals(
          disableUiInput: extractSignal(
            signalsFuture, cache,
            s => s.disableUiInput
          ),
          disableGameSound: extractSignal(
            signalsFuture, cache,
            s => s.disableGameSound
          )
        );
      }

      /// <summary>
      /// fold picks onNone while the signals are absent and the extractor's reactive value once
      /// they arrive; flatMap follows whichever is current.
      /// </summary>
      static IRxVal<A> extractSignal<A>(
        IRxVal<Option<AdNetworkSignals>> signalsRx,
        IRxVal<A> onNone, Fn<AdNetworkSignals, IRxVal<A>> extractor
      ) =>
        signalsRx.flatMap(a => a.fold(onNone, extractor));

      /// <summary>
      /// What the initializer yields: the network data given to every setup function, and the
      /// signals exposed through the provider.
      /// </summary>
      public struct InitializerResult {
        public readonly Data data;
        public readonly AdNetworkSignals signals;

        public InitializerResult(Data data, AdNetworkSignals signals) {
          this.data = data;
          this.signals = signals;
        }
        
        public override string ToString() => $"{nameof(InitializerResult)}[{nameof(data)}: {data}, {signals}]";
      }

      /// <summary>
      /// Takes the banner type as well, since the position is chosen per config or forced to Bottom
      /// by the dev override.
      /// </summary>
      public delegate BannerFns CreateBannerFns(Data data, BannerCfg.Type type);

      /// <summary>
      /// Acts only when checkIfEnabled says the value is on and setupFns is None; it then logs and
      /// replaces the value through ref with disabledValue. A disabled value, or an enabled one
      /// with setup functions, is left untouched.
      /// </summary>
      void checkIfSubsystemIsSupported<Value, SetupFns>(
        string subsystemName, ref Value value,
        Fn<Value, bool> checkIfEnabled, Value disabledValue,
        Option<SetupFns> setupFns, bool subVersionIsLatest
      ) {
        if (!checkIfEnabled(value)) return;
        if (setupFns.isNone) {
          var logLevel = subVersionIsLatest ?
            Log.Level.ERROR : Log.Level.INFO;
          if (Log.willLog(logLevel)) {
            Log.log(logLevel,
              $"[{adNetwork}] {subsystemName} system is enabled " +
              $"({nameof(value)}={value}, {nameof(subVersionIsLatest)}={subVersionIsLatest}), " +
              $"however the ad network does not support them!"
            );
          }
          value = disabledValue;
        }
      }

      /// <summary>
      /// Boolean form: the flag itself is the enabled check and false is the disabled value, so an
      /// unsupported enabled type becomes false.
      /// </summary>
      void checkIfSubsystemIsSupported<SetupFns>(
        string subsystemName, ref bool isEnabled, 
        Option<SetupFns> setupFns, bool subVersionIsLatest
      ) =>
        checkIfSubsystemIsSupported(
          subsystemName, ref isEnabled, _ => _, false, setupFns, subVersionIsLatest
        );
    }
  }
}
