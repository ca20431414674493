// Stand-in for the game's Game class (the host game's assembly, not available here).
using UnityEngine;

public class Game : MonoBehaviour
{
    public static bool m_noMap;
    public static int m_worldLevel;
}
