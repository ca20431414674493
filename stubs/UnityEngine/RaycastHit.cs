// Stand-in for Unity's UnityEngine.RaycastHit (the engine's assembly, not available here).
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_collider;
    }
}
