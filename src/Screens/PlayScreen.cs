/*
 * Runs one level of play. A PlayScreen component holds scene references and re-raises Unity's
 * FixedUpdate and Update as events. Init wraps it as a screen with an optional revive popup, and
 * LevelInit builds the level, car, play UI and sounds in its constructor. LevelInit hooks its own
 * onFixedUpdate (input, sounds, shake detection, distance) and onUpdate (camera, death checks)
 * onto those events. State moves through PlayState: reaching the finish ends in WON, while falling
 * or losing goes through a revive attempt, and both outcomes push a LevelCompletedData on the
 * finished stream. The static instance ref is set at the end of construction and cleared when the
 * LevelInit's tracker is disposed, which also unhooks handlers, destroys the UI and loads the
 * empty scene.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using AppodealAds.Unity.Api;
using Assets.Code.Advanced;
using Assets.Code.Cars;
using Assets.Code.Cars.events;
using Assets.Code.Constants.Testing;
using Assets.Code.Endless;
using Assets.Code.Fuel;
using Assets.Code.GamePlugins;
using Assets.Code.Models;
using Assets.Code.Models.WorldModel;
using Assets.Code.Popups;
using Assets.Code.Popups.Model;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Shark;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using Assets.MiniScripts.CodeEvents;
using Code.LevelBlocks;

using com.beltelor.TLPGame.AdNetworks;
using com.beltelor.TLPLib.Collection;
using com.beltelor.TLPLib.Collection.Mut;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.DebugConsole;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.dispose;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Optional;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.unity_serialization;
using com.beltelor.TLPLib.Utilities;

using DG.Tweening;

using JetBrains.Annotations;

using Smooth.Pools;

using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

using static com.beltelor.TLPLib.Logger.Log;

namespace Assets.Code.Screens
{
  /// <summary>
  /// Scene-side component. It keeps inspector references and forwards FixedUpdate and Update
  /// through private events, so a LevelInit can attach and detach its per-step handlers without
  /// being a MonoBehaviour itself.
  /// </summary>
  public class PlayScreen : ScreenBehaviour, IMB_FixedUpdate, IMB_Update
  {
    /// <summary>
    /// One step of control input read from the play UI. LevelInit.onFixedUpdate may replace
    /// driveMode and zero the tilt when controls are disabled.
    /// </summary>
    public struct CarInput
    {
      public readonly BaseCar.DriveMode driveMode;
      public readonly float tilt;

      public CarInput(BaseCar.DriveMode driveMode, float tilt)
      {
        this.driveMode = driveMode;
        this.tilt = tilt;
      }
    }

    /// <summary>
    /// Holds the live LevelInit. It is set to Some as the last setup step of the LevelInit
    /// constructor and reset to None by the teardown subscription in that LevelInit's tracker.
    /// </summary>
    static readonly IRxRef<Option<Init.LevelInit>> _instance = RxRef.a(Option<Init.LevelInit>.None);
    public static IRxVal<Option<Init.LevelInit>> rxInstance => _instance;
    public static Option<Init.LevelInit> instance => rxInstance.value;
    /// <summary>
    /// Derived from _instance, so it becomes None whenever no level is live.
    /// </summary>
    public static readonly IRxVal<Option<BaseCar>> rxCarInstance =
      rxInstance.map(psOpt => psOpt.map(ps => ps.car));
    public static Option<BaseCar> carInstance => rxCarInstance.value;

    /// <summary>
    /// Callbacks waiting for the next LevelInit. The constructor invokes them once and then nulls
    /// the event, so they never fire for a later level.
    /// </summary>
    private static event Act<Init.LevelInit> _onPlayScreenInitialized;

    /// <summary>
    /// If a level is already live, the callback runs immediately and is not stored. Otherwise it is
    /// queued until the next LevelInit finishes construction. The foreach over the Option runs at
    /// most once, and the return skips the queueing.
    /// </summary>
    public static void onPlayScreenInitialized(Act<Init.LevelInit> callback) {
      foreach (var ps in instance) {
        callback(ps);
        return;
      }
      _onPlayScreenInitialized += callback;
    }

    public Camera camera;
    /// <summary>
    /// Radius of the random camera offset applied each frame while automatic shake is running.
    /// </summary>
    [SerializeField] float cameraShakeMagnitude = 0.2f;
    /// <summary>
    /// Shake starts when velocity changes by more than this amount between two physics steps.
    /// </summary>
    [SerializeField] float cameraShakeThreshold = 10;

    [SerializeField] Assets.Code.Utils.Audio coinAudio;
    [SerializeField, NotNull] AudioSource carDriveAudio;

    [SerializeField, NotNull] Text distanceText;
    [NotNull, SerializeField] Transform playUIParent;
    [NotNull, SerializeField] Transform reviveParent;

    /// <summary>
    /// Only PLAYING advances currentTime and allows death or finish. REVIVING is held while the
    /// revive popup is open and game time is stopped.
    /// </summary>
    public enum PlayState : byte {
      PLAYING,
      FINISHED,
      LOST,
      WON,
      REVIVING,
    }

    event Action onFixedUpdate;
    /// <summary>
    /// Does nothing until a LevelInit has attached a handler.
    /// </summary>
    public void FixedUpdate() { if (onFixedUpdate != null) onFixedUpdate(); }

    event Action onUpdate;
    public void Update() { if (onUpdate != null) onUpdate(); }

    /// <summary>
    /// Keys for getCollectable. Each maps to its own uint RxRef.
    /// </summary>
    public enum Collectible : byte { HEALTH, AMMO }

    /// <summary>
    /// Screen wrapper around a PlayScreen. Its constructor prepares the optional revive popup and
    /// sets orthographic transparency sorting on the scene camera.
    /// </summary>
    public class Init : DefaultScreen
    {
      private readonly PlayScreen backing;
      private readonly PausePanelBinding pausePanelPrefab;
      readonly Option<RevivePopupBinding.Init> revivePopupOpt;
      public override bool useBackground { get { return false; } }
      public override bool recordInHistory { get { return false; } }
      public override bool backButtonEnabled { get { return false; } }
      public override GameObject gameObject { get { return backing.gameObject; } }
      public Camera camera { get { return backing.camera; } }

      public Init(
        PlayScreen backing, PausePanelBinding pausePanelPrefab,
        Option<RevivePopupBinding> revivePrefab, Future<TLPAds> ads
      ) : base(ScreensEnum.Play, null) {
        this.backing = backing;
        this.pausePanelPrefab = pausePanelPrefab;
        // The popup is cloned once under reviveParent and hidden. LevelInit.onDeath later opens it
        // through showPopup.
        revivePopupOpt = revivePrefab.map(prefab => {
          var popupInit = new RevivePopupBinding.Init(prefab.clone(parent: backing.reviveParent), ads);
          popupInit.setActive(false);
          return popupInit;
        });
        camera.transparencySortMode = TransparencySortMode.Orthographic;
      }

      /// <summary>
      /// One played level. All setup happens in the constructor. Everything passed to tracker.track
      /// is disposed together by Dispose, and that includes the teardown subscription registered at
      /// the end of the constructor.
      /// </summary>
      public class LevelInit : ForwardedScreen<Init>, IEphemeralScreen, IUsableScreen, IDisposable
      {
        #region Consts

        /// <summary>
        /// The first two are offsets from level.bottomLineY. With bottomLineY 0, the camera target
        /// never goes below y 4, and the car dies once its body is below y -20.
        /// </summary>
        private const float MIN_CAMERA_Y = 4,
                            DEATH_Y = -20,
                            REVIVE_CAMERA_TWEEN_DURATION = 1;
        #endregion

        #region Variables

        public readonly BaseCar car;

        protected readonly DisposableTracker tracker = new DisposableTracker();

        readonly CameraChaseController chaseController = new CameraChaseController();
        /// <summary>
        /// Maps a sound's instance ID to how many plays are currently counted. carCollision
        /// increments the count when it plays and decrements it after a delay, which caps
        /// overlapping hit sounds.
        /// </summary>
        readonly Dictionary<int, int> activeCollisionSounds = new Dictionary<int, int>();

        /// <summary>
        /// startFrame and realStartTime give the average FPS in levelEnded. startedDrivingTime is
        /// reset each physics step until an AdvancedCar starts driving. currentTime stops updating
        /// once the state leaves PLAYING, which freezes levelPlayTime.
        /// </summary>
        readonly int startFrame;
        readonly float realStartTime;
        private float startedDrivingTime;
        private float currentTime;
        private float distance;
        private readonly float finishDelaySeconds;

        readonly UnityRef<Level> level;
        readonly UnityRef<WorldBindingLevelPart> worldLp;
        /// <summary>
        /// Time-scale multipliers of zero. One is active while paused, the other while the revive
        /// popup is open.
        /// </summary>
        readonly TimeScaleMultiplier
          stopTimePause = TimeScaleMultiplier.a(0, false),
          stopTimeRevive = TimeScaleMultiplier.a(0, false);

        public readonly PlayUI.PlayUI.Init playUIInit;
        readonly Dictionary<int, SoundInfo> collisionSounds;

        /// <summary>
        /// Set only by the RC play UI when it reports a place. levelEnded includes it in the result
        /// and then clears it.
        /// </summary>
        Option<FinishPlace> finishedPlace = F.none<FinishPlace>();

        private int coins;
        /// <summary>
        /// Countdown in physics steps during which automatic shake is suppressed. gotForce sets it
        /// to 5, and it drops by one every step, so the check stays off for the steps where it
        /// reads 5 down to 0.
        /// </summary>
        private int pauseShake;

        /// <summary>
        /// Remaining seconds of automatic shake. onFixedUpdate sets it to 0.5 on a sharp velocity
        /// change, and onUpdate consumes it.
        /// </summary>
        private float shakeSeconds;

        private Option<Tweener> currentRotationAnim = Option<Tweener>.None;

        private Vector2 prevVelocity;
        private Vector3 carLastPos;

        /// <summary>
        /// currentCameraPos is the smoothed follow position without the offset. currentCameraOffset
        /// eases toward customCameraOffset, and cameraOffsetVelocity carries SmoothDamp's state
        /// between frames.
        /// </summary>
        Vector3 currentCameraPos;
        Vector3 currentCameraOffset;
        Vector3 cameraOffsetVelocity;
        readonly WorldBinding world;

        private readonly Option<BaseCarWithWheels> baseCarWithWheels = Option<BaseCarWithWheels>.None;

        /// <summary>
        /// autoMovementOn is toggled by a test key and forces AccelerateForward. paused is cleared
        /// by resume when the screen is entered again.
        /// </summary>
        bool autoMovementOn, paused;
        readonly com.beltelor.TLPLib.Reactive.IObserver<ScreenEvent> eventStream;
        readonly Subject<LevelCompletedData> _finished = new Subject<LevelCompletedData>();
        public Observable<LevelCompletedData> finished { get { return _finished; } }

        readonly RxRef<PlayState> _playState = new RxRef<PlayState>(PlayState.PLAYING);
        public IRxVal<PlayState> playState => _playState;

        /// <summary>
        /// None when the level has no revive points or validation rejects them. In that case
        /// onDeath always ends in lose.
        /// </summary>
        readonly Option<CarPathProgressManager> revivePointsManagerOpt;

        /// <summary>
        /// These refs are shared with the play UI inits. onFixedUpdate also gates the car input by
        /// them.
        /// </summary>
        readonly IRxRef<bool>
          _goEnabled = RxRef.a(true),
          _tiltEnabled = RxRef.a(true),
          _actionsEnabled = RxRef.a(true);

        public IRxVal<PlayUI.PlayUI.PauseState> pauseState => playUIInit.pauseState;

        /// <summary>
        /// Both start at 0 and are handed out by getCollectable. ammo is also given to the
        /// tank-with-ammo and skateboard UIs.
        /// </summary>
        readonly IRxRef<uint>
          health = RxRef.a(0U),
          ammo = RxRef.a(0U);
        readonly IRxRef<int> _achievementStars = RxRef.a(0);
        public IRxVal<int> achievementStars => _achievementStars;

        /// <summary>
        /// Camera overrides that other code may set. onDeath resets moveCamera and the zoom and
        /// speed overrides so the revive chase starts from defaults.
        /// </summary>
        public bool moveCamera = true;
        public Option<float> customCameraZoom = default(Option<float>);
        public Option<float> customCameraZoomSpeed = default(Option<float>);
        public Option<float> customCameraMoveSpeed = default(Option<float>);
        public CameraOffsetData customCameraOffset = new CameraOffsetData(Vector3.zero, 0);

        public float customShakeSeconds;
        public float customShakeMagnitude;

        #endregion

        public override string nameSuffix { get; }

        public Camera camera => backing.camera;

        public void Dispose() => tracker.Dispose();

        /// <summary>
        /// Setup order matters. The level and level part are resolved before blocks are merged, the
        /// car is created after the start position is known, _instance is published only after all
        /// handlers are attached, and the waiting init callbacks fire last so they see a fully
        /// built screen.
        /// </summary>
        public LevelInit(
          Init backing, BaseCar carPrefab,
          Option<Tpl<CarBinding, CarSprites>> carSprites, WorldBinding world, string label,
          LevelId levelId, IRxVal<bool> moveGUIUp, com.beltelor.TLPLib.Reactive.IObserver<ScreenEvent> eventStream,
          Option<BlockLevelData> levelLoadData
        ) : base(backing) {
          nameSuffix = label;
          this.world = world;

          this.eventStream = eventStream;

          // Text
          backing.backing.distanceText.gameObject.SetActive(Application.isEditor);

          // Camera
          backing.backing.camera.farClipPlane = world.cameraFarClip;

          // Level
          var levelGo = GameObject.Find("/Level");
          // The Level component is taken from the root "/Level" object. Both it and its world
          // level part are tracked so Dispose releases them.
          level = UnityRef.a(levelGo.GetComponent<Level>());
          tracker.track(level);
          worldLp = UnityRef.a(level.reference.worldBindingLp);
          tracker.track(worldLp);
          // Splash particles come from the current level part's settings.
          WaterSplash.initWorld(worldLp.reference.splashParticles);

          // The level's own finish delay is used when enabled, otherwise half a second. finish
          // waits this long before finishWithoutDelay reports the win.
          finishDelaySeconds = level.reference.useFinishDelay ? level.reference.finishDelaySeconds : .5f;

          // scene loading and merging logic for block levels
          var (startPosTransform, revivePointOpt) =
            levelLoadData.fold(() => F.t(GameObject.Find("/Level/Start Position").transform, level.reference.getRevivePoints),
              ld => {
                // Without block data, the start transform and revive points come straight from the
                // scene. With it, spawnPos is taken from the first valid block.
                Transform spawnPos = null;
                var levelPosition = Vector3.zero;
                // used to detect same scenes so that copies can be merged into 1 block
                var scenesAdded = new HashSet<string>();
                // Blocks in data order. Later code relies on this order for block boundaries and
                // for the per-frame block lookup.
                var levelParts = new List<LevelBlockBinding>();

                // Index of the block the car is currently over. It is shared with the per-frame
                // job below and persists between frames.
                var currentDrivingIdx = 0;

                // so that correct scale and position can be mutated on same object
                foreach (var blockInfo in ld.levelData) {
                  var filePath = blockInfo.scenePath;
                  var blockScene = SceneManager.GetSceneByPath(filePath);
                  var rootGameObjects = blockScene.GetRootGameObjects();

                  // A block scene must have exactly one root. The editor stops with the exception,
                  // while builds log it and still use the first root that carries a
                  // LevelBlockBinding.
                  if (rootGameObjects.Length != 1) {
                    var ex = new Exception($"Scene has more than one object [{filePath}]");
                    if (Application.isEditor) throw ex;
                    else Log.d.error(ex);
                  }

                  // The first root object that has a LevelBlockBinding component becomes the
                  // block.
                  var rootBlockOpt =
                    rootGameObjects
                      .collectFirst(o => o.GetComponent<LevelBlockBinding>().opt());

                  if (rootBlockOpt.isNone) {
                    var ex = new Exception($"Scene has no {nameof(LevelBlockBinding)} [{filePath}]");
                    if (Application.isEditor) throw ex;
                    else Log.d.error(ex);
                  }
                  else {
                    var rootBlock = rootBlockOpt.get;

                    // A scene path used a second time gets a clone, so each use of the block has
                    // its own transform to move.
                    if (scenesAdded.Contains(filePath)) {
                      // clones object with its settings
                      rootBlock = rootBlock.clone();
                    }
                    else {
                      // scene not used so far, can use original objects
                      scenesAdded.Add(filePath);
                    }

                    levelParts.Add(rootBlock);

                    // Shifts the block so its startPos lands on the previous end plus the offset.
                    // Example: root at (0,0,0), startPos at (2,1,0), levelPosition (10,3,0),
                    // offset (1,0). The root moves to (9,2,0), which puts startPos at (11,3,0).
                    rootBlock.transform.position =
                      rootBlock.transform.position
                      - rootBlock.startPos.position
                      + levelPosition
                      + (Vector3) blockInfo.offset;

                    // The next block chains from this block's end point.
                    levelPosition = rootBlock.endPos.position;
                    if (spawnPos == null) spawnPos = rootBlock.spawnPos;
                  }
                }

                // Block boundaries: every block's start plus the last block's end. They shape the
                // regenerated background terrain.
                var points = 
                  levelParts
                    .Select(lp => lp.startPos.position)
                    .Concat(levelParts.Last().endPos.position)
                    .ToList();
                // Runs only if the level has a BlockLevelBackgroundTerrains child.
                levelGo.GetComponentInChildren<BlockLevelBackgroundTerrains>().opt()
                  .each(go => go.regenerateBackgrounds(points, spawnPos.position, true));


                // Blocks are activated only after they have all been positioned.
                foreach (var part in levelParts) {
                  part.gameObject.SetActive(true);
                }

                // Per-frame job that finds the block under the car and sets bottomLineY from it.
                // Before the car exists, it uses the spawn x instead. It is tracked so it stops on
                // Dispose.
                tracker.track(ASync.EveryFrame(levelGo, () => {
                  var currentPos = car ? car.body.transform.position.x : spawnPos.position.x;

                  // The level can be longer than
                  // backound terrains(dirt, rock, grass) that are separate
                  // so current block is bigger than defined in JSON
                  while (currentPos < levelParts[currentDrivingIdx].startPos.position.x && currentDrivingIdx - 1 >= 0) {
                    // Walks one block at a time, so a large jump is resolved within a single
                    // frame. Example: index 3, with the car left of blocks 3 and 2 but right of
                    // block 1's start, ends at index 1.
                    currentDrivingIdx--;
                  }
                  while (currentPos > levelParts[currentDrivingIdx].endPos.position.x && currentDrivingIdx + 1 < levelParts.Count) {
                    currentDrivingIdx++;
                  }

                  // bottomLineY drives both the camera floor and the death line in onUpdate.
                  level.reference.bottomLineY =
                    levelParts[currentDrivingIdx].startPos.position.y +
                    levelParts[currentDrivingIdx].deathOffset;

                  return true; // continue EveryFrame
                }));

                // Revive points are one per block, at each block's spawn position.
                return F.t(spawnPos, levelParts
                  .Select(a => (Vector2)a.spawnPos.position)
                  .ToImmutableArray().some());
              }
            );

          // This check runs only after both branches above have produced their results.
          if (!levelGo || !startPosTransform)
            throw new Exception("Can't initialize level. " +
                                $"[scene name={SceneManager.GetActiveScene().name}]" +
                                $"[levelGO={levelGo}]" +
                                $"[startPos={startPosTransform}]");
          
          // These baselines feed the average FPS and levelPlayTime.
          realStartTime = Time.realtimeSinceStartup;
          startedDrivingTime = Time.time;
          startFrame = Time.frameCount;

          // Player
          car = Object.Instantiate(carPrefab);
          // Each validation error is logged with the level label. Input that fails validation
          // yields None, which disables revive.
          revivePointsManagerOpt = revivePointOpt.flatMap(points => {
            var validatedInput = CarPathProgressManager.ValidatedInput.create(points);
            foreach (var err in validatedInput.leftValue)
              Log.d.error($"{err} at {nameSuffix}");
            return validatedInput.rightValue.map(v => new CarPathProgressManager(v));
          });
          // The car's sprites are extended with the level part's car audio group.
          car.init(true, world.playerStartingHp,
            carSprites.map(tpl => tpl.add(worldLp.reference.carAudioGroup)),
            levelId
          );
          // Some only for wheeled cars. It is used for the wheel-lock check and for surface drive
          // sounds.
          baseCarWithWheels = (car as BaseCarWithWheels).opt();

          // The car is placed at the start position with z forced to world.carZ.
          car.transform.position = startPosTransform.transform.position.with3(z: world.carZ.some());
          // Seeds the per-step distance sum in onFixedUpdate.
          carLastPos = car.body.transform.position;

          // PlayUI
          var playUI =
            world.playUIPrefab.clone(parent: backing.backing.playUIParent);

          // The pause panel sits inside the play UI. Its restart and home buttons only push screen
          // events, and outer code reacts to them.
          var pausePanel =
            backing.pausePanelPrefab.clone(parent: playUI.transform);
          pausePanel.restart.onClick.subscribe(_ => eventStream.push(ScreenEventRestartClicked.instance));
          pausePanel.home.onClick.subscribe(_ => eventStream.push(ScreenEventHomeClicked.instance));

          // The concrete UI init is chosen by the UI prefab's type in initializePlayUI.
          playUIInit =
            initializePlayUI(playUI,
              world.tricksGraphicStyleOpt, moveGUIUp, levelId,
              car.healthOpt.map(h => h.currentHealth.asVal),
              pausePanel
            );

          // Initialize advanced car features.
          foreach (var c in F.opt(car as AdvancedCar))
            c.initAdvanced(_playState);

          // Start position and camera
          startPosTransform.gameObject.SetActive(false);

          // The camera starts over the start position at the initial zoom. currentCameraPos is
          // seeded too, so the first lerp does not sweep in from elsewhere.
          backing.backing.camera.transform.position = currentCameraPos =
            startPosTransform.position.with3(z: world.initialCameraZoom.some());
            
          // Death
          car.finishTrigger.subscribe(_ => finish());
          // Coins
          car.carTrigger.subscribe(c => {
            // An active object tagged coin is hidden and counted once, because it is then
            // inactive. Anything else is checked for an AchievementStar, and that component is
            // destroyed so the same star is not counted twice.
            var go = c.gameObject;
            if (go.activeSelf && c.CompareTag("coin")) {
              go.SetActive(false);
              coins++;

              var soundOpt = worldLp.reference.customCoinSound;
              // The level part's custom coin sound takes precedence over the default coinAudio.
              if (soundOpt)
                soundOpt.play();
              else
                AudioPlayer.play(backing.backing.coinAudio);
            }
            else {
              var star = go.GetComponent<AchievementStar>();
              if (star) {
                _achievementStars.value++;
                Object.Destroy(star);
              }
            }
          });

          prevVelocity = Vector2.zero;

          // Hit sounds are keyed by sprite instance ID. Incomplete entries are logged and skipped,
          // and a later entry for the same sprite overwrites an earlier one.
          collisionSounds = new Dictionary<int, SoundInfo>();
          foreach (var data in worldLp.reference.hitSoundData) {
            if (data.sprite == null || data.sound == null) {
              Log.d.error($"Hit Sound Data element is not set in [{worldLp.reference.name}]");
              continue;
            }

            var key = data.sprite.GetInstanceID();
            collisionSounds[key] = data.sound;
          }

          car.collisions.subscribe(carCollision);

          {
            // Builds one continuous sound player per surface sprite. prevSound is the one
            // currently playing and is shared by the closures below.
            var driveSounds = new Dictionary<int, ContinuousSoundPlayer>();
            Option<ContinuousSoundPlayer> prevSound = F.none<ContinuousSoundPlayer>();

            foreach (var data in worldLp.reference.driveSoundData) {
              if (data.sprite == null || data.sound == null) {
                Log.d.error($"Drive Sound Data element is not set in [{worldLp.reference.name}]");
                continue;
              }

                var key = data.sprite.GetInstanceID();
                // Each valid entry adds its own component to the car body.
                ContinuousSoundPlayer player = car.body.gameObject.AddComponent<ContinuousSoundPlayer>();
                player.init(data.sound, false);
                driveSounds[key] = player;
            }
       
            // Entering sound triggers.
            foreach (var c in baseCarWithWheels) {
              // On every wheel-touch change, the previous surface sound stops. The sound for the
              // newly touched sprite then starts at the current speed ratio. None or an unmapped
              // sprite leaves silence.
              c.wheelTouch.subscribe(opt => {
                foreach (var sound in prevSound) sound.stop();
                prevSound = opt.flatMap(spr =>
                  driveSounds.get(spr.GetInstanceID()).tap(sp => sp.playWithVolume(car.getCurrentSpeedRatio())));
              });
            }
            // The active surface sound's volume tracks the car's speed ratio every physics step.
            car.onFixedUpdate.subscribe(_ => {
              if (prevSound.isSome) {
                prevSound.get.setVolume(car.getCurrentSpeedRatio());
              }
            });
          }

          // ReSharper disable once VariableHidesOuterVariable
          var carDriveAudio = backing.backing.carDriveAudio;
          // The engine loop plays only when sounds are enabled, the car allows audio, and its
          // sprites bring no custom audio. The check runs again on every setting change.
          tracker.track(Settings.soundsEnabled.subscribe(enabled => {
            if (enabled
                && !car.disableCarAudio
                && !carSprites.map(cs => cs._2.customAudio != null).getOrElse(false)
            ) {
              carDriveAudio.Play();
              carDriveAudio.outputAudioMixerGroup = worldLp.reference.carAudioGroup;
            }
            else carDriveAudio.Stop();
          }));

          // The finish object is moved to z 0.1 when it exists.
          var finishGo = GameObject.Find("Level/Finish");
          if (finishGo != null) {
            finishGo.transform.localPosition = 
              finishGo.transform.localPosition.with3(z: new Option<float>(0.1f));
          }

          // HACK: We apply rigidbody interpolation on collision in order to make collisions work better
          // at high velocities. Unity bug: 740699
          const bool hack740699Enabled = true;
          // Applies to every Rigidbody2D found in every loaded scene, including the merged block
          // scenes.
          if (hack740699Enabled) {
            var rbs = Enumerable.Range(0, SceneManager.sceneCount) // no SM.scenes in Unit export
              .Select(SceneManager.GetSceneAt)
              .SelectMany(s => s.findObjectsOfTypeAll<Rigidbody2D>());

            foreach (var rb in rbs) {
              rb.interpolation = RigidbodyInterpolation2D.Interpolate;
            }
          }

          // Screen dirt effects are tracked so they end with the level.
          foreach (var scrDirtData in worldLp.reference.screenDirtOpt.value) {
            tracker.track(new ScreenDirtData.Init(scrDirtData, car));
          }
          // These handlers are removed again by the teardown subscription below.
          backing.backing.onFixedUpdate += onFixedUpdate;
          backing.backing.onUpdate += onUpdate;
          DConsole.instance.onShow += onDConsoleShow;

          // Published only after all setup, so readers of instance see a ready level.
          PlayScreen._instance.value = this.some();

          // Teardown that runs when the tracker is disposed. It unhooks handlers, destroys the UI,
          // switches audio mixer snapshots, loads the empty scene and clears the static instance.
          tracker.track(new Subscription(() => {
            if (Log.d.isDebug()) Log.d.debug($"Unsubscribing from handlers: {this}");

            backing.backing.onFixedUpdate -= onFixedUpdate;
            backing.backing.onUpdate -= onUpdate;
            DConsole.instance.onShow -= onDConsoleShow;

            Object.Destroy(playUI.gameObject);

            foreach (var it in world.defaultAMSnapshot) it.TransitionTo(0);
            SceneManager.LoadScene(SRScenes.Empty.name);

            PlayScreen._instance.value = PlayScreen._instance.value.none;
          }));
          
          worldLp.reference.startSound.playIfSet();

          // Pending callbacks fire once and are then cleared.
          if (PlayScreen._onPlayScreenInitialized != null) {
            PlayScreen._onPlayScreenInitialized(this);
            PlayScreen._onPlayScreenInitialized = null;
          }
        }

        /// <summary>
        /// Returns the shared ref itself, so writes are seen by every holder. Any other enum value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public IRxRef<uint> getCollectable(Collectible collectible) {
          if (collectible == Collectible.HEALTH) return health;
          if (collectible == Collectible.AMMO) return ammo;
          return F.throws<IRxRef<uint>>(new ArgumentOutOfRangeException($"Unknown {nameof(Collectible)} value: {collectible}"));
        }

        /// <summary>
        /// The play UI and onFixedUpdate both read these refs, so a change takes effect on the next
        /// step.
        /// </summary>
        public void setControlsActive(bool go, bool tilt, bool actions) {
          _goEnabled.value = go;
          _tiltEnabled.value = tilt;
          _actionsEnabled.value = actions;
        }

        /// <summary>
        /// The tuple order (go, tilt, actions) matches getActiveControls, so a saved state can be
        /// restored directly.
        /// </summary>
        public void setControlsActive(Tpl<bool, bool, bool> tpl) => setControlsActive(tpl._1, tpl._2, tpl._3);

        public Tpl<bool, bool, bool> getActiveControls =>
          F.t(_goEnabled.value, _tiltEnabled.value, _actionsEnabled.value);

        /// <summary>
        /// Type checks run in order and the first match returns, so a binding that matches several
        /// types gets the earliest branch. Any StandardPlayUI gets the play icon even when a later
        /// branch builds a different init. The base PlayUI.Init is the fallback.
        /// </summary>
        public PlayUI.PlayUI.Init initializePlayUI(
          PlayUI.PlayUI binding,
          UnityOptionGraphicStyle graphicStyleOpt,
          IRxVal<bool> moveGUIUp,
          LevelId levelId,
          Option<IRxVal<uint>> healthOpt,
          PausePanelBinding pausePanel
        ) {
          foreach (var standard in F.opt(binding as StandardPlayUI)) {
            standard.goButtonImage.sprite = world.playIcon;
          }

          foreach (var advanced in F.opt(binding as AdvancedPlayUI)) {
            // The advanced UI casts the car to AdvancedCar.
            return new AdvancedPlayUI.Init(
              advanced, this, (AdvancedCar) car, world.getAchievements(levelId),
              world.tricksGraphicStyleOpt, pausePanel, _goEnabled, _tiltEnabled, _actionsEnabled
            );
          }

          var @params =
            new StandardPlayUI.StandardPlayUIConstructorParams(world, moveGUIUp, healthOpt, car, graphicStyleOpt, pausePanel, _goEnabled, _tiltEnabled, _actionsEnabled);

          foreach (var rc in F.opt(binding as RCPlayUI)) {
            var rcInit = new RCPlayUI.Init(rc, @params, _playState);
            // Records the RC race place so levelEnded can report it.
            tracker.track(
              rcInit.onRCFinished.subscribe(place => finishedPlace = place.some())
            );
            return rcInit;
          }

          foreach (var trmsBinding in F.opt(binding as TransformersPlayUI)) {
            return new TransformersPlayUI.Init(trmsBinding, @params, camera);
          }

          foreach (var tank in F.opt(binding as TankCannonTiltPlayUI)) {
            return new TankCannonTiltPlayUI.Init(tank, @params);
          }

          foreach (var tank in F.opt(binding as TankPlayUIWithAmmo)) {
            return new TankPlayUIWithAmmo.Init(tank, @params, ammo);
          }

          foreach (var tank in F.opt(binding as TankPlayUI)) {
            return new TankPlayUI.Init(tank, @params);
          }

          foreach (var fireman in F.opt(binding as FirefighterPlayUI)) {
            return new FirefighterPlayUI.Init(fireman, @params);
          }

          foreach (var trainsUI in F.opt(binding as TrainsPlayUI)) {
            return new TrainsPlayUI.Init(trainsUI, @params, levelId);
          }

          foreach (var skateUI in F.opt(binding as SkateboardPlayUI)) {
            return new SkateboardPlayUI.Init(skateUI, @params, (BaseCarWithWheels) car, ammo);
          }

          foreach (var standard in F.opt(binding as StandardPlayUI)) {
            return new StandardPlayUI.Init(standard, @params);
          }

          return new PlayUI.PlayUI.Init(binding, car, graphicStyleOpt, pausePanel, _actionsEnabled);
        }

        /// <summary>
        /// Drive mode priority: go disabled gives Nothing, then auto movement gives
        /// AccelerateForward, then the UI's mode. Tilt is clamped to [-1,1], so 1.7 becomes 1, and
        /// it is 0 when tilt is disabled.
        /// </summary>
        private void onFixedUpdate() {
          var carInput = playUIInit.carInput;
          car.updatePhysics(
            !_goEnabled.value  ? BaseCar.DriveMode.Nothing :
            autoMovementOn     ? BaseCar.DriveMode.AccelerateForward
                               : carInput.driveMode,
            _tiltEnabled.value ? Mathf.Clamp(carInput.tilt, -1f, 1f)
                               : 0f
          );

          // Keep resetting the timer until the car starts driving.
          var advancedCar = car as AdvancedCar;
          // For other car types the timer is never reset, so play time counts from construction.
          if (advancedCar != null) {
            if (!advancedCar.startedDriving) {
              startedDrivingTime = Time.time;
            }
          }
          
          // Freezing currentTime outside PLAYING stops levelPlayTime at the finish or death.
          if (_playState.value == PlayState.PLAYING) currentTime = Time.time;

          // True when the car has no wheels, or when its wheel positions are not locked.
          var wheelPositionsLocked = baseCarWithWheels.fold(true, c => !c.wheelPositionsLocked);
          var drivingSounds =
            car.driveModeForSounds != BaseCar.DriveMode.Nothing
            && wheelPositionsLocked;
          // Custom car audio takes over. Otherwise pitch is 0.8 + 0.05 × speed while driving, so
          // speed 10 gives 1.3, and it stays at 0.8 when idle.
          if (car.carSprites && car.carSprites.customAudio) {
            car.carSprites.customAudio.fixedUpdate(drivingSounds);
          }
          else {
            var velMagn = car.body.velocity.magnitude;
            backing.backing.carDriveAudio.pitch = 0.8f + (drivingSounds ? velMagn * 0.05f : 0);
          }

          // Force Effect
          var curVel = car.body.velocity;
          // Example: threshold 10 and velocity going from (12,0) to (0,0) gives a change of 12,
          // which starts half a second of shake unless gotForce has paused it.
          if (pauseShake < 0 && (prevVelocity - curVel).magnitude > backing.backing.cameraShakeThreshold) {
            shakeSeconds = .5f;
            if (worldLp.reference.carShakeSound) worldLp.reference.carShakeSound.play();
          }
          pauseShake--;
          prevVelocity = curVel;

          // Adds this step's travelled straight-line length to the reported distance.
          distance += (carLastPos - car.body.transform.position).magnitude;

          carLastPos = car.body.transform.position;
        }

        /// <summary>
        /// While REVIVING, time scale is zero, so unscaled time keeps the camera chase and shake
        /// moving.
        /// </summary>
        private void onUpdate() {
          var dt = playState.value == PlayState.REVIVING ? Time.unscaledDeltaTime : Time.deltaTime;

          // Testing
          if (TestingShortcuts.enabled) {
            // Test keys: R reports a win marked as a test restart and pushes restart, A toggles
            // auto-drive, F wins immediately, and G marks the car lost for the death check on a
            // later frame.
            if (Input.GetKeyDown(KeyCode.R)) {
              finishWithoutDelay(F.none<float>(), true);
              eventStream.push(ScreenEventRestartClicked.instance);
            }
            if (Input.GetKeyDown(KeyCode.A)) autoMovementOn = !autoMovementOn;
            if (Input.GetKeyDown(KeyCode.F)) {
              finishWithoutDelay(F.none<float>(), false);
              return;
            }
            if (Input.GetKeyDown(KeyCode.G)) {
              car.lost = true;
              return;
            }
          }

          // Camera
          var bodyPos = car.body.transform.position;
          // Zoom depends on speed. Example: initialCameraZoom -10, cameraSpeedZoom 0.5 and speed 6
          // give z -13. A custom zoom replaces the result.
          var camZ = world.initialCameraZoom - world.cameraSpeedZoom * (world.cameraSpeedZoomMode == WorldBinding.CameraSpeedZoomMode.OnlyX ? car.body.velocity.x : car.body.velocity.magnitude);
          foreach (var f in customCameraZoom) camZ = f;
          var newCameraPos = new Vector3(bodyPos.x, bodyPos.y, camZ);

          // Keeps the camera target at least MIN_CAMERA_Y above the current death baseline.
          if (newCameraPos.y < MIN_CAMERA_Y + level.reference.bottomLineY) newCameraPos.y = MIN_CAMERA_Y + level.reference.bottomLineY;
          newCameraPos += world.cameraOffset;

          // Each camera tracker entry shifts x and remaps the body's y into its narrowed band. A
          // NaN or infinite result leaves y unchanged.
          foreach (var boundaries in level.reference.cameraTracker.value) {
            newCameraPos.x += boundaries.xOffset;
            var y = 
              MathUtils.remap(
                bodyPos.y, boundaries.yMin, boundaries.yMax,
                boundaries.yMin + boundaries.yOffset, boundaries.yMax - boundaries.yOffset
              );
            if (!Single.IsNaN(y) && !Single.IsInfinity(y)) newCameraPos.y = y;
          }

          // Both shakes add a fresh random unit-sphere offset each frame while their timers are
          // positive. Custom shake runs independently of the automatic one.
          if (world.enableCameraShake) {
            if (shakeSeconds > 0) {
              shakeSeconds -= dt;
              newCameraPos += Random.onUnitSphere * backing.backing.cameraShakeMagnitude;
            }

            if (customShakeSeconds > 0)
            {
              customShakeSeconds -= dt;
              newCameraPos += Random.onUnitSphere * customShakeMagnitude;
            }
          }
          // Holding the right mouse button in the editor freezes the camera.
          var moveCameraImmediate = moveCamera;
          if (Application.isEditor) {
            // Disable camera movement on right mouse button, enable text
            if (Input.GetMouseButton(1)) moveCameraImmediate = false;
            backing.backing.distanceText.text = String.Format("{0:F} m", distance);
          }

          if (moveCameraImmediate) {
            var cameraMoveSpeed = world.cameraMoveChangeSpeed;
            foreach (var f in customCameraMoveSpeed) cameraMoveSpeed = f;

            var cameraZoomSpeed = world.cameraZoomChangeSpeed;

            // Eases the offset toward the custom target over the custom duration.
            currentCameraOffset =
              Vector3.SmoothDamp(currentCameraOffset, customCameraOffset.offset, ref cameraOffsetVelocity, customCameraOffset.duration);

            foreach (var f in customCameraZoomSpeed) cameraZoomSpeed = f;
            
            // Each frame covers dt × speed of the remaining gap. With dt 0.02 and speed 5, that is
            // 10 percent. z uses the zoom speed instead.
            currentCameraPos = new Vector3(
              Mathf.Lerp(currentCameraPos.x, newCameraPos.x, dt * cameraMoveSpeed),
              Mathf.Lerp(currentCameraPos.y, newCameraPos.y, dt * cameraMoveSpeed),
              Mathf.Lerp(currentCameraPos.z, newCameraPos.z, dt * cameraZoomSpeed)
            );

            var camTargetPos = currentCameraPos + currentCameraOffset;

            // An active chase controller (revive or setChase) overrides the follow target.
            var pos =
              chaseController.state == CameraChaseController.State.INACTIVE
                ? camTargetPos
                : chaseController.getCameraPos(camera.transform.position, camTargetPos, dt);
                
            camera.transform.position = pos;
          }

          // Death 
          if (_playState.value == PlayState.PLAYING && (
                bodyPos.y < DEATH_Y + level.reference.bottomLineY
                || car.lost
              ))
          {
              // Reached only from PLAYING, and onDeath leaves PLAYING at once, so it runs once per
              // life.
              onDeath();
          }
        }

        /// <summary>
        /// The popup is offered only if it exists, the car can revive, and revive points exist. The
        /// car is then hidden, the camera chases the closest segment end, and time stops until the
        /// answer arrives. A revive continues there, a refusal loses, and time resumes either way.
        /// Any missing piece goes straight to lose.
        /// </summary>
        private void onDeath() {
          _playState.value = PlayState.REVIVING;

          customCameraMoveSpeed = customCameraZoom = customCameraZoomSpeed = F.none<float>();
          moveCamera = true;

          var popupOpt =
            backing.revivePopupOpt
              .filter(car.canRevive)
              .zip(
                revivePointsManagerOpt.map(a => a.getClosestSegmentEnd(car.body.position))
              );

          popupOpt.flatMap(tpl =>
            tpl._1.showPopup().map(f => F.t(f, tpl._2))
          ).voidFold(lose, tpl => {
            var (popupFuture, pos) = tpl;
            car.body.gameObject.SetActive(false);
            setChase((Vector3)pos, REVIVE_CAMERA_TWEEN_DURATION, world.initialCameraZoom);
            stopTimeRevive.active = true;

            popupFuture.onComplete(revived => {
              if (revived) continueGame(pos);
              else lose();
              stopTimeRevive.active = false;
            });
          });
        }

        /// <summary>
        /// Re-entering the screen lifts a pause.
        /// </summary>
        public override void onEnter() {
          base.onEnter();
          if (paused) resume();
        }

        /// <summary>
        /// Stops a running rotation tween and resets the rotation so the camera is level when the
        /// screen is left.
        /// </summary>
        public override void onLeave() {
          foreach (var rotationAnim in currentRotationAnim) {
            rotationAnim.Kill(false);
          }

          camera.transform.localRotation = Quaternion.identity;
          base.onLeave();
        }

        private void pause() {
          paused = true;
          stopTimePause.active = true;
        }

        private void resume() {
          paused = false;
          stopTimePause.active = false;
        }

        /// <summary>
        /// Ignored unless PLAYING or REVIVING, so a finished or lost level never reports a second
        /// result.
        /// </summary>
        public void lose() {
          if (_playState.value != PlayState.PLAYING
              && _playState.value != PlayState.REVIVING) return;
          
          _playState.value = PlayState.LOST;
          levelEnded(false, F.none<float>(), false);
        }

        /// <summary>
        /// Acts only while REVIVING. It pulls the camera to the point at initial zoom over 0.2 s,
        /// resets the body, and notifies every IOnCarRevive in the car, including inactive ones,
        /// using a pooled list that is returned afterwards.
        /// </summary>
        private void continueGame(Vector3 pos) {
          if (_playState.value != PlayState.REVIVING) return;

          _playState.value = PlayState.PLAYING;
          this.chaseController.resetChase(.2f, pos.withZ(world.initialCameraZoom));

          car.body.transform.rotation = Quaternion.identity;
          car.body.transform.position = pos;
          car.resetState();
          car.body.gameObject.SetActive(true);

          var carReviveListeners = ListPool<IOnCarRevive>.Instance.Borrow();
          car.gameObject.GetComponentsInChildren(true, carReviveListeners);
          foreach (var listener in carReviveListeners) listener.onRevive();
          ListPool<IOnCarRevive>.Instance.Release(carReviveListeners);
        }

        /// <summary>
        /// Only from PLAYING. FINISHED stops the death checks during the delay. The finish sound
        /// object survives scene loads. The coin multiplier applies only when a
        /// CargoDeliveryChecker reports no cargo.
        /// </summary>
        private void finish() {
          if (_playState.value != PlayState.PLAYING) return;
          _playState.value = PlayState.FINISHED;

          if (worldLp.reference.finishSound && level.reference.playLevelFinishSound) {
            Object.DontDestroyOnLoad(worldLp.reference.finishSound.play().gameObject);
          }

          playUIInit.completedLevel(levelPlayTime);

          var coinMultiplier =
            car
              .GetComponent<CargoDeliveryChecker>().opt()
              .filter(c => !c.hasCargo)
              .map(c => c.coinMultiplierOnFailure);

          // The delay runs on the PlayScreen component.
          ASync.WithDelay(finishDelaySeconds, () => finishWithoutDelay(coinMultiplier, false), mb: backing.backing);
        }

        /// <summary>
        /// Sets WON without checking the current state. Test keys call this directly.
        /// </summary>
        private void finishWithoutDelay(Option<float> coinMultiplier, bool testModeRestart) {
          _playState.value = PlayState.WON;
          levelEnded(true, coinMultiplier, testModeRestart);
        }

        /// <summary>
        /// Average FPS is frames over real seconds, so 1800 frames in 60 s gives 30. finishedPlace
        /// and distance are cleared after the result is pushed.
        /// </summary>
        private void levelEnded(bool won, Option<float> coinMultiplier, bool testModeRestart) {
          backing.backing.carDriveAudio.Stop();
          var realTimeSinceStart = Time.realtimeSinceStartup - realStartTime;
          var frames = Time.frameCount - startFrame;

          var averageFps = frames / realTimeSinceStart;

          _finished.push(new LevelCompletedData(
            won, coins, _achievementStars.value, levelPlayTime, averageFps,
            (car as AdvancedCar).opt().map(adv => adv.toLevelCompletedData()),
            distance, world.carPhysics.maxSpeed, finishedPlace, coinMultiplier, testModeRestart
          ));
          finishedPlace = F.none<FinishPlace>();
          distance = 0;
        }

        /// <summary>
        /// Suppresses automatic shake for the next few physics steps, as counted on pauseShake.
        /// </summary>
        public void gotForce() => pauseShake = 5;
        public bool shakeIsPaused => pauseShake >= 0;

        /// <summary>
        /// A SoundOnCarCollision on the hit rigidbody wins. Otherwise a sprite from the collider's
        /// object, then from the rigidbody's object, is looked up in collisionSounds. No match
        /// means no sound.
        /// </summary>
        private void carCollision(Collision2D col) {

          SoundInfo snd = null;
          if (col.rigidbody && col.rigidbody.gameObject) {
            SoundOnCarCollision sndComp = col.rigidbody.gameObject.GetComponent<SoundOnCarCollision>();
            if (sndComp)
              snd = sndComp.sound;
          }

          if (snd == null) {
            Sprite spr = null;
            if (col.collider && col.collider.gameObject) {
              spr = getSpriteForSound(col.collider.gameObject);
            }

            if (!spr) {
              if (col.rigidbody && col.rigidbody.gameObject) {
                spr = getSpriteForSound(col.rigidbody.gameObject);
              }
            }

            if (!spr) return;
            var key = spr.GetInstanceID();
            if (!collisionSounds.TryGetValue(key, out snd)) return;
          }

          if (snd != null) {
            // Impact strength is reduced by bounciness, so 6 at bounciness 0.5 gives 4. Hits below
            // 2 stay silent.
            var magnitude = col.relativeVelocity.magnitude;
            var bouncines = col.collider.sharedMaterial ? col.collider.sharedMaterial.bounciness : 0;
            magnitude /= 1 + bouncines;
            if (magnitude < 2) return;
            var soundId = snd.GetInstanceID();
            int counter;
            activeCollisionSounds.TryGetValue(soundId, out counter);

            // A sound plays while fewer than 4 plays are counted, or fewer than
            // maxSimultaneousSounds when a custom delay is set. A soft hit below 8 also plays when
            // none are counted.
            var isActive = magnitude < 8 && counter < 1 || counter < 4;
            if (snd.customDelay) isActive = magnitude < 8 && counter < 1 || counter < snd.maxSimultaneousSounds;

            if (isActive) {
              counter++;
              var playedAudioSource = snd.play();
              // Soft hits scale linearly, so magnitude 4 plays at half volume.
              if (magnitude < 8) {
                playedAudioSource.volume *= magnitude / 8;
              }

              activeCollisionSounds[soundId] = counter;
              var delay = 0.2f;

              if (snd.customDelay) {
                delay = snd.delayBetweenSounds;
              }
              // Frees the slot after 0.2 s or the sound's own delay.
              ASync.WithDelay(delay, () => {
                activeCollisionSounds[soundId]--;
              });
            }
          }
        }

        /// <summary>
        /// Prefers the SpriteRenderer's sprite, then a SpriteSoundReference, and otherwise returns
        /// null.
        /// </summary>
        private static Sprite getSpriteForSound(GameObject go) {
          var spriteRenderer = go.GetComponent<SpriteRenderer>();

          if (spriteRenderer && spriteRenderer.sprite) return spriteRenderer.sprite;

          var spriteReference = go.GetComponent<SpriteSoundReference>();
          if (spriteReference) return spriteReference.sprite;

          return null;
        }

        /// <summary>
        /// Distance falloff applies only when the level part enables it. Otherwise volume is full.
        /// </summary>
        public float soundEffectVolume(Vector3 position) =>
          world && worldLp.reference.useSoundEffectPlayerDistance
          ? ContinuousSoundInfo.calculateVolume(position, worldLp.reference.soundDistanceCurve, worldLp.reference.soundMaxDistance)
          : 1;

        /// <summary>
        /// The revive popup handles back first, then the play UI.
        /// </summary>
        public override bool handleBack() {
          var revived = backing.revivePopupOpt.fold(false, a => a.handleBack());
          return revived || playUIInit.handleBack();
        }

        public float levelPlayTime => currentTime - startedDrivingTime;

        public void setChase(Either<Transform, Vector3> target, float duration, float zoom) {
          chaseController.chase(target, duration, zoom);
        }

        public void resetChase(float duration) {
          chaseController.resetChase(duration, backing.backing.camera.transform.position);
        }

        /// <summary>
        /// Any running rotation tween is killed before a new one starts, so two never fight.
        /// </summary>
        public void setRotationOffset(Vector3 rotation, float duration, Ease easeType) {
          foreach (var rotationAnim in currentRotationAnim) {
            rotationAnim.Kill(false);
          }

          currentRotationAnim = 
              camera.transform.DOLocalRotate(rotation, duration).SetEase(easeType).some();
        }

        /// <summary>
        /// Console test result with fixed values. It does not change playState.
        /// </summary>
        private void testFinishedAct(Option<uint> place) {
          _finished.push(new LevelCompletedData(true, 111, _achievementStars.value, levelPlayTime, 100, (car as AdvancedCar).opt().map(a => a.toLevelCompletedData()), 10000, 20, place.map(p => new FinishPlace(p)), F.none<float>(), false));
        }

        /// <summary>
        /// RC levels get five entries, one per place from 1 to 5. Other levels get a single Finish
        /// entry. Registrations are tracked so they are removed on Dispose.
        /// </summary>
        private void onDConsoleShow(DConsole dc) {
          var r = dc.registrarFor(nameof(PlayScreen));
          ISubscription s;

          if (playUIInit is RCPlayUI.Init) {
            s = 
              Enumerable.Range(1, 5)
              .Select(place => r.register($"Finished {place} place", () => testFinishedAct(((uint) place).some()))).ToImmutableList()
              .then(lst => new Subscription(() => {
                foreach (var a in lst) {
                  a.unsubscribe();
                }
              }));
          }
          else {
            s = r.register("Finish", () => testFinishedAct(F.none<uint>()));
          }
          tracker.track(s);
        }
      }
    }
  }
}
