// Stand-in for the game's EggGrow class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class EggGrow : MonoBehaviour
{
    private ItemDrop m_item;
    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_nview = GetComponent<ZNetView>();
        m_item = GetComponent<ItemDrop>();
    }

    private bool CanGrow()
    {
        return m_item != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEffects(float grow)
    {
    }
}
