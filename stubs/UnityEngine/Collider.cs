// Stand-in for Unity's UnityEngine.Collider (the engine's assembly, not available here).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Always a zero-size box at the transform position, unlike Unity, which gives the
        /// collider's world-space bounds; a ray can then only hit that one point.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IntersectRay(ray, out float distance, out Vector3 normal) || distance > maxDistance) return false;
            hitInfo = new RaycastHit { m_collider = this, point = ray.origin + ray.direction * distance, normal = normal, distance = distance };
            return true;
        }

        internal virtual bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            Vector3 min = b.min, max = b.max, o = ray.origin, d = ray.direction;
            float near = 0f, far = float.PositiveInfinity;
            int axis = -1;
            normal = Vector3.zero;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            distance = near;
            if (axis >= 0) { Vector3 n = Vector3.zero; n[axis] = d[axis] > 0f ? -1f : 1f; normal = n; }
            return true;
        }
    }
}
