using System;

namespace com.beltelor.LORVARELLib.Data.typeclasses {
  /// <summary>How to show a value of A as text.</summary>
  public interface Str<in A> {
    string asString(A a);
  }

  /// <summary>A value that knows how to show itself.</summary>
  public interface IStr {
    string asString();
  }

  public static class Str {
    public static string s<A>(A a, Str<A> str) => str.asString(a);

    public sealed class LambdaStr<A> : Str<A> {
      readonly Fn<A, string> _asString;
      public LambdaStr(Fn<A, string> asString) { _asString = asString; }
      public string asString(A a) => _asString(a);
    }
  }
}
