// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject): components on game objects, Unity's messages, destroy and instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int s_nextInstanceId;
        internal int m_instanceId = ++s_nextInstanceId;
        private string m_name = "";
        internal bool m_destroyed;
        public HideFlags hideFlags;

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public int GetInstanceID() => m_instanceId;
        public override string ToString() => name;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => m_instanceId;

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = a, bAlive = b;
            if (!aAlive || !bAlive) return !aAlive && !bAlive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// Empty in this stub: Unity keeps the target alive across scene loads, and the target must
        /// be a root object or a component on one. Here nothing is recorded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, true, position, rotation);

        /// <summary>
        /// The sort argument is ignored here, so results come in EngineLoop's enumeration order
        /// even when InstanceID is asked for. Unity sorts by instance ID in that case.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object =>
            EngineLoop.AllObjects(inactive == FindObjectsInactive.Include).OfType<T>().ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.AllObjects(false).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => EngineLoop.AllObjects(false).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.SendMessage(instance, "Awake");
            EngineLoop.SendMessage(instance, "OnEnable");
            return instance;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;
        public int layer;
        /// <summary>
        /// This is a plain field with no check. Unity throws when a tag that is not defined in the
        /// project is assigned, while here any string is stored.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(transformType, true));
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string value) => tag == value;

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            if (component is Transform t)
            {
                Transform old = transform;
                if (old != null)
                {
                    t.CopyHierarchyFrom(old);
                    m_components.Remove(old);
                }
                transform = t;
                m_components.Insert(0, t);
                return;
            }
            m_components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// There is no check on the type here. Passing a Transform type goes through Attach and
        /// replaces the current transform, while Unity refuses to add a second Transform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy) EngineLoop.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }
        public void GetComponentsInChildren<T>(List<T> results) => results.AddRange(GetComponentsInChildren<T>(false));
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => results.AddRange(GetComponentsInChildren<T>(includeInactive));

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.m_components.OfType<T>());
            foreach (Transform child in go.transform.m_children.ToArray()) CollectInChildren(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.m_components.OfType<T>());
            }
            return found.ToArray();
        }

        internal void SetActiveSilently(bool value) => m_activeSelf = value;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (!wasActive && activeInHierarchy) EngineLoop.Activate(this);
            else if (wasActive && !activeInHierarchy) EngineLoop.Deactivate(this);
        }

        /// <summary>
        /// Only the whole name is compared. Unity also accepts a slash-separated hierarchy path.
        /// Here such a path matches only an object whose own name contains the slash.
        /// </summary>
        public static GameObject Find(string name) =>
            EngineLoop.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);

        public void SendMessage(string methodName) => m_components.ToList().ForEach(c => EngineLoop.SendMessage(c, methodName));
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject?.name ?? base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string value) => m_gameObject.CompareTag(value);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_gameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && EngineLoop.IsAwake(this))
                {
                    EngineLoop.SendMessage(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_coroutines = new List<Coroutine>();
        internal List<EngineLoop.PendingInvoke> m_invokes = new List<EngineLoop.PendingInvoke>();

        internal void ResetRuntimeState()
        {
            m_coroutines = new List<Coroutine>();
            m_invokes = new List<EngineLoop.PendingInvoke>();
        }

        /// <summary>
        /// There is no activity check in this stub. Unity refuses to start a coroutine on an
        /// inactive game object and logs an error, while here the routine is added and advanced at
        /// once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            m_coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }
        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.Stop();
            m_coroutines.Remove(coroutine);
        }
        public void StopCoroutine(IEnumerator routine) => m_coroutines.Where(c => c.m_routine == routine).ToList().ForEach(StopCoroutine);
        public void StopAllCoroutines() => m_coroutines.ToList().ForEach(StopCoroutine);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            m_invokes.Add(new EngineLoop.PendingInvoke { Method = methodName, Due = Time.time + time, Repeat = repeatRate });
        public void CancelInvoke() => m_invokes.Clear();
        public void CancelInvoke(string methodName) => m_invokes.RemoveAll(i => i.Method == methodName);
        public bool IsInvoking(string methodName) => m_invokes.Any(i => i.Method == methodName);
    }

    /// Copies objects the way Instantiate does: the hierarchy and its components, with references inside
    /// the copied hierarchy pointed at the copies and plain serializable data copied deep.
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                // Unity gives such a copy a (Clone) suffix. Here the copy keeps the original's
                // name, because only GameObject roots are renamed below.
                var copy = (Object)CopyShallow(original);
                copy.m_instanceId = new Object().m_instanceId;
                CopyFields(original, copy, map);
                return copy;
            }

            GameObject cloneRoot = CloneTree(sourceRoot, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component source && !(source is Transform)) CopyFields(source, pair.Value, map);
            }
            cloneRoot.name = sourceRoot.name + "(Clone)";
            Transform sourceTransform = sourceRoot.transform;
            cloneRoot.transform.SetParent(parent, false);
            if (worldPositionStays || parent == null)
            {
                cloneRoot.transform.position = position ?? sourceTransform.position;
                cloneRoot.transform.rotation = rotation ?? sourceTransform.rotation;
            }
            EngineLoop.Activate(cloneRoot);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType());
            map[source] = clone;
            map[source.transform] = clone.transform;
            source.transform.CopyLocalTo(clone.transform);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.SetActiveSilently(source.activeSelf);
            foreach (Component component in source.m_components)
            {
                if (component is Transform) continue;
                var copy = (Component)CopyShallow(component);
                copy.m_gameObject = clone;
                copy.m_instanceId = new Object().m_instanceId;
                if (copy is MonoBehaviour behaviour) behaviour.ResetRuntimeState();
                clone.m_components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static object CopyShallow(object source) => s_memberwiseClone.Invoke(source, null);

        /// <summary>
        /// Every instance field is copied, private and non-serialized ones included. Unity's
        /// Instantiate copies only serialized fields and leaves the others at their defaults.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.DeclaringType.Namespace == "UnityEngine" && field.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                    field.SetValue(target, CopyValue(field.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate) return value;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;
            // Each clone gets its own event; listeners added at run time are not copied.
            if (value is UnityEngine.Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                map[value] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value.GetType().IsSerializable)
            {
                object copy = CopyShallow(value);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
