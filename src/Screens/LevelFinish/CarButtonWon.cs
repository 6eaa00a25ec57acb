/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Assets.Code.Screens.LevelFinish {
  public class CarButtonWon : MonoBehaviour {}
}
