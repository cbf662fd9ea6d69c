using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class IEnumerableExts {
    public static string mkString<A>(this IEnumerable<A> e, string separator) => string.Join(separator, e);
    public static string mkString<A>(this IEnumerable<A> e, char separator) => string.Join(separator, e);

    /// <summary>The elements between start and end, e.g. "[a, b]".</summary>
    public static string mkStringEnum<A>(
      this IEnumerable<A> e, string separator = ", ", string start = "[", string end = "]"
    ) => start + string.Join(separator, e) + end;

    /// <summary>For logs: strings quoted, collections as "[...]" of their elements, nested.</summary>
    public static string asDebugString<A>(this A a) => debugString(a);

    static string debugString(object o) {
      switch (o) {
        case null: return "null";
        // Matched before IEnumerable, because a string is also a sequence of chars and would
        // otherwise print as a list.
        case string s: return $"\"{s}\"";
        case IEnumerable e: {
          var sb = new StringBuilder("[");
          var first = true;
          foreach (var x in e) {
            if (!first) sb.Append(", ");
            first = false;
            sb.Append(debugString(x));
          }
          return sb.Append(']').ToString();
        }
        default: return o.ToString();
      }
    }

    /// <summary>
    /// Any() stops at the first element, so a lazy sequence is not run through.
    /// </summary>
    public static bool isEmpty<A>(this IEnumerable<A> e) => !e.Any();

    /// <summary>
    /// Lazy: f runs only while the result is enumerated, once per element on each enumeration.
    /// </summary>
    public static IEnumerable<B> collect<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
      foreach (var a in e) {
        var b = f(a);
        if (b.isSome) yield return b.__unsafeGetValue;
      }
    }

    /// <summary>
    /// Stops at the first match; later elements are never tested.
    /// </summary>
    public static Option<A> find<A>(this IEnumerable<A> e, Fn<A, bool> predicate) {
      foreach (var a in e) if (predicate(a)) return a.some();
      return Option<A>.None;
    }

    public static IEnumerable<A> flatten<A>(this IEnumerable<IEnumerable<A>> e) => e.SelectMany(_ => _);

    /// <summary>
    /// The array is sized from Count up front, so the collection must yield exactly Count elements.
    /// </summary>
    public static B[] ToArray<A, B>(this ICollection<A> c, Fn<A, B> mapper) {
      var arr = new B[c.Count];
      var idx = 0;
      foreach (var a in c) arr[idx++] = mapper(a);
      return arr;
    }

    /// <summary>
    /// A repeated key throws, as ToDictionary does.
    /// </summary>
    public static Dictionary<K, V> toDict<A, K, V>(
      this IEnumerable<A> e, Fn<A, K> keyGetter, Fn<A, V> valueGetter
    ) => e.ToDictionary(a => keyGetter(a), a => valueGetter(a));

    /// <summary>Throws on a repeated key, as Dictionary.Add does.</summary>
    public static Dictionary<K, V> toDict<K, V>(this IEnumerable<KeyValuePair<K, V>> e) =>
      e.ToDictionary(kv => kv.Key, kv => kv.Value);

    /// <summary>An enumerable holding just a.</summary>
    public static IEnumerable<A> Yield<A>(this A a) {
      yield return a;
    }
  }

  public static class IDictionaryExts {
    public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) =>
      dict.TryGetValue(key, out var v) ? v.some() : Option<V>.None;

    /// <summary>The value under key, made with create and stored there first if missing.</summary>
    public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> create) {
      // create runs only on a miss. Add throws if create stored the same key itself.
      if (dict.TryGetValue(key, out var v)) return v;
      v = create();
      dict.Add(key, v);
      return v;
    }
  }

  public static class OptionEnumExts {
    public static IEnumerable<A> asEnum<A>(this Option<A> opt) {
      foreach (var a in opt) yield return a;
    }
  }
}
