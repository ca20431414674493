// Stand-in for Unity's UnityEngine.Camera (the engine's assembly, not available here).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}
