// Stand-in for the Unity engine's player loop (Time, coroutines, Invoke, Unity messages, Debug, Random,
// Application, Input, Screen, LayerMask, Physics). EngineLoop is stand-in-only API: the host (the example
// and the tests) calls EngineLoop.Step to run a frame and EngineLoop.Quit to shut down.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal class PendingInvoke
        {
            public string Method;
            public float Due;
            public float Repeat;
        }

        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly HashSet<Component> s_awake = new HashSet<Component>();
        private static readonly HashSet<Component> s_started = new HashSet<Component>();
        private static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => s_gameObjects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() => s_gameObjects.Where(go => go).ToList();
        internal static IEnumerable<Object> AllObjects(bool includeInactive) =>
            AllGameObjects().Where(go => includeInactive || go.activeInHierarchy).SelectMany(go => go.m_components.Cast<Object>().Prepend(go));
        internal static bool IsAwake(Component component) => s_awake.Contains(component);

        public static void SendMessage(object target, string name)
        {
            Type type = target.GetType();
            if (!s_messages.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_messages[(type, name)] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Awaken(Component component)
        {
            if (!s_awake.Add(component)) return;
            SendMessage(component, "Awake");
            if (component is Behaviour behaviour && behaviour.enabled && component) SendMessage(component, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component component in go.m_components.ToArray())
            {
                if (s_awake.Contains(component))
                {
                    if (component is Behaviour behaviour && behaviour.enabled) SendMessage(component, "OnEnable");
                }
                else Awaken(component);
            }
            foreach (Transform child in go.transform.m_children.ToArray()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component component in go.m_components.ToArray())
            {
                if (component is Behaviour behaviour && behaviour.enabled && s_awake.Contains(component)) SendMessage(component, "OnDisable");
                if (component is MonoBehaviour mono) mono.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component component in go.m_components.ToArray()) DestroyComponent(component);
                go.transform.parent?.m_children.Remove(go.transform);
                go.m_destroyed = true;
                s_gameObjects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component component)
            {
                DestroyComponent(component);
                component.gameObject.m_components.Remove(component);
            }
            else obj.m_destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (s_awake.Contains(component))
            {
                if (component is Behaviour behaviour && behaviour.enabled && component.gameObject.activeInHierarchy) SendMessage(component, "OnDisable");
                SendMessage(component, "OnDestroy");
            }
            if (component is MonoBehaviour mono) mono.StopAllCoroutines();
            s_awake.Remove(component);
            s_started.Remove(component);
            component.m_destroyed = true;
        }

        private static List<MonoBehaviour> LiveBehaviours() =>
            AllGameObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_components.OfType<MonoBehaviour>())
                .Where(b => b && b.enabled && s_awake.Contains(b)).ToList();

        /// Runs one frame: advances Time, then Start, Update, coroutines, Invoke, LateUpdate and pending destroys.
        public static void Step(float deltaTime = 1f / 60f)
        {
            // No FixedUpdate or physics step runs here, unlike Unity, which calls FixedUpdate at
            // fixedDeltaTime intervals; Time.fixedDeltaTime thus has no effect.
            Time.Advance(deltaTime);
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour && s_started.Add(behaviour)) SendMessage(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in LiveBehaviours()) SendMessage(behaviour, "Update");
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                foreach (Coroutine coroutine in behaviour.m_coroutines.ToArray())
                {
                    if (!coroutine.Advance()) behaviour.m_coroutines.Remove(coroutine);
                }
                foreach (PendingInvoke invoke in behaviour.m_invokes.ToArray())
                {
                    if (invoke.Due > Time.time) continue;
                    if (invoke.Repeat >= 0f) invoke.Due += Math.Max(invoke.Repeat, 0.0001f);
                    else behaviour.m_invokes.Remove(invoke);
                    SendMessage(behaviour, invoke.Method);
                }
            }
            foreach (MonoBehaviour behaviour in LiveBehaviours()) SendMessage(behaviour, "LateUpdate");
            foreach (var pending in s_pendingDestroys.Where(p => p.Value <= Time.time).ToList())
            {
                s_pendingDestroys.Remove(pending);
                DestroyNow(pending.Key);
            }
            Input.EndFrame();
        }

        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds; t += deltaTime) Step(deltaTime);
        }

        /// Quits the application: OnApplicationQuit on every behaviour, then every object is destroyed.
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours()) SendMessage(behaviour, "OnApplicationQuit");
            foreach (GameObject go in AllGameObjects().Where(go => go.transform.parent == null)) DestroyNow(go);
            s_pendingDestroys.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always done, so yielding any AsyncOperation here resumes on the next Step; in Unity
        /// isDone follows the real operation.
        /// </summary>
        public virtual bool isDone => true;
        public virtual float progress => isDone ? 1f : 0f;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator m_routine;
        private readonly MonoBehaviour m_owner;
        private Func<bool> m_waiting;
        internal bool m_finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal void Stop()
        {
            m_finished = true;
            (m_routine as IDisposable)?.Dispose();
        }

        /// Runs the routine to its next yield unless what it waits for is still pending; false once it has ended.
        internal bool Advance()
        {
            if (m_finished) return false;
            if (m_waiting != null && m_waiting()) return true;
            m_waiting = null;
            bool more;
            try
            {
                more = m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                m_finished = true;
                return false;
            }
            object current = m_routine.Current;
            // No case handles WaitForEndOfFrame, so, like null or any other value, it resumes on
            // the next Step, unlike Unity, which resumes it at the end of the same frame.
            switch (current)
            {
                case WaitForSeconds wait:
                    float until = Time.time + wait.m_seconds;
                    m_waiting = () => Time.time < until;
                    break;
                case AsyncOperation operation:
                    m_waiting = () => !operation.isDone;
                    break;
                case Coroutine inner:
                    m_waiting = () => !inner.m_finished;
                    break;
                case IEnumerator nested:
                    Coroutine child = m_owner.StartCoroutine(nested);
                    m_waiting = () => !child.m_finished;
                    break;
            }
            return true;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Only advances with Step, unlike Unity, where it follows the wall clock;
        /// WaitForSecondsRealtime therefore counts stepped, unscaled time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogWarning(object message) => System.Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => System.Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => System.Console.WriteLine("[Exception] " + exception);
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so runs repeat the same sequence until InitState is called, unlike Unity,
        /// which seeds differently at each launch.
        /// </summary>
        private static System.Random s_random = new System.Random(0);
        public static void InitState(int seed) => s_random = new System.Random(seed);
        public static float value => (float)s_random.NextDouble();
        public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
        public static Vector3 insideUnitSphere => new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)).normalized * value;
        public static Vector2 insideUnitCircle => new Vector2(Range(-1f, 1f), Range(-1f, 1f)).normalized * value;
    }

    public static class Application
    {
        /// <summary>
        /// Both flags are fixed at true here, whereas Unity reports whether play mode and batch
        /// mode are in fact active.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isBatchMode => true;
        public static string version { get; set; } = "0.0.0";
        /// <summary>
        /// Both paths default to the system temp folder and can be set, unlike Unity's read-only
        /// project and per-user data folders.
        /// </summary>
        public static string dataPath { get; set; } = System.IO.Path.GetTempPath();
        public static string persistentDataPath { get; set; } = System.IO.Path.GetTempPath();
        public static void Quit() => EngineLoop.Quit();
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, settable values, unlike Unity's read-only Screen.width and height, which report
        /// the real window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_pressedThisFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_releasedThisFrame = new HashSet<KeyCode>();

        /// Stand-in-only: the host presses or releases a key; GetKeyDown/GetKeyUp see it until the frame ends.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_held.Add(key)) s_pressedThisFrame.Add(key);
            if (!down && s_held.Remove(key)) s_releasedThisFrame.Add(key);
        }

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_pressedThisFrame.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_releasedThisFrame.Contains(key);
        /// <summary>
        /// Settable here and stays where the host put it; Unity's is read-only and follows the real
        /// pointer.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        internal static void EndFrame()
        {
            s_pressedThisFrame.Clear();
            s_releasedThisFrame.Clear();
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, not from project settings as in Unity; empty
        /// slots are unnamed layers, and NameToLayer gives -1 for any name not listed.
        /// </summary>
        private static readonly List<string> s_layers = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece",
            "terrain", "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost",
            "hitbox", "character_noenv", "vehicle", "", "Default_small", "", "", "", "", "", "smoke", "", "", ""
        };
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : s_layers.IndexOf(layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < s_layers.Count ? s_layers[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
