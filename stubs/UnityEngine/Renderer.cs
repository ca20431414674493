// Stand-in for Unity's UnityEngine.Renderer (the engine's assembly, not available here).
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_sharedMaterials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])m_sharedMaterials.Clone();
            set => m_sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
        }
    }
}
