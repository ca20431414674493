// Stand-in for the game's GameCamera third-person camera (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_maxDistance = 6f;
    public float m_maxDistanceBoat = 6f;
    private float m_distance = 4f;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        UpdateMouseCapture();
    }

    private void LateUpdate()
    {
        UpdateCamera(Time.unscaledDeltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        bool menuOpen = Menu.IsActive() || InventoryGui.IsVisible() || TextInput.IsVisible() || Minimap.IsOpen();
        ZCursor.LockState = menuOpen ? CursorLockMode.None : CursorLockMode.Locked;
        if (menuOpen)
        {
            ZCursor.Show();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateCamera(float dt)
    {
        // This stub only clamps the distance; the game's camera also positions and rotates itself
        // here.
        m_distance = Mathf.Clamp(m_distance, 0f, m_maxDistance);
    }
}
