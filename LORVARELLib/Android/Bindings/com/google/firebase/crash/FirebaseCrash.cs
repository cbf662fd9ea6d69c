/*
 * Gives crash reporting two implementations behind one interface: FirebaseCrash forwards each call
 * to the static methods of the Java class over the bridge, while FirebaseCrashNoOp answers false
 * and drops every report.
 */
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.crash {
  public interface IFirebaseCrash {
    bool isSingletonInitialized { get; }
    void report(Throwable throwable);
  }

  /// <summary>Firebase Crash Reporting's static Java API.</summary>
  public sealed class FirebaseCrash : IFirebaseCrash {
    /// <summary>
    /// The Java class is looked up once per instance and reused for each static call.
    /// </summary>
    readonly AndroidJavaClass klass = new AndroidJavaClass("com.google.firebase.crash.FirebaseCrash");

    public bool isSingletonInitialized => klass.CallStatic<bool>("isSingletonInitialized");
    public void report(Throwable throwable) => klass.CallStatic("report", throwable.java);
  }

  /// <summary>For builds without Firebase: never initialized, reports go nowhere.</summary>
  public sealed class FirebaseCrashNoOp : IFirebaseCrash {
    public bool isSingletonInitialized => false;
    public void report(Throwable throwable) { }
  }
}
