/*
 * Bundles what the waterfall needs from one ad network: which network it is, an action that starts
 * a fetch, and an observable of that network's ad status changes.
 */
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdWaterfallInit {
    /// <summary>
    /// Factory that lets the ad type A be inferred from the observable argument instead of being
    /// written out.
    /// </summary>
    public static AdWaterfallInit<A> a<A>(AdNetwork network, System.Action startFetch, IObservable<IAdStatus<A>> adStatusChanged) =>
      new AdWaterfallInit<A>(network, startFetch, adStatusChanged);
  }

  public struct AdWaterfallInit<A> {
    public readonly AdNetwork network;
    /// <summary>
    /// Returns nothing, so the outcome of a fetch cannot come back from this call and has to be
    /// observed elsewhere, such as through adStatusChanged.
    /// </summary>
    public readonly System.Action startFetch;
    public readonly IObservable<IAdStatus<A>> adStatusChanged;

    public AdWaterfallInit(AdNetwork network, System.Action startFetch, IObservable<IAdStatus<A>> adStatusChanged) {
      this.network = network;
      this.startFetch = startFetch;
      this.adStatusChanged = adStatusChanged;
    }
  }
}
