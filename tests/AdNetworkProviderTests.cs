/*
 * Checks how AdNetworkProvider picks and builds a provider for one ad network from the config, the
 * dev-forced set and the platform. Each test builds a LORVARELConfig from a spec string and runs
 * either a test factory or the real factory list through create. It then reads which ad formats
 * came out, how often the factory's init ran before and after those reads, and which banner type
 * setup got. It also reads what was logged and which init events reached the backend b. The
 * dev-forced set is kept in PlayerPrefs, and EngineTest empties it before every test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Loader;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELGame.Data;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;
using Xunit;
using P = com.beltelor.LORVARELGame.AdNetworks.AdNetworkProvider;

namespace com.beltelor.LORVARELGame.Tests {
  public class AdNetworkProviderTests : EngineTest {
    const AdNetwork N = AdNetwork.TestNetwork;
    /// <summary>
    /// Records every analytics event the provider sends; tests read its sent list.
    /// </summary>
    readonly AnalyticsBackendStandIn b = new("b");
    /// <summary>
    /// Counts calls of the test factory's init function, across every factory fac builds in one
    /// test.
    /// </summary>
    int inits;
    /// <summary>
    /// Banner type handed to the banner setup; it stays null when setup never runs, which prints as
    /// an empty field in createDecides.
    /// </summary>
    BannerCfg.Type? bt;

    public AdNetworkProviderTests() {
      Log.defaultLogger.level = Log.Level.INFO;
      // The test factory supports Android only, so without this no factory would answer;
      // createDecides switches away from it for 'u'.
      Application.platform = RuntimePlatform.Android;
    }

    /// <summary>
    /// Writes the dev-forced set through its pref value, which realFactories shows is persisted to
    /// PlayerPrefs.
    /// </summary>
    static void force(params AdNetwork[] ns) => P.devForceInitAdNetworks.value = ns.ToImmutableHashSet();

    /// <summary>
    /// Gives the set holding TestNetwork if the spec has the flag c, else the empty set.
    /// </summary>
    static ImmutableHashSet<AdNetwork> S(string spec, char c) =>
      spec.Contains(c) ? ImmutableHashSet.Create(N) : ImmutableHashSet<AdNetwork>.Empty;

    // spec: c = config forces N, f = config enables every format (Top banner), l = latest sub-version
    Option<IAdNetworkProvider> create(IEnumerable<P.IFactory> fs, string spec) {
      // Under 'f', N goes into the banner dictionary with Top and into the next three sets; the
      // remaining arguments are null or none.
      var cfg = new LORVARELConfig(
        spec.Contains('l'), new LORVARELConfig.ForceInitAdNetworks(S(spec, 'c')),
        S(spec, 'f').ToImmutableDictionary(_ => _, _ => BannerCfg.Type.Top),
        S(spec, 'f'), S(spec, 'f'), S(spec, 'f'), null, F.none<GeocodeResult>(), null, null, null, null, null
      );
      var a = new LORVARELAnalytics(new LORVARELAnalyticsSettings(ImmutableHashSet<string>.Empty), b, b);
      // Every factory is asked; SingleOrDefault keeps the one that answers Some and throws if two
      // do. When none answers, the default Option comes back, which the "none" results in
      // createDecides read as empty.
      return fs.Select(f => f.create(new P.FactoryInitDependencies(cfg, a, default), F.none<ITiming>()))
        .SingleOrDefault(o => o.isSome);
    }

    /// <summary>
    /// Builds a factory for N on Android only. Its init counts itself, throws "boom" when fail is
    /// set, and otherwise returns 1 with both signals already true. With setups false every setup
    /// function is null.
    /// </summary>
    P.Factory<int> fac(bool setups, bool fail = false) => new(
      N, new[] { RuntimePlatform.Android },
      d => {
        inits++;
        if (fail) throw new Exception("boom");
        return new(1, new AdNetworkSignals(RxVal.cached(true), RxVal.cached(true)));
      },
      setups ? (_, t) => { bt = t; return default; } : null,
      setups ? _ => default(InterstitialFns) : null,
      setups ? _ => default(RewardedFns) : null,
      setups ? (_, _) => null : null
    );

    /// <summary>
    /// Reading get forces the lazy value, so a Some both runs a pending init and yields c; a None
    /// yields "".
    /// </summary>
    static string use<A>(Option<LazyVal<A>> o, string c) => o.fold("", l => { var _ = l.get; return c; });

    // spec also: d = dev set forces N, s = the factory has every setup, u = unsupported platform
    [Theory]
    [InlineData("sl", "none|00|||")]
    [InlineData("fsl", "BIRO|01|Top||true")]
    [InlineData("dsl", "BIRO|11|Bottom||true")]
    [InlineData("dfsl", "BIRO|11|Top||true")]
    [InlineData("csl", "|11|||true")]
    [InlineData("dl", "|11|||true")]
    [InlineData("fl", "none|00||Error,Error,Error,Error|")]
    [InlineData("f", "none|00||Log,Log,Log,Log|")]
    [InlineData("udcfsl", "none|00||Log|")]
    public void createDecides(string spec, string expected) {
      // Expected reads formats|inits after create, inits after the format reads|banner type|log
      // types|init event results. For "fsl" a provider with all four formats comes out, init is
      // deferred (0), the reads run it once (1), setup gets Top and one event reports true.
      // Forcing by dev set or config ('d', 'c') runs init inside create (11); dev forcing alone
      // yields all four formats with a Bottom banner.
      if (spec.Contains('d')) force(N);
      if (spec.Contains('u')) Application.platform = RuntimePlatform.IPhonePlayer;
      var o = create(new[] { fac(spec.Contains('s')) }, spec);
      // Read before any format is touched, so it shows whether create already ran init.
      var i0 = inits;
      var fmts = o.fold("none", p =>
        use(p.bannerFns, "B") + use(p.interstitialFns, "I") + use(p.rewardedFns, "R") + use(p.offerwall, "O"));
      // Lines containing "setup complete" are dropped. Without setups, formats enabled by the
      // config give no provider and one log per format: Error with 'l', plain Log without. On an
      // unsupported platform one Log is left and no init event is sent, even when forced.
      var ls = logs.Where(l => !l.message.Contains("setup complete")).Select(l => l.type);
      Assert.Equal(expected,
        $"{fmts}|{i0}{inits}|{bt}|{string.Join(",", ls)}|{string.Join(",", b.sent.Select(e => e.parameters[1].Value))}");
    }

    [Fact]
    public void lazyInitSignalsAndConsole() {
      // The config enables the formats but nothing forces N, so init is still pending here.
      var p = create(new[] { fac(true) }, "fl").get;
      var s = p.signals;
      // Both signals read false before init, although the factory's own signals are true.
      Assert.False(s.disableUiInput.value || s.disableGameSound.value);
      // The init event with success=true has been sent even though init has not run yet.
      Assert.Equal("LORVARELAds_AdNetworkInit(adNetwork=TestNetwork, success=true)", Assert.Single(b.sent).ToString());
      var dc = DConsole.instance;
      dc.show();
      // With the console shown, the factory offers these two entries, in this order.
      Assert.Equal(new[] { "AdNet Factory/TestNetwork initialized?", "AdNet Factory/TestNetwork init" }, dc.entryNames);
      Assert.Equal("False", dc.run("AdNet Factory/TestNetwork initialized?"));
      // The init entry runs the deferred init; afterwards the signals carry the factory's true
      // values.
      dc.run("AdNet Factory/TestNetwork init");
      Assert.Equal("True", dc.run("AdNet Factory/TestNetwork initialized?"));
      Assert.True(s.disableUiInput.value && s.disableGameSound.value);
      // A later format read finds init done and does not run it again, so the count stays 1.
      use(p.interstitialFns, "");
      Assert.Equal(1, inits);
    }

    [Fact]
    public void initThrows() {
      // Forced, so create runs init at once and meets the exception.
      force(N);
      // A throwing init yields no provider instead of propagating; it still sends one init event
      // with success=false and logs an Error.
      Assert.True(create(new[] { fac(true, fail: true) }, "l").isNone);
      Assert.Equal("LORVARELAds_AdNetworkInit(adNetwork=TestNetwork, success=false)", Assert.Single(b.sent).ToString());
      Assert.Contains(logs, l => l.type == LogType.Error && l.message.Contains("Error while creating TestNetwork"));
    }

    [Fact]
    public void realFactories() {
      // P.factories holds one factory per AdNetwork value, in enum order.
      Assert.Equal(Enum.GetValues<AdNetwork>(), P.factories.Select(f => f.adNetwork));
      force(AdNetwork.AdMob);
      // Forcing is persisted under the _v2 key in this form.
      Assert.Equal("5:AdMob", PlayerPrefs.GetString("AdNetworkProvider_devForceInitAdNetworks_v2"));
      // With N absent from the config, the dev-forced AdMob factory is the one that answers. It
      // yields no format through use, and its init event carries the network name as its first
      // parameter.
      var p = create(P.factories, "l").get;
      Assert.Equal("AdMob", p.network + use(p.bannerFns, "B") + use(p.interstitialFns, "I") + use(p.rewardedFns, "R") + use(p.offerwall, "O"));
      Assert.Equal("AdMob", Assert.Single(b.sent).parameters[0].Value);
    }

    [Fact]
    public void devForceSetFromPrefsAndOldKeyDeleted() {
      // A collectible load context gets its own copies of the assemblies. P's static
      // devForceInitAdNetworks is therefore initialised again from prefs written here, instead of
      // reusing the copy this process already holds.
      var alc = new AssemblyLoadContext(null, true);
      var pp = alc.LoadFromAssemblyPath(typeof(PlayerPrefs).Assembly.Location).GetType(typeof(PlayerPrefs).FullName);
      // Loading these two first makes the fresh P bind to them, so the prefs it reads are the ones
      // written through pp.
      alc.LoadFromAssemblyPath(typeof(F).Assembly.Location);
      var p = alc.LoadFromAssemblyPath(typeof(P).Assembly.Location).GetType(typeof(P).FullName);
      // Calls a static PlayerPrefs method of the fresh copy, choosing the overload by the runtime
      // types of the arguments.
      object prefs(string m, params object[] a) => pp.GetMethod(m, a.Select(x => x.GetType()).ToArray()).Invoke(null, a);
      prefs("SetString", "AdNetworkProvider_devForceInitAdNetworks", "5:AdMob");
      prefs("SetString", "AdNetworkProvider_devForceInitAdNetworks_v2", "6:MobFox");
      // The first read of the field runs its initialiser: with both keys present, the _v2 value
      // wins and the old key is deleted.
      var v = p.GetField("devForceInitAdNetworks").GetValue(null);
      Assert.Equal("MobFox", string.Join(",", ((IEnumerable)v.GetType().GetProperty("value").GetValue(v)).Cast<object>()));
      Assert.False((bool)prefs("HasKey", "AdNetworkProvider_devForceInitAdNetworks"));
      // Releases the copies, which the collectible context allows.
      alc.Unload();
    }
  }
}
