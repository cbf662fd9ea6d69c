using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Analytics {
  /// <summary>
  /// Rocq's analytics SDK. It exists only for Android, where it is reached through its Java class.
  /// </summary>
  public class RocqAnalytics {
    public static readonly RocqAnalytics instance = new RocqAnalytics();

    RocqAnalytics() { }

    /// <summary>Starts the SDK with the game's activity; on other platforms it only logs.</summary>
    public void initialize() {
      if (Application.platform == AndroidBindings.platform) {
        new AndroidJavaClass("io.rocq.sdk.RocqAnalytics")
          .CallStatic("initialize", AndroidActivity.current.java);
        if (Log.isDebug) Log.rdebug($"[{nameof(RocqAnalytics)}] initialized");
      }
      else if (Log.isDebug) Log.rdebug($"[{nameof(RocqAnalytics)}] not on Android, not initialized");
    }
  }
}
