// Stand-in for Unity's Canvas (the engine's UI module, not available here).
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}
