/*
 * Holds inspector settings for one world: whether it is free, its purchase item, camera, car and
 * sound options, and per-level achievement names.
 */
using System;
using System.Linq;
using Assets.Code.Advanced;
using Assets.Code.Models;
using com.beltelor.TLPGame.Purchases;
using com.beltelor.TLPLib.Functional;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Screens.Bindings {
  public class WorldBinding : MonoBehaviour {
    public bool free;
    public IAP iapData;

    public enum CameraSpeedZoomMode : byte { OnlyX, Magnitude }
    [Serializable] public class CarPhysics { public float maxSpeed = 10; }

    public float cameraFarClip = 1000, carZ = 1, initialCameraZoom = -10, cameraSpeedZoom, cameraMoveChangeSpeed = 5, cameraZoomChangeSpeed = 2;
    public uint playerStartingHp;
    public CameraSpeedZoomMode cameraSpeedZoomMode;
    public Vector3 cameraOffset;
    public bool enableCameraShake = true;
    public CarPhysics carPhysics = new();
    public PlayUI.PlayUI playUIPrefab;
    public UnityOptionGraphicStyle tricksGraphicStyleOpt = new();
    public Sprite playIcon;
    public string[] levelAchievements;
    [SerializeField] AudioMixerSnapshot _defaultAMSnapshot;
    /// <summary>
    /// None when no snapshot is assigned.
    /// </summary>
    public Option<AudioMixerSnapshot> defaultAMSnapshot => F.opt(_defaultAMSnapshot);
    /// <summary>
    /// None when the array is null or the level index falls outside it: with three entries, level 5
    /// gives none and level 1 gives the second entry.
    /// </summary>
    public Option<string> getAchievements(LevelId id) => F.opt(levelAchievements?.ElementAtOrDefault(id.level));
  }
}
