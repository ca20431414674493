// Stand-in for the game's CharacterAnimEvent class (the host game's assembly, not available here).
using UnityEngine;

public class CharacterAnimEvent : MonoBehaviour
{
}
