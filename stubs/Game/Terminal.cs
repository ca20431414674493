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
        private readonly ConsoleEvent m_action;

        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Command = command;
            Description = description;
            m_action = action;
            commands[command] = this;
        }

        public void RunAction(ConsoleEventArgs args) => m_action(args);
    }

    public static Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    public TMP_InputField m_input;
    public RectTransform m_chatWindow;
    public List<string> m_chatBuffer = new List<string>();

    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
    }

    public void TryRunCommand(string text)
    {
        var args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Length == 0)
            return;
        if (commands.TryGetValue(args[0], out ConsoleCommand command))
            command.RunAction(args);
        else
            AddString("Unknown command: " + args[0]);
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
