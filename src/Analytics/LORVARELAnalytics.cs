using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>An analytics server that events are sent to. It answers each event it gets.</summary>
  public interface IAnalyticsBackend {
    string send(AnalyticsEvent e);
  }

  /// <summary>
  /// Reports the game's events to its backends: every event goes to Crunchy, and to Google
  /// Analytics only when the GA whitelist holds its name.
  /// </summary>
  public class LORVARELAnalytics {
    readonly LORVARELAnalyticsSettings settings;
    readonly IAnalyticsBackend ga, crunchy;

    public LORVARELAnalytics(
      LORVARELAnalyticsSettings settings, IAnalyticsBackend ga, IAnalyticsBackend crunchy
    ) {
      this.settings = settings;
      this.ga = ga;
      this.crunchy = crunchy;
    }

    public ReportResult report(AnalyticsEvent e) {
      // The whitelist is read on each report, so a new whitelist from the config applies to the
      // next event.
      var sentToGA = settings.gaWhitelist.value.Contains(e.name);
      if (sentToGA) ga.send(e);
      var crunchyAnswer = crunchy.send(e);
      if (Log.isVerbose) Log.verbose($"[{nameof(LORVARELAnalytics)}] {e}, GA: {sentToGA}");
      return new ReportResult(F.lazy(() => crunchyAnswer));
    }

    /// <summary>What became of a reported event; the debug console shows it.</summary>
    public struct ReportResult {
      /// <summary>What Crunchy answered to the event.</summary>
      public readonly LazyVal<string> crunchyResult;

      public ReportResult(LazyVal<string> crunchyResult) { this.crunchyResult = crunchyResult; }

      public override string ToString() => crunchyResult.get;
    }
  }
}
