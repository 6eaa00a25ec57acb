/*
 * Plays an Audio entry, a clip with its own volume, on one AudioSource that is created on first
 * use and survives scene loads.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Utils {
  [Serializable]
  public class Audio {
    public AudioClip clip;
    public float volume = 1;
  }

  // Plain sound playing: one shared source plays the clip asked for; no mixing.
  public static class AudioPlayer {
    static AudioSource _source;
    /// <summary>
    /// Unity's bool test also fails for a destroyed source, so a new one is built in that case too.
    /// </summary>
    public static AudioSource source => _source ? _source : (_source = mkSource());

    static AudioSource mkSource() {
      var go = new GameObject("AudioPlayer");
      Object.DontDestroyOnLoad(go);
      return go.AddComponent<AudioSource>();
    }

    public static void play(Audio audio) {
      if (audio?.clip == null) return;
      source.clip = audio.clip;
      source.volume = audio.volume;
      source.Play();
    }
  }
}
