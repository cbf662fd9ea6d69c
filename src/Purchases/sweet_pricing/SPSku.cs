using System;

namespace com.beltelor.LORVARELGame.Purchases.sweet_pricing {
  /// <summary>A product SKU as sweet pricing knows it, one per price point of a group.</summary>
  public struct SPSku : IEquatable<SPSku> {
    public readonly string sku;

    public SPSku(string sku) {
      this.sku = sku;
    }

    public bool Equals(SPSku other) => string.Equals(sku, other.sku);
    public override bool Equals(object obj) => obj is SPSku && Equals((SPSku) obj);
    public override int GetHashCode() => sku != null ? sku.GetHashCode() : 0;

    public static bool operator ==(SPSku left, SPSku right) => left.Equals(right);
    public static bool operator !=(SPSku left, SPSku right) => !left.Equals(right);

    public override string ToString() => $"{nameof(SPSku)}({sku})";
  }
}
