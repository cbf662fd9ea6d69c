/*
 * Checks TLPIAB, the billing layer over the OpenIAB store. It covers choosing the editor fake or
 * the store, purchases and consumes, Sweet Pricing variants, inventory query retries and purchase
 * error codes. Each test sets up OpenIABStore (prices, owned and paid SKUs, failures), creates the
 * billing object through create, and steps the engine so its futures settle. Outcomes are read
 * from those futures, the logs, and the TLPIAB events the crunchy backend records.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELGame.Analytics;
using com.beltelor.LORVARELGame.Logic;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELGame.tlpiab;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using OnePF;
using UnityEngine;
using Xunit;
using static com.beltelor.LORVARELGame.Tests.IAPAndSweetPricingTests;

namespace com.beltelor.LORVARELGame.Tests {
  public class BillingTests : EngineTest {
    readonly AnalyticsBackendStandIn crunchy = new AnalyticsBackendStandIn("crunchy");
    /// <summary>
    /// Only Error and Exception entries count; several tests expect none.
    /// </summary>
    IEnumerable<(LogType, string)> errors => logs.Where(l => l.type is LogType.Error or LogType.Exception);

    ITLPIAB create(Option<TLPIAB.InitData> data, Option<SweetPricingInitialized> sp, params IAP[] iaps) =>
      TLPIAB.create(
        new LORVARELAnalytics(new LORVARELAnalyticsSettings(ImmutableHashSet<string>.Empty), crunchy, crunchy),
        data, iaps.ToImmutableArray(), sp
      );

    /// <summary>
    /// Android init data; create needs some init data before billing can start.
    /// </summary>
    static readonly Option<TLPIAB.InitData> android = F.some(new TLPIAB.InitData(
      Either<TLPIAB.IOSInitData, TLPIAB.AndroidInitData>.Right(new TLPIAB.AndroidInitData("key"))
    ));

    ITLPSupportedIAB supported(Option<SweetPricingInitialized> sp, params IAP[] iaps) {
      // The support check settles only after the engine steps; f.value.get.get then assumes the
      // future is done and billing is supported.
      var f = create(android, sp, iaps).billingSupported;
      Engine.step(0f, 2);
      return f.value.get.get;
    }

    ITLPSupportedIAB supported(params IAP[] iaps) => supported(F.none<SweetPricingInitialized>(), iaps);

    string[] events(string name) => crunchy.sent.Where(e => e.name == name).Select(e => e.ToString()).ToArray();

    /// <summary>
    /// Unwraps a future that must already be complete.
    /// </summary>
    static A done<A>(Future<A> f) => f.value.get;

    [Fact]
    public void createPicksEditorFakeOrOpenIAB() {
      // In the editor create returns the fake EditorTLPIAB.
      Application.isEditor = true;
      var editor = create(android, F.none<SweetPricingInitialized>(), iap("a"));
      Assert.IsType<EditorTLPIAB>(editor);
      Application.isEditor = false;
      // Without init data, support settles at once as unsupported.
      Assert.True(done(create(F.none<TLPIAB.InitData>(), F.none<SweetPricingInitialized>()).billingSupported).isNone);
      var iab = create(android, F.none<SweetPricingInitialized>(), iap("a"));
      // With init data, support stays pending until the engine steps.
      Assert.True(iab.billingSupported.value.isNone);
      Engine.step(0f, 2);
      Assert.True(done(iab.billingSupported).isSome);
    }

    [Fact]
    public void purchaseRefusedUntilPaidThenConsumedOneAtATime() {
      OpenIABStore.addSku("gems", "€1.99");
      OpenIABStore.addOwned("vip");
      IAP gems = iap("gems"), coins = iap("coins"), vip = iap("vip");
      var iab = supported(gems, coins, vip);
      // vip, already owned, reads as purchased; gems, not owned, does not.
      Assert.Equal((true, false), (iab.purchaseState(vip).value, iab.purchaseState(gems).value));
      Assert.Equal("€1.99", done(iab.getState(gems).storePrice).price);
      // Only coins is paid, so buying gems is refused as a user cancel with code -1005.
      OpenIABStore.markPaid("coins");
      var refused = iab.purchase(gems);
      var paid = iab.purchase(coins);
      // The refusal settles after one step, while the paid purchase needs a second one.
      Engine.step();
      Assert.True(done(refused).isNone);
      Assert.True(paid.value.isNone);
      Engine.step();
      Assert.True(iab.purchaseState(coins).value);
      var result = done(paid).get;
      // The first consume succeeds (None, no error); the second fails with 8:Item not owned
      // because coins has left the store's owned list.
      var consumed = result.consume();
      var again = result.consume();
      Engine.step(0f, 2);
      Assert.True(done(consumed).isNone);
      Assert.Contains("8:Item not owned", done(again).get.s);
      Assert.DoesNotContain("coins", OpenIABStore.ownedSkus);
      Assert.Equal(new[] {
        "TLPIAB_Purchase(sku=gems, result=error, errorCode=-1005, errorMessage=User canceled. (response: -1005:User cancelled))",
        "TLPIAB_Purchase(sku=coins, result=success)"
      }, events("TLPIAB_Purchase"));
      // restorePurchases picks up ownership added in the store after start.
      OpenIABStore.addOwned("gems");
      iab.restorePurchases();
      Engine.step();
      Assert.True(iab.purchaseState(gems).value);
    }

    [Fact]
    public void sweetPricingVariantPicksTheStoreSkuAndIsTracked() {
      // Every SweetPricing object constructed on the Java side is this recorder.
      var java = SpJava.register();
      Application.platform = RuntimePlatform.Android;
      var gems = iap("gems", group("p"));
      OpenIABStore.addSku("gems", "€1.99");
      OpenIABStore.addSku("gems_t2", "€2.99");
      OpenIABStore.markPaid("gems_t2");
      // The variant maps every group to t2, so gems is sold as gems_t2 at €2.99. There are no
      // properties, so the store view call lists no SKUs.
      var sp = new SweetPricingInitialized(SpJava.create(), new Variant("v", _ => new SPSku("t2")), new Properties[0]);
      var iab = supported(sp.some(), gems);
      Assert.Equal("€2.99", done(iab.getState(gems).storePrice).price);
      var p = iab.purchase(gems);
      Engine.step();
      Assert.True(done(p).isSome);
      iab.trackStoreView();
      // The purchase is tracked under the Sweet Pricing SKU, not the store SKU; the view call has
      // variant v and an empty list.
      Assert.Equal(new[] { "buy t2", "view v " }, java.calls);
      Assert.Empty(errors);
    }

    [Theory]
    [InlineData("(response: 6:Error)", 4, "€1.99", 0)]
    [InlineData("(response: -1001:Remote exception during initialization)", 5, null, 1)]
    [InlineData("(response: 3:Billing Unavailable)", 1, null, 0)]
    public void inventoryQueryRetriesInRealTime(string error, int failures, string price, int reported) {
      OpenIABStore.addSku("gems", "€1.99");
      OpenIABStore.failQueriesWith(error, failures);
      var gems = iap("gems");
      var iab = supported(gems);
      // With time scale 0 the query is still retried, so its delays run in real time.
      Time.timeScale = 0;
      Engine.step(2f, 12);
      // Code 6 failing 4 times is retried until it succeeds, giving €1.99 and no report. Code
      // -1001 failing 5 times ends with no price and one QuerySKUsError event. Code 3 failing once
      // is not retried: no price and no event, but an error log.
      Assert.Equal(price, iab.getState(gems).storePrice.value.fold((string) null, p => p.price));
      Assert.Equal(reported, events("TLPIAB_QuerySKUsError").Length);
      // An error is logged only when the query ends without a price and without a report event.
      Assert.Equal(price == null && reported == 0, errors.Any());
    }

    [Theory]
    [InlineData(-1002, false, false)]
    [InlineData(-1003, false, false)]
    [InlineData(6, false, false)]
    [InlineData(7, true, false)]
    [InlineData(7, false, false)]
    [InlineData(3, false, true)]
    public void purchaseErrorCodes(int code, bool ownedInInventory, bool logged) {
      var gems = iap("gems");
      if (ownedInInventory) OpenIABStore.addOwned("gems");
      var iab = supported(gems);
      // For code 7 the store comes to own gems after start, which makes the purchase fail as
      // already owned.
      if (code == 7) OpenIABStore.addOwned("gems");
      else OpenIABStore.failNextPurchaseWith(code, "e");
      var p = iab.purchase(gems);
      Engine.step();
      // The result is Some only when gems was owned in the inventory read at start. Only code 3
      // logs an error, and every run sends exactly one Purchase event carrying its code.
      Assert.Equal(ownedInInventory, done(p).isSome);
      Assert.Equal(logged, errors.Any());
      Assert.Contains($"errorCode={code}", events("TLPIAB_Purchase").Single());
    }
  }
}
