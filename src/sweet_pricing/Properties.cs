/*
 * Describes one product for sweet pricing: its price, currency code and SKU, as a value type with
 * equality over all three fields. That equality decides which entries Distinct merges when IAPs
 * are turned into property arrays. A second constructor takes the price and SKU from a PricePoint.
 */
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELGame.Purchases.sweet_pricing;
using JetBrains.Annotations;


namespace com.beltelor.LORVARELGame.sweet_pricing {
  public struct Properties : IEquatable<Properties> {
    public readonly Price price;
    public readonly string currency;
    public readonly SPSku sku;

    public Properties(Price price, string currency, SPSku sku) {
      this.price = price;
      this.currency = currency;
      this.sku = sku;
    }

    public Properties(PricePoint pricePoint, string currency) : this(pricePoint.price, currency, pricePoint.productSku) { }

    public bool Equals(Properties other) {
      // Currency uses ordinal string equality, and two null currencies count as equal.
      return price.Equals(other.price) && string.Equals(currency, other.currency) && sku.Equals(other.sku);
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is Properties && Equals((Properties) obj);
    }

    public override int GetHashCode() {
      unchecked {
        var hashCode = price.GetHashCode();
        // A null currency adds 0 to the hash instead of throwing.
        hashCode = (hashCode*397) ^ (currency != null ? currency.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ sku.GetHashCode();
        return hashCode;
      }
    }

    public static bool operator ==(Properties left, Properties right) {
      return left.Equals(right);
    }

    public static bool operator !=(Properties left, Properties right) {
      return !left.Equals(right);
    }

    /// <summary>
    /// The SKU is printed without a field label, unlike the price and the currency.
    /// </summary>
    public override string ToString() =>
      $"{GetType().Name}[" +
      $"{nameof(price)}: {price}, " +
      $"{nameof(currency)}: {currency}, " +
      $"{sku}" +
      "]";
  }
}
