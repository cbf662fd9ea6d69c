using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Utilities {
  public static class Scope {
    /// <summary>
    /// Runs a block for its value, so that a field initializer can have local variables:
    /// `x = this.locally(() => { var b = ...; return b.build(); })` (null in static ones).
    /// </summary>
    public static A locally<A>(this object self, Fn<A> local) => local();
  }

  /// <summary>Measures the time spent in named, nested scopes.</summary>
  public interface ITiming {
    void openScope(string name);
    void closeScope();
  }

  public static class EnumUtils {
    public static A[] GetValues<A>() where A : struct, Enum => Enum.GetValues<A>();
  }

  public static class DebugUtils {
    /// <summary>Logs through the engine with exactly the given type.</summary>
    public static void log(LogType type, object msg) {
      switch (type) {
        case LogType.Error: Debug.LogError(msg); break;
        case LogType.Assert: Debug.LogAssertion(msg); break;
        case LogType.Warning: Debug.LogWarning(msg); break;
        case LogType.Log: Debug.Log(msg); break;
        case LogType.Exception: Debug.LogException(new Exception($"{msg}")); break;
      }
    }
  }
}
