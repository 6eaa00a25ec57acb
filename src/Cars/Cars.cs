using System.Collections.Immutable;
using Assets.Code.Models;
using Assets.Code.Sounds;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Cars {
  // Plain car: no wheels or joints are simulated; the drive mode speeds the body up or down, tilt turns it.
  public class BaseCar : MonoBehaviour {
    public enum DriveMode : byte { Nothing, AccelerateForward, AccelerateBackward }
    public Rigidbody2D body;
    public float maxSpeed = 10, acceleration = 10, tiltSpeed = 90;
    public bool canRevive = true, disableCarAudio, lost;
    readonly Subject<Unit> _finishTrigger = new Subject<Unit>(), _onFixedUpdate = new Subject<Unit>();
    readonly Subject<Collider2D> _carTrigger = new Subject<Collider2D>();
    readonly Subject<Collision2D> _collisions = new Subject<Collision2D>();
    public IObservable<Unit> finishTrigger => _finishTrigger;
    public IObservable<Unit> onFixedUpdate => _onFixedUpdate;
    public IObservable<Collider2D> carTrigger => _carTrigger;
    public IObservable<Collision2D> collisions => _collisions;
    public Option<CarHealth> healthOpt { get; private set; }
    public CarSprites carSprites { get; private set; }
    public DriveMode driveModeForSounds { get; private set; }

    public void init(bool isPlayer, uint startingHp, Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> sprites, LevelId levelId) {
      healthOpt = startingHp > 0 ? new CarHealth(startingHp).some() : F.none<CarHealth>();
      foreach (var t in sprites) {
        carSprites = t._2.clone(parent: transform);
        if (carSprites.customAudio) carSprites.customAudio.source.outputAudioMixerGroup = t._3;
      }
    }

    public virtual void updatePhysics(DriveMode mode, float tilt) {
      driveModeForSounds = mode;
      var target = mode == DriveMode.AccelerateForward ? maxSpeed : mode == DriveMode.AccelerateBackward ? -maxSpeed : 0;
      var v = body.velocity;
      var step = acceleration * Time.deltaTime;
      body.velocity = new Vector2(Mathf.Clamp(target, v.x - step, v.x + step), v.y);
      body.transform.eulerAngles += new Vector3(0, 0, -tilt * tiltSpeed * Time.deltaTime);
    }

    public float getCurrentSpeedRatio() => body.velocity.magnitude / maxSpeed;
    public void resetState() { lost = false; body.velocity = Vector2.zero; }
    public void FixedUpdate() => _onFixedUpdate.push(F.unit);
    public void OnTriggerEnter2D(Collider2D c) { if (c.CompareTag("Finish")) _finishTrigger.push(F.unit); else _carTrigger.push(c); }
    protected virtual void OnCollisionEnter2D(Collision2D c) => _collisions.push(c);
  }

  // Plain wheels: what the car touches is what its wheels touch.
  public class BaseCarWithWheels : BaseCar {
    public bool wheelPositionsLocked;
    readonly Subject<Option<Sprite>> _wheelTouch = new Subject<Option<Sprite>>();
    public IObservable<Option<Sprite>> wheelTouch => _wheelTouch;
    protected override void OnCollisionEnter2D(Collision2D c) {
      base.OnCollisionEnter2D(c);
      _wheelTouch.push(F.opt(c.collider.GetComponent<SpriteRenderer>()).map(r => r.sprite));
    }
    void OnCollisionExit2D(Collision2D c) => _wheelTouch.push(F.none<Sprite>());
  }

  public class CarHealth {
    public readonly RxRef<uint> currentHealth;
    public CarHealth(uint hp) => currentHealth = new RxRef<uint>(hp);
  }

  public class CarBinding : MonoBehaviour {}
  public class CarSprites : MonoBehaviour { public CarCustomAudio customAudio; }
  public class CargoDeliveryChecker : MonoBehaviour {
    public bool hasCargo = true;
    public float coinMultiplierOnFailure = .5f;
  }

  public class CarPathProgressManager {
    public class ValidatedInput {
      public readonly ImmutableArray<Vector2> points;
      ValidatedInput(ImmutableArray<Vector2> points) => this.points = points;
      public static Either<string, ValidatedInput> create(ImmutableArray<Vector2> points) {
        if (points.Length < 2) return $"Path needs at least 2 points, got {points.Length}";
        for (var i = 1; i < points.Length; i++)
          if (points[i].x <= points[i - 1].x) return $"Path points must go left to right, point {i} does not";
        return new ValidatedInput(points);
      }
    }

    readonly ImmutableArray<Vector2> points;
    public CarPathProgressManager(ValidatedInput input) => points = input.points;

    public Vector2 getClosestSegmentEnd(Vector2 pos) {
      for (var i = 1; i < points.Length - 1; i++) if (pos.x < points[i].x) return points[i];
      return points[points.Length - 1];
    }
  }
}
