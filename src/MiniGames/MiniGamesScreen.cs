/*
 * Configures where the mini-game entry buttons appear and holds the asset that supplies their
 * prefabs. MiniGamesCfg carries a single placement choice. The extension methods turn that choice
 * into three separate yes/no answers, one each for the small start-screen button, the large
 * start-screen button and the world-select button. MiniGamesData is a ScriptableObject asset that
 * holds the screen prefab and the button prefabs, and UnityOptionMiniGames lets that asset be
 * assigned optionally.
 */
using System;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using Assets.Code.Screens;
using Assets.Code.Screens.audio;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using com.beltelor.TLPGame.Components;
using com.beltelor.TLPGame.Extensions;
using UnityEngine.SceneManagement;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.validations;

namespace Assets.Code.MiniGames {
  public struct MiniGamesCfg {
    public enum MiniGamesButtonType {
      StartScreenSmall,
      StartScreenLarge,
      StartScreenSmallAndWorldSelect,
      StartScreenLargeAndWorldSelect,
      WorldSelectOnly // It doesn't need any custom button for this sice it will be in the worldMap
    }

    public readonly MiniGamesButtonType miniGamesButtonType;

    public MiniGamesCfg(MiniGamesButtonType miniGamesButtonType) {
      this.miniGamesButtonType = miniGamesButtonType;
    }

    /// <summary>
    /// With the default, showStartScreenSmallButton is true and the other two checks are false.
    /// </summary>
    public static MiniGamesCfg defaultCfg
    => new MiniGamesCfg(MiniGamesButtonType.StartScreenSmall);
  }

  public static class MiniGamesCfgExts {
    /// <summary>
    /// At most one start-screen size is ever true for a given placement. WorldSelectOnly gives
    /// false here and in showStartScreenLargeButton.
    /// </summary>
    public static bool showStartScreenSmallButton(this MiniGamesCfg.MiniGamesButtonType miniGamesButtonType)
    => miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.StartScreenSmall ||
       miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.StartScreenSmallAndWorldSelect;

    public static bool showStartScreenLargeButton(this MiniGamesCfg.MiniGamesButtonType miniGamesButtonType)
    => miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.StartScreenLarge ||
       miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.StartScreenLargeAndWorldSelect;

    /// <summary>
    /// True for both combined placements and for WorldSelectOnly. The plain StartScreenSmall and
    /// StartScreenLarge placements never get a world-map button.
    /// </summary>
    public static bool showInWorldSelect(this MiniGamesCfg.MiniGamesButtonType miniGamesButtonType)
    => miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.StartScreenSmallAndWorldSelect ||
       miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.StartScreenLargeAndWorldSelect ||
       miniGamesButtonType == MiniGamesCfg.MiniGamesButtonType.WorldSelectOnly;
  }

  [CreateAssetMenu(menuName = "Game/Mini Games Data")]
  public class MiniGamesData : ScriptableObject {
    [SerializeField, NotNull] private MiniGamesScreen _screenPrefab;
    [SerializeField, NotNull] private UIClickForwarder _buttonPrefabSmall;
    [SerializeField, NotNull] private UIClickForwarder _buttonPrefabLarge;
    [SerializeField, NotNull] private MiniGamesWorldButton _buttonPrefabWorld;

    public MiniGamesScreen screenPrefab => _screenPrefab;
    public UIClickForwarder buttonPrefabSmall => _buttonPrefabSmall;
    public UIClickForwarder buttonPrefabLarge => _buttonPrefabLarge;
    public MiniGamesWorldButton buttonPrefabWorld => _buttonPrefabWorld;
  }

  /// <summary>
  /// A non-generic subclass, so that Unity can serialize an optional MiniGamesData field.
  /// </summary>
  [Serializable] public class UnityOptionMiniGames : com.beltelor.TLPLib.unity_serialization.UnityOption<MiniGamesData> {}
}
