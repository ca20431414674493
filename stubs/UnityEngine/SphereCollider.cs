// Stand-in for Unity's UnityEngine.SphereCollider (the engine's assembly, not available here).
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(transform.position, Vector3.one * (2f * WorldRadius));

        internal override bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.position, oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = Vector3.Dot(oc, oc) - r * r;
            distance = 0f;
            normal = Vector3.zero;
            float disc = b * b - q;
            if (disc < 0f) return false;
            float root = Mathf.Sqrt(disc);
            distance = -b - root;
            // An origin inside the sphere hits at distance 0, unlike Unity, whose raycasts miss
            // colliders that contain their origin.
            if (distance < 0f) distance = q <= 0f ? 0f : -b + root;
            if (distance < 0f) return false;
            normal = (ray.origin + ray.direction * distance - c).normalized;
            return true;
        }
    }
}
