/*
 * Holds one global testing flag, which stays false until some code sets it.
 */
namespace Assets.Code.Constants.Testing {
  public static class TestingShortcuts { public static bool enabled; }
}
