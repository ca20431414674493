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

    /// <summary>
    /// Nothing in this stub ever clears m_picked, so a picked object never respawns after
    /// m_respawnTimeMinutes as the game's does.
    /// </summary>
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        if (m_picked) return false;
        SetPicked(true);
        return true;
    }

    private void SetPicked(bool picked)
    {
        m_picked = picked;
        m_pickedTime = picked ? ZNet.instance.GetTime().Ticks : 0L;
    }

    public string GetHoverName()
    {
        return Utils.GetPrefabName(gameObject);
    }
}
