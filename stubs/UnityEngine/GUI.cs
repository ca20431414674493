// Stand-in for Unity's immediate-mode UnityEngine.GUI (the engine's assembly, not available here).
// There is no screen or pointer here: no control is ever clicked or dragged, so controls return the values they were given.
namespace UnityEngine
{
    public class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_skin;

        public static GUISkin skin
        {
            get => s_skin ??= ScriptableObject.CreateInstance<GUISkin>();
            set => s_skin = value;
        }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static int depth { get; set; }
        public static Color backgroundColor { get; set; } = Color.white;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            func?.Invoke(id);
            return clientRect;
        }

        public static void DragWindow(Rect position) { }

        public static void Label(Rect position, string text, GUIStyle style) { }

        public static bool Button(Rect position, string text, GUIStyle style) => false;

        public static bool Toggle(Rect position, bool value, string text) => value;

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) =>
            Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;

        public static void EndScrollView() { }
    }
}
