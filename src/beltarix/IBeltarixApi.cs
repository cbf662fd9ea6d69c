using System.Collections.Generic;

namespace com.beltelor.LORVARELGame.beltarix {
  /// <summary>The Beltarix service, once initialized. BeltarixApi.init gives none in this build.</summary>
  public interface IBeltarixApi { }

  /// <summary>An event for Beltarix's tracking: its name and parameters.</summary>
  public interface IBeltarixTDEvent {
    string eventName { get; }
    IDictionary<string, string> beltarixParams { get; }
  }
}
