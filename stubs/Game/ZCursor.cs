// Stand-in for the game's ZCursor mouse cursor wrapper (the host game's assembly, not available here).
using UnityEngine;

public class ZCursor
{
    private static bool s_visible;

    public static CursorLockMode LockState { get; set; }

    public static void Show()
    {
        s_visible = true;
    }
}
