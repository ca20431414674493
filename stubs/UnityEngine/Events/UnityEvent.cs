// Stand-in for Unity's UnityEngine.Events.UnityEventBase, UnityEvent and UnityEvent<T0> (the engine's assembly, not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_listeners = new List<Delegate>();

        public void RemoveAllListeners() => m_listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_listeners.Add(call);
        public void RemoveListener(UnityAction call) => m_listeners.Remove(call);

        /// <summary>
        /// Only listeners added through AddListener are called. This stub has no persistent
        /// Inspector-set listeners, which Unity's Invoke also calls.
        /// </summary>
        public void Invoke()
        {
            foreach (Delegate listener in m_listeners.ToArray()) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in m_listeners.ToArray()) ((UnityAction<T0>)listener)(arg0);
        }
    }
}
