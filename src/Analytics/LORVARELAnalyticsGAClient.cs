using com.beltelor.GoogleAnalytics;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Bindings;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELGame.Analytics {
  public static class LORVARELAnalyticsGAClient {
    /// <summary>
    /// The install referrer that the store handed to the app, as GA campaign data. Only Android
    /// has one.
    /// </summary>
    public static Option<GAReferrer> referrer =>
      Application.platform == AndroidBindings.platform
        ? AndroidActivity.installReferrer.map(GAReferrer.fromQueryString)
        : Option<GAReferrer>.None;
  }
}
