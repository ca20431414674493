// Stand-in for the game's StealthSystem class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class StealthSystem : MonoBehaviour
{
    private static StealthSystem m_instance;
    public LayerMask m_shadowTestMask;

    public static StealthSystem instance => m_instance;

    private void Awake()
    {
        m_instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetLightLevel(Vector3 point)
    {
        Color ambient = RenderSettings.ambientLight;
        return 0.299f * ambient.r + 0.587f * ambient.g + 0.114f * ambient.b;
    }
}
