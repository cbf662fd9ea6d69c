using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class LORVARELGameAnalytics {
    static readonly PrefVal<Option<string>> storedClientId = PrefVal.player.create(
      "LORVARELGameAnalytics_clientId", Option<string>.None, PrefValRW.opt(SerializedRW.str)
    );

    /// <summary>
    /// Names this install to the analytics backends. Made on first use and kept in the prefs, so
    /// it stays the same across runs.
    /// </summary>
    public static string clientId {
      get {
        foreach (var id in storedClientId.value) return id;
        var newId = Guid.NewGuid().ToString();
        storedClientId.value = newId.some();
        return newId;
      }
    }
  }
}
