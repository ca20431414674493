// Stand-in for Unity's UnityEngine.PlayerLoop.Initialization (the engine's assembly, not available here).
namespace UnityEngine.PlayerLoop
{
    public struct Initialization
    {
    }
}
