// Stand-in for the game's ZDO networked data object (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public ZDOID m_uid;
    private Vector3 m_position;
    private int m_prefab;
    private long m_owner;
    private bool m_valid = true;
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();

    public bool Created { get; set; }
    public bool Persistent { get; set; }
    public uint DataRevision { get; set; }

    public ZDO(ZDOID id, Vector3 position)
    {
        m_uid = id;
        m_position = position;
    }

    public bool IsValid() => m_valid;
    internal void Invalidate() => m_valid = false;

    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    /// <summary>
    /// Position is fixed at construction: there is no SetPosition, so a stub ZDO never changes
    /// zone, while the game's ZDO can be moved.
    /// </summary>
    public Vector3 GetPosition() => m_position;

    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    /// <summary>
    /// Every Set raises DataRevision, even when the stored value is unchanged; the game's ZDO
    /// raises it only when a value actually changes.
    /// </summary>
    public void Set(int hash, float value) { m_floats[hash] = value; IncreaseDataRevision(); }
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, long value) { m_longs[hash] = value; IncreaseDataRevision(); }
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, string value) { m_strings[hash] = value; IncreaseDataRevision(); }
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, bool value) { m_ints[hash] = value ? 1 : 0; IncreaseDataRevision(); }
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, int value) { m_ints[hash] = value; IncreaseDataRevision(); }

    public void RemoveInt(int hash)
    {
        if (m_ints.Remove(hash)) IncreaseDataRevision();
    }

    public void IncreaseDataRevision() => DataRevision++;

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int value) ? value : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float value) ? value : defaultValue;
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long value) ? value : defaultValue;
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string value) ? value : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int value) ? value != 0 : defaultValue;

    public override string ToString() => m_uid.ToString();
}
