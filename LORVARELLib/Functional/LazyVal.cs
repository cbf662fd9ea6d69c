using System;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELLib.Functional {
  /// <summary>A value computed at most once, on its first read.</summary>
  public interface LazyVal<A> {
    bool initialized { get; }
    A get { get; }
    /// <summary>Lazy as well: reading the result reads this one.</summary>
    LazyVal<B> map<B>(Fn<A, B> mapper);
    /// <summary>Completes when the value gets computed; asking for it computes nothing.</summary>
    Future<A> asFuture();
  }

  class LazyValImpl<A> : LazyVal<A> {
    Fn<A> compute;
    A value;
    // Made on the first asFuture(), completed when the value is computed.
    Option<Promise<A>> promise;
    Future<A> future;

    public LazyValImpl(Fn<A> compute) { this.compute = compute; }

    public bool initialized { get; private set; }

    public A get {
      get {
        if (!initialized) {
          value = compute();
          initialized = true;
          compute = null;
          foreach (var p in promise) p.complete(value);
        }
        return value;
      }
    }

    public LazyVal<B> map<B>(Fn<A, B> mapper) => new LazyValImpl<B>(() => mapper(get));

    public Future<A> asFuture() {
      if (future == null) {
        if (initialized) future = Future.successful(value);
        else {
          future = Future<A>.async(out var p);
          promise = p.some();
        }
      }
      return future;
    }

    public override string ToString() => initialized ? $"LazyVal({value})" : "LazyVal(<not initialized>)";
  }
}
