using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.sweet_pricing.Android {
  /// <summary>
  /// Sweet pricing through its SDK's Java object, com.sweetpricing.SweetPricing, made with the
  /// activity, the app key and the traits (a java.util.HashMap). It fetches a variant with
  /// fetchVariant(storeId, FetchVariantListener), whose onSuccess gets the Java variant
  /// (getId(), getProductSku(productId)); a store view is sent as trackViewStore(variantId,
  /// skus[], priceCents[], currencies[]), one index per product; a purchase as trackPurchase(sku).
  /// </summary>
  public class AndroidSweetPricing : ISweetPricing {
    readonly ILog log;
    readonly AndroidJavaObject java;

    public AndroidSweetPricing(ILog log, AppKey key, IDictionary<string, string> traits) {
      this.log = log;
      java = new AndroidJavaObject(
        "com.sweetpricing.SweetPricing", AndroidActivity.current.java, key.key,
        GCFreeHashMap.a(traits).map.java
      );
    }

    /// <summary>Completes with the variant when the SDK has it; a failed fetch is only logged.</summary>
    public Future<Variant> fetch(StoreId id) {
      if (log.isDebug()) log.debug($"#{nameof(fetch)}({id})");
      return Future.a<Variant>(p => java.Call("fetchVariant", id.id, new FetchVariantListener(log, p)));
    }

    public void trackViewStore(Variant variant, IEnumerable<Properties> productsList) {
      var products = productsList.ToArray();
      if (log.isDebug()) log.debug($"#{nameof(trackViewStore)}({variant}, {products.Length} products)");
      java.Call(
        "trackViewStore", variant.id, products.Select(p => p.sku.sku).ToArray(),
        products.Select(p => p.price.cents).ToArray(), products.Select(p => p.currency).ToArray()
      );
    }

    public void trackPurchase(SPSku sku) {
      if (log.isDebug()) log.debug($"#{nameof(trackPurchase)}({sku})");
      java.Call("trackPurchase", sku.sku);
    }

    class FetchVariantListener : AndroidJavaProxy {
      readonly ILog log;
      readonly Promise<Variant> promise;

      public FetchVariantListener(ILog log, Promise<Variant> promise)
        : base("com.sweetpricing.FetchVariantListener") {
        this.log = log;
        this.promise = promise;
      }

      // Called by Java.
      void onSuccess(AndroidJavaObject variant) => promise.complete(new Variant(
        variant.Call<string>("getId"),
        productId => new SPSku(variant.Call<string>("getProductSku", productId))
      ));

      void onFailure(string error) {
        if (log.isWarn()) log.warn($"Fetching the variant failed: {error}");
      }
    }
  }
}
