// Stand-in for the game's Terminal class (the host game's assembly, not available here): base of the console and chat, runs registered commands.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Context = context;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int Length => Args.Length;

        public string this[int i] => Args[i];
    }

    public class ConsoleCommand
    {
        public string Command;
        public string Description;
        public bool IsCheat;
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command;
            Description = description;
            IsCheat = isCheat;
            m_action = action;
            commands[command] = this;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RunAction(ConsoleEventArgs args) => m_action(args);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsValid(Terminal context) => !IsCheat || context.IsCheatsEnabled();
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);
    protected static bool m_cheat;
    private static bool m_terminalInitialized;

    public TMP_InputField m_input;
    public RectTransform m_chatWindow;
    public List<string> m_chatBuffer = new List<string>();

    public bool IsCheatsEnabled() => m_cheat;

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
    }

    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Length == 0)
            return;
        if (!commands.TryGetValue(args[0], out ConsoleCommand command))
            AddString("Unknown command: " + args[0]);
        else if (command.IsValid(this))
            command.RunAction(args);
        else
            AddString("'" + args[0] + "' is not valid in the current context.");
    }

    protected virtual void Awake()
    {
        InitTerminal();
    }

    /// The game's own commands; the developer ones run only with cheats on (devcommands).
    private static void InitTerminal()
    {
        if (m_terminalInitialized)
            return;
        m_terminalInitialized = true;
        // Only these seven commands are registered in this stub, while the game's own terminal
        // registers a far larger set.
        new ConsoleCommand("devcommands", "toggle cheats", args => m_cheat = !m_cheat);
        new ConsoleCommand("god", "invincible mode", args => Player.m_localPlayer.SetGodMode(!Player.m_localPlayer.InGodMode()), true);
        new ConsoleCommand("ghost", "hidden from enemies", args => Player.m_localPlayer.SetGhostMode(!Player.m_localPlayer.InGhostMode()), true);
        new ConsoleCommand("fly", "toggle flying", args => Player.m_localPlayer.ToggleDebugFly(), true);
        new ConsoleCommand("nocost", "no build cost", args => Player.m_localPlayer.ToggleNoPlacementCost(), true);
        new ConsoleCommand("debugmode", "fly mode", args => Player.m_debugMode = !Player.m_debugMode, true);
        new ConsoleCommand("spawn", "[amount] [level] - spawn something", Spawn, true);
    }

    /// What a developer command makes is marked "cheated": its ZDO, and the item an item drop carries.
    private static void Spawn(ConsoleEventArgs args)
    {
        Player player = Player.m_localPlayer;
        GameObject prefab = args.Length > 1 && ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(args[1]) : null;
        if (player == null || prefab == null)
        {
            args.Context.AddString("Missing object " + (args.Length > 1 ? args[1] : ""));
            return;
        }
        int amount = args.Length > 2 && int.TryParse(args[2], out int a) ? a : 1;
        int level = args.Length > 3 && int.TryParse(args[3], out int l) ? l : 1;
        for (int i = 0; i < amount; i++)
        {
            GameObject spawned = Instantiate(prefab, player.transform.position + player.transform.forward * 2f, Quaternion.identity);
            Character character = spawned.GetComponent<Character>();
            if (character != null)
                character.SetLevel(level);
            ItemDrop drop = spawned.GetComponent<ItemDrop>();
            if (drop != null)
                drop.m_itemData.m_customData["cheated"] = "1";
            ZNetView view = spawned.GetComponent<ZNetView>();
            if (view != null && view.IsValid())
                view.GetZDO().Set(ZDOVars.s_cheated, true);
        }
        args.Context.AddString("Spawning object " + args[1]);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected virtual void InputText()
    {
        TryRunCommand(m_input.text);
    }

    private void Update()
    {
        if (m_input != null && m_input.gameObject.activeInHierarchy && Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(m_input.text))
        {
            InputText();
            m_input.text = string.Empty;
        }
    }
}
