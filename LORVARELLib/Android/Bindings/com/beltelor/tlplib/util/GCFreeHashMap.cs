using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.java.util;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util {
  public static class GCFreeHashMap {
    public static GCFreeHashMap<K, V> a<K, V>(IDictionary<K, V> dict) => a(dict, v => v);

    public static GCFreeHashMap<K, V2> a<K, V, V2>(IDictionary<K, V> dict, Fn<V, V2> mapper) {
      var r = new GCFreeHashMap<K, V2>();
      foreach (var kv in dict) r.map.put(kv.Key, mapper(kv.Value));
      return r;
    }
  }

  /// <summary>
  /// A Java HashMap filled from a C# dictionary, entry by entry, so that no intermediate Java
  /// collections are made for the bridge.
  /// </summary>
  public sealed class GCFreeHashMap<K, V> {
    public readonly HashMap map = new HashMap();

    internal GCFreeHashMap() { }
  }
}
