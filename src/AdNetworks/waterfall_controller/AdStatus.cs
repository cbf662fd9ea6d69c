namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// <summary>
  /// The outcome of a fetch that a partner pushes to the waterfall: an ad of type A, or why there
  /// is none.
  /// </summary>
  public interface IAdStatus<A> { }

  public abstract class AdStatus<A> : IAdStatus<A> {
    AdStatus() { }

    public sealed class GotAd : AdStatus<A> {
      public readonly A ad;

      GotAd(A ad) { this.ad = ad; }

      public static GotAd a(A ad) => new GotAd(ad);

      public override string ToString() => $"{nameof(GotAd)}({ad})";
    }

    public sealed class Failure : AdStatus<A> {
      /// <summary>True when the partner answered but had no ad to give.</summary>
      public readonly bool noFill;

      Failure(bool noFill) { this.noFill = noFill; }

      public static readonly Failure
        generalInstance = new Failure(false),
        noFillInstance = new Failure(true);

      public override string ToString() => $"{nameof(Failure)}({nameof(noFill)}: {noFill})";
    }

    /// <summary>The ad that was fetched earlier is too old to show.</summary>
    public sealed class Expired : AdStatus<A> {
      Expired() { }

      public static readonly Expired instance = new Expired();

      public override string ToString() => nameof(Expired);
    }
  }
}
