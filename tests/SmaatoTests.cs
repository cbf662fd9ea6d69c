using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using UnityEngine;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  public class SmaatoTests : AdNetTest {
    // Plays a Smaato Java ad.
    class J {
      public string cls;
      public object[] args;
      public AndroidJavaProxy l;
      public readonly List<string> calls = new List<string>();
      /// <summary>
      /// Records the calling method's name and its argument, trimmed, so a call with no argument
      /// records just the name; setPublisherId(77) becomes "setPublisherId 77".
      /// </summary>
      void r(object a = null, [CallerMemberName] string m = null) => calls.Add($"{m} {a}".Trim());
      /// <summary>
      /// Settings calls come back to the same J, so they appear in its calls list.
      /// </summary>
      J getAdSettings() => this;
      J getUserSettings() => this;
      void setPublisherId(long a) => r(a);
      void setAdspaceId(long a) => r(a);
      void setCOPPA(bool a) => r(a);
      void setSearchQuery(string a) => r(a);
      void setKeywordList(string a) => r(a);
      void setVideoSkipInterval(int a) => r(a);
      /// <summary>
      /// Listener setters also store the listener in l for the tests to call.
      /// </summary>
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

    // Each status: its ad, else its text.
    internal static List<object> track<A>(AdWaterfallInit<A> i) {
      var l = new List<object>();
      // GotAd adds the ad itself, which tests cast to its show functions; any other status adds
      // its text, as in FAIL.
      i.adStatusChanged.subscribe(x => l.Add(x is AdStatus<A>.GotAd g ? g.ad : (object) x.ToString()));
      return l;
    }

    internal const string FAIL = "Failure(noFill: False)";

    static void call(AndroidJavaProxy l, params string[] ms) {
      // Callbacks get no arguments.
      foreach (var m in ms) l.Invoke(m, null);
    }

    /// <summary>
    /// Drops the first six recorded calls and keeps the rest.
    /// </summary>
    static string[] tail(J j) => j.calls.GetRange(6, j.calls.Count - 6).ToArray();

    [Fact]
    public void videoInterstitialIsMadeWithItsListenerAndSkip5() {
      var i = create(AdNetwork.SmaatoVideo).interstitialFns.get.get.init;
      var s = track(i);
      i.startFetch();
      var j = Assert.Single(made);
      Assert.Equal("video.Video", j.cls);
      // With SmaatoCfg(77, 1, 2, 3, 4, ...) the video interstitial uses publisher 77 and adspace
      // 3; the tests below expect adspace 2 for the interstitial and 4 for rewarded.
      Assert.Equal(new[] {
        "setPublisherId 77", "setAdspaceId 3", "setCOPPA True", "setSearchQuery q", "setKeywordList k",
        $"setVastAdListener {j.l}", "setVideoSkipInterval 5", "asyncLoadNewBanner"
      }, j.calls);
      call(j.l, "onReadyToShow");
      Assert.IsType<ShowInterstitialFn>(Assert.Single(s));
    }

    [Fact]
    public void interstitialFailsOrShowsWithItsEvents() {
      var i = create(AdNetwork.Smaato).interstitialFns.get.get.init;
      var s = track(i);
      var j = made[0];
      // The concrete listener type exposes showing, which is true from onWillShow until
      // onWillClose.
      var l = (SmaatoInterstitialAdListener) j.l;
      i.startFetch();
      call(l, "onFailedToLoadAd", "onReadyToShow");
      ((ShowInterstitialFn) s[1]).show(report);
      call(l, "onWillShow");
      var shown = l.showing.value;
      call(l, "onWillOpenLandingPage", "onWillClose");
      Assert.Equal(FAIL, s[0]);
      Assert.Equal(new[] { "shown", "clicked", "closed" }, log);
      Assert.True(shown);
      Assert.False(l.showing.value);
      Assert.Equal("interstitial.Interstitial", j.cls);
      Assert.Contains("setAdspaceId 2", j.calls);
      Assert.Equal(new[] { "asyncLoadNewBanner", "show" }, tail(j));
    }

    [Fact]
    public void bannerLoadsShowsAndHides() {
      var b = create(AdNetwork.Smaato).bannerFns.get.get.init;
      var s = track(b);
      var j = made[0];
      // The banner gets its listener as constructor argument 2, with argument 1 set to true.
      var l = (AndroidJavaProxy) j.args[2];
      b.startFetch();
      // A load failure gives FAIL, onNoFill gives a failure with noFill true, and onBannerReady
      // gives the show and hide functions.
      l.Invoke("onBannerLoadFailed", new object[] { "e" });
      call(l, "onNoFill", "onBannerReady");
      var f = (BannerShowHideFns) s[2];
      f.show();
      f.hide();
      Assert.Equal(new[] { FAIL, "Failure(noFill: True)" }, s.GetRange(0, 2));
      Assert.Equal(true, j.args[1]);
      Assert.Equal(new[] { "asyncLoadNewBanner", "show", "hide" }, tail(j));
    }

    [Fact]
    public void rewardedYieldsWhetherItWasWatched() {
      var r = create(AdNetwork.SmaatoVideo).rewardedFns.get.get.init;
      var s = track(r);
      var j = made[0];
      r.startFetch();
      call(j.l, "onFailedToLoadAd", "onReadyToShow");
      var show = ((ShowRewardedFn) s[1]).show;
      // The first show completes true because the video completed before closing; the second
      // closes without completion, so it is false.
      var watched = show();
      call(j.l, "onWillShow", "onRewardedVideoCompleted", "onWillClose");
      var closed = show();
      call(j.l, "onWillClose");
      Assert.Equal(FAIL, s[0]);
      Assert.True(watched.value.get);
      Assert.False(closed.value.get);
      Assert.Contains("setAdspaceId 4", j.calls);
      Assert.Equal(new[] { "asyncLoadNewBanner", "show", "show" }, tail(j));
    }
  }
}
