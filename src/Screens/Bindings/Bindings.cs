/*
 * Holds inspector data for a world's level sounds, particles and screen dirt, plus the pause panel
 * buttons. ScreenDirtData.Init turns the dirt object on at every collision of the given car and
 * stops listening when disposed. Nothing here turns the dirt off again.
 */
using System;
using Assets.Code.Cars;
using Assets.Code.Sounds;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.unity_serialization;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Screens.Bindings {
  public class WorldBindingLevelPart : MonoBehaviour {
    public ParticleSystem splashParticles;
    public AudioMixerGroup carAudioGroup;
    public SoundInfo carShakeSound, customCoinSound, finishSound, startSound;
    public SpriteSound<SoundInfo>[] hitSoundData = {};
    public SpriteSound<ContinuousSoundInfo>[] driveSoundData = {};
    public bool useSoundEffectPlayerDistance;
    public AnimationCurve soundDistanceCurve;
    public float soundMaxDistance = 20;
    /// <summary>
    /// Left empty, this world shows no screen dirt.
    /// </summary>
    public UnityOption<ScreenDirtData> screenDirtOpt = new();
  }

  [Serializable] public class ScreenDirtData {
    public GameObject dirt;

    public class Init : IDisposable {
      readonly ISubscription subscription;
      public Init(ScreenDirtData data, BaseCar car) => subscription = car.collisions.subscribe(_ => data.dirt.SetActive(true));
      public void Dispose() => subscription.unsubscribe();
    }
  }

  public class PausePanelBinding : MonoBehaviour {
    public UIClickForwarder restart, home;
  }
}
