// Stand-in for the game's Tameable class (the host game's assembly, not available here).
using UnityEngine;

public class Tameable : MonoBehaviour
{
    private void Tame()
    {
        Character character = GetComponent<Character>();
        if (character != null)
            character.SetTamed(true);
    }
}
