/*
 * Actions set in the inspector: each CodeEvent subclass does one thing when invoked, and an array
 * of them runs in order, here switching GameObjects on or off.
 */
using System;
using UnityEngine;

namespace Assets.modules.code_events.Events {
  [Serializable]
  public abstract class CodeEvent {
    public static readonly CodeEvent[] empty = new CodeEvent[0];
    public abstract void invoke();
  }

  [Serializable]
  public class SetActiveCodeEvent : CodeEvent {
    public GameObject target;
    public bool active;
    public override void invoke() => target.SetActive(active);
  }

  public static class CodeEventExts {
    public static void invoke(this CodeEvent[] events) {
      foreach (var e in events) e.invoke();
    }
  }
}
