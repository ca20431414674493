// Stand-in for the game's EffectArea class, an area such as a fire's heat (the host game's assembly, not available here).
using System;
using UnityEngine;

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type
    {
        None = 0,
        Heat = 1,
        Fire = 2,
        PlayerBase = 4,
        Burning = 8,
        Teleport = 16,
        NoMonsters = 32,
        WarmCozyArea = 64,
        PrivateProperty = 128
    }

    public Type m_type = Type.None;

    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (Collider collider in Physics.OverlapSphere(p, radius, -1))
        {
            EffectArea area = collider.GetComponent<EffectArea>();
            if (area != null && (area.m_type & type) != 0) return area;
        }
        return null;
    }
}
