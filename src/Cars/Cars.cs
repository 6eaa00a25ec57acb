/*
 * Defines the cars used by the level. BaseCar moves its own body in updatePhysics and turns Unity
 * trigger and collision callbacks into subjects. BaseCarWithWheels also reports the sprite of what
 * it touched. CarPathProgressManager returns the next path point ahead of a position, on a path
 * that ValidatedInput has checked first.
 */
using System.Collections.Immutable;
using Assets.Code.Models;
using Assets.Code.Sounds;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Cars {
  // Plain car: no physics engine; the drive mode speeds the body up or down, tilt turns it.
  public class BaseCar : MonoBehaviour {
    public enum DriveMode : byte { Nothing, AccelerateForward }
    public Rigidbody2D body;
    public float maxSpeed = 10, acceleration = 10, tiltSpeed = 90;
    public bool canRevive = true, disableCarAudio, lost;
    public readonly Subject<Unit> finishTrigger = new(), onFixedUpdate = new();
    public readonly Subject<Collider2D> carTrigger = new();
    public readonly Subject<Collision2D> collisions = new();
    public Option<CarHealth> healthOpt { get; private set; }
    public CarSprites carSprites { get; private set; }
    public DriveMode driveModeForSounds { get; private set; }

    public void init(bool isPlayer, uint startingHp, Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> sprites, LevelId levelId) {
      // A starting HP of 0 leaves the car with no health at all.
      healthOpt = startingHp > 0 ? new CarHealth(new RxRef<uint>(startingHp)).some() : default;
      // Iterating the option runs the body only when sprites are present.
      foreach (var t in sprites) {
        carSprites = t._2.clone(parent: transform);
        // Routes the custom car audio to the given mixer group when the sprites have one.
        if (carSprites.customAudio) carSprites.customAudio.source.outputAudioMixerGroup = t._3;
      }
    }

    public virtual void updatePhysics(DriveMode mode, float tilt) {
      driveModeForSounds = mode;
      var v = body.velocity;
      var step = acceleration * Time.deltaTime;
      // The target speed is clamped to within one step of the current x speed. For example, with x
      // 4, acceleration 10 and dt 0.02 the step is 0.2, giving 4.2 when accelerating and 3.8
      // otherwise; vertical speed is kept.
      body.velocity = new Vector2(Mathf.Clamp(mode == DriveMode.AccelerateForward ? maxSpeed : 0, v.x - step, v.x + step), v.y);
      // Positive tilt turns clockwise at tiltSpeed degrees per second.
      body.transform.eulerAngles += new Vector3(0, 0, -tilt * tiltSpeed * Time.deltaTime);
    }

    /// <summary>
    /// Uses the full velocity, so fast vertical motion can push the ratio above 1.
    /// </summary>
    public float getCurrentSpeedRatio() => body.velocity.magnitude / maxSpeed;
    public void resetState() { lost = false; body.velocity = Vector2.zero; }
    public void FixedUpdate() => onFixedUpdate.push(F.unit);
    /// <summary>
    /// Finish-tagged colliders go only to finishTrigger; every other trigger goes to carTrigger.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D c) { if (c.CompareTag("Finish")) finishTrigger.push(F.unit); else carTrigger.push(c); }
    protected virtual void OnCollisionEnter2D(Collision2D c) => collisions.push(c);
  }

  // Plain wheels: what the car touches is what its wheels touch.
  public class BaseCarWithWheels : BaseCar {
    public bool wheelPositionsLocked;
    public readonly Subject<Option<Sprite>> wheelTouch = new();
    protected override void OnCollisionEnter2D(Collision2D c) {
      base.OnCollisionEnter2D(c);
      // Pushes none when the touched collider has no SpriteRenderer.
      wheelTouch.push(F.opt(c.collider.GetComponent<SpriteRenderer>()).map(r => r.sprite));
    }
  }

  public record CarHealth(RxRef<uint> currentHealth);

  public class CarBinding : MonoBehaviour {}
  public class CarSprites : MonoBehaviour { public CarCustomAudio customAudio; }
  public class CargoDeliveryChecker : MonoBehaviour { public bool hasCargo = true; public float coinMultiplierOnFailure = .5f; }

  public class CarPathProgressManager {
    public class ValidatedInput {
      public readonly ImmutableArray<Vector2> points;
      ValidatedInput(ImmutableArray<Vector2> points) => this.points = points;
      /// <summary>
      /// Errors come back as the string side of the Either, and a valid path as the ValidatedInput.
      /// </summary>
      public static Either<string, ValidatedInput> create(ImmutableArray<Vector2> points) {
        if (points.Length < 2) return $"Path needs 2 points or more: {points.Length}";
        // Requires strictly increasing x; points (0,0), (5,1), (5,2) fail at point 2.
        for (var i = 1; i < points.Length; i++) if (points[i].x <= points[i - 1].x) return $"Path goes back at point {i}";
        return new ValidatedInput(points);
      }
    }

    readonly ImmutableArray<Vector2> points;
    public CarPathProgressManager(ValidatedInput input) => points = input.points;

    public Vector2 getClosestSegmentEnd(Vector2 pos) {
      // Returns the first interior point whose x is greater than pos.x, otherwise the last point.
      // With x values 0, 5 and 10, pos 3 gives the point at 5, while pos 5 or 7 gives the point at
      // 10.
      for (var i = 1; i < points.Length - 1; i++) if (pos.x < points[i].x) return points[i];
      return points[points.Length - 1];
    }
  }
}
