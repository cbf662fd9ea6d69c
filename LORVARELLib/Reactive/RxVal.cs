using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  /// <summary>
  /// A value that changes over time. A new subscriber gets the current value at once, then
  /// each change.
  /// </summary>
  public interface IRxVal<out A> : IObservable<A> {
    A value { get; }
  }

  public interface IRxRef<A> : IRxVal<A>, Ref<A> {
    new A value { get; set; }
  }

  /// <summary>Pushes to its subscribers when set to a value that differs from the current one.</summary>
  public class RxRef<A> : Observable<A>, IRxRef<A> {
    A _value;

    public RxRef(A value) { _value = value; }

    public A value {
      get => _value;
      set {
        if (EqualityComparer<A>.Default.Equals(_value, value)) return;
        _value = value;
        submit(value);
      }
    }

    public override ISubscription subscribe(Act<A> onEvent) {
      var sub = base.subscribe(onEvent);
      onEvent(_value);
      return sub;
    }

    public override string ToString() => $"RxRef({_value})";
  }

  public static class RxRef {
    public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
  }

  public static class RxVal {
    /// <summary>A value that never changes.</summary>
    public static IRxVal<A> cached<A>(A value) => new RxRef<A>(value);

    /// <summary>
    /// Follows the RxVal that mapper gives for the current value of rx, switching to a new one
    /// each time rx changes.
    /// </summary>
    public static IRxVal<B> flatMap<A, B>(this IRxVal<A> rx, Fn<A, IRxVal<B>> mapper) {
      RxRef<B> result = null;
      ISubscription innerSub = null;
      rx.subscribe(a => {
        innerSub?.unsubscribe();
        var inner = mapper(a);
        if (result == null) result = new RxRef<B>(inner.value);
        innerSub = inner.subscribe(b => result.value = b);
      });
      return result;
    }
  }
}
