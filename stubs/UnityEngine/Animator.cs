// Stand-in for Unity's UnityEngine.Animator and AnimatorStateInfo (the engine's assembly, not available here).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_fullPathHash;
        internal int m_shortNameHash;
        internal float m_normalizedTime;

        public int fullPathHash => m_fullPathHash;
        public float normalizedTime => m_normalizedTime;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_fullPathHash || hash == m_shortNameHash;
        }
    }

    public class Animator : Behaviour
    {
        internal sealed class Layer
        {
            public string Name;
            public readonly List<string> States = new List<string>();
            public AnimatorStateInfo Current;
            public AnimatorStateInfo Next;
            public bool InTransition;
        }

        internal readonly List<Layer> m_layers = new List<Layer>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        public int layerCount => m_layers.Count;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        /// Stand-in only: a layer of the controller asset with its states; the layer starts in its first state.
        public void AddLayer(string name, params string[] states)
        {
            var layer = new Layer { Name = name };
            layer.States.AddRange(states);
            m_layers.Add(layer);
            Play(StringToHash(states[0]), m_layers.Count - 1, 0f);
        }

        /// The controller's transitions on a trigger: each layer that has a state of that name enters it.
        public void SetTrigger(string name)
        {
            // Unlike Unity, where a trigger only sets a parameter that transitions consume, this
            // puts every layer that has a state of that name straight into it, with no transition.
            for (int i = 0; i < m_layers.Count; i++) Play(StringToHash(name), i, 0f);
        }

        public void SetBool(string name, bool value) => m_bools[StringToHash(name)] = value;
        public bool GetBool(string name) => m_bools.TryGetValue(StringToHash(name), out bool value) && value;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_layers[layerIndex].Current;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => m_layers[layerIndex].InTransition ? m_layers[layerIndex].Next : default;
        public bool IsInTransition(int layerIndex) => m_layers[layerIndex].InTransition;
        public bool HasState(int layerIndex, int stateID) => FindState(m_layers[layerIndex], stateID) != null;

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            Layer target = m_layers[layer];
            string state = FindState(target, stateNameHash);
            if (state == null) return;
            target.Current = new AnimatorStateInfo
            {
                m_fullPathHash = StringToHash(target.Name + "." + state),
                m_shortNameHash = StringToHash(state),
                m_normalizedTime = normalizedTime
            };
            target.Next = default;
            target.InTransition = false;
        }

        /// <summary>
        /// Adds raw seconds to normalizedTime, as if every state lasted one second; in Unity
        /// normalizedTime is measured in lengths of the state.
        /// </summary>
        public void Update(float deltaTime)
        {
            foreach (Layer layer in m_layers) layer.Current.m_normalizedTime += deltaTime;
        }

        private static string FindState(Layer layer, int hash) =>
            layer.States.Find(s => StringToHash(s) == hash || StringToHash(layer.Name + "." + s) == hash);
    }
}
