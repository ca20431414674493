// Stand-in for the game's StationExtension class (the host game's assembly, not available here).
using UnityEngine;

public class StationExtension : MonoBehaviour
{
}
