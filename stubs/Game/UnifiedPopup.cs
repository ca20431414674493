// Stand-in for the game's UnifiedPopup modal popup (the host game's assembly, not available here).
using UnityEngine;

public class UnifiedPopup : MonoBehaviour
{
    private static UnifiedPopup instance;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible() => instance != null && instance.gameObject.activeInHierarchy;
}
