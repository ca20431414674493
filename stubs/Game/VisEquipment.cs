// Stand-in for the game's VisEquipment class (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public Transform m_helmet;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private List<GameObject> AttachArmor(int itemHash, int variant = -1, int quality = 1)
    {
        List<GameObject> attached = new List<GameObject>();
        GameObject instance = AttachItem(itemHash, variant, transform, true, false, quality);
        if (instance != null) attached.Add(instance);
        return attached;
    }

    private GameObject AttachItem(int itemHash, int variant, Transform joint, bool enableEquipEffects = true, bool backAttach = false, int quality = 1)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemHash) : null;
        if (prefab == null) return null;
        return Instantiate(prefab, joint, false);
    }
}
