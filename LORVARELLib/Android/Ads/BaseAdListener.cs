using System;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Ads {
  /// <summary>
  /// Base of the C# side of a Java ad listener interface: Java calls the subclass' methods by
  /// name, and they raise the matching C# events.
  /// </summary>
  public class BaseAdListener : AndroidJavaProxy {
    protected BaseAdListener(string javaInterface) : base(javaInterface) { }

    // The event is read when Java calls, so handlers added after the listener was handed to
    // Java are raised too.
    protected void invoke(Fn<Action> getEvent) => getEvent()?.Invoke();

    protected void invoke<A>(Fn<Act<A>> getEvent, A arg) => getEvent()?.Invoke(arg);
  }
}
