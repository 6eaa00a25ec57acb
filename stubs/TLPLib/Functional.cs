// Stand-in for the maker's library TLPLib (com.beltelor.TLPLib.Functional): Option, Either, Tpl, F, Unit and
// the Act/Fn delegates, written from their callers in this project.
using System;
using System.Collections.Generic;

namespace com.beltelor.TLPLib.Functional {
  public delegate void Act();
  public delegate void Act<in A>(A a);
  public delegate void Act<in A, in B>(A a, B b);
  public delegate R Fn<out R>();
  public delegate R Fn<in A, out R>(A a);

  public struct Unit { public override string ToString() => "()"; }

  public readonly struct Option<A> {
    public static Option<A> None => default;
    public readonly bool isSome;
    readonly A value;
    public Option(A value) { isSome = true; this.value = value; }
    public bool isNone => !isSome;
    public A get => isSome ? value : throw new InvalidOperationException("Option#get on None");
    public Option<A> none => None;
    public A getOrElse(A a) => isSome ? value : a;
    public Option<B> map<B>(Fn<A, B> f) => isSome ? F.some(f(value)) : default;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : default;
    public Option<A> filter(Fn<A, bool> p) => isSome && p(value) ? this : default;
    public Option<A> filter(bool keep) => keep ? this : default;
    public B fold<B>(Fn<B> ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone();
    public B fold<B>(B ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone;
    public void voidFold(Action ifNone, Act<A> ifSome) { if (isSome) ifSome(value); else ifNone(); }
    public Option<Tpl<A, B>> zip<B>(Option<B> o) => isSome && o.isSome ? F.some(F.t(value, o.value)) : default;
    public void each(Act<A> f) { if (isSome) f(value); }
    public Option<A> tap(Act<A> f) { each(f); return this; }
    public IEnumerator<A> GetEnumerator() { if (isSome) yield return value; }
    public override string ToString() => isSome ? $"Some({value})" : "None";
  }

  public sealed class Either<A, B> {
    public readonly Option<A> leftValue;
    public readonly Option<B> rightValue;
    Either(Option<A> l, Option<B> r) { leftValue = l; rightValue = r; }
    public static Either<A, B> Left(A a) => new Either<A, B>(F.some(a), default);
    public static Either<A, B> Right(B b) => new Either<A, B>(default, F.some(b));
    public static implicit operator Either<A, B>(A a) => Left(a);
    public static implicit operator Either<A, B>(B b) => Right(b);
  }

  public sealed record Tpl<A, B>(A _1, B _2) {
    public Tpl<A, B, C> add<C>(C c) => new Tpl<A, B, C>(_1, _2, c);
  }
  public sealed record Tpl<A, B, C>(A _1, B _2, C _3);

  public static class F {
    public static readonly Unit unit = new Unit();
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => default;
    public static Option<A> opt<A>(A a) where A : class => a is UnityEngine.Object o ? (o ? some(a) : default) : a == null ? default : some(a);
    public static Tpl<A, B> t<A, B>(A a, B b) => new Tpl<A, B>(a, b);
    public static Tpl<A, B, C> t<A, B, C>(A a, B b, C c) => new Tpl<A, B, C>(a, b, c);
    public static A[] emptyArray<A>() => Array.Empty<A>();
    public static A throws<A>(Exception e) => throw e;
  }

  public static class OptionExts {
    public static Option<A> some<A>(this A a) => F.some(a);
    public static Option<A> opt<A>(this A a) where A : class => F.opt(a);
  }
}
