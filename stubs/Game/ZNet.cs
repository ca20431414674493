// Stand-in for the game's ZNet network session component (the host game's assembly, not available here).
using System;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private bool m_isServer = true;
    private long m_worldUID;
    private double m_netTime;

    private void Awake()
    {
        instance = this;
        var random = new System.Random();
        long sessionID = random.Next(1, int.MaxValue);
        m_worldUID = random.Next(1, int.MaxValue);
        new ZDOMan(sessionID);
        new ZRoutedRpc(sessionID);
    }

    private void Update()
    {
        m_netTime += Time.deltaTime;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Always true here; the game's session is a client when it joins another host.
    /// </summary>
    public bool IsServer() => m_isServer;
    public DateTime GetTime() => new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond));
    public long GetWorldUID() => m_worldUID;
}
