using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Init {
  public static class ReadLogLevel {
    /// <summary>
    /// The log level chosen for this device, kept in the prefs by name. None leaves the
    /// logger's own level.
    /// </summary>
    public static readonly PrefVal<Option<Log.Level>> level = PrefVal.player.create(
      "ReadLogLevel_level", Option<Log.Level>.None, PrefValRW.opt(SerializedRW.enumByName<Log.Level>())
    );

    /// <summary>Gives the logger the stored level, if there is one.</summary>
    public static void readLogLevel(ILog log) {
      foreach (var l in level.value) {
        log.level = l;
        if (log.isInfo()) log.info($"[{nameof(ReadLogLevel)}] Log level set to {l} from prefs.");
      }
    }
  }
}
