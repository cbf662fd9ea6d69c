using System.Collections.Generic;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELGame.sweet_pricing {
  /// <summary>
  /// A sweet-pricing agent: fetches the variant (the prices) this player gets, and tracks store
  /// views and purchases for it.
  /// </summary>
  public interface ISweetPricing {
    Future<Variant> fetch(StoreId id);
    void trackViewStore(Variant variant, IEnumerable<Properties> productsList);
    void trackPurchase(SPSku sku);
  }

  /// <summary>
  /// The experiment's arm that sweet pricing chose for this player: for each product, the SP SKU
  /// (price point) to sell.
  /// </summary>
  public sealed class Variant {
    public readonly string id;
    readonly Fn<string, SPSku> productSku;

    public Variant(string id, Fn<string, SPSku> productSku) {
      this.id = id;
      this.productSku = productSku;
    }

    public SPSku getProductSku(string productId) => productSku(productId);

    public override string ToString() => $"{nameof(Variant)}({id})";
  }

  /// <summary>The store the prices are for, e.g. "google".</summary>
  public struct StoreId {
    public readonly string id;

    public StoreId(string id) {
      this.id = id;
    }

    public override string ToString() => $"{nameof(StoreId)}({id})";
  }
}
