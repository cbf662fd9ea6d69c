using System;

namespace com.beltelor.LORVARELGame.Purchases.sweet_pricing {
  /// <summary>An amount in cents of the currency it goes with (IAP prices are euro cents).</summary>
  [Serializable]
  public struct Price : IEquatable<Price> {
    public readonly int cents;

    public Price(int cents) {
      this.cents = cents;
    }

    public bool Equals(Price other) => cents == other.cents;
    public override bool Equals(object obj) => obj is Price && Equals((Price) obj);
    public override int GetHashCode() => cents;

    public static bool operator ==(Price left, Price right) => left.Equals(right);
    public static bool operator !=(Price left, Price right) => !left.Equals(right);

    /// <summary>The cents alone, e.g. "199"; callers add the unit.</summary>
    public override string ToString() => cents.ToString();
  }
}
