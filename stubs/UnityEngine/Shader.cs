// Stand-in for Unity's UnityEngine.Shader (the engine's assembly, not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Creates and caches a shader for any name, whereas Unity returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader)) s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (s_propertyIds)
            {
                if (!s_propertyIds.TryGetValue(name, out int id))
                {
                    id = s_propertyIds.Count + 1;
                    s_propertyIds.Add(name, id);
                }
                return id;
            }
        }

        public static void SetGlobalColor(int nameID, Color value) => s_globals[nameID] = value;
    }
}
