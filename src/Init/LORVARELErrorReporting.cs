using System.Collections.Generic;
using com.beltelor.LORVARELGame.Vendor.SentryAndroid;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;

namespace com.beltelor.LORVARELGame.Init {
  public static class LORVARELErrorReporting {
    static bool initialized;

    /// <summary>
    /// On Android, sends the errors the game logs to Sentry through the Java bridge: one
    /// reporter per entry of LORVARELSettings.errorReportingData, each with the entry's app
    /// info, tags and extras and its onlySendUniqueErrors. Elsewhere there is no bridge and
    /// nothing is sent.
    /// </summary>
    public static void init() {
      // gameStart and the game object both call this; a second set of reporters would send every
      // error twice.
      if (initialized) return;
      initialized = true;

      foreach (var bridge in SentryAndroidAPI.instance) {
        foreach (var erd in LORVARELSettings.errorReportingData) {
          var onError = bridge.createOnError(new SentryAPI.SendOnErrorData(
            new ExtraData(erd.addTags, erd.addExtras), Option<SentryAPI.UserInterface>.None,
            SentryAPI.staticTags(erd.appInfo), new Dictionary<string, string>()
          ));
          ErrorReporter.registerToUnity(onError, erd.onlySendUniqueErrors);
          if (Log.isInfo) Log.info($"[{nameof(LORVARELErrorReporting)}] Reporting errors of {erd.appInfo} to Sentry.");
        }
      }
    }
  }
}
