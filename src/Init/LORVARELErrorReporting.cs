using System.Collections.Generic;
using com.beltelor.LORVARELGame.Vendor.SentryAndroid;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;

namespace com.beltelor.LORVARELGame.Init {
  public static class LORVARELErrorReporting {
    static bool initialized;

    /// <summary>
    /// On Android, sends the errors the game logs to Sentry through the Java bridge. The bridge
    /// is one Sentry client with one DSN and one set of static tags, so one reporter goes on it:
    /// for the entry of LORVARELSettings.errorReportingData whose DSN is the bridge's, with that
    /// entry's app info, tags and extras and its onlySendUniqueErrors. The other entries send
    /// nothing through it. Elsewhere there is no bridge and nothing is sent.
    /// </summary>
    public static void init() {
      // gameStart and the game object both call this; a second set of reporters would send every
      // error twice.
      if (initialized) return;
      initialized = true;

      foreach (var bridge in SentryAndroidAPI.instance)
      foreach (var bridgeDsn in SentryAPI.DSN.fromStr(bridge.dsn).rightValue)
      foreach (var erd in LORVARELSettings.errorReportingData.find(
        e => e.sentryDsn?.reportingUrl == bridgeDsn.reportingUrl
      )) {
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
