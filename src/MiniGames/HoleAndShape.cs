/*
 * Pairs a draggable Shape with its Hole and tests whether a position is close enough to the hole.
 */
using System;
using com.beltelor.TLPLib.validations;
using UnityEngine;
using JetBrains.Annotations;


namespace Assets.Code.MiniGames {
  [Serializable]
  public sealed class HoleAndShape {
    #pragma warning disable 169, 649
    [SerializeField] private Shape _shape;
    [SerializeField] private Hole _hole;
    #pragma warning restore 169, 649

    public HoleAndShape() {}
    public HoleAndShape(Shape shape, Hole hole) {
      _shape = shape;
      _hole = hole;
    }

    public Shape shape => _shape;
    public Hole hole => _hole;

    /// <summary>
    /// Uses straight-line distance with a strict comparison. For example, a point at (3,4,0) with
    /// the hole at the origin is 5 away, so it counts as near only when tolerance is above 5.
    /// </summary>
    public bool isNear(Vector3 currentPosition, float tolerance) {
      var distanceBetweenShapeAndHole = Math.Abs((currentPosition - hole.transform.position).magnitude);
      return distanceBetweenShapeAndHole < tolerance;
    }
  }
}
