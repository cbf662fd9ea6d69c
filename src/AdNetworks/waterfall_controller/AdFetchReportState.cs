namespace com.beltelor.LORVARELGame.AdNetworks.waterfall_controller {
  /// <summary>The steps of one ad fetch, as they are reported to analytics.</summary>
  public enum AdFetchReportState {
    Start, Delayed, Done, Fail, NoFill, AdExpired, IllegalStateSwitch
  }

  /// <summary>Reports a step of a fetch by the given partner.</summary>
  public delegate void AdFetchReport(AdNetwork network, AdFetchReportState state);
}
