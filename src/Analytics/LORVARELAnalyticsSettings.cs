using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// Analytics settings that can change while the game runs: the game sets gaWhitelist from its
  /// configuration when that arrives.
  /// </summary>
  public class LORVARELAnalyticsSettings {
    /// <summary>Names of the events that may go to Google Analytics.</summary>
    public readonly IRxRef<ImmutableHashSet<string>> gaWhitelist;

    public LORVARELAnalyticsSettings(ImmutableHashSet<string> gaWhitelist) {
      this.gaWhitelist = RxRef.a(gaWhitelist);
    }
  }
}
