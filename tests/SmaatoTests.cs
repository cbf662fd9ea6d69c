using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Configuration;
using UnityEngine;
using Xunit;
using static com.beltelor.LORVARELGame.Configuration.LORVARELConfig;
using static com.beltelor.LORVARELGame.Configuration.SuperAwesomeCfg;

namespace com.beltelor.LORVARELGame.Tests {
  public class SmaatoTests : EngineTest {
    // Plays a Smaato Java ad.
    class J {
      public string cls;
      public object[] args;
      public AndroidJavaProxy l;
      public readonly List<string> calls = new List<string>();
      void r(object a = null, [CallerMemberName] string m = null) => calls.Add($"{m} {a}".Trim());
      J getAdSettings() => this;
      J getUserSettings() => this;
      void setPublisherId(long a) => r(a);
      void setAdspaceId(long a) => r(a);
      void setCOPPA(bool a) => r(a);
      void setSearchQuery(string a) => r(a);
      void setKeywordList(string a) => r(a);
      void setVideoSkipInterval(int a) => r(a);
      void setVastAdListener(AndroidJavaProxy a) => r(l = a);
      void setInterstitialAdListener(AndroidJavaProxy a) => r(l = a);
      void setRewardedVideoListener(AndroidJavaProxy a) => r(l = a);
      void setBannerStateListener(AndroidJavaProxy a) => r(l = a);
      void asyncLoadNewBanner() => r();
      void show() => r();
      void hide() => r();
    }

    readonly List<J> made = new List<J>();

    public SmaatoTests() {
      foreach (var c in new[] { "video.Video", "interstitial.Interstitial", "video.RewardedVideo", "" })
        AndroidJavaHost.registerConstructor(
          c == "" ? "com.beltelor.smaato.UnitySmaatoBanner" : "com.smaato.soma." + c,
          a => { var j = new J { cls = c, args = a }; made.Add(j); return j; }
        );
    }

    internal static IAdNetworkProvider make(AdNetworkProvider.IFactory f, IAnalyticsBackend b = null) {
      Application.platform = RuntimePlatform.Android;
      b = b ?? new AnalyticsBackendStandIn("c");
      var n = ImmutableHashSet.Create(f.adNetwork);
      var no = ImmutableHashSet<string>.Empty;
      var cfg = new LORVARELConfig(
        false, new ForceInitAdNetworks(n.Clear()), n.ToImmutableDictionary(x => x, x => BannerCfg.Type.Top),
        n, n, n, new AnalyticsEventWhitelist(no), default, default, null, null,
        new SmaatoCfg(77, 1, 2, 3, 4, true, "q", "k"), new SuperAwesomeCfg(
          ImmutableArray.Create(new Banner(new AdId(11), default), new Banner(new AdId(12), BannerSize.MPU_300_250)),
          new AdId(21), new AdId(22), new AdId(23), true
        )
      );
      var an = new LORVARELAnalytics(new LORVARELAnalyticsSettings(no), b, b);
      return f.create(new AdNetworkProvider.FactoryInitDependencies(cfg, an, default), default).get;
    }

    // Each status: its ad, else its text.
    internal static List<object> watch<A>(AdWaterfallInit<A> i) {
      var l = new List<object>();
      i.adStatusChanged.subscribe(x => l.Add(x is AdStatus<A>.GotAd g ? g.ad : (object) x.ToString()));
      return l;
    }

    internal static AdEventReport rep(List<string> e) =>
      new AdEventReport(() => e.Add("shown"), () => e.Add("clicked"), () => e.Add("closed"));

    internal const string FAIL = "Failure(noFill: False)";

    static void java(AndroidJavaProxy l, params string[] ms) {
      foreach (var m in ms) l.Invoke(m, null);
    }

    static string[] tail(J j) => j.calls.GetRange(6, j.calls.Count - 6).ToArray();

    [Fact]
    public void videoInterstitialIsMadeWithItsListenerAndSkip5() {
      var i = make(SmaatoVideoAdNet.factory).interstitialFns.get.get.init;
      var s = watch(i);
      i.startFetch();
      var j = Assert.Single(made);
      Assert.Equal("video.Video", j.cls);
      Assert.Equal(new[] {
        "setPublisherId 77", "setAdspaceId 3", "setCOPPA True", "setSearchQuery q", "setKeywordList k",
        $"setVastAdListener {j.l}", "setVideoSkipInterval 5", "asyncLoadNewBanner"
      }, j.calls);
      java(j.l, "onReadyToShow");
      Assert.IsType<ShowInterstitialFn>(Assert.Single(s));
    }

    [Fact]
    public void interstitialFailsOrShowsWithItsEvents() {
      var i = make(SmaatoAdNet.Factory).interstitialFns.get.get.init;
      var s = watch(i);
      var j = made[0];
      var l = (SmaatoInterstitialAdListener) j.l;
      var e = new List<string>();
      i.startFetch();
      java(l, "onFailedToLoadAd", "onReadyToShow");
      ((ShowInterstitialFn) s[1]).show(rep(e));
      java(l, "onWillShow");
      var shown = l.showing.value;
      java(l, "onWillOpenLandingPage", "onWillClose");
      Assert.Equal(FAIL, s[0]);
      Assert.Equal(new[] { "shown", "clicked", "closed" }, e);
      Assert.True(shown);
      Assert.False(l.showing.value);
      Assert.Equal("interstitial.Interstitial", j.cls);
      Assert.Contains("setAdspaceId 2", j.calls);
      Assert.Equal(new[] { "asyncLoadNewBanner", "show" }, tail(j));
    }

    [Fact]
    public void bannerLoadsShowsAndHides() {
      var b = make(SmaatoAdNet.Factory).bannerFns.get.get.init;
      var s = watch(b);
      var j = made[0];
      var l = (AndroidJavaProxy) j.args[2];
      b.startFetch();
      l.Invoke("onBannerLoadFailed", new object[] { "e" });
      java(l, "onNoFill", "onBannerReady");
      var f = (BannerShowHideFns) s[2];
      f.show();
      f.hide();
      Assert.Equal(new[] { FAIL, "Failure(noFill: True)" }, s.GetRange(0, 2));
      Assert.Equal(true, j.args[1]);
      Assert.Equal(new[] { "asyncLoadNewBanner", "show", "hide" }, tail(j));
    }

    [Fact]
    public void rewardedYieldsWhetherItWasWatched() {
      var r = make(SmaatoVideoAdNet.factory).rewardedFns.get.get.init;
      var s = watch(r);
      var j = made[0];
      r.startFetch();
      java(j.l, "onFailedToLoadAd", "onReadyToShow");
      var show = ((ShowRewardedFn) s[1]).show;
      var watched = show();
      java(j.l, "onWillShow", "onRewardedVideoCompleted", "onWillClose");
      var closed = show();
      java(j.l, "onWillClose");
      Assert.Equal(FAIL, s[0]);
      Assert.True(watched.value.get);
      Assert.False(closed.value.get);
      Assert.Contains("setAdspaceId 4", j.calls);
      Assert.Equal(new[] { "asyncLoadNewBanner", "show", "show" }, tail(j));
    }
  }
}
