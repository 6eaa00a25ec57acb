using System;
using System.Collections.Generic;
using UnityEngine;

namespace Code.LevelBlocks {
  [Serializable] public class BlockInfo { public string scenePath; public Vector2 offset; }
  [Serializable] public class BlockLevelData { public BlockInfo[] levelData; }

  public class LevelBlockBinding : MonoBehaviour {
    public Transform startPos, endPos, spawnPos;
    public float deathOffset;
  }

  // Plain terrains: the backgrounds are not drawn; it keeps the points they run through.
  public class BlockLevelBackgroundTerrains : MonoBehaviour {
    public List<Vector3> points;
    public void regenerateBackgrounds(List<Vector3> points, Vector3 spawnPos, bool force) => this.points = points;
  }
}
