/*
 * Adds a top-speed record to the wheeled car. The record counts only physics updates made while
 * the injected play state is PLAYING and is exported as AdvancedCarData; a serializable optional
 * background style sits beside it.
 */
using System;
using Assets.Code.Cars;
using Assets.Code.Screens;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.unity_serialization;
using UnityEngine;

namespace Assets.Code.Advanced {
  // Plain advanced car: no tricks are detected; it notes its top speed while playing.
  public class AdvancedCar : BaseCarWithWheels {
    IRxVal<PlayScreen.PlayState> playState;
    float topSpeed;
    /// <summary>
    /// True once any positive speed has been recorded while playing.
    /// </summary>
    public bool startedDriving => topSpeed > 0;
    /// <summary>
    /// Until this is called playState is null, so the ?. check makes updatePhysics record nothing.
    /// </summary>
    public void initAdvanced(IRxVal<PlayScreen.PlayState> playState) => this.playState = playState;

    public override void updatePhysics(DriveMode mode, float tilt) {
      base.updatePhysics(mode, tilt);
      if (playState?.value == PlayScreen.PlayState.PLAYING) topSpeed = Math.Max(topSpeed, body.velocity.magnitude);
    }

    public AdvancedCarData toLevelCompletedData() => new AdvancedCarData(topSpeed);
  }

  public readonly record struct AdvancedCarData(float topSpeed);

  [Serializable] public class GraphicStyle { public Sprite background; }
  [Serializable] public class UnityOptionGraphicStyle : UnityOption<GraphicStyle> {}
}
