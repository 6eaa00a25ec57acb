/*
 * Holds build constants: an Android public key string and an openiab flag.
 */
namespace Assets.Code {
  public static class GeneratedBuildInfo {
    public const string androidPublicKey = "";
  }

  public static class Parts {
    public const bool openiab = true;
  }
}
