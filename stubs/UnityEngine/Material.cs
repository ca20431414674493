// Stand-in for Unity's UnityEngine.Material (the engine's assembly, not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Dictionary<int, object> m_properties = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_properties = new Dictionary<int, object>(source.m_properties);
        }

        public Shader shader { get; set; }

        /// <summary>
        /// True only for properties set on this material, unlike Unity, which asks the shader
        /// whether it declares the property.
        /// </summary>
        public bool HasProperty(string name) => m_properties.ContainsKey(Shader.PropertyToID(name));

        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => m_properties[Shader.PropertyToID(name)] = value;

        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => m_properties[Shader.PropertyToID(name)] = value;

        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetFloat(int nameID, float value) => m_properties[nameID] = value;

        private T Get<T>(int nameID) => m_properties.TryGetValue(nameID, out object value) && value is T typed ? typed : default;
    }
}
