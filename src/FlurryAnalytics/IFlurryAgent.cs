using System.Collections.Generic;

namespace com.beltelor.LORVARELGame.FlurryAnalytics {
  namespace com.flurry.android {
    /// <summary>Flurry's analytics agent: logs named events, with or without parameters.</summary>
    public interface IFlurryAgent {
      void logEvent(string eventName);
      void logEvent(string eventName, IEnumerable<KeyValuePair<string, string>> parameters);
    }
  }
}
