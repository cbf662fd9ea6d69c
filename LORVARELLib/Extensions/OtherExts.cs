using System;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class BoolExts {
    /// <summary>Some(a) when true, None when false.</summary>
    public static Option<A> opt<A>(this bool b, A a) => b ? a.some() : Option<A>.None;
  }

  public static class StringExts {
    public static bool isEmpty(this string s) => s.Length == 0;

    public static Option<string> nonEmptyOpt(this string s) =>
      string.IsNullOrEmpty(s) ? Option<string>.None : s.some();

    /// <summary>The first length characters, or s itself when it is no longer.</summary>
    public static string trimTo(this string s, int length) => s.Length > length ? s.Substring(0, length) : s;
  }

  public static class AnyExts {
    /// <summary>Applies f to a value of any type, to transform it inside an expression.</summary>
    public static B mapVal<A, B>(this A a, Fn<A, B> f) => f(a);
  }
}
