/*
 * Tests drive the RevMob provider through RevMobHost, which lists every banner and fullscreen made
 * by the provider or the console and lets a test fire receive, fail, finish and close on each.
 * revMob builds the provider with two fixed rects and a reload flag, and st prints an ad's shown
 * and released flags so the assertions can follow its state. Fetches before the session starts
 * make no fullscreen.
 */
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Configuration;
using UnityEngine;
using Xunit;
using Type = com.beltelor.LORVARELGame.Configuration.BannerCfg.Type;

namespace com.beltelor.LORVARELGame.Tests {
  public class RevMobTests : AdNetTest {
    /// <summary>
    /// The rects differ in every field, so the banner test can tell which one a banner got.
    /// </summary>
    static readonly Rect top = new Rect(1, 2, 300, 50), bottom = new Rect(3, 4, 320, 60);

    static IAdNetworkProvider revMob(bool reload = false, Type t = Type.Top) =>
      create(AdNetwork.RevMob, t, new RevMobCfg("app", reload, top, bottom));

    /// isShown/isReleased
    static string st(RevMobAd a) => $"{a.isShown}/{a.isReleased}";

    /// No fullscreen is made before the session starts; the first one fails, the second loads.
    IReadOnlyList<RevMobFullscreen> failFirstThenReceive<A>(Ws<A> w) {
      w.fetch();
      Assert.Empty(RevMobHost.fullscreens);
      RevMobHost.startSession();
      var fs = RevMobHost.fullscreens;
      // The fail is reported for the first fetch; the second fetch makes fs[1], which then
      // receives.
      fs[0].hostFail();
      w.fetch();
      fs[1].hostReceive();
      return fs;
    }

    [Fact]
    public void RevMobInterstitialWaitsForSession() {
      var w = watch(revMob().interstitialFns.get.get.init);
      var fs = failFirstThenReceive(w);
      w.ad.show(report);
      // After 9.5 s the shown ad is still shown and not released; at 10 s it is released, and the
      // failed fs[0] is released too.
      Engine.step(9.5f);
      log.Add(st(fs[1]));
      Engine.step(0.5f);
      Assert.Equal(new[] { "Fail", "Ad", "True/False", "False/True", "False/True" }, log.Append(st(fs[1])).Append(st(fs[0])));
    }

    [Fact]
    public void RevMobRewardedCompletesOnFinish() {
      var w = watch(revMob().rewardedFns.get.get.init);
      var fs = failFirstThenReceive(w);
      var f = w.ad.show();
      // The reward is None until the fullscreen finishes; after finish and 10 s it is Some(True).
      log.Add($"{st(fs[1])} {f.value}");
      fs[1].hostFinish();
      Engine.step(10f);
      log.Add($"{st(fs[1])} {f.value}");
      // Closed before its end: no reward.
      w.fetch();
      fs[2].hostReceive();
      f = w.ad.show();
      // Closing a received fullscreen before it finishes gives Some(False).
      fs[2].hostClose();
      Assert.Equal(new[] { "Fail", "Ad", "True/False None", "False/True Some(True)", "Ad", "Some(False)", "False/True" },
        log.Append($"{f.value}").Append(st(fs[0])));
    }

    [Theory, InlineData(Type.Top, true), InlineData(Type.Bottom, false)]
    public void RevMobBannerAtCfgRect(Type t, bool reload) {
      var w = watch(revMob(reload, t).bannerFns.get.get.init);
      var bs = RevMobHost.banners;
      // The console's banner shares the listener, but no fetch waits for its results.
      dc.show();
      dc.run("RevMob/Preload banner Top");
      // The console banner's fail and receive log nothing.
      bs[0].hostFail();
      bs[0].hostReceive();
      w.fetch();
      bs[1].hostFail();
      w.fetch();
      var bn = bs[2];
      bn.hostReceive();
      w.ad.show();
      log.Add(st(bn));
      // Hiding releases the banner only when reload is on, giving "False/{reload}".
      w.ad.hide();
      log.Add(st(bn));
      w.fetch();
      w.ad.show();
      // After a new fetch, bs[3] receives and logs "Ad"; it ends shown only when reload is off.
      bs[3].hostReceive();
      Assert.Equal(t == Type.Top ? top : bottom, bn.rect);
      Assert.Equal(new[] { "Fail", "Ad", "True/False", $"False/{reload}", "Ad", $"{!reload}/False" }, log.Append(st(bs[3])));
    }

    [Fact]
    public void RevMobConsoleEntries() {
      var _ = revMob().bannerFns.get.get;
      dc.show();
      // The setupBanners entry appears only once the session has started and the console is shown
      // again.
      Assert.DoesNotContain("RevMob setupBanners/Fetch Banner", dc.entryNames);
      RevMobHost.startSession();
      dc.show();
      foreach (var e in new[] { " setupBanners/Fetch Banner", "/Preload banner Bottom", "/Create interstitial",
        "/Show Interstitial", "/Create Rewarded Video", "/Release Rewarded Video", "/Print Env Info" }) dc.run("RevMob" + e);
      Assert.Contains("app id: app, platform: Android, listener: RevMob Callbacks Listener", logs.Last().message);
      var (bs, fs) = (RevMobHost.banners, RevMobHost.fullscreens);
      fs[0].hostReceive();
      dc.run("RevMob/Unload preloaded banner");
      Assert.Equal(new[] { top, bottom }, bs.Select(x => x.rect));
      // The preloaded bottom banner is released after unloading, the received interstitial is
      // shown, and the rewarded video is released.
      Assert.Equal(new[] { "False/True", "True/False", "False/True" }, new RevMobAd[] { bs[1], fs[0], fs[1] }.Select(st));
    }
  }
}
