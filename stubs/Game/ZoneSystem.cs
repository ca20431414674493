// Stand-in for the game's ZoneSystem class (the host game's assembly, not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public class ZoneLocation
    {
        public string m_prefabName = "";
        public bool m_iconPlaced;
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    private const float c_zoneSize = 64f;
    private const int c_activeArea = 2;
    private static ZoneSystem m_instance;

    public float m_waterLevel = 30f;
    public Dictionary<Vector2s, LocationInstance> m_locationInstances = new Dictionary<Vector2s, LocationInstance>();

    private readonly HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    public static ZoneSystem instance => m_instance;

    private void Awake()
    {
        m_instance = this;
    }

    private void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public static Vector2s GetZone(Vector3 point)
    {
        return new Vector2s(Mathf.FloorToInt((point.x + c_zoneSize / 2f) / c_zoneSize), Mathf.FloorToInt((point.z + c_zoneSize / 2f) / c_zoneSize));
    }

    public bool IsZoneLoaded(Vector2s zone)
    {
        // A zone counts as loaded whenever it lies within two zones of the local player on both
        // axes; the game tracks the zones it has really loaded.
        if (Player.m_localPlayer == null) return false;
        Vector2s center = GetZone(Player.m_localPlayer.transform.position);
        return Math.Abs(zone.x - center.x) <= c_activeArea && Math.Abs(zone.y - center.y) <= c_activeArea;
    }

    public bool GetGlobalKey(GlobalKeys key)
    {
        return m_globalKeys.Contains(key);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void GetLocationIcons(Dictionary<Vector3, string> icons)
    {
        foreach (LocationInstance location in m_locationInstances.Values)
        {
            if (location.m_location != null && location.m_location.m_iconPlaced && location.m_placed) icons[location.m_position] = location.m_location.m_prefabName;
        }
    }
}
