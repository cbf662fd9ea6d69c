/*
 * Sets up sweet pricing and the helpers around it. SweetPricing.create picks the Android
 * implementation on Android and a logging no-op elsewhere. IAPs are turned into deduplicated
 * Properties for a chosen variant, falling back to a group's default SKU and the IAP's own price
 * when the variant picks a SKU with no price point. SweetPricingInitialized keeps the agent,
 * variant and properties together so a store view can be tracked in one call, and the option
 * extensions do nothing when pricing is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.Purchases;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELGame.sweet_pricing.Android;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;

namespace com.beltelor.LORVARELGame.sweet_pricing {
  public static class SweetPricing {
    public static ISweetPricing create(
      ILog log, AppKey key, IDictionary<string, string> traits
    ) {
      if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
        return new AndroidSweetPricing(log, key, traits);
      return new SweetPricingNoOp(log, key, traits);
    }
  }

  public struct SweetPricingInitialized {
    public readonly ISweetPricing agent;
    public readonly Variant variant;
    /// <summary>
    /// Private: it is only passed back to the agent by trackViewStore.
    /// </summary>
    private readonly IEnumerable<Properties> properties;

    public SweetPricingInitialized(
      ISweetPricing agent, Variant variant, IEnumerable<Properties> properties
    ) {
      this.agent = agent;
      this.variant = variant;
      this.properties = properties;
    }

    public void trackViewStore() { agent.trackViewStore(variant, properties); }

    public override string ToString() => $"{GetType().Name}({variant})";
  }

  public static class ISweetPricingExts {
    public static void trackStoreView(this Option<SweetPricingInitialized> sweetPricing) {
      foreach (var sp in sweetPricing) sp.trackViewStore();
    }

    public static void trackPurchase(this Option<SweetPricingInitialized> sweetPricing, Option<SPSku> sku) {
      // Tracks only when both the initialized pricing and the SKU are present; if either is none,
      // the call is skipped.
      foreach (var x in sweetPricing.zip(sku)) x._1.agent.trackPurchase(x._2);
    }
    
    /// <summary>
    /// collect drops IAPs with no sweet pricing group. Each remaining IAP becomes one Properties
    /// with IAP.CURRENCY_CODE, and Distinct merges equal entries before the array is built.
    /// </summary>
    public static Properties[] toSweetPricingProperties(
      [NotNull] this IEnumerable<IAP> iaps, Variant variant
    ) => iaps.collect(
      iap => from spGroup in iap.sweetPricing
             select new Properties(extractPricePoint(variant, spGroup, iap), IAP.CURRENCY_CODE)
    ).Distinct().ToArray();

    private static PricePoint extractPricePoint(
      Variant variant, SweetPricingGroup spGroup, IAP iap
    ) {
      var selectedSku = variant.getProductSku(spGroup.productId);
      // Looks for a price point whose SKU matches the one the variant picked for this product.
      var pp = spGroup.pricePoints.find(_ => _.productSku == selectedSku);
      if (pp.isSome) return pp.__unsafeGetValue;
      else {
        var defaultSku = spGroup.spDefaultSku;
        // Fallback: the group's default SKU at the IAP's regular price. For example, if the
        // variant picks SKU B, no price point has B, and the default is A, the result is A at the
        // IAP price.
        var sp = new PricePoint(defaultSku, iap.price);
        // Logged only when the picked SKU is not the default. A picked default SKU that is missing
        // from the price points falls back silently.
        if (selectedSku != defaultSku && Log.isError) {
          Log.error($"{nameof(SweetPricing)} selected unknown {nameof(SPSku)} '{selectedSku}' for {iap}");
        }

        return sp;
      }
    }
  }

  public class SweetPricingNoOp : ISweetPricing {
    readonly ILog log;
    public AppKey key { get; }
    public IDictionary<string, string> traits { get; }

    public SweetPricingNoOp(ILog log, AppKey key, IDictionary<string, string> traits) {
      this.log = log;
      this.key = key;
      this.traits = traits;
    }

    public Future<Variant> fetch(StoreId id) {
      if (log.isDebug()) log.debug($"#{nameof(fetch)}({id})");
      // Returns Future.unfulfilled rather than a variant; the call is only logged at debug level.
      return Future<Variant>.unfulfilled;
    }

    public void trackViewStore(Variant variant, IEnumerable<Properties> productsList) {
      if (log.isDebug()) {
        log.debug($"#{nameof(trackViewStore)}({variant}, {productsList.mkStringEnum(", ", "[", "]")})");
      }
    }

    public void trackPurchase(SPSku sku) {
      if (log.isDebug()) log.debug($"#{nameof(trackPurchase)}({sku})");
    }
  }

  public struct AppKey : IEquatable<AppKey> {
    public readonly string key;

    public AppKey(string key) {
      this.key = key;
    }

    /// <summary>
    /// Ordinal comparison of the key strings: two null keys are equal, and a null key hashes to 0.
    /// </summary>
    public bool Equals(AppKey other) { return string.Equals(key, other.key); }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AppKey && Equals((AppKey) obj);
    }

    public override int GetHashCode() { return key != null ? key.GetHashCode() : 0; }

    public static bool operator ==(AppKey left, AppKey right) { return left.Equals(right); }
    public static bool operator !=(AppKey left, AppKey right) { return !left.Equals(right); }

    public override string ToString() => $"{GetType().Name}({key})";
  }
}
