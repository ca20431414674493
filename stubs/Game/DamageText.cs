// Stand-in for the game's DamageText class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class DamageText : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(Vector3 pos, float dmg, bool player = false)
    {
    }
}
