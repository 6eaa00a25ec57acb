/*
 * Runs the demo scene named by the first argument and passes it the remaining arguments; a missing
 * or unknown name prints usage and returns 1.
 */
using System;
using System.Linq;

public static class Program {
  public static int Main(string[] args) {
    // Skip(1) on an empty argument list gives an empty array, so scenes always get a non-null
    // argument list.
    var rest = args.Skip(1).ToArray();
    switch (args.FirstOrDefault()) {
      case "coloring": ColoringScene.main(rest); return 0;
      case "minigames": MiniGamesScene.main(); return 0;
      case "finish": FinishScene.main(rest); return 0;
      case "purchases": PurchasesScene.main(rest); return 0;
      case "level": LevelScene.main(rest); return 0;
      default:
        Console.WriteLine("usage: SCENE [ARGS]; scenes: coloring [IMAGES...], minigames, finish [COINS] [CLICKS...] [PLACE], purchases [STEPS...], level [COINS] [STARS]|fall|blocks|restart|home|keys");
        return 1;
    }
  }
}
