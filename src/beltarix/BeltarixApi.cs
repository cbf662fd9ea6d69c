/*
 * Holds Beltarix types: an init that completes at once with no API, and the reason and details of
 * a closed ad, read from Java maps.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELGame.beltarix {
  public static class BeltarixApi {
    /// <summary>
    /// Completes immediately with none whatever isFirstSession is, so callers get no IBeltarixApi.
    /// </summary>
    public static Future<Option<IBeltarixApi>> init(bool isFirstSession) =>
      Future<Option<IBeltarixApi>>.successful(F.none<IBeltarixApi>());

    public enum AdCloseReason { Finished, Closed, Skipped };

    public struct AdCloseResult {
      public readonly AdCloseReason reason;
      public readonly string adNetwork;
      public readonly Option<string> errorInBetween;

      public AdCloseResult(
        AdCloseReason reason, AndroidJavaObject map,
        Option<AndroidJavaObject> errorMap
      ) {
        // These defaults stay if the map lookups throw: adNetwork reads N/A and errorInBetween
        // stays none.
        adNetwork = "N/A";
        errorInBetween = F.none<string>();
        try {
          adNetwork = map.Call<string>("get", "Ad Network");
          // Runs at most once, and only when an error map is present.
          foreach (var errMap in errorMap) {
            errorInBetween =
              errMap.Call<string>("get", "Error Msg").nonEmptyOpt();
          }
        }
        catch (Exception e) {
          // A failing Java call is logged, not rethrown, so the struct is still built.
          Log.error(e);
        }
        // Assigned outside the try, so the reason is set even when the lookups fail.
        this.reason = reason;
      }

      public override string ToString() {
        return
          $"{nameof(reason)}: {reason}, {nameof(adNetwork)}: {adNetwork}, " +
          $"{nameof(errorInBetween)}: {errorInBetween}";
      }
    }
  }
}
