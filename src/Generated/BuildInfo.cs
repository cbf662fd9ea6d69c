using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.LORVARELGame {
  /// <summary>
  /// What the build knows about the app. In a Unity build the build writes it from the player
  /// settings; here the bundle identifier is the one the host gives the application.
  /// </summary>
  public static class GeneratedBuildInfo {
    public static string bundleIdentifier => Application.bundleIdentifier;
    public static readonly VersionNumber bundleVersion = new VersionNumber(1, 0, 0);
  }

  /// <summary>The optional SDKs that are part of this build.</summary>
  public static class Parts {
    /// <summary>Firebase's SDK is part of this build; on Android its Java class takes crash reports.</summary>
    public const bool firebase = true;
  }

  /// <summary>The build's scripting define symbols, as values code can test.</summary>
  public static class Defines {
    /// <summary>A build for Amazon's store, where SKUs carry the bundle identifier.</summary>
    public const bool UNITY_AMAZON_REGULAR =
#if UNITY_AMAZON_REGULAR
      true;
#else
      false;
#endif
  }
}
