// Stand-in for the game's ZInput input layer (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    private static readonly Dictionary<string, KeyCode> s_buttons = new Dictionary<string, KeyCode>();
    private static readonly HashSet<string> s_resetButtons = new HashSet<string>();
    private static int s_resetFrame = -1;
    private static bool s_gamepadActive;

    public static void AddButton(string name, KeyCode key)
    {
        s_buttons[name] = key;
    }

    /// <summary>
    /// Nothing sets s_gamepadActive, so this always reports false, while the game's input layer
    /// reports a gamepad in use.
    /// </summary>
    public static bool IsGamepadActive() => s_gamepadActive;

    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    public static bool GetButtonDown(string name)
    {
        if (s_resetFrame == Time.frameCount && s_resetButtons.Contains(name))
        {
            return false;
        }
        return s_buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);
    }

    public static void ResetButtonStatus(string name)
    {
        if (s_resetFrame != Time.frameCount)
        {
            s_resetButtons.Clear();
            s_resetFrame = Time.frameCount;
        }
        s_resetButtons.Add(name);
    }
}
