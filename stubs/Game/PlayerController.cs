// Stand-in for the game's PlayerController class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput()
    {
        return true;
    }
}
