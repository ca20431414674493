// Stand-in for the game's CameraEffects class (the host game's assembly, not available here).
using UnityEngine;

public class CameraEffects : MonoBehaviour
{
    private static CameraEffects m_instance;

    public static CameraEffects instance => m_instance;

    private void Awake()
    {
        m_instance = this;
    }
}
