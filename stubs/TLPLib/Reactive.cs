// Stand-in for the maker's library TLPLib (com.beltelor.TLPLib.Reactive): observables, subjects, subscriptions
// and reactive values (a subscriber gets the current value at once, then each change).
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.TLPLib.Functional;

namespace com.beltelor.TLPLib.Reactive {
  public interface ISubscription : IDisposable {
    bool isSubscribed { get; }
    bool unsubscribe();
  }
  public class Subscription : ISubscription {
    readonly Action onUnsubscribe;
    public bool isSubscribed { get; private set; } = true;
    public Subscription(Action onUnsubscribe) => this.onUnsubscribe = onUnsubscribe;
    public bool unsubscribe() {
      if (!isSubscribed) return false;
      isSubscribed = false;
      onUnsubscribe();
      return true;
    }
    public void Dispose() => unsubscribe();
  }

  public interface IObserver<in A> { void push(A a); }
  public interface IObservable<out A> { ISubscription subscribe(Act<A, ISubscription> onEvent); }

  public class Observable<A> : IObservable<A> {
    readonly List<(Act<A, ISubscription> f, ISubscription s)> subscribers = new();
    readonly Fn<Act<A, ISubscription>, ISubscription> source;
    public Observable() {}
    internal Observable(Fn<Act<A, ISubscription>, ISubscription> source) => this.source = source;
    public virtual ISubscription subscribe(Act<A, ISubscription> onEvent) {
      if (source != null) return source(onEvent);
      (Act<A, ISubscription>, ISubscription) entry = default;
      var sub = new Subscription(() => subscribers.Remove(entry));
      entry = (onEvent, sub);
      subscribers.Add(entry);
      return sub;
    }
    protected void submit(A a) {
      foreach (var (f, s) in subscribers.ToArray()) if (s.isSubscribed) f(a, s);
    }
  }

  public class Subject<A> : Observable<A>, IObserver<A> {
    public void push(A a) => submit(a);
  }

  public interface IRxVal<out A> : IObservable<A> { A value { get; } }
  public interface IRxRef<A> : IRxVal<A> { new A value { get; set; } }

  public class RxRef<A> : Observable<A>, IRxRef<A> {
    A _value;
    public RxRef(A value) => _value = value;
    public IRxVal<A> asVal => this;
    public A value {
      get => _value;
      set { if (EqualityComparer<A>.Default.Equals(_value, value)) return; _value = value; submit(value); }
    }
    public override ISubscription subscribe(Act<A, ISubscription> onEvent) {
      var sub = base.subscribe(onEvent);
      onEvent(_value, sub);
      return sub;
    }
  }

  public static class RxRef {
    public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
  }

  public static class RxVal {
    class Mapped<A, B> : Observable<B>, IRxVal<B> {
      readonly IRxVal<A> src; readonly Fn<A, B> f;
      public Mapped(IRxVal<A> src, Fn<A, B> f) : base(h => src.subscribe((a, s) => h(f(a), s))) { this.src = src; this.f = f; }
      public B value => f(src.value);
    }
    public static IRxVal<B> map<A, B>(this IRxVal<A> rx, Fn<A, B> f) => new Mapped<A, B>(rx, f);
    public static IRxVal<bool> anyOf(IEnumerable<IRxVal<bool>> vals, bool searchFor) {
      var list = vals.ToList();
      var r = new RxRef<bool>(false);
      foreach (var v in list) v.subscribe(_ => r.value = list.Any(x => x.value == searchFor));
      return r;
    }
  }

  public static class ObservableExts {
    public static ISubscription subscribe<A>(this IObservable<A> o, Act<A> f) => o.subscribe((a, _) => f(a));
    public static IObservable<B> map<A, B>(this IObservable<A> o, Fn<A, B> f) =>
      new Observable<B>(h => o.subscribe((a, s) => h(f(a), s)));
    public static IObservable<A> filter<A>(this IObservable<A> o, Fn<A, bool> p) =>
      new Observable<A>(h => o.subscribe((a, s) => { if (p(a)) h(a, s); }));
    public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> os) =>
      new Observable<A>(h => {
        ISubscription all = null;
        var subs = os.Select(o => o.subscribe((a, _) => h(a, all))).ToList();
        return all = new Subscription(() => subs.ForEach(s => s.unsubscribe()));
      });
    public static ISubscription subscribeForOneEvent<A>(this IObservable<A> o, Act<A> f) =>
      o.subscribe((a, s) => { s.unsubscribe(); f(a); });
    public static ISubscription subscribeWhileAlive<A>(this IObservable<A> o, UnityEngine.GameObject go, Act<A> f) =>
      o.subscribe((a, s) => { if (go) f(a); else s.unsubscribe(); });
  }
}
