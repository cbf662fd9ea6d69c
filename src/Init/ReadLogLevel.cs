using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;

namespace com.beltelor.LORVARELGame.Init {
  public static class ReadLogLevel {
    static readonly ISerializedRW<Log.Level> levelRW = SerializedRW.lambda<Log.Level>(
      l => l.ToString(),
      s => Enum.TryParse(s, out Log.Level l) && Enum.IsDefined(l) ? l.some() : Option<Log.Level>.None
    );

    /// <summary>
    /// The log level chosen for this device, kept in the prefs by name. None leaves the
    /// logger's own level.
    /// </summary>
    public static readonly PrefVal<Option<Log.Level>> level = PrefVal.player.create(
      "ReadLogLevel_level", Option<Log.Level>.None, PrefValRW.opt(levelRW)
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
