// Stand-in for Unity's physics queries: colliders are found by distance from their transform; there is no
// collision geometry, so a ray hits nothing.
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Object.FindObjectsOfType<Collider>()
                .Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Vector3.Distance(c.transform.position, position) <= radius)
                .ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => false;

        public static void SyncTransforms() { }
    }
}
