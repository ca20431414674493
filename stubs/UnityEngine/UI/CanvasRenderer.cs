// Stand-in for Unity's CanvasRenderer (the engine's UI module, not available here).
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}
