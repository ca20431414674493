/*
 * Draws an IMGUI panel for editing per-wood fire tuning values, and blocks game input while any
 * dev panel needs the mouse and keyboard. F8 toggles the panel, sliders write straight into
 * FireTuning for a live preview, and Save or Reset act on the selected fuel. Harmony prefixes on
 * the player and controller input, mouse capture and camera update consult DevPanels.BlocksInput.
 * While it is true, they skip the game's own code, free the cursor and report no input. Closing or
 * collapsing keeps input blocked for a further 0.15 s.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using FenvoBex.FireFuel;

namespace FenvoBex
{
    internal sealed class FireTuningPanel : MonoBehaviour
    {
        internal static FireTuningPanel Instance;
        internal static bool Visible, Collapsed;
        /// <summary>
        /// Unscaled time until which input stays blocked after the panel closes or collapses.
        /// </summary>
        private static float inputResume;
        private Rect window = new Rect(24f, 90f, 350f, 645f);
        private WoodFuel selected;
        private GUIStyle panel, heading, label, valueLabel, button, track, thumb, note;
        private Texture2D background, accent, trackTexture, buttonTexture;
        private Vector2 scroll;
        private string status = "Changes preview live. Save keeps this preset.";

        internal static bool IsAvailable
        {
            // Always false, so the panel never opens and BlocksInput is always
            // false.
            get { return false; }
        }
        internal static bool BlocksInput
        {
            // Input is blocked while the panel is expanded, or until the short grace period after
            // closing runs out. This requires a local player.
            get { return IsAvailable && Player.m_localPlayer != null && ((Visible && !Collapsed) || Time.unscaledTime < inputResume); }
        }

        private void Awake() { Instance = this; }
        internal static void Open() { if (!IsAvailable) return; Visible = true; Collapsed = false; }
        internal static void Close() { Visible = false; inputResume = Time.unscaledTime + 0.15f; }
        private void Update()
        {
            // Without availability or a local player, the panel is forced hidden.
            if (!IsAvailable || Player.m_localPlayer == null) { Visible = false; return; }
            // F8 is ignored while the console, a text input or chat has focus. A collapsed panel
            // reopens expanded rather than closing.
            if (Input.GetKeyDown(KeyCode.F8) && !Console.IsVisible() && !TextInput.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()))
            {
                if (!Visible || Collapsed) Open(); else Close();
            }
        }
        private static Texture2D Flat(Color color) { var texture = new Texture2D(1, 1); texture.SetPixel(0, 0, color); texture.Apply(); return texture; }
        /// <summary>
        /// Styles are built lazily on first draw, since GUI.skin is only usable inside OnGUI. The
        /// null check on panel makes the build happen once.
        /// </summary>
        private void EnsureStyles()
        {
            if (panel != null) return;
            background = Flat(new Color(.055f, .065f, .07f, .97f));
            accent = Flat(new Color(.94f, .7f, .3f));
            trackTexture = Flat(new Color(.25f, .29f, .31f));
            buttonTexture = Flat(new Color(.18f, .22f, .24f));
            panel = new GUIStyle(GUI.skin.window) { padding = new RectOffset(14, 14, 12, 12) };
            panel.normal.background = panel.onNormal.background = background;
            heading = new GUIStyle(GUI.skin.label) { fontSize = 20, fontStyle = FontStyle.Bold };
            heading.normal.textColor = new Color(1f, .83f, .5f);
            label = new GUIStyle(GUI.skin.label) { fontSize = 14 };
            label.normal.textColor = Color.white;
            valueLabel = new GUIStyle(label) { alignment = TextAnchor.MiddleRight };
            note = new GUIStyle(label) { fontSize = 12, wordWrap = true };
            note.normal.textColor = new Color(.7f, .77f, .8f);
            button = new GUIStyle(GUI.skin.button) { fontSize = 13, fixedHeight = 28f };
            button.normal.background = buttonTexture;
            button.hover.background = trackTexture;
            button.active.background = accent;
            button.normal.textColor = button.hover.textColor = Color.white;
            track = new GUIStyle(GUI.skin.horizontalSlider) { fixedHeight = 6f, margin = new RectOffset(0, 0, 8, 8) };
            track.normal.background = trackTexture;
            thumb = new GUIStyle(GUI.skin.horizontalSliderThumb) { fixedWidth = 15f, fixedHeight = 18f };
            thumb.normal.background = thumb.hover.background = thumb.active.background = accent;
        }
        private void OnGUI()
        {
            if (!IsAvailable || !Visible || Player.m_localPlayer == null) return;
            EnsureStyles();
            var matrix = GUI.matrix; var depth = GUI.depth;
            // The UI scales with screen height against a 900-pixel base, clamped to [1, 1.6], or
            // to [0.75, 1.6] below 700 pixels. So 1080 gives 1.2, 600 gives 0.75 and 2160 gives
            // 1.6.
            var scale = Mathf.Clamp(Screen.height / 900f, Screen.height >= 700 ? 1f : .75f, 1.6f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f)); GUI.depth = -1000;
            // Width and height are in scaled units, so the clamps below keep the window fully on
            // screen after scaling.
            var width = Screen.width / scale; var height = Screen.height / scale;
            window.width = Mathf.Min(350f, width - 16f);
            window.height = Collapsed ? 46f : Mathf.Min(660f, height - 24f);
            window.x = Mathf.Clamp(window.x, 0f, width - window.width);
            window.y = Mathf.Clamp(window.y, 0f, height - window.height);
            window = GUI.Window(724126, window, DrawWindow, string.Empty, panel);
            // The previous matrix and depth are restored, so other IMGUI drawing is unaffected.
            GUI.matrix = matrix; GUI.depth = depth;
        }
        private void DrawWindow(int id)
        {
            GUI.Label(new Rect(14f, 9f, 220f, 29f), Collapsed ? "Fire Tuning  ·  F8" : "Fire Tuning", heading);
            if (GUI.Button(new Rect(window.width - 38f, 8f, 25f, 27f), "×", button)) Close();
            if (!Collapsed && GUI.Button(new Rect(window.width - 70f, 8f, 25f, 27f), "−", button)) { Collapsed = true; inputResume = Time.unscaledTime + 0.15f; }
            // The drag area stops 78 units short of the right edge, so the close and minimize
            // buttons stay clickable.
            GUI.DragWindow(new Rect(0f, 0f, window.width - 78f, 42f));
            if (Collapsed) return;

            var kindWidth = (window.width - 28f) / 3f;
            // Button i maps directly to WoodFuel i, so exactly three names and three fuels are
            // assumed.
            for (var i = 0; i < 3; i++)
            {
                var previousColor = GUI.backgroundColor;
                GUI.backgroundColor = selected == (WoodFuel)i ? new Color(1f, .75f, .4f) : Color.white;
                if (GUI.Button(new Rect(14f + i * kindWidth, 48f, kindWidth - 3f, 29f), FireTuning.Names[i], button))
                { selected = (WoodFuel)i; status = "Changes preview live. Save keeps this preset."; }
                GUI.backgroundColor = previousColor;
            }
            var enabledText = FenvoBexPlugin.EnableWoodFireColors.Value
                ? "Applies to fires currently burning " + FireTuning.Names[(int)selected] + "."
                : "Wood Fire Colors is OFF. Enable it below to preview.";
            GUI.Label(new Rect(14f, 85f, window.width - 28f, 38f), enabledText, note);

            var viewport = window.height - 225f;
            // Each tuning row takes 42 units, which sets the scrollable content height.
            scroll = GUI.BeginScrollView(new Rect(14f, 126f, window.width - 28f, viewport), scroll,
                new Rect(0f, 0f, window.width - 53f, FireTuning.Labels.Length * 42f));
            var sliderWidth = window.width - 57f;
            for (var i = 0; i < FireTuning.Labels.Length; i++)
            {
                var y = i * 42f; var value = FireTuning.Get(selected, i);
                GUI.Label(new Rect(0f, y, sliderWidth - 65f, 20f), FireTuning.Labels[i], label);
                // Slots 1 and 3 display as percentages and slot 0 in degrees. The rest display as
                // multipliers with two decimals.
                var text = i == 1 || i == 3 ? value.ToString("P0") : i == 0 ? value.ToString("0") + "°" : value.ToString("0.00") + "×";
                GUI.Label(new Rect(sliderWidth - 68f, y, 68f, 20f), text, valueLabel);
                var next = GUI.HorizontalSlider(new Rect(0f, y + 25f, sliderWidth, 18f), value, FireTuning.Min[i], FireTuning.Max[i], track, thumb);
                // The value is written only when the slider actually moved, so repaint events
                // don't mark the preset as changed.
                if (!Mathf.Approximately(value, next)) { FireTuning.Set(selected, i, next); status = "Live preview — unsaved changes."; }
            }
            GUI.EndScrollView();

            var footer = window.height - 88f;
            if (GUI.Button(new Rect(14f, footer, 122f, 29f), "Save preset", button))
            {
                // A failed save is reported in the panel and logged, and doesn't break the GUI
                // pass.
                try { FireTuning.Save(selected); status = "Saved " + FireTuning.Names[(int)selected] + "."; }
                catch (Exception exception) { status = "Could not save. See the mod log."; FenvoBexPlugin.Log.LogError(exception); }
            }
            if (GUI.Button(new Rect(144f, footer, 84f, 29f), "Reset", button)) { FireTuning.Reset(selected); status = "Defaults previewed. Save to keep them."; }
            if (GUI.Button(new Rect(236f, footer, window.width - 250f, 29f), FenvoBexPlugin.EnableWoodFireColors.Value ? "On" : "Off", button)) { FenvoBexPlugin.EnableWoodFireColors.Value = !FenvoBexPlugin.EnableWoodFireColors.Value; }
            GUI.Label(new Rect(14f, footer + 35f, window.width - 28f, 45f), status + (FireTuning.Dirty(selected) ? " *" : "") + "\nF8 closes · Drag the title to move", note);
        }
        private void OnDestroy()
        {
            if (Instance == this) { Instance = null; Visible = false; }
            // Runtime-created textures aren't freed with the component, so they are destroyed
            // explicitly.
            foreach (var texture in new [] { background, accent, trackTexture, buttonTexture })
                if (texture != null) UnityEngine.Object.Destroy(texture);
        }
    }
    /// <summary>
    /// True if either the fire tuning panel or the night lighting panel is taking input.
    /// </summary>
    internal static class DevPanels { internal static bool BlocksInput { get { return FireTuningPanel.BlocksInput || NightLightingPanel.BlocksInput; } } }
    /// <summary>
    /// Returning false from a Harmony prefix skips the original method. With __result set to false,
    /// the game reads this frame as having no input.
    /// </summary>
    [HarmonyPatch(typeof(PlayerController), "TakeInput")]
    internal static class FireTuningControllerInput { private static bool Prefix(ref bool __result) { if (!DevPanels.BlocksInput) return true; __result = false; return false; } }
    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class FireTuningPlayerInput { private static bool Prefix(ref bool __result) { if (!DevPanels.BlocksInput) return true; __result = false; return false; } }
    /// <summary>
    /// While blocked, the game's mouse capture is skipped and the cursor is unlocked and shown, so
    /// the panel can be clicked.
    /// </summary>
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class FireTuningCursor { private static bool Prefix() { if (!DevPanels.BlocksInput) return true; ZCursor.LockState = CursorLockMode.None; ZCursor.Show(); return false; } }
    /// <summary>
    /// The camera update is skipped entirely while input is blocked.
    /// </summary>
    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    internal static class FireTuningCamera { private static bool Prefix() { return !DevPanels.BlocksInput; } }
}
