/*
 * Snapshots the ad waterfall for debugging: whether an ad is available, plus one tuple per network
 * holding either its waterfall state or its network state, together with a HasAd flag. Equality
 * compares the list element by element, so two snapshots built separately with the same contents
 * are equal.
 */
using System.Linq;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public struct DebugState<A> : System.IEquatable<DebugState<A>> {
    public readonly bool hasAd;
    /// <summary>
    /// Tuples keep list order. Left holds an AdWaterfallState and Right holds an IAdNetworkState.
    /// </summary>
    public readonly System.Collections.Immutable.ImmutableList<System.Tpl<AdNetwork, LORVARELLib.Functional.Either<AdWaterfallState, IAdNetworkState<A>>, HasAd>> waterfall;

    /// <summary>
    /// Lists each waterfall tuple on its own line inside the brackets.
    /// </summary>
    public override string ToString() => 
      $"{nameof(DebugState<A>)}[\n" +
      $"{nameof(hasAd)}: {hasAd},\n{waterfall.mkStringEnum("\n")}\n" +
      $"]";

    public bool Equals(DebugState<A> other) {
      // The lists match if they are the same reference, including both null, or if both are
      // non-null with equal elements in the same order. One null list and one non-null list are
      // unequal.
      return hasAd == other.hasAd && (
        waterfall == other.waterfall
        || waterfall != null && other.waterfall != null && waterfall.SequenceEqual(other.waterfall)
      );
    }

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is DebugState<A> && Equals((DebugState<A>) obj);
    }

    /// <summary>
    /// Hashes the list's contents in order, as Equals compares them.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        // For two entries with hashes h1 and h2, the fold gives (h1*397) ^ h2 because the seed is
        // 0. Overflow wraps because the block is unchecked.
        return (hasAd.GetHashCode()*397) ^ (waterfall != null ? waterfall.Aggregate(0, (h, e) => h*397 ^ e.GetHashCode()) : 0);
      }
    }

    public static bool operator ==(DebugState<A> left, DebugState<A> right) {
      return left.Equals(right);
    }

    public static bool operator !=(DebugState<A> left, DebugState<A> right) {
      return !left.Equals(right);
    }

    public DebugState(bool hasAd, System.Collections.Immutable.ImmutableList<System.Tpl<AdNetwork, LORVARELLib.Functional.Either<AdWaterfallState, IAdNetworkState<A>>, HasAd>> waterfall) {
      this.hasAd = hasAd;
      this.waterfall = waterfall;
    }
  }
}
