// Stand-ins for small outside libraries: AdvancedInspector's attributes (inspector hints only) and
// Smooth.Pools' list pool.
using System;
using System.Collections.Generic;

namespace AdvancedInspector {
  public enum HelpType { None, Info, Warning, Error }
  [AttributeUsage(AttributeTargets.Field)] public sealed class CreateDerivedAttribute : Attribute {}
  [AttributeUsage(AttributeTargets.Field)] public sealed class HelpAttribute : Attribute {
    /// <summary>
    /// Type and message are dropped here; AdvancedInspector shows them as a help box in the
    /// inspector.
    /// </summary>
    public HelpAttribute(HelpType type, string message) {}
  }
}

namespace Smooth.Pools {
  public sealed class ListPool<T> {
    public static readonly ListPool<T> Instance = new ListPool<T>();
    readonly Stack<List<T>> free = new();
    public List<T> Borrow() => free.Count > 0 ? free.Pop() : new List<T>();
    public void Release(List<T> list) { list.Clear(); free.Push(list); }
  }
}
