using UnityEngine;
using UnityEngine.UI;

namespace FenvoBex;

/// <summary>
///     Replaces a UI quad with a radial mesh of rings swept through the full circle. The
///     positions are warped so that the 45 degrees either side of straight up and straight down
///     cover only 30 degrees of the drawn shape, while the texture coordinates keep the true
///     angle.
/// </summary>
public sealed class ShipWindRingMesh : BaseMeshEffect
{
    private const int RingSegments = 8;
    private const int CircleSegments = 360;

    public override void ModifyMesh(VertexHelper mesh)
    {
        // Only a plain four-vertex quad is rebuilt. Any other mesh, or an inactive effect, is left
        // untouched.
        if (!IsActive() || mesh.currentVertCount != 4) return;

        UIVertex corner, opposite;
        corner = default;
        opposite = default;
        mesh.PopulateUIVertex(ref corner, 0);
        mesh.PopulateUIVertex(ref opposite, 2);
        // Vertices 0 and 2 are opposite corners, so their midpoint is the centre and half their
        // difference is the radius on each axis, in both position and UV.
        var center = (corner.position + opposite.position) * 0.5f;
        var half = (opposite.position - corner.position) * 0.5f;
        var centerUv = (corner.uv0 + opposite.uv0) * 0.5f;
        var halfUv = (opposite.uv0 - corner.uv0) * 0.5f;
        mesh.Clear();

        // Builds 9 rings of 361 vertices each. Ring 0 has radius 0, so its triangles collapse onto
        // the centre. Steps 0 and 360 both sit at ±180 degrees and are kept separate so the seam
        // does not share vertices.
        for (var ring = 0; ring <= RingSegments; ring++)
        {
            var fraction = (float)ring / RingSegments;
            for (var step = 0; step <= CircleSegments; step++)
            {
                var angle = -180f + step;
                var absAngle = Mathf.Abs(angle);
                const float Shape = 30f;
                // The warp works on the drawn angle only. Within 45 degrees of straight up, the
                // angle is squeezed into 30. The remaining 135 degrees are spread over 150, so 90
                // degrees maps to 80 and 180 stays at 180.
                var arc = Mathf.Sign(angle) * (absAngle <= 45f
                    ? absAngle * Shape / 45f
                    : Shape + (absAngle - 45f) * (180f - Shape) / 135f);
                var trueRadians = angle * Mathf.Deg2Rad;
                var warpedRadians = arc * Mathf.Deg2Rad;

                var vertex = corner;
                vertex.position = center + new Vector3(Mathf.Sin(warpedRadians) * half.x, Mathf.Cos(warpedRadians) * half.y, 0f) * fraction;
                // UVs use the unwarped angle, so the texture keeps its true radial layout while
                // the shape bends.
                vertex.uv0 = centerUv + new Vector4(Mathf.Sin(trueRadians) * halfUv.x, Mathf.Cos(trueRadians) * halfUv.y, 0f, 0f) * fraction;
                mesh.AddVert(vertex);

                if (ring == 0 || step == 0) continue;
                // Each step's index is counted from the start of its ring. The two triangles join
                // this step and the previous one to the same pair on the inner ring.
                var here = ring * (CircleSegments + 1) + step;
                var before = here - (CircleSegments + 1);
                mesh.AddTriangle(before - 1, here, before);
                mesh.AddTriangle(before - 1, here - 1, here);
            }
        }
    }
}
