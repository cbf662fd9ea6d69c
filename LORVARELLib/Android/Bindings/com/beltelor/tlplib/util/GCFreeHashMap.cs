using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Bindings.java.util;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.beltelor.tlplib.util {
  public static class GCFreeHashMap {
    public static GCFreeHashMap<K, V> a<K, V>(IDictionary<K, V> dict) => new GCFreeHashMap<K, V>(dict);

    public static GCFreeHashMap<K, V2> a<K, V, V2>(IDictionary<K, V> dict, Fn<V, V2> mapper) {
      var mapped = new Dictionary<K, V2>();
      foreach (var kv in dict) mapped.Add(kv.Key, mapper(kv.Value));
      return new GCFreeHashMap<K, V2>(mapped);
    }
  }

  /// <summary>
  /// A Java HashMap filled from a C# dictionary, entry by entry, so that no intermediate Java
  /// collections are made for the bridge.
  /// </summary>
  public sealed class GCFreeHashMap<K, V> {
    public readonly HashMap map = new HashMap();

    public GCFreeHashMap(IDictionary<K, V> dict) {
      foreach (var kv in dict) map.put(kv.Key, kv.Value);
    }
  }
}
