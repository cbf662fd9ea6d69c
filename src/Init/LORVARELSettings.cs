using System.Collections.Immutable;

namespace com.beltelor.LORVARELGame.Init {
  /// <summary>The game's settings for the SDK; the game sets them before gameStart.</summary>
  public static class LORVARELSettings {
    /// <summary>
    /// One entry per error-reporting project (a Sentry DSN each). Error reporting sets up the
    /// reporter of the entry whose DSN is the Java bridge's, and gameStart pings the app aggregator
    /// for the entries that ask.
    /// </summary>
    public static ImmutableArray<LORVARELGame.ErrorReportingData> errorReportingData { get; set; } =
      ImmutableArray<LORVARELGame.ErrorReportingData>.Empty;
  }
}
