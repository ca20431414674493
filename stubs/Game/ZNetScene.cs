// Stand-in for the game's ZNetScene, the registry of network prefabs and live instances (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    private readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Update()
    {
        // Every instance whose ZDO is still valid is kept, however far away, and no objects are
        // ever spawned from ZDOs here; the game's scene creates and removes instances by distance
        // from the player.
        var nearObjects = new List<ZDO>();
        foreach (ZDO zdo in m_instances.Keys)
        {
            if (zdo.IsValid())
            {
                nearObjects.Add(zdo);
            }
        }
        RemoveObjects(nearObjects, new List<ZDO>());
    }

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<string> GetPrefabNames() => m_namedPrefabs.Values.Select(prefab => prefab.name).ToList();

    public bool IsAreaReady(Vector3 point)
    {
        Vector2s zone = ZoneSystem.GetZone(point);
        if (ZoneSystem.instance == null || !ZoneSystem.instance.IsZoneLoaded(zone) || ZDOMan.instance == null)
        {
            return false;
        }
        var objects = new List<ZDO>();
        ZDOMan.instance.FindSectorObjects(zone, new SimulationDistance(1, 0, true), objects, null);
        return objects.All(zdo => !IsPrefabZDOValid(zdo) || zdo.Created);
    }

    private bool IsPrefabZDOValid(ZDO zdo) => GetPrefab(zdo.GetPrefab()) != null;

    public ZNetView FindInstance(ZDO zdo) => m_instances.TryGetValue(zdo, out ZNetView view) ? view : null;

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    internal void RemoveInstance(ZDO zdo) => m_instances.Remove(zdo);

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        ZDO zdo = view != null ? view.GetZDO() : null;
        if (zdo != null)
        {
            m_instances.Remove(zdo);
            view.ResetZDO();
            ZDOMan.instance?.DestroyZDO(zdo);
        }
        Object.Destroy(go);
    }

    /// Brings an object back from its ZDO, as the game does for the ZDOs of a loaded world.
    private GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null)
        {
            return null;
        }
        ZNetView.m_initZDO = zdo;
        GameObject go = Instantiate(prefab, zdo.GetPosition(), Quaternion.identity);
        ZNetView.m_initZDO = null;
        return go;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemoveObjects(List<ZDO> currentNearObjects, List<ZDO> currentDistantObjects)
    {
        var keep = new HashSet<ZDO>(currentNearObjects);
        keep.UnionWith(currentDistantObjects);
        var removed = new List<ZNetView>();
        foreach (ZNetView view in m_instances.Values)
        {
            if (!keep.Contains(view.GetZDO()))
            {
                removed.Add(view);
            }
        }
        foreach (ZNetView view in removed)
        {
            ZDO zdo = view.GetZDO();
            view.ResetZDO();
            Object.Destroy(view.gameObject);
            zdo.Created = false;
            m_instances.Remove(zdo);
        }
    }
}
