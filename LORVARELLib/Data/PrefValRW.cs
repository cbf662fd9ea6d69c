/*
 * Turns values into PlayerPrefs entries and back. Booleans are stored as ints and everything else
 * as strings through StringRW, with converters for optional values and hash sets built on an
 * element serializer. Reading returns the given default when the key is absent or the stored text
 * does not parse.
 */
using System;
using System.Collections.Immutable;
using System.Text;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Data {
  /// <summary>Reads and writes a value of A under a PlayerPrefs key.</summary>
  public interface IPrefValueRW<A> {
    A read(string key, A defaultValue);
    void write(string key, A value);
  }

  public static class PrefValRW {
    public static readonly IPrefValueRW<bool> boolean = new BoolRW();

    /// <summary>None and Some are both stored, so a stored None outlives a Some default.</summary>
    public static IPrefValueRW<Option<A>> opt<A>(ISerializedRW<A> rw) => new StringRW<Option<A>>(
      opt => opt.fold("0", a => "1" + rw.serialize(a)),
      s =>
        s == "0" ? Option<A>.None.some()
        : s.StartsWith("1") ? rw.deserialize(s.Substring(1)).map(F.some)
        : Option<Option<A>>.None
    );

    /// <summary>Each element is stored as its length, ':' and its text, one after another.</summary>
    public static IPrefValueRW<ImmutableHashSet<A>> hashSet<A>(ISerializedRW<A> rw) =>
      new StringRW<ImmutableHashSet<A>>(
        set => {
          var sb = new StringBuilder();
          foreach (var a in set) {
            var s = rw.serialize(a);
            // The length prefix lets an element's text hold ':' itself; e.g. elements serialized
            // as "ab" and "c:d" give "2:ab3:c:d", in the set's own order.
            sb.Append(s.Length).Append(':').Append(s);
          }
          return sb.ToString();
        },
        s => {
          var b = ImmutableHashSet.CreateBuilder<A>();
          // An empty string skips the loop and reads as the empty set.
          var idx = 0;
          while (idx < s.Length) {
            var colon = s.IndexOf(':', idx);
            // A missing colon, a non-numeric or negative length, or a length running past the end
            // fails the whole read; e.g. "5:ab" fails because 2 + 5 > 4.
            if (colon < 0 || !int.TryParse(s.AsSpan(idx, colon - idx), out var len)
              || len < 0 || colon + 1 + len > s.Length
            ) return Option<ImmutableHashSet<A>>.None;
            var elem = rw.deserialize(s.Substring(colon + 1, len));
            // One element that does not deserialize makes the whole set read as None, so StringRW
            // falls back to the default.
            if (elem.isNone) return Option<ImmutableHashSet<A>>.None;
            b.Add(elem.__unsafeGetValue);
            idx = colon + 1 + len;
          }
          return b.ToImmutable().some();
        }
      );

    sealed class BoolRW : IPrefValueRW<bool> {
      public bool read(string key, bool defaultValue) =>
        PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;

      public void write(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    /// <summary>Stored as a string; text that doesn't parse reads as the default.</summary>
    sealed class StringRW<A> : IPrefValueRW<A> {
      readonly Fn<A, string> serialize;
      readonly Fn<string, Option<A>> deserialize;

      public StringRW(Fn<A, string> serialize, Fn<string, Option<A>> deserialize) {
        this.serialize = serialize;
        this.deserialize = deserialize;
      }

      public A read(string key, A defaultValue) =>
        PlayerPrefs.HasKey(key) ? deserialize(PlayerPrefs.GetString(key)).getOrElse(defaultValue) : defaultValue;

      public void write(string key, A value) => PlayerPrefs.SetString(key, serialize(value));
    }
  }
}
