// Stand-in for the game's Heightmap class (the host game's assembly, not available here).
using System;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }

    private const float c_maxLevelDepth = 8f;

    public static bool AtMaxLevelDepth(Vector3 worldPos)
    {
        return worldPos.y <= -c_maxLevelDepth;
    }
}
