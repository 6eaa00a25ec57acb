// Stand-in for the maker's library TLPLib (com.beltelor.TLPLib.Concurrent): futures and promises (complete once;
// onComplete on a completed future runs at once) and ASync, on the engine's coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.TLPLib.Concurrent {
  public sealed class Future<A> {
    readonly List<Act<A>> listeners = new();
    public Option<A> value { get; private set; }
    internal void complete(A a) {
      if (value.isSome) throw new InvalidOperationException($"Future already completed with {value}");
      value = F.some(a);
      foreach (var l in listeners.ToArray()) l(a);
      listeners.Clear();
    }
    public void onComplete(Act<A> f) { if (value.isSome) f(value.get); else listeners.Add(f); }
  }

  public sealed class Promise<A> {
    public readonly Future<A> future = new Future<A>();
    public void complete(A a) => future.complete(a);
  }

  public static class Future {
    public static Future<A> a<A>(Act<Promise<A>> body) { var p = new Promise<A>(); body(p); return p.future; }
    public static Future<A> successful<A>(A a) => a<A>(p => p.complete(a));
    public static Future<A> unfulfilled<A>() => new Future<A>();
  }

  public static class ASync {
    class Runner : MonoBehaviour {}
    static Runner _runner;
    static MonoBehaviour runner {
      get {
        if (_runner) return _runner;
        var go = new GameObject("[ASync]");
        Object.DontDestroyOnLoad(go);
        return _runner = go.AddComponent<Runner>();
      }
    }

    public static Coroutine WithDelay(float seconds, Action act, MonoBehaviour mb = null) => (mb ? mb : runner).StartCoroutine(delay(seconds, act));
    static IEnumerator delay(float seconds, Action act) { yield return new WaitForSeconds(seconds); act(); }

    public static Coroutine EveryXSeconds(float seconds, MonoBehaviour mb, Fn<bool> f) => mb.StartCoroutine(every(seconds, f));
    static IEnumerator every(float seconds, Fn<bool> f) { do yield return new WaitForSeconds(seconds); while (f()); }

    public static ISubscription EveryFrame(GameObject go, Fn<bool> f) {
      var r = runner;
      var c = r.StartCoroutine(frames(go, f));
      return new Subscription(() => r.StopCoroutine(c));
    }
    static IEnumerator frames(GameObject go, Fn<bool> f) { while (go && f()) yield return null; }
  }
}
