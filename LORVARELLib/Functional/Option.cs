using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>
  /// A value that may be missing. A struct, so `default` is None and it is never null itself.
  /// </summary>
  public readonly struct Option<A> : IEquatable<Option<A>> {
    public static readonly Option<A> None = new Option<A>();

    public readonly bool isSome;
    readonly A value;

    public Option(A value) {
      this.value = value;
      isSome = true;
    }

    public bool isNone => !isSome;

    /// <summary>None of the same type, for `x = x.none`.</summary>
    public Option<A> none => None;

    public A get => isSome ? value : throw new InvalidOperationException("#get on None!");

    /// <summary>The held value, or default(A) for None; callers check isSome first.</summary>
    public A __unsafeGetValue => value;

    public B fold<B>(B ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone;
    public B fold<B>(Fn<B> ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone();

    public void voidFold(Action ifNone, Act<A> ifSome) {
      if (isSome) ifSome(value); else ifNone();
    }

    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
    public Option<A> filter(Fn<A, bool> predicate) => isSome && predicate(value) ? this : None;

    public Option<Tpl<A, B>> zip<B>(Option<B> other) =>
      isSome && other.isSome ? new Option<Tpl<A, B>>(F.t(value, other.value)) : Option<Tpl<A, B>>.None;

    public A getOrElse(A orElse) => isSome ? value : orElse;

    // LINQ: `from x in opt select f(x)`.
    public Option<B> Select<B>(Fn<A, B> f) => map(f);

    // `foreach (var a in opt)` runs the body once for Some and never for None.
    public IEnumerator<A> GetEnumerator() {
      if (isSome) yield return value;
    }

    /// <summary>Or-else: the left one when it is Some, otherwise the right one.</summary>
    public static Option<A> operator |(Option<A> a, Option<A> b) => a.isSome ? a : b;

    public bool Equals(Option<A> other) =>
      isSome == other.isSome && (isNone || EqualityComparer<A>.Default.Equals(value, other.value));
    public override bool Equals(object obj) => obj is Option<A> o && Equals(o);
    public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) : 0;
    public static bool operator ==(Option<A> a, Option<A> b) => a.Equals(b);
    public static bool operator !=(Option<A> a, Option<A> b) => !a.Equals(b);

    public override string ToString() => isSome ? $"Some({value})" : "None";
  }

  public static class OptionExts {
    public static Option<A> some<A>(this A a) => new Option<A>(a);

    public static A getOrNull<A>(this Option<A> opt) where A : class => opt.isSome ? opt.__unsafeGetValue : null;

    public static Option<A> flatten<A>(this Option<Option<A>> opt) => opt.isSome ? opt.__unsafeGetValue : Option<A>.None;
  }
}
