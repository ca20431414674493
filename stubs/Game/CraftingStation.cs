// Stand-in for the game's CraftingStation class (the host game's assembly, not available here).
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    public bool m_upgrader;
    public EffectList m_craftItemDoneEffects = new EffectList();
}
