// Stand-in for the game's Pickable class (the host game's assembly, not available here).
using UnityEngine;

public class Pickable : MonoBehaviour
{
    public float m_respawnTimeMinutes;

    private bool m_picked;
    private long m_pickedTime;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        if (m_picked) return "";
        return GetHoverName();
    }

    public string GetHoverName()
    {
        return Utils.GetPrefabName(gameObject);
    }
}
