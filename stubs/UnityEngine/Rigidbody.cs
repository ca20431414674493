// Stand-in for Unity's UnityEngine.Rigidbody (the engine's assembly, not available here).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }
}
