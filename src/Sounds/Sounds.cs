/*
 * Plays sounds from asset settings. Each one-shot sound gets a new object with its own source. A
 * continuous player keeps one source on its own object and scales that source's volume. Car audio
 * starts or stops with driving. Continuous volume comes from a distance curve between the given
 * point and the current car.
 */
using System;
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.Sounds {
  // Plain sounds: each play starts a new source; no mixing.
  public class SoundInfo : ScriptableObject {
    public AudioClip clip;
    public float volume = 1, delayBetweenSounds = .2f;
    public bool customDelay;
    public int maxSimultaneousSounds = 4;

    public AudioSource play() {
      var source = new GameObject(name).AddComponent<AudioSource>();
      source.clip = clip;
      source.volume = volume;
      source.Play();
      return source;
    }
  }

  /// <summary>
  /// Unity's object check skips both null and destroyed assets.
  /// </summary>
  public static class SoundInfoExts { public static void playIfSet(this SoundInfo sound) { if (sound) sound.play(); } }

  public class ContinuousSoundInfo : SoundInfo {
    public static float calculateVolume(Vector3 position, AnimationCurve curve, float maxDistance) =>
      PlayScreen.carInstance.fold(1f, car => curve.Evaluate((car.body.transform.position - position).magnitude / maxDistance));
  }

  // Plain continuous sound: one looping source whose volume the caller sets; no fading.
  public class ContinuousSoundPlayer : MonoBehaviour {
    ContinuousSoundInfo info;
    AudioSource source;

    /// <summary>
    /// Must run before the other methods, which use the source it adds.
    /// </summary>
    public void init(ContinuousSoundInfo info, bool playNow) {
      this.info = info;
      source = gameObject.AddComponent<AudioSource>();
      source.clip = info.clip;
      if (playNow) source.Play();
    }

    public void playWithVolume(float volume) { setVolume(volume); source.Play(); }
    /// <summary>
    /// The asset volume scales the given one: 0.5 with 0.4 gives 0.2.
    /// </summary>
    public void setVolume(float volume) => source.volume = info.volume * volume;
    public void stop() => source.Stop();
  }

  // Plain car audio: its source plays while the car drives; no engine sound mixing.
  public class CarCustomAudio : MonoBehaviour {
    public AudioSource source;
    /// <summary>
    /// Plays only when the source is not already playing, so each fixed step does not restart the
    /// clip.
    /// </summary>
    public void fixedUpdate(bool driving) { if (!driving) source.Stop(); else if (!source.isPlaying) source.Play(); }
  }

  [Serializable] public class SpriteSound<A> { public Sprite sprite; public A sound; }
  public class SoundOnCarCollision : MonoBehaviour { public SoundInfo sound; }
  public class SpriteSoundReference : MonoBehaviour { public Sprite sprite; }
}
