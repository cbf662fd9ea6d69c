/*
 * Pairs one network's waterfall setup with its current waterfall state as an immutable value, so a
 * state change is made by copying.
 */
namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public struct AdWaterfallEntry<A> {
    public readonly AdWaterfallInit<A> init;
    public readonly AdWaterfallState state;

    public AdWaterfallEntry(AdWaterfallInit<A> init, AdWaterfallState state) {
      this.init = init;
      this.state = state;
    }

    public AdNetwork network { get { return init.network; } }
    /// <summary>
    /// True only for the Consumed state; every other state counts as not consumed.
    /// </summary>
    public bool consumed { get { return state == AdWaterfallState.Consumed; } }

    /// <summary>
    /// Keeps the same init and returns a new entry, leaving this one unchanged.
    /// </summary>
    public AdWaterfallEntry<A> withState(AdWaterfallState state) => new AdWaterfallEntry<A>(init, state);

    public override string ToString() => string.Format("{0}[{1}, {2}]", nameof(AdWaterfallEntry<A>), init.network, state);
  }
}
