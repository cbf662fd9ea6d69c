/*
 * Wraps an integer ad network priority in a value type whose equality, hash and text form all rest
 * on that single integer.
 */
namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public struct AdNetworkPriority : System.IEquatable<AdNetworkPriority> {
    public readonly int priority;

    public AdNetworkPriority(int priority) {
      this.priority = priority;
    }

    public bool Equals(AdNetworkPriority other) {
      return priority == other.priority;
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      // Null and every other type, including a boxed plain int, are unequal.
      return obj is AdNetworkPriority && Equals((AdNetworkPriority) obj);
    }

    public override int GetHashCode() {
      unchecked {
        // The hash is the priority itself, so priority 7 hashes to 7.
        return priority;
      }
    }

    public static bool operator ==(AdNetworkPriority left, AdNetworkPriority right) {
      return left.Equals(right);
    }

    public static bool operator !=(AdNetworkPriority left, AdNetworkPriority right) {
      return !left.Equals(right);
    }

    /// <summary>
    /// Prints, for example, AdNetworkPriority(3).
    /// </summary>
    public override string ToString() => $"{GetType().Name}({priority})";
  }
}
