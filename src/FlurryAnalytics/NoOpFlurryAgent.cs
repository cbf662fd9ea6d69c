/*
 * An IFlurryAgent that ignores every event. It is reached through one shared instance because the
 * constructor is private, and both logEvent overloads have empty bodies.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELGame.FlurryAnalytics {
  namespace com.flurry.android {
    public class NoOpFlurryAgent : IFlurryAgent {
      public static IFlurryAgent instance = new NoOpFlurryAgent();
      private NoOpFlurryAgent() {}

      public void logEvent(string eventName) {}
      public void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters) {}
    }
  }
}
