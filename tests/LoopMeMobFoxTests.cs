using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;
using Xunit;
using static com.beltelor.LORVARELGame.Configuration.SuperAwesomeCfg;
using Type = com.beltelor.LORVARELGame.Configuration.BannerCfg.Type;

namespace com.beltelor.LORVARELGame.Tests {
  /// Plays a Java ad object: logs its construction and calls, keeps its listener.
  public sealed class JAd {
    readonly List<string> log;
    public AndroidJavaProxy listener;
    public bool ready;

    /// <summary>
    /// The first proxy argument becomes the listener; only string and value-type arguments are
    /// logged, so "LoopMeBanner(b2,True)" leaves proxies and other Java objects out.
    /// </summary>
    public JAd(string name, object[] args, List<string> log) {
      (this.log, listener) = (log, args.OfType<AndroidJavaProxy>().FirstOrDefault());
      log?.Add($"{name}({string.Join(",", args.Where(a => a is string or ValueType))})");
    }

    void load() => log.Add("load");
    void show() => log.Add("show");
    void setVisibility(object v) => log.Add($"vis {v}");
    void setInventoryHash(object h) => log.Add($"hash {h}");
    void setListener(AndroidJavaProxy l) => listener = l;
    void addContentView(object v, object p) { }
    /// <summary>
    /// Returns the flag tests set directly, as the rewarded LoopMe test does before its last load
    /// callback.
    /// </summary>
    bool isReady() => ready;
    string getMessage() => "m";
  }

  /// Logs the statuses of a format; keeps the last ad.
  public sealed class Ws<A> {
    public A ad;
    public readonly Action fetch;

    public Ws(AdWaterfallInit<A> init, List<string> log) {
      fetch = init.startFetch;
      init.adStatusChanged.subscribe(s => {
        // GotAd also stores the ad, so tests can call show or hide on the latest one.
        if (s is AdStatus<A>.GotAd g) ad = g.ad;
        // GotAd logs "Ad", Failure logs "NoFill" or "Fail" by its noFill flag, and any other
        // status logs "Expired".
        log.Add(s is AdStatus<A>.GotAd ? "Ad" : s is AdStatus<A>.Failure f ? (f.noFill ? "NoFill" : "Fail") : "Expired");
      });
    }
  }

  public abstract class AdNetTest : EngineTest {
    /// <summary>
    /// Every JAd built by a registered constructor, in order of creation.
    /// </summary>
    protected readonly List<JAd> java = new();
    protected readonly List<string> log = new();
    protected readonly DConsole dc = DConsole.instance;
    /// <summary>
    /// Each read builds a new report whose callbacks append "shown", "clicked" and "closed".
    /// </summary>
    protected AdEventReport report => new AdEventReport(() => log.Add("shown"), () => log.Add("clicked"), () => log.Add("closed"));

    protected AdNetTest() {
      Application.platform = RuntimePlatform.Android;
      // The activity is built with a null log and outside java, so it shows up in neither list.
      AndroidJavaHost.registerClass("com.unity3d.player.UnityPlayer", new { currentActivity = new JAd("", [], null) });
      foreach (var c in new[] { "com.beltelor.loopme.LoopMeBanner", "com.beltelor.loopme.LoopMeInterstitial",
        "com.mobfox.sdk.bannerads.Banner", "com.mobfox.sdk.interstitialads.InterstitialAd", "android.widget.FrameLayout$LayoutParams" })
        AndroidJavaHost.registerConstructor(c, a => { var j = new JAd(c.Split('.', '$').Last(), a, log); java.Add(j); return j; });
    }

    protected Ws<A> watch<A>(AdWaterfallInit<A> init) => new Ws<A>(init, log);

    /// Java calls the last listener: Java arguments are its ad, strings "m".
    protected void on(params string[] methods) {
      // The most recently built JAd that holds a listener receives the callbacks.
      var j = java.Last(x => x.listener != null);
      foreach (var m in methods)
        j.listener.Invoke(m, j.listener.GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
          .GetParameters().Select(p => p.ParameterType == typeof(string) ? "m" : (object) j).ToArray());
    }

    protected static IAdNetworkProvider create(AdNetwork n, Type banner = Type.Top, RevMobCfg revmob = null, IAnalyticsBackend b = null) {
      // Slot i gets banner id b{i}, interstitial id i{i} and rewarded id r{i}, which the LoopMe
      // logs show.
      LoopMeCfg lm(int i) => new LoopMeCfg($"b{i}", $"i{i}", $"r{i}");
      // one holds only the tested network; no is the empty set passed as the forced networks.
      var (one, no) = (ImmutableHashSet.Create(n), ImmutableHashSet<AdNetwork>.Empty);
      b ??= new AnalyticsBackendStandIn("");
      var cfg = new LORVARELConfig(false, new LORVARELConfig.ForceInitAdNetworks(no), ImmutableDictionary<AdNetwork, Type>.Empty.Add(n, banner),
        one, one, ImmutableHashSet.Create(AdNetwork.SuperAwesome), null, default, F.t(lm(1), lm(2), lm(3), lm(4), lm(5), lm(6), lm(7), lm(8)), new MobFoxCfg("pid"), revmob,
        new SmaatoCfg(77, 1, 2, 3, 4, true, "q", "k"), new SuperAwesomeCfg(
          ImmutableArray.Create(new Banner(new AdId(11), default), new Banner(new AdId(12), BannerSize.MPU_300_250)),
          new AdId(21), new AdId(22), new AdId(23), true));
      var analytics = new LORVARELAnalytics(new LORVARELAnalyticsSettings(ImmutableHashSet<string>.Empty), b, b);
      // Picks the factory whose adNetwork matches n and unwraps the provider it returns.
      return AdNetworkProvider.factories.First(f => f.adNetwork == n)
        .create(new AdNetworkProvider.FactoryInitDependencies(cfg, analytics, default), default).get;
    }
  }

  public class LoopMeMobFoxTests : AdNetTest {
    [Theory, InlineData(1), InlineData(2), InlineData(3), InlineData(4), InlineData(5), InlineData(6), InlineData(7), InlineData(8)]
    public void LoopMeSlotBannerIgnoresLoadsWhileShown(int slot) {
      var p = create(Enum.Parse<AdNetwork>($"LoopMe{slot}"));
      var w = watch(p.bannerFns.get.get.init);
      w.fetch();
      // Before show, a failed load logs "Fail" and a successful one "Ad".
      on("onAdLoadFailed", "onAdLoadSucceeded");
      w.ad.show();
      // While the banner is shown, both load callbacks log nothing.
      on("onAdLoadSucceeded", "onAdLoadFailed");
      w.ad.hide();
      on("onAdLoadSucceeded");
      // The interstitial and rewarded Java objects appear only after the banner's entries, once
      // these functions are read.
      var _ = (p.interstitialFns.get.get, p.rewardedFns.get.get);
      Assert.Equal(new[] { $"LoopMeBanner(b{slot},True)", "load", "Fail", "Ad", "vis True", "vis False", "Ad",
        $"LoopMeInterstitial(i{slot})", $"LoopMeInterstitial(r{slot})" }, log);
    }

    [Fact]
    public void LoopMeInterstitial() {
      var w = watch(create(AdNetwork.LoopMe1).interstitialFns.get.get.init);
      w.fetch();
      on("onAdLoadFailed", "onAdExpired", "onAdLoadSucceeded");
      w.ad.show(report);
      on("onAdDisplayed", "onAdInteraction", "onAdDismissed");
      Assert.Equal(new[] { "LoopMeInterstitial(i1)", "load", "Fail", "Expired", "Ad", "show", "shown", "clicked", "closed" }, log);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void LoopMeRewardedNeedsRewardBeforeDismissal(bool reward) {
      var w = watch(create(AdNetwork.LoopMe1).rewardedFns.get.get.init);
      // No fetch is started, yet listener callbacks still produce statuses: a success while the ad
      // reports not ready logs "Fail", and after ready is set it logs "Ad".
      on("onAdLoadFailed", "onAdExpired", "onAdLoadSucceeded");
      java.Last().ready = true;
      on("onAdLoadSucceeded");
      var f = w.ad.show();
      if (reward) on("onAdRewardActionCompleted");
      // A reward after dismissal does not count: the result is true only when it came before
      // onAdDismissed.
      on("onAdDismissed", "onAdRewardActionCompleted");
      Assert.Equal(new[] { "LoopMeInterstitial(r1)", "Fail", "Expired", "Fail", "Ad", "show", $"{reward}" }, log.Append($"{f.value.get}"));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void LoopMeDebugListenersIfLoggingAtInit(bool logging) {
      // Logging is read when the provider is created; turning it off afterwards leaves the debug
      // listeners in place.
      LORVARELGame.adNetworkLogging.value = logging;
      var _ = create(AdNetwork.LoopMe3).bannerFns.get.get;
      LORVARELGame.adNetworkLogging.value = false;
      on("onAdDisplayed", "onAdLoadFailed");
      Assert.Equal(logging ? new[] { "[LoopMe3] banner adDisplayed", "[LoopMe3] banner adLoadFailed: m" } : new string[0],
        logs.Select(l => l.message).Where(l => l.StartsWith("[LoopMe3]")));
    }

    [Fact]
    public void LoopMeConsoleEntries() {
      var _ = create(AdNetwork.LoopMe2).bannerFns.get.get;
      dc.show();
      foreach (var e in new[] { "top banner=True", "banner: create", "banner: hide", "interstitial: create", "interstitial: show",
        "rewarded: create" }) dc.run("LoopMe2/" + e);
      java.Last().ready = true;
      log.Add(dc.run("LoopMe2/rewarded: ready?"));
      // Skip(1) drops the banner built by create; the rest come from the console entries, in the
      // order they ran.
      Assert.Equal(new[] { "LoopMeBanner(b2,True)", "vis False", "LoopMeInterstitial(i2)", "show", "LoopMeInterstitial(r2)",
        "Some(True)" }, log.Skip(1));
    }

    [Fact]
    public void MobFoxBannerIgnoresResultsWhileShown() {
      var w = watch(create(AdNetwork.MobFox, Type.Bottom).bannerFns.get.get.init);
      w.fetch();
      on("onNoFill", "onBannerError", "onBannerLoaded");
      w.ad.show();
      on("onBannerLoaded", "onNoFill", "onBannerError");
      w.ad.hide();
      on("onNoFill");
      // Bottom placement ends the layout params in 81, whereas the Top banner in
      // MobFoxConsoleEntries gets 49; as with LoopMe, results during show log nothing.
      Assert.Equal(new[] { "Banner(320,50)", "hash pid", "vis 8", "LayoutParams(-2,-2,81)", "load",
        "NoFill", "Fail", "Ad", "vis 0", "vis 8", "NoFill" }, log);
    }

    [Fact]
    public void MobFoxInterstitialLoadsAfter1s() {
      var w = watch(create(AdNetwork.MobFox).interstitialFns.get.get.init);
      w.fetch();
      Engine.step(0.5f);
      // "load" is logged only after this marker, once a full second has passed after fetch.
      log.Add("0.5 s");
      Engine.step(0.5f);
      on("onInterstitialFailed", "onInterstitialLoaded");
      w.ad.show(report);
      on("onInterstitialShown", "onInterstitialClicked", "onInterstitialClosed");
      Assert.Equal(new[] { "InterstitialAd()", "hash pid", "0.5 s", "load", "Fail", "Ad", "show", "shown", "clicked", "closed" }, log);
    }

    [Fact]
    public void MobFoxConsoleEntries() {
      var _ = create(AdNetwork.MobFox).bannerFns.get.get;
      dc.show();
      foreach (var e in new[] { "top banner", "Create banner", "Show banner", "Hide banner", "Load interstitial", "Show interstitial" })
        dc.run("MobFox/" + e);
      // Skip(6) drops the entries logged while the provider was created.
      Assert.Equal(new[] { "Banner(320,50)", "hash pid", "vis 8", "LayoutParams(-2,-2,49)", "vis 0", "vis 8", "load", "show" }, log.Skip(6));
    }
  }
}
