namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// <summary>Where a partner stands in the waterfall.</summary>
  public enum AdWaterfallState {
    NotFetched, Fetching, Fetched, Failed,
    /// <summary>Its ad was shown, so it needs a new fetch before it can serve again.</summary>
    Consumed
  }

  /// <summary>Whether a partner holds an ad that can be shown now.</summary>
  public enum HasAd { HasAd, NoAd }

  /// <summary>
  /// A partner's own state in the waterfall, when it keeps more than an AdWaterfallState.
  /// </summary>
  public interface IAdNetworkState<A> { }
}
