using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Concurrent {
  /// <summary>The writing side of a future.</summary>
  public interface Promise<in A> {
    /// <summary>Throws if the future has already completed.</summary>
    void complete(A a);
    /// <summary>Completes the future unless it already has; tells which it was.</summary>
    bool tryComplete(A a);
  }

  /// <summary>
  /// A value that arrives later. Everything runs on the calling thread: completing runs each
  /// callback once, there and then, and a callback added to a completed future runs at once.
  /// </summary>
  public sealed class Future<A> {
    /// <summary>Never completes, so its callbacks are not even kept.</summary>
    public static readonly Future<A> unfulfilled = new Future<A>(never: true);

    public static Future<A> successful(A a) => new Future<A>(false) { _value = a.some() };

    public static Future<A> async(out Promise<A> promise) {
      var future = new Future<A>(false);
      promise = new PromiseImpl(future);
      return future;
    }

    /// <summary>Runs body at once with the promise and the future it completes.</summary>
    public static Future<A> async(Act<Promise<A>, Future<A>> body) {
      var future = async(out var promise);
      body(promise, future);
      return future;
    }

    readonly bool never;
    Option<A> _value;
    List<Act<A>> listeners;

    Future(bool never) { this.never = never; }

    public Option<A> value => _value;

    public void onComplete(Act<A> f) {
      if (_value.isSome) f(_value.__unsafeGetValue);
      else if (!never) (listeners ??= new List<Act<A>>()).Add(f);
    }

    public Future<B> map<B>(Fn<A, B> mapper) {
      if (never) return Future<B>.unfulfilled;
      var result = Future<B>.async(out var p);
      onComplete(a => p.complete(mapper(a)));
      return result;
    }

    public Future<B> flatMap<B>(Fn<A, Future<B>> mapper) {
      if (never) return Future<B>.unfulfilled;
      var result = Future<B>.async(out var p);
      onComplete(a => mapper(a).onComplete(p.complete));
      return result;
    }

    /// <summary>None until the future completes, then Some of its value.</summary>
    public IRxVal<Option<A>> toRxVal() {
      var rx = RxRef.a(_value);
      onComplete(a => rx.value = a.some());
      return rx;
    }

    bool tryComplete(A a) {
      if (_value.isSome) return false;
      _value = a.some();
      var ls = listeners;
      listeners = null;
      if (ls != null) foreach (var f in ls) f(a);
      return true;
    }

    public override string ToString() => $"Future({_value})";

    class PromiseImpl : Promise<A> {
      readonly Future<A> future;
      public PromiseImpl(Future<A> future) { this.future = future; }

      public void complete(A a) {
        if (!future.tryComplete(a))
          throw new InvalidOperationException($"Can't complete {future} with {a}: already completed!");
      }

      public bool tryComplete(A a) => future.tryComplete(a);
    }
  }

  public static class Future {
    public static Future<A> successful<A>(A a) => Future<A>.successful(a);
    public static Future<A> async<A>(out Promise<A> promise) => Future<A>.async(out promise);

    /// <summary>Runs body at once with the promise of the returned future.</summary>
    public static Future<A> a<A>(Act<Promise<A>> body) {
      var future = Future<A>.async(out var promise);
      body(promise);
      return future;
    }

    /// <summary>Completes with value after duration of game (scaled) time.</summary>
    public static Future<A> delay<A>(Duration duration, A value) {
      var future = Future<A>.async(out var promise);
      ASync.WithDelay(duration.seconds, () => promise.complete(value));
      return future;
    }
  }
}
