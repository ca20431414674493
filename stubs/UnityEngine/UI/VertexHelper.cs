// Stand-in for Unity UI's VertexHelper and UIVertex (the engine's UI package, not available here).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only position and uv0; Unity's UIVertex also has color, normal, tangent and more UVs.
    /// </summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Vector4 uv0;
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Vertices.Count;

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Vertices[i];

        public void AddVert(UIVertex v) => m_Vertices.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }
}
