// Stand-in for the game's EnvMan environment manager (the host game's assembly, not available here).
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    private static EnvMan s_instance;

    public Light m_dirLight;
    public long m_dayLengthSec = 1200L;

    private EnvSetup m_currentEnv = new EnvSetup();
    private Vector3 m_windDir = Vector3.forward;
    private float m_windIntensity = 0.5f;
    private float m_dayFraction = 0.5f;
    private bool m_skipTime;
    private float m_skipSeconds;
    private float m_timeSkipSpeed = 1f;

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
        float dt = Time.deltaTime * (m_skipTime ? m_timeSkipSpeed : 1f);
        m_dayFraction = (m_dayFraction + dt / m_dayLengthSec) % 1f;
        m_skipTime = m_skipTime && (m_skipSeconds -= dt) > 0f;
        SetEnv(m_currentEnv, Time.deltaTime);
    }

    public void SkipToMorning()
    {
        m_skipSeconds = (1.3f - m_dayFraction) % 1f * m_dayLengthSec;
        m_timeSkipSpeed = m_skipSeconds / 12f;
        m_skipTime = true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SetEnv(EnvSetup env, float dt)
    {
        // The blend time dt is ignored and no lighting or fog is applied here, unlike the game's
        // EnvMan, which blends them toward env.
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
