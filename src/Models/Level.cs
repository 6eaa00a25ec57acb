/*
 * Defines per-level scene settings and small level data types: a level id made of world and level
 * indices, the result record of a finished level, and a global sound toggle that starts enabled.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.Advanced;
using Assets.Code.Screens.Bindings;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.unity_serialization;
using UnityEngine;

namespace Assets.Code.Models {
  public class Level : MonoBehaviour {
    [Serializable] public class CameraBoundaries { public float xOffset, yMin, yMax, yOffset; }

    public WorldBindingLevelPart worldBindingLp;
    public bool useFinishDelay, playLevelFinishSound = true;
    public float finishDelaySeconds = 1, bottomLineY;
    public Transform[] revivePoints = {};
    public UnityOption<CameraBoundaries> cameraTracker = new();

    /// <summary>
    /// None when no revive points are set; otherwise each transform's position in array order,
    /// dropped to 2D, so a point at (3, 4, 5) becomes (3, 4).
    /// </summary>
    public Option<ImmutableArray<Vector2>> getRevivePoints =>
      revivePoints.Length == 0 ? default : revivePoints.Select(t => (Vector2) t.position).ToImmutableArray().some();
  }

  public readonly record struct LevelId(int world, int level);

  public sealed record LevelCompletedData(
    bool won, int coins, int stars, float playTime, float averageFps, Option<AdvancedCarData> advanced,
    float distance, float maxSpeed, Option<FinishPlace> place, Option<float> coinMultiplier, bool testModeRestart
  );

  public class AchievementStar : MonoBehaviour {}

  public static class Settings { public static readonly IRxRef<bool> soundsEnabled = RxRef.a(true); }
}
