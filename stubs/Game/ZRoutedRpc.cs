// Stand-in for the game's ZRoutedRpc routed remote call system (the host game's assembly, not available here).
using System.Collections.Generic;

public class ZRoutedRpc
{
    public class RoutedRPCData
    {
        public long m_senderPeerID;
        public long m_targetPeerID;
        public ZDOID m_targetZDO;
        public int m_methodHash;
        public ZPackage m_parameters = new ZPackage();
    }

    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    private readonly long m_id;
    private readonly Dictionary<int, RoutedMethodBase> m_functions = new Dictionary<int, RoutedMethodBase>();

    public ZRoutedRpc(long id)
    {
        m_id = id;
        instance = this;
    }

    public void Register<T, U, V, B>(string name, RoutedMethod<T, U, V, B>.Method f)
    {
        m_functions.Add(name.GetStableHashCode(), new RoutedMethod<T, U, V, B>(f));
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);
    }

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        var data = new RoutedRPCData
        {
            m_senderPeerID = m_id,
            m_targetPeerID = targetPeerID,
            m_targetZDO = targetZDO,
            m_methodHash = methodName.GetStableHashCode()
        };
        foreach (object parameter in parameters)
        {
            data.m_parameters.WriteObject(parameter);
        }
        data.m_parameters.SetPos(0);
        // Calls for any other peer are dropped: nothing is sent over a network here, whereas the
        // game forwards routed calls to the other peers.
        if (targetPeerID == Everybody || targetPeerID == m_id)
        {
            HandleRoutedRPC(data);
        }
    }

    private void HandleRoutedRPC(RoutedRPCData data)
    {
        if (data.m_targetZDO.IsNone())
        {
            if (m_functions.TryGetValue(data.m_methodHash, out RoutedMethodBase method))
            {
                method.Invoke(data.m_senderPeerID, data.m_parameters);
            }
            return;
        }

        ZDO zdo = ZDOMan.instance?.GetZDO(data.m_targetZDO);
        ZNetView view = zdo != null && ZNetScene.instance != null ? ZNetScene.instance.FindInstance(zdo) : null;
        if (view != null)
        {
            view.HandleRoutedRPC(data);
        }
    }
}
