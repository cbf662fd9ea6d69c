using System.Linq;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.crash_reporting {
  /// <summary>
  /// A Java Throwable (com.beltelor.tlplib.crash_reporting.UnityError) that carries an engine
  /// error with the engine's backtrace as its stack trace, for Java crash reporters.
  /// </summary>
  public sealed class UnityError : Throwable {
    public UnityError(string message, AndroidJavaObject[] stackTrace) : base(new AndroidJavaObject(
      "com.beltelor.tlplib.crash_reporting.UnityError", message, stackTrace
    )) { }

    public static UnityError fromErrorData(ErrorReporter.ErrorData data) => new UnityError(
      $"{data.errorType}: {data.message}",
      data.backtrace.Select(e => e.asAndroid().asJava()).ToArray()
    );
  }
}
