using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class LORVARELAnalyticsReportReferrer {
    /// <summary>Set once the install referrer has been reported on this device.</summary>
    public static readonly PrefVal<bool> referrerReported =
      PrefVal.player.boolean("LORVARELAnalyticsReportReferrer_referrerReported", false);

    /// <summary>
    /// Reports the install referrer once per install: a run that has no referrer leaves it for a
    /// later run, and once it is reported later runs send nothing.
    /// </summary>
    public static void report(
      LORVARELAnalytics analytics, PrefVal<bool> referrerReported, Option<GAReferrer> referrer
    ) {
      if (referrerReported.value) return;
      foreach (var r in referrer) {
        analytics.report(new AE_Referrer(r, first: true));
        referrerReported.value = true;
      }
    }
  }
}
