// Stand-in for the game's Ragdoll class (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    public float m_ttl;
    private List<KeyValuePair<GameObject, int>> m_dropItems;

    private void Awake()
    {
        InvokeRepeating("DestroyNow", m_ttl, 1f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Vector3 velocity, float hue, float saturation, float value, CharacterDrop characterDrop)
    {
        if (characterDrop != null) m_dropItems = characterDrop.GenerateDropList();
    }

    private void DestroyNow()
    {
        if (m_dropItems != null) CharacterDrop.DropItems(m_dropItems, transform.position, 0.75f);
        Destroy(gameObject);
    }
}
