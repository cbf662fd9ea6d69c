/*
 * Drives each SuperAwesome ad format through the units on SuperAwesomeHost, whose host* methods
 * raise SDK callbacks for a placement id. track collects the states a fetcher reports, and report
 * adds show events to log. Each test starts a fetch, feeds callbacks, then checks the states,
 * shown units and analytics events.
 */
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.Analytics;
using SuperAwesome;
using Xunit;
using static com.beltelor.LORVARELGame.Tests.SmaatoTests;

namespace com.beltelor.LORVARELGame.Tests {
  public class SuperAwesomeTests : AdNetTest {
    /// <summary>
    /// Shortcut to the host's single interstitial unit, which later fetches reuse.
    /// </summary>
    static SAAdUnit I => SuperAwesomeHost.interstitial;

    [Fact]
    public void interstitialLoadsAndPlays() {
      var i = create(AdNetwork.SuperAwesome).interstitialFns.get.get.init;
      var s = track(i);
      i.startFetch();
      I.hostLoaded(21);
      ((ShowInterstitialFn) s[0]).show(report);
      I.hostClicked(21);
      I.hostClosed(21);
      Assert.Equal(new[] { "shown", "clicked", "closed" }, log);
      Assert.True(I.parentalGate);
    }

    [Fact]
    public void interstitialHearsItsOwnIdAndAnAdAlreadyThere() {
      var i = create(AdNetwork.SuperAwesome).interstitialFns.get.get.init;
      var s = track(i);
      i.startFetch();
      // A callback for another id (99) is ignored, so the first recorded state comes from the
      // failure for 21.
      I.hostLoaded(99);
      I.hostFailedToLoad(21);
      I.hostLoaded(21);
      // Both fetches request id 21, and the state after the ad arrives is a show function.
      i.startFetch();
      Assert.Equal(new[] { 21, 21 }, I.loadRequests);
      Assert.Equal(3, s.Count);
      Assert.Equal(FAIL, s[0]);
      Assert.IsType<ShowInterstitialFn>(s[2]);
    }

    [Fact]
    public void bannersFailOnlyWhenNoneHasAnAdAndPlayTheFirstThatHasOne() {
      var b = create(AdNetwork.SuperAwesome).bannerFns.get.get.init;
      var s = track(b);
      var bs = SuperAwesomeHost.banners;
      int?[] showing() => bs.Select(x => x.unit.showing).ToArray();
      b.startFetch();
      // Every fetch adds new banner units to bs, here ids 11 and 12. The first unit that loads
      // supplies the show/hide functions, even though the other fails.
      bs[1].unit.hostLoaded(12);
      bs[0].unit.hostFailedToLoad(11);
      var f = (BannerShowHideFns) Assert.Single(s);
      f.show();
      Assert.Equal(new int?[] { null, 12 }, showing());
      f.hide();
      b.startFetch();
      bs[2].unit.hostFailedToLoad(11);
      Assert.Equal(FAIL, s[1]);
      bs[3].unit.hostLoaded(12);
      b.startFetch();
      bs[4].unit.hostLoaded(11);
      f.show();
      // After the third fetch only the newest unit (id 11) shows. Units from earlier fetches stay
      // hidden.
      Assert.Equal(new int?[] { null, null, null, null, 11 }, showing());
      // Banners are created at 300x250 at the top.
      Assert.Equal((300, 250, SABannerPosition.TOP), (bs[1].width, bs[1].height, bs[1].position));
    }

    [Fact]
    public void appWallReportsItsFetchesAndPlaysOnce() {
      var be = new AnalyticsBackendStandIn("c");
      var w = create(AdNetwork.SuperAwesome, b: be).offerwall.get.get;
      var u = SuperAwesomeHost.appWall;
      w.load();
      u.hostFailedToLoad(22);
      w.load();
      u.hostLoaded(22);
      w.load();
      var had = w.available.value;
      w.show(report);
      // The third parameter of each AdFetch event gives the stage. A load while an ad is already
      // available still logs Start and Done.
      Assert.Equal(
        new[] { "Start", "Fail", "Start", "Done", "Start", "Done" },
        be.sent.Where(x => x.name == "LORVARELAds_AdFetch").Select(x => x.parameters[2].Value)
      );
      Assert.True(had);
      // Showing the wall uses up its availability.
      Assert.False(w.available.value);
      Assert.Equal(new[] { "shown" }, log);
      Assert.True(u.backButton);
    }

    [Fact]
    public void videoYieldsWhetherItWasWatched() {
      var r = create(AdNetwork.SuperAwesomeVideo).rewardedFns.get.get.init;
      var s = track(r);
      var u = SuperAwesomeHost.video;
      r.startFetch();
      u.hostLoaded(23);
      var show = ((ShowRewardedFn) s[0]).show;
      // The result is true only when hostEnded comes before the close.
      var watched = show();
      u.hostEnded(23);
      u.hostClosed(23);
      u.hostLoaded(23);
      var closed = show();
      u.hostClosed(23);
      Assert.True(watched.value.get);
      Assert.False(closed.value.get);
      // Showing again without a fresh load yields false.
      Assert.False(show().value.get);
      // The second hostLoaded is taken without a new request, so only one load was asked for.
      Assert.Equal(new[] { 23 }, u.loadRequests);
      Assert.True(u.parentalGate);
    }
  }
}
