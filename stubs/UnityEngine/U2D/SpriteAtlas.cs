// Stand-in for Unity's UnityEngine.U2D.SpriteAtlas (the engine's assembly, not available here).
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
