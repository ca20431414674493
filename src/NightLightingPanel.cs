/*
 * Draws an on-screen tuning window for the night-lighting dials and reports F7 and Shift+F7
 * presses. Update turns key presses into Open, Close or a switch between tuned and vanilla
 * lighting. OnGUI builds its styles on first use, scales and clamps the window to the screen, and
 * hands drawing to DrawWindow. DrawWindow reads and writes the dials through NightLighting,
 * showing a readout rebuilt every 0.2 seconds. Every entry point except Close first checks
 * IsAvailable and a live local player. Visible, Collapsed and the input cooldown are static, so
 * BlocksInput can be read without a panel instance.
 */
using System;
using System.Globalization;
using HarmonyLib;
using UnityEngine;
using FenvoBex.Lighting;

namespace FenvoBex;

/// <summary>
///     The F7 menu: a draggable immediate-mode window whose sliders preview the night-lighting
///     dials live. Save, Reset and Copy values are buttons, the minus button collapses it to its
///     title, and Shift+F7 switches between tuned and vanilla lighting.
/// </summary>
internal sealed class NightLightingPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, but only by the instance it still points to.
    /// </summary>
    internal static NightLightingPanel Instance;

    /// <summary>
    /// Static, so Open, Close and BlocksInput work without a reference to the component; OnGUI
    /// draws nothing while this is false.
    /// </summary>
    internal static bool Visible;
    /// <summary>
    /// While collapsed the window stays visible but shrinks to its 46-unit title band, and
    /// BlocksInput stops holding input back.
    /// </summary>
    internal static bool Collapsed;

    private Rect                 window = new(24f, 90f, 380f, 700f);
    private Vector2              scroll;
    private GUIStyle             panel;
    private GUIStyle             heading;
    private GUIStyle             section;
    private GUIStyle             label;
    private GUIStyle             valueLabel;
    private GUIStyle             button;
    private GUIStyle             track;
    private GUIStyle             thumb;
    private GUIStyle             note;
    private GUIStyle             readout;
    private Texture2D            background;
    private Texture2D            accent;
    private Texture2D            trackTexture;
    private Texture2D            buttonTexture;
    private string               status   = "Changes preview live. Save keeps them.";
    private string               readoutText = "";
    private float                nextReadout;

    // Brief cooldown after closing or collapsing during which input is still held back.
    private static float inputResume;

    /// <summary>
    /// Indices into NightLighting's dial tables, drawn in this order under "Darkness signal"; the
    /// lengths of both arrays size the scroll area.
    /// </summary>
    private static readonly int[] SignalDials = { NightLighting.DirectWeight, NightLighting.BrightPoint, NightLighting.DarkPoint, NightLighting.Smoothing, NightLighting.InteriorStrength };

    private static readonly int[] LeverDials = { NightLighting.AmbientBoost, NightLighting.NightContrast, NightLighting.DarkColour, NightLighting.NightExposure };

    internal static bool IsAvailable => false;

    /// <summary>True while the open panel, or the cooldown after it was put away, should keep the
    /// player's input from reaching the game.</summary>
    internal static bool BlocksInput => IsAvailable && Player.m_localPlayer != null &&
                                        ((Visible && !Collapsed) || Time.unscaledTime < inputResume);

    private void Awake() => Instance = this;

    internal static void Open()
    {
        if (!IsAvailable) return;
        Visible = true;
        Collapsed = false;
    }

    internal static void Close()
    {
        Visible = false;
        // Uses unscaled time so the cooldown still runs out when the game's time scale is zero.
        inputResume = Time.unscaledTime + 0.15f;
    }

    internal static void ToggleEnabled()
    {
        if (!IsAvailable) return;
        NightLighting.Enabled = !NightLighting.Enabled;
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft,
            NightLighting.Enabled ? "Night lighting: tuned" : "Night lighting: vanilla");
    }

    private void Update()
    {
        // Without a local player the panel is forced shut, so it never reappears on its own once a
        // player is back.
        if (!IsAvailable || Player.m_localPlayer == null)
        {
            Visible = false;
            return;
        }

        // F7 is ignored while the console, a text prompt or chat has focus, so typing there never
        // toggles the panel.
        if (Input.GetKeyDown(KeyCode.F7) && !Console.IsVisible() && !TextInput.IsVisible() &&
            (Chat.instance == null || !Chat.instance.HasFocus()))
        {
            // With Shift held, the lighting mode switches whether the panel is open or not.
            // Without Shift, a visible but collapsed panel is expanded rather than closed.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                ToggleEnabled();
            else if (Visible && !Collapsed) Close();
            else Open();
        }
    }

    private static Texture2D Flat(Color color)
    {
        // A 1x1 texture is enough because GUIStyle backgrounds are stretched to fill the element;
        // Apply uploads the pixel.
        var texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    private void EnsureStyles()
    {
        // Runs on the first OnGUI call, since GUI.skin can only be read inside OnGUI; panel
        // doubles as the built flag.
        if (panel != null) return;

        background = Flat(new Color(0.055f, 0.065f, 0.070f, 0.97f));
        accent = Flat(new Color(0.55f, 0.75f, 0.95f));
        trackTexture = Flat(new Color(0.25f, 0.29f, 0.31f));
        buttonTexture = Flat(new Color(0.18f, 0.22f, 0.24f));

        panel = new GUIStyle(GUI.skin.window) { padding = new RectOffset(14, 14, 12, 12) };
        panel.normal.background = background;
        panel.onNormal.background = background;

        heading = new GUIStyle(GUI.skin.label) { fontSize = 20, fontStyle = FontStyle.Bold };
        heading.normal.textColor = new Color(0.70f, 0.85f, 1.00f);
        section = new GUIStyle(GUI.skin.label) { fontSize = 13, fontStyle = FontStyle.Bold };
        section.normal.textColor = new Color(0.70f, 0.85f, 1.00f);
        label = new GUIStyle(GUI.skin.label) { fontSize = 14 };
        label.normal.textColor = Color.white;
        valueLabel = new GUIStyle(label) { alignment = TextAnchor.MiddleRight };

        note = new GUIStyle(label) { fontSize = 12, wordWrap = true };
        note.normal.textColor = new Color(0.70f, 0.77f, 0.80f);
        readout = new GUIStyle(note) { fontSize = 12, wordWrap = false };
        readout.normal.textColor = new Color(0.86f, 0.90f, 0.92f);

        button = new GUIStyle(GUI.skin.button) { fontSize = 13, fixedHeight = 28f };
        button.normal.background = buttonTexture;
        button.hover.background = trackTexture;
        button.active.background = accent;
        button.normal.textColor = Color.white;
        button.hover.textColor = Color.white;

        track = new GUIStyle(GUI.skin.horizontalSlider)
        {
            fixedHeight = 6f, margin = new RectOffset(0, 0, 8, 8)
        };
        track.normal.background = trackTexture;
        thumb = new GUIStyle(GUI.skin.horizontalSliderThumb) { fixedWidth = 15f, fixedHeight = 18f };
        thumb.normal.background = accent;
        thumb.hover.background = accent;
        thumb.active.background = accent;
    }

    private void OnGUI()
    {
        if (!IsAvailable || !Visible || Player.m_localPlayer == null) return;
        EnsureStyles();

        var matrix = GUI.matrix;
        var depth = GUI.depth;
        // Scales relative to a 900-pixel-tall layout. Height 1080 gives 1.2; height 600 gives
        // 0.67, raised to the 0.75 floor; height 2160 gives 2.4, capped at 1.6.
        var scale = Mathf.Clamp(Screen.height / 900f, Screen.height >= 700 ? 1f : 0.75f, 1.6f);
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
        // Lower depth draws on top of other OnGUI windows; matrix and depth are restored
        // afterwards so other GUI code is unaffected.
        GUI.depth = -1000;

        var width = Screen.width / scale;
        var height = Screen.height / scale;
        // Sizes are in scaled units. With the screen at 1080 and scale 1.2, the screen is 900
        // units tall, so the window keeps its full 700 height.
        window.width = Mathf.Min(380f, width - 16f);
        window.height = Collapsed ? 46f : Mathf.Min(700f, height - 24f);
        // Clamping every frame pulls a dragged or resized window back inside the screen.
        window.x = Mathf.Clamp(window.x, 0f, width - window.width);
        window.y = Mathf.Clamp(window.y, 0f, height - window.height);
        window = GUI.Window(724127, window, DrawWindow, string.Empty, panel);

        GUI.matrix = matrix;
        GUI.depth = depth;
    }

    private static string Ev(float value)
    {
        // The sections give an explicit sign, for example 1.5 becomes "+1.5 EV". A value that
        // rounds to zero, such as -0.04, uses the third section and reads "0.0 EV".
        return value.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture) + " EV";
    }

    /// <summary>
    ///     Refreshed about five times a second rather than every frame, so the panel does not
    ///     rebuild a string the whole time the menu is open.
    /// </summary>
    private static string BuildReadout()
    {
        // Darkness may be NaN; it is shown as 0% rather than "NaN".
        var darkness = float.IsNaN(NightLighting.Darkness) ? 0f : NightLighting.Darkness;
        // Expresses the game's ambient luminance as stops relative to the model's reference, via
        // log2. Twice the reference reads +1.0 EV. The 1e-5 floor keeps the logarithm finite when
        // ambient is zero.
        var candleEv = Mathf.Log(Mathf.Max(NightLighting.VanillaAmbientLuminance, 1e-5f) / NightLightingModel.ReferenceAmbient, 2f);
        var contrast = NightLighting.Contrast(1.2f);
        var invariant = CultureInfo.InvariantCulture;

        return
            "Environment  " + (NightLighting.EnvironmentName.Length > 0 ? NightLighting.EnvironmentName : "—") +
            (NightLighting.Interior ? "  (interior)" : "") +
            "\nAmbient  " + NightLighting.VanillaAmbientLuminance.ToString("0.000", invariant) + "  (" + Ev(candleEv) + ")" +
            "   Sun/moon  " + NightLighting.DirectLuminance.ToString("0.00", invariant) +
            (NightLighting.ShadowAware ? "  lit " + NightLighting.LitFraction.ToString("P0", invariant) : "") +
            "\nScene light  " + Ev(NightLighting.SceneEv) + "  →  darkness " + NightLighting.TargetDarkness.ToString("P0", invariant) +
            "  (now " + darkness.ToString("P0", invariant) + ")" +
            "\nApplied  ambient ×" + NightLighting.AmbientGain.ToString("0.00", invariant) + "  contrast " + contrast.ToString("0.00", invariant) +
            "\n               exposure ×" + NightLighting.ExposureScale.ToString("0.00", invariant) + "  dark colour " + NightLighting.DarkColourAmount.ToString("P0", invariant);
    }

    /// <summary>Draws one dial and applies it if it moved.</summary>
    private float DrawDial(int dial, float y, float width)
    {
        // Reads the live value each frame, so changes made elsewhere (Reset, for example) show up
        // in the slider.
        var value = NightLighting.Get(dial);
        GUI.Label(new Rect(0f, y, width - 80f, 20f), NightLighting.Labels[dial], label);
        GUI.Label(new Rect(width - 84f, y, 84f, 20f), NightLighting.Format(dial, value), valueLabel);
        var next = GUI.HorizontalSlider(new Rect(0f, y + 25f, width, 18f), value, NightLighting.Min[dial],
            NightLighting.Max[dial], track, thumb);
        // Approximately avoids calling Set, and marking the preview unsaved, when the slider only
        // returns float noise.
        if (!Mathf.Approximately(value, next))
        {
            NightLighting.Set(dial, next);
            status = "Live preview — unsaved changes.";
        }

        // Each dial takes 42 units: a 20-unit label row, then the slider starting 25 units down.
        return y + 42f;
    }

    private void DrawWindow(int id)
    {
        GUI.Label(new Rect(14f, 9f, 240f, 29f), Collapsed ? "Night Lighting  ·  F7" : "Night Lighting", heading);
        if (GUI.Button(new Rect(window.width - 38f, 8f, 25f, 27f), "×", button)) Close();
        // The minus button is hidden once collapsed; it starts the same 0.15 s input cooldown as
        // Close.
        if (!Collapsed && GUI.Button(new Rect(window.width - 70f, 8f, 25f, 27f), "−", button))
        {
            Collapsed = true;
            inputResume = Time.unscaledTime + 0.15f;
        }

        // Only the band above the fields drags; letting go of a slider must not be read as
        // grabbing the window and moving it.
        GUI.DragWindow(new Rect(0f, 0f, window.width - 78f, 42f));
        // Everything below the title is skipped while collapsed, including the readout refresh.
        if (Collapsed) return;

        var priorColour = GUI.backgroundColor;
        GUI.backgroundColor = NightLighting.Enabled ? new Color(0.55f, 0.8f, 1f) : Color.white;
        if (GUI.Button(new Rect(14f, 48f, window.width - 28f, 29f),
                NightLighting.Enabled ? "Tuned  ·  Shift+F7 for vanilla" : "Vanilla  ·  Shift+F7 for tuned", button))
            NightLighting.Enabled = !NightLighting.Enabled;
        // The tint is restored so that only the mode button is coloured.
        GUI.backgroundColor = priorColour;

        if (Time.unscaledTime >= nextReadout)
        {
            // A 0.2 s interval gives about five rebuilds a second, based on unscaled time.
            nextReadout = Time.unscaledTime + 0.2f;
            readoutText = BuildReadout();
        }

        GUI.Label(new Rect(14f, 84f, window.width - 28f, 92f), readoutText, readout);

        // The dial list takes what is left between the readout (top at 180) and the footer. At
        // height 700 that is 428 units, against content 9 × 42 + 96 = 474, so it scrolls.
        var viewer = new Rect(14f, 180f, window.width - 28f, window.height - 272f);
        var dialCount = SignalDials.Length + LeverDials.Length;
        scroll = GUI.BeginScrollView(viewer, scroll,
            new Rect(0f, 0f, window.width - 53f, dialCount * 42f + 96f));
        // Content is narrower than the viewer (window.width - 28) to leave room for the vertical
        // scrollbar.
        var width = window.width - 57f;
        var y = 0f;

        // ---- What the mod reads -------------------------------------------------------------
        GUI.Label(new Rect(0f, y, width, 20f), "Darkness signal", section);
        y += 24f;

        var shadow = GUI.Toggle(new Rect(0f, y, width, 22f), NightLighting.ShadowAware,
            "  Ignore sun/moon when the player is in its shadow");
        if (shadow != NightLighting.ShadowAware)
        {
            NightLighting.ShadowAware = shadow;
            status = "Live preview — unsaved changes.";
        }
        y += 28f;

        foreach (var dial in SignalDials)
            y = DrawDial(dial, y, width);

        // ---- Levers -------------------------------------------------------------------------
        GUI.Label(new Rect(0f, y + 4f, width, 20f), "Levers (full strength at 100% darkness)", section);
        y += 28f;
        foreach (var dial in LeverDials)
            y = DrawDial(dial, y, width);

        GUI.EndScrollView();
        // The footer sits 88 units above the bottom. Three buttons share the width with 4-unit
        // gaps; at width 380 each is (380 - 36) / 3 ≈ 114.7 units.
        var controls = window.height - 88f;
        var share = (window.width - 36f) / 3f;

        if (GUI.Button(new Rect(14f, controls, share, 29f), "Save", button))
            try
            {
                // A failed save keeps the panel open and working; the error goes to the mod log
                // and the status line.
                NightLighting.Save();
                status = "Saved.";
            }
            catch (Exception error)
            {
                status = "Could not save. See the mod log.";
                FenvoBexPlugin.Log.LogError(error);
            }

        if (GUI.Button(new Rect(18f + share, controls, share, 29f), "Reset", button))
        {
            NightLighting.Reset();
            status = "Defaults previewed. Save to keep them.";
        }

        if (GUI.Button(new Rect(22f + share * 2f, controls, share, 29f), "Copy values", button))
        {
            var summary = NightLighting.Summary();
            GUIUtility.systemCopyBuffer = summary;
            FenvoBexPlugin.Log.LogInfo(summary);
            status = "Copied to the clipboard and the mod log.";
        }

        // Dirty() adds " *" to whatever the last status was, so the marker reflects the live state
        // even after "Saved.".
        GUI.Label(new Rect(14f, controls + 35f, window.width - 28f, 45f),
            status + (NightLighting.Dirty() ? " *" : "") + "\nF7 closes · Drag the title to move", note);
    }

    private void OnDestroy()
    {
        // A stale instance being destroyed must not clear the registration or visibility of a
        // newer one.
        if (Instance == this)
        {
            Instance = null;
            Visible = false;
        }

        // The style textures are created by this component and are not freed with it, so they are
        // destroyed here; any still null were never built.
        foreach (var texture in new[] { background, accent, trackTexture, buttonTexture })
            if (texture != null) Destroy(texture);
    }
}
