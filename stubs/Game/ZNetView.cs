// Stand-in for the game's ZNetView, the network identity of a game object (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    // The ZDO ZNetScene is creating this object for, when a world brings an object back from its ZDO.
    internal static ZDO m_initZDO;

    private ZDO m_zdo;
    private readonly Dictionary<int, RoutedMethodBase> m_functions = new Dictionary<int, RoutedMethodBase>();

    private void Awake()
    {
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
            m_zdo.Created = true;
            ZNetScene.instance?.AddInstance(m_zdo, this);
            return;
        }
        if (ZDOMan.instance == null)
        {
            return;
        }
        string prefabName = gameObject.name;
        int clone = prefabName.IndexOf("(Clone)", StringComparison.Ordinal);
        if (clone >= 0)
        {
            prefabName = prefabName.Substring(0, clone);
        }
        // Every view without an init ZDO gets a new ZDO owned by this session, with Persistent
        // left unset; the game's view copies its persistence setting onto the ZDO.
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, prefabName.GetStableHashCode());
        m_zdo.Created = true;
        ZNetScene.instance?.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo != null)
        {
            ZNetScene.instance?.RemoveInstance(m_zdo);
        }
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid())
        {
            m_zdo.SetOwner(ZDOMan.GetSessionID());
        }
    }

    public void Destroy()
    {
        ZNetScene.instance.Destroy(gameObject);
    }

    internal void ResetZDO()
    {
        m_zdo = null;
    }

    public void Register(string name, Action<long> f)
    {
        m_functions.Add(name.GetStableHashCode(), new RoutedMethod(f));
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions.Add(name.GetStableHashCode(), new RoutedMethod<T>(f));
    }

    public void Register<T, U>(string name, Action<long, T, U> f)
    {
        m_functions.Add(name.GetStableHashCode(), new RoutedMethod<T, U>(f));
    }

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid())
        {
            return;
        }
        ZRoutedRpc.instance.InvokeRoutedRPC(targetID, m_zdo.m_uid, method, parameters);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid())
        {
            return;
        }
        ZRoutedRpc.instance.InvokeRoutedRPC(m_zdo.GetOwner(), m_zdo.m_uid, method, parameters);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleRoutedRPC(ZRoutedRpc.RoutedRPCData rpcData)
    {
        if (m_functions.TryGetValue(rpcData.m_methodHash, out RoutedMethodBase method))
        {
            method.Invoke(rpcData.m_senderPeerID, rpcData.m_parameters);
        }
    }
}
