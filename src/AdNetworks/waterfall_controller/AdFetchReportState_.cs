/*
 * Gives each AdFetchReportState value a string form through a Str instance, so the states can be
 * printed by code that takes a Str.
 */
using com.beltelor.LORVARELLib.Data.typeclasses;

namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  public static class AdFetchReportState_ {
    public static readonly Str<AdFetchReportState> str =
      new Str.LambdaStr<AdFetchReportState>(a => {
        switch (a) {
          case AdFetchReportState.Start: return "Start";
          case AdFetchReportState.Delayed: return "Delayed";
          case AdFetchReportState.Done: return "Done";
          case AdFetchReportState.Fail: return "Fail";
          case AdFetchReportState.NoFill: return "NoFill";
          case AdFetchReportState.AdExpired: return "AdExpired";
          case AdFetchReportState.IllegalStateSwitch: return "IllegalStateSwitch";
          default:
            // Reached only for a value outside the listed members, such as an integer cast to the
            // enum. The enum name and the raw value go to F.matchErr.
            return LORVARELLib.Functional.F.matchErr<string>(nameof(AdFetchReportState), a.ToString());
        }
      });
  }
}
