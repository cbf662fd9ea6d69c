using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public static class F {
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => Option<A>.None;

    /// <summary>None for null, Some otherwise.</summary>
    public static Option<A> opt<A>(A a) => a == null ? Option<A>.None : new Option<A>(a);

    public static Tpl<P1, P2> t<P1, P2>(P1 p1, P2 p2) => new Tpl<P1, P2>(p1, p2);
    public static Tpl<P1, P2, P3, P4, P5, P6, P7, P8> t<P1, P2, P3, P4, P5, P6, P7, P8>(
      P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8
    ) => new Tpl<P1, P2, P3, P4, P5, P6, P7, P8>(p1, p2, p3, p4, p5, p6, p7, p8);
    public static KeyValuePair<K, V> kv<K, V>(K key, V value) => new KeyValuePair<K, V>(key, value);

    public static LazyVal<A> lazy<A>(Fn<A> compute) => new LazyValImpl<A>(compute);

    public static readonly Unit unit = Unit.instance;

    /// <summary>
    /// For the default branch of a match over an enum: there is no value to give, so it throws.
    /// The return type lets it stand where a value is expected.
    /// </summary>
    public static A matchErr<A>(string paramName, string paramValue) =>
      throw new ArgumentOutOfRangeException(paramName, paramValue, $"Unknown {paramName} value: '{paramValue}'");

    public static A throws<A>(Exception ex) => throw ex;
  }
}
