// Stand-in for the game's CharacterDrop class (the host game's assembly, not available here).
using UnityEngine;

public class CharacterDrop : MonoBehaviour
{
}
