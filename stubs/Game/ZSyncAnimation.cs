// Stand-in for the game's ZSyncAnimation class (the host game's assembly, not available here).
using UnityEngine;

public class ZSyncAnimation : MonoBehaviour
{
}
