using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings {
  /// <summary>A C# view of a Java object, reached through the engine's Java bridge.</summary>
  public class JavaBinding {
    public readonly AndroidJavaObject java;

    public JavaBinding(AndroidJavaObject java) { this.java = java; }

    public override string ToString() => java.Call<string>("toString");
  }

  public static class AndroidBindings {
    /// <summary>The platform on which the Java bridge has a JVM behind it.</summary>
    public const RuntimePlatform platform = RuntimePlatform.Android;
  }
}
