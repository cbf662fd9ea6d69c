using System;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Reactive {
  public interface ISubscription {
    void unsubscribe();
  }

  /// <summary>A stream of events; subscribers run synchronously, in subscription order.</summary>
  public interface IObservable<out A> {
    ISubscription subscribe(Act<A> onEvent);
  }

  public interface ISubject<A> : IObservable<A> {
    void push(A value);
  }

  /// <summary>Keeps the subscribers and hands each pushed event to them.</summary>
  public class Observable<A> : IObservable<A> {
    readonly List<Subscription> subscriptions = new List<Subscription>();

    public virtual ISubscription subscribe(Act<A> onEvent) {
      var sub = new Subscription(this, onEvent);
      subscriptions.Add(sub);
      return sub;
    }

    protected void submit(A value) {
      // A copy: subscribers may subscribe or unsubscribe while the event is handed out.
      foreach (var sub in subscriptions.ToArray())
        if (sub.isSubscribed) sub.onEvent(value);
    }

    sealed class Subscription : ISubscription {
      readonly Observable<A> owner;
      public readonly Act<A> onEvent;
      public bool isSubscribed = true;

      public Subscription(Observable<A> owner, Act<A> onEvent) {
        this.owner = owner;
        this.onEvent = onEvent;
      }

      public void unsubscribe() {
        if (!isSubscribed) return;
        isSubscribed = false;
        owner.subscriptions.Remove(this);
      }
    }
  }

  public class Subject<A> : Observable<A>, ISubject<A> {
    public void push(A value) => submit(value);
  }

  public static class ObservableOps {
    public static IObservable<B> map<A, B>(this IObservable<A> obs, Fn<A, B> mapper) =>
      new DerivedObservable<B>(push => obs.subscribe(a => push(mapper(a))));

    /// <summary>The events of both, as each happens.</summary>
    public static IObservable<A> join<A>(this IObservable<A> obs, IObservable<A> other) =>
      new DerivedObservable<A>(push => {
        var s1 = obs.subscribe(push);
        var s2 = other.subscribe(push);
        return new JoinedSubscription(s1, s2);
      });

    /// <summary>Runs onEvent for the next event only.</summary>
    public static ISubscription subscribeForOneEvent<A>(this IObservable<A> obs, Act<A> onEvent) {
      var sub = default(ISubscription);
      var done = false;
      sub = obs.subscribe(a => {
        if (done) return;
        done = true;
        // The subscription is not there yet if the event came during subscribe.
        sub?.unsubscribe();
        onEvent(a);
      });
      if (done) sub.unsubscribe();
      return sub;
    }

    /// <summary>Completes with the next event.</summary>
    public static Concurrent.Future<A> toFuture<A>(this IObservable<A> obs) =>
      Concurrent.Future.a<A>(p => obs.subscribeForOneEvent(a => p.complete(a)));

    sealed class JoinedSubscription : ISubscription {
      readonly ISubscription s1, s2;
      public JoinedSubscription(ISubscription s1, ISubscription s2) { this.s1 = s1; this.s2 = s2; }
      public void unsubscribe() { s1.unsubscribe(); s2.unsubscribe(); }
    }
  }

  /// <summary>
  /// Subscribes to its sources while it has subscribers of its own, so that nothing leaks from
  /// a mapped stream nobody listens to.
  /// </summary>
  class DerivedObservable<A> : Observable<A> {
    readonly Fn<Act<A>, ISubscription> subscribeToSource;
    ISubscription sourceSub;
    int count;

    public DerivedObservable(Fn<Act<A>, ISubscription> subscribeToSource) {
      this.subscribeToSource = subscribeToSource;
    }

    public override ISubscription subscribe(Act<A> onEvent) {
      var sub = new CountedSubscription(this, base.subscribe(onEvent));
      if (count++ == 0) sourceSub = subscribeToSource(submit);
      return sub;
    }

    sealed class CountedSubscription : ISubscription {
      readonly DerivedObservable<A> owner;
      readonly ISubscription inner;
      bool done;
      public CountedSubscription(DerivedObservable<A> owner, ISubscription inner) {
        this.owner = owner;
        this.inner = inner;
      }
      public void unsubscribe() {
        if (done) return;
        done = true;
        inner.unsubscribe();
        if (--owner.count == 0) {
          owner.sourceSub.unsubscribe();
          owner.sourceSub = null;
        }
      }
    }
  }
}
