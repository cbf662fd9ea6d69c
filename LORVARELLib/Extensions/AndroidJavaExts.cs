using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class AndroidJavaClassExts {
    /// <summary>Calls a static Java method that returns an object.</summary>
    public static AndroidJavaObject csjo(this AndroidJavaClass klass, string methodName, params object[] args) =>
      klass.CallStatic<AndroidJavaObject>(methodName, args);
  }
}
