// Stand-in for the Unity engine's built-in components (UnityEngine, .UI, .Audio, .EventSystems): they keep
// their state (playing, text, sprite, velocity) and nothing is drawn or heard; the host clicks objects.
using System.Linq;

namespace UnityEngine {
  public class AudioClip : Object {}
  public class AudioSource : Behaviour {
    public AudioClip clip;
    public float volume = 1, pitch = 1;
    public Audio.AudioMixerGroup outputAudioMixerGroup;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// isPlaying stays true until Stop, even past the clip's end; Unity clears it when a
    /// non-looping clip finishes.
    /// </summary>
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
  }
  public class ParticleSystem : Component {
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
  }
  public enum TransparencySortMode { Default, Perspective, Orthographic }
  public class Camera : Behaviour {
    public float farClipPlane = 1000;
    public TransparencySortMode transparencySortMode;
  }
  public class Sprite : Object {}
  public class SpriteRenderer : Component { public Sprite sprite; }
  public class Collider : Component {}
  public class PhysicsMaterial2D : Object { public float bounciness; }
  public class Collider2D : Behaviour { public PhysicsMaterial2D sharedMaterial; }
  public enum RigidbodyInterpolation2D { None, Interpolate }
  public class Rigidbody2D : Component {
    public Vector2 velocity;
    public RigidbodyInterpolation2D interpolation;
    public Vector2 position {
      get => transform.position;
      set => transform.position = new Vector3(value.x, value.y, transform.position.z);
    }
  }
  public class Collision2D {
    public Collider2D collider;
    public Rigidbody2D rigidbody;
    public Vector2 relativeVelocity;
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object {}
  public class AudioMixerSnapshot : Object {
    /// <summary>
    /// Empty body: the mixer does not change, whereas Unity blends it to this snapshot over the
    /// given seconds.
    /// </summary>
    public void TransitionTo(float seconds) {}
  }
}

namespace UnityEngine.UI {
  public class Text : MonoBehaviour { public string text = ""; }
  public class Image : MonoBehaviour { public Sprite sprite; }
}

namespace UnityEngine.EventSystems {
  public class PointerEventData {}
  public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
  public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
  public static class EventSystem {
    public static void click(GameObject go) {
      if (!go || !go.activeInHierarchy) return;
      foreach (var h in go.GetComponents<IPointerClickHandler>().Where(h => !(h is Behaviour b) || b.enabled).ToArray())
        h.OnPointerClick(new PointerEventData());
    }
    public static void press(GameObject go, bool down) {
      if (down) foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new());
      else foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new());
    }
  }
}
