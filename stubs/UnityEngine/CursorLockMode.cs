// Stand-in for Unity's UnityEngine.CursorLockMode (the engine's assembly, not available here).
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }
}
