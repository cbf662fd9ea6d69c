/*
 * Checks IAP definitions and Sweet Pricing: listing and SKU normalisation and validation, the
 * store SKU a session uses, and SKU and price lists per platform. It also covers the per-group
 * properties and how tracking reaches the Java SDK only on Android and only once Sweet Pricing is
 * initialised. SpJava records the calls the Java SweetPricing object receives. group, iap and
 * variant build the test data, with base price 199 and the group price point t2 at 299;
 * BillingTests reuses group and iap.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELGame.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  /// Plays com.sweetpricing.SweetPricing.
  class SpJava {
    /// <summary>
    /// Calls in order, as short strings.
    /// </summary>
    public readonly List<string> calls = new List<string>();

    public static SpJava register() {
      var j = new SpJava();
      // Every construction of the Java class returns this recorder.
      AndroidJavaHost.registerConstructor("com.sweetpricing.SweetPricing", _ => j);
      return j;
    }

    /// <summary>
    /// Records the variant and each SKU together with its cents and currency.
    /// </summary>
    void trackViewStore(string v, string[] skus, int[] cents, string[] cur) =>
      calls.Add($"view {v} {string.Join(",", skus.Select((s, i) => $"{s}@{cents[i]}{cur[i]}"))}");
    void trackPurchase(string sku) => calls.Add("buy " + sku);

    public static ISweetPricing create() =>
      SweetPricing.create(Log.defaultLogger, new AppKey("k"), new Dictionary<string, string>());
  }

  public class IAPAndSweetPricingTests : EngineTest {
    /// <summary>
    /// Price point t2 at 299, the only one the groups offer.
    /// </summary>
    static readonly PricePoint t2 = new PricePoint(new SPSku("t2"), new Price(299));

    /// <summary>
    /// A group with default SKU d and the single price point t2.
    /// </summary>
    internal static SweetPricingGroup group(string id) => new SweetPricingGroup(id, new SPSku("d"), new[] { t2 });

    internal static IAP iap(string sku, SweetPricingGroup g = null, string title = "T") =>
      new PermanentIAP(new IAPListing { title = title }, new Price(199), sku, F.opt(g));

    static Variant variant(string sku) => new Variant("v", _ => new SPSku(sku));

    static string str(IEnumerable<SkuAndPrice> skus) => string.Join(" ", skus.Select(s => $"{s.sku}@{s.price}"));

    [Fact]
    public void listingAndSkuAreNormalisedAndValidated() {
      var listing = new IAPListing { title = new string('t', 60), description = new string('d', 90) };
      listing.OnValidate();
      // The title is cut to 55 characters and the description to 80.
      Assert.Equal((55, 80), (listing.title.Length, listing.description.Length));
      var gems = iap("Gems Pack!.2");
      gems.onValidate();
      // Lowercased; the space and the ! become _, while the dot stays.
      Assert.Equal("gems_pack_.2", gems.uniqueId);
      var lng = iap(new string('A', 150));
      lng.onValidate();
      // A 150-character SKU is cut to 141.
      Assert.Equal(new string('a', 141), lng.uniqueId);
      Assert.Empty(gems.validate);
      // A blank SKU and a blank title each give a message, in this order.
      Assert.Equal(
        new[] { "androidSku cannot be empty", "defaultLanguageListing: title can't be empty" },
        iap(" ", title: " ").validate
      );
    }

    [Theory]
    [InlineData(true, true, "gems_t2", "t2")]
    [InlineData(true, false, "gems", null)]
    [InlineData(false, true, "gems", null)]
    public void skuForSessionNeedsGroupAndVariant(bool hasGroup, bool hasVariant, string store, string sp) {
      // Only a group together with a variant gives the variant SKU (store gems_t2, Sweet Pricing
      // t2); otherwise gems and no Sweet Pricing SKU.
      var s = iap("gems", hasGroup ? group("p") : null)
        .skuForSession(RuntimePlatform.Android, hasVariant ? variant("t2").some() : F.none<Variant>());
      Assert.Equal((store, sp), (s.store, s.sweetPricing.fold((string) null, k => k.sku)));
    }

    [Fact]
    public void allSkusForPlatformGivesTheGroupsSkusWhenSweetPricingIsOn() {
      var gems = iap("gems", group("p"));
      // With Sweet Pricing on, the group's SKU and price follow the base pair; on iOS the bundle
      // id prefixes the SKU.
      Assert.Equal("gems@199 gems_t2@299", str(gems.allSkusForPlatform(RuntimePlatform.Android, true)));
      Assert.Equal("gems@199", str(gems.allSkusForPlatform(RuntimePlatform.Android, false)));
      Application.bundleIdentifier = "com.b";
      Assert.Equal("com.b.gems@199", str(gems.allSkusForPlatform(RuntimePlatform.IPhonePlayer, false)));
    }

    [Fact]
    public void pricePointShowsEurosAndCurrencyIAPAddsItsExtra() {
      // 299 prints as 2.99.
      Assert.Equal("PricePoint[2.99 for SPSku(t2)]", t2.ToString());
      var vc = new VirtualCurrencyIAP();
      foreach (var (f, v) in new[] { ("_amount", 100), ("_extraAmount", 20) })
        typeof(VirtualCurrencyIAP).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vc, v);
      Assert.Equal(120, vc.totalAmount);
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, true)]
    [InlineData(RuntimePlatform.IPhonePlayer, false)]
    public void sweetPricingIsAndroidsOnAndroidOnly(RuntimePlatform platform, bool android) {
      var java = SpJava.register();
      Application.platform = platform;
      var sp = SpJava.create();
      sp.trackPurchase(new SPSku("t2"));
      Assert.Equal(android ? new[] { "buy t2" } : new string[0], java.calls);
      // On other platforms create gives SweetPricingNoOp, and the Java side sees nothing.
      Assert.Equal(android, !(sp is SweetPricingNoOp));
    }

    [Fact]
    public void propertiesAreOneEuroEntryPerGroupWithDefaultFallback() {
      // a and b share group p, giving one entry from t2, and c has no group. q maps to zz, which
      // is not a price point of the group: that logs one error and adds no entry. r maps to d, the
      // default SKU, giving the base price 199 with sku d.
      var props = new[] { iap("a", group("p")), iap("b", group("p")), iap("c"), iap("d", group("q")), iap("e", group("r")) }
        .toSweetPricingProperties(new Variant("v", id => new SPSku(id == "p" ? "t2" : id == "q" ? "zz" : "d")));
      Assert.Equal(new[] { new Properties(t2, "EUR"), new Properties(new Price(199), "EUR", new SPSku("d")) }, props);
      Assert.Single(logLines, l => l.StartsWith("Error") && l.Contains("'SPSku(zz)'"));
      Assert.Single(logLines, l => l.StartsWith("Error"));
    }

    [Fact]
    public void trackingReachesTheAgentOnlyWhenPresent() {
      var java = SpJava.register();
      Application.platform = RuntimePlatform.Android;
      var sp = new SweetPricingInitialized(SpJava.create(), variant("t2"), new[] { new Properties(t2, "EUR") }).some();
      // Without initialised Sweet Pricing tracking does nothing, and neither does a purchase
      // without a SKU.
      F.none<SweetPricingInitialized>().trackStoreView();
      F.none<SweetPricingInitialized>().trackPurchase(new SPSku("t2").some());
      sp.trackPurchase(F.none<SPSku>());
      sp.trackStoreView();
      sp.trackPurchase(new SPSku("t2").some());
      // The store view lists the properties in EUR.
      Assert.Equal(new[] { "view v t2@299EUR", "buy t2" }, java.calls);
    }

    [Fact]
    public void noOpLogsAndNeverFetchesAndEditorCreatorGivesNone() {
      var log = Log.defaultLogger.withScope("sp");
      // Set to DEBUG so the no-op's calls show up in logLines.
      log.level = Log.Level.DEBUG;
      var sp = new SweetPricingNoOp(log, new AppKey("k"), new Dictionary<string, string>());
      var f = sp.fetch(new StoreId("google"));
      sp.trackPurchase(new SPSku("t2"));
      // fetch never completes, even after the engine steps.
      Engine.step(100f, 3);
      Assert.True(f.value.isNone);
      // The no-op only logs its calls, at plain Log type and under the scope name.
      Assert.Equal(new[] { "Log sp #fetch(StoreId(google))", "Log sp #trackPurchase(SPSku(t2))" }, logLines);
      Assert.True(EditorSweetPricingCreator.a(sp, new[] { iap("a") }.ToImmutableArray()).isNone);
    }
  }
}
