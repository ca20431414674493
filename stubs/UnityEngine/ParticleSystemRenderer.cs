// Stand-in for Unity's UnityEngine.ParticleSystemRenderer (the engine's assembly, not available here).
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }
}
