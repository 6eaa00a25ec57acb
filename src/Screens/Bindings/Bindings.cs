using System;
using System.Linq;
using Assets.Code.Advanced;
using Assets.Code.Models;
using Assets.Code.Sounds;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.unity_serialization;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Screens.Bindings {
  public class WorldBinding : MonoBehaviour {
    public enum CameraSpeedZoomMode : byte { OnlyX, Magnitude }
    [Serializable] public class CarPhysics { public float maxSpeed = 10; }
    [Serializable] public class LevelAchievements { public string[] names; }

    public float cameraFarClip = 1000, carZ = 1, initialCameraZoom = -10, cameraSpeedZoom, cameraMoveChangeSpeed = 5, cameraZoomChangeSpeed = 2;
    public uint playerStartingHp;
    public CameraSpeedZoomMode cameraSpeedZoomMode;
    public Vector3 cameraOffset;
    public bool enableCameraShake = true;
    public CarPhysics carPhysics = new CarPhysics();
    public PlayUI.PlayUI playUIPrefab;
    public UnityOptionGraphicStyle tricksGraphicStyleOpt = new UnityOptionGraphicStyle();
    public Sprite playIcon;
    public LevelAchievements[] achievements;
    [SerializeField] AudioMixerSnapshot _defaultAMSnapshot;
    public Option<AudioMixerSnapshot> defaultAMSnapshot => F.opt(_defaultAMSnapshot);
    public Option<LevelAchievements> getAchievements(LevelId id) => F.opt(achievements?.ElementAtOrDefault(id.level));
  }

  public class WorldBindingLevelPart : MonoBehaviour {
    public ParticleSystem splashParticles;
    public AudioMixerGroup carAudioGroup;
    public SoundInfo carShakeSound, customCoinSound, finishSound, startSound;
    public SpriteSound<SoundInfo>[] hitSoundData = {};
    public SpriteSound<ContinuousSoundInfo>[] driveSoundData = {};
    public bool useSoundEffectPlayerDistance;
    public AnimationCurve soundDistanceCurve;
    public float soundMaxDistance = 20;
    public UnityOption<ScreenDirtData> screenDirtOpt = new UnityOption<ScreenDirtData>();
  }

  public class PausePanelBinding : MonoBehaviour {
    public UIClickForwarder restart, home, resume;
  }
}
