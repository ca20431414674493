// Stand-in for the game's Localization text table (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Text;

public class Localization
{
    private static Localization m_instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public static Localization instance => m_instance ??= new Localization();

    public void AddWord(string key, string value)
    {
        m_translations[key] = value;
    }

    /// <summary>
    /// An unknown key keeps its $ sign in this stub, where the game shows the key in brackets.
    /// </summary>
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        var result = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] == '$')
            {
                int end = i + 1;
                while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                {
                    end++;
                }
                string key = text.Substring(i + 1, end - i - 1);
                result.Append(key.Length > 0 && m_translations.TryGetValue(key, out string word) ? word : text.Substring(i, end - i));
                i = end;
            }
            else
            {
                result.Append(text[i]);
                i++;
            }
        }
        return result.ToString();
    }
}
