// Stand-in for the game's Ship class (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class Ship : MonoBehaviour
{
    private static readonly List<Ship> s_currentShips = new List<Ship>();

    private readonly List<Player> m_players = new List<Player>();

    private void Awake()
    {
        s_currentShips.Add(this);
    }

    private void OnDestroy()
    {
        s_currentShips.Remove(this);
    }

    private void OnTriggerEnter(Collider collider)
    {
        Player player = collider.GetComponent<Player>();
        if (player != null && !m_players.Contains(player)) m_players.Add(player);
    }

    private void OnTriggerExit(Collider collider)
    {
        Player player = collider.GetComponent<Player>();
        if (player != null) m_players.Remove(player);
    }

    public static Ship GetLocalShip()
    {
        foreach (Ship ship in s_currentShips)
        {
            if (Player.m_localPlayer != null && ship.m_players.Contains(Player.m_localPlayer)) return ship;
        }
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private float GetWindAngleFactor()
    {
        Vector3 windDir = EnvMan.instance != null ? EnvMan.instance.GetWindDir() : Vector3.forward;
        float headwind = Vector3.Dot(windDir, -transform.forward);
        return 1f - Mathf.InverseLerp(0.75f, 0.8f, headwind);
    }
}
