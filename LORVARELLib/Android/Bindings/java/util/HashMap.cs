/*
 * Wraps a new empty Java HashMap; put forwards each key and value over the bridge.
 */
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android.Bindings.java.util {
  public sealed class HashMap : JavaBinding {
    public HashMap() : base(new AndroidJavaObject("java.util.HashMap")) { }

    public void put(object key, object value) => java.Call("put", key, value);
  }
}
