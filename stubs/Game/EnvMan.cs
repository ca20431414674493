// Stand-in for the game's EnvMan environment manager (the host game's assembly, not available here).
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    private static EnvMan s_instance;

    public Light m_dirLight;

    private EnvSetup m_currentEnv = new EnvSetup();
    private Vector3 m_windDir = Vector3.forward;
    private float m_windIntensity = 0.5f;
    private float m_dayFraction = 0.5f;
    private bool m_skipTime;

    public static EnvMan instance => s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    private void Update()
    {
        SetEnv(m_currentEnv, Time.deltaTime);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SetEnv(EnvSetup env, float dt)
    {
        m_currentEnv = env;
    }

    public EnvSetup GetCurrentEnvironment()
    {
        return m_currentEnv;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public Vector3 GetWindDir()
    {
        return m_windDir;
    }

    public float GetWindIntensity()
    {
        return m_windIntensity;
    }

    public bool IsTimeSkipping()
    {
        return m_skipTime;
    }

    public static bool IsNight()
    {
        return s_instance != null && (s_instance.m_dayFraction < 0.25f || s_instance.m_dayFraction > 0.75f);
    }
}
