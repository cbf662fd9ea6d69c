/*
 * Checks two parts of the ad waterfall. The first is the fetch report function, which turns each
 * network-and-state pair into one analytics event. The second is the value types the waterfall
 * uses: HasAd conversion, entries, debug state and priorities. W is the row tuple a debug state
 * holds.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.AdNetworks;
using com.beltelor.LORVARELGame.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELLib.Functional;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  using W = Tpl<AdNetwork, Either<AdWaterfallState, IAdNetworkState<int>>, HasAd>;

  public class AdWaterfallTests : EngineTest {
    [Fact]
    public void fetchReportSendsEachStateByName() {
      var b = new AnalyticsBackendStandIn("b");
      // The report is bound to one ad type, so every event it sends names Rewarded.
      var r = AdFetchReport_.create(
        new LORVARELAnalytics(new LORVARELAnalyticsSettings(ImmutableHashSet<string>.Empty), b, b), AdType.Rewarded);
      var all = Enum.GetValues<AdFetchReportState>();
      // One call per enum value; the assertion needs the events in the same order and showing the
      // state's enum name.
      foreach (var s in all) r(AdNetwork.MobFox, s);
      Assert.Equal(
        all.Select(s => $"LORVARELAds_AdFetch(adNetwork=MobFox, adType=Rewarded, state={s})"),
        b.sent.Select(e => e.ToString()));
    }

    [Fact]
    public void waterfallValues() {
      Assert.Equal((HasAd.HasAd, HasAd.NoAd), (true.asHasAd(), false.asHasAd()));
      var e = new AdWaterfallEntry<int>(AdWaterfallInit.a<int>(AdNetwork.Smaato, null, null), AdWaterfallState.Fetched);
      // withState returns a new entry; the original keeps Fetched and so is still not consumed.
      var c = e.withState(AdWaterfallState.Consumed);
      Assert.True(c.consumed && c.network == AdNetwork.Smaato && !e.consumed);
      // Builds a debug state with one row per network, in the given order, each Left(Fetched) with
      // NoAd.
      DebugState<int> d(bool has, params AdNetwork[] ns) => new(has, ns.Select(n =>
        new W(n, Either<AdWaterfallState, IAdNetworkState<int>>.Left(AdWaterfallState.Fetched), HasAd.NoAd)
      ).ToImmutableList());
      const AdNetwork A = AdNetwork.AdMob, B = AdNetwork.MobFox;
      Assert.True(d(true, A, B) == d(true, A, B));
      // Equality compares the rows in order and the hasAd flag, so swapping networks or flipping
      // hasAd makes two states differ.
      Assert.True(d(true, A, B) != d(true, B, A) && d(true, A) != d(false, A));
      Assert.Equal("DebugState[\nhasAd: True,\n[(AdMob,Left(Fetched),NoAd)\n(MobFox,Left(Fetched),NoAd)]\n]", d(true, A, B).ToString());
      Assert.True(new AdNetworkPriority(3) == new AdNetworkPriority(3) && new AdNetworkPriority(3) != new AdNetworkPriority(4));
    }
  }
}
