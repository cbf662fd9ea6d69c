using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Purchases.sweet_pricing {
  /// <summary>
  /// The price points that sweet pricing may pick from for one IAP. The store has one product per
  /// price point: the default SKU is the IAP's own product, every other SKU a product of its own.
  /// </summary>
  [Serializable]
  public class SweetPricingGroup {
    [SerializeField] string _productId;
    [SerializeField] string _spDefaultSku;
    [SerializeField] PricePoint[] _pricePoints;

    public SweetPricingGroup(string productId, SPSku spDefaultSku, PricePoint[] pricePoints) {
      _productId = productId;
      _spDefaultSku = spDefaultSku.sku;
      _pricePoints = pricePoints;
    }

    /// <summary>The product's id at sweet pricing; a variant picks an SP SKU for it.</summary>
    public string productId => _productId;
    public SPSku spDefaultSku => new SPSku(_spDefaultSku);
    public ImmutableArray<PricePoint> pricePoints => _pricePoints.ToImmutableArray();

    /// <summary>
    /// The store SKU of a price point: the base SKU for the default, else the base SKU with the
    /// SP SKU appended, e.g. "gems_pack" + "tier3" = "gems_pack_tier3".
    /// </summary>
    public string transformSku(string baseSku, SPSku spSku) =>
      spSku == spDefaultSku ? baseSku : $"{baseSku}_{spSku.sku}";

    /// <summary>The base product at its own price, then each other price point's product.</summary>
    public IEnumerable<SkuAndPrice> allSkus(SkuAndPrice baseSkuAndPrice) =>
      new[] { baseSkuAndPrice }.Concat(
        _pricePoints
          .Where(pp => pp.productSku != spDefaultSku)
          .Select(pp => new SkuAndPrice(transformSku(baseSkuAndPrice.sku, pp.productSku), pp.price))
      );

    public override string ToString() =>
      $"{nameof(SweetPricingGroup)}[{productId}, default {spDefaultSku}, " +
      $"{string.Join(", ", _pricePoints)}]";
  }
}
