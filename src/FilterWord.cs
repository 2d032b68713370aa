using System;
using System.Collections.Generic;

/// <summary>
/// The word filter for names and comments. Its list, Resources/Config/FilterWord (one word a line;
/// blank lines and lines starting with "//" skipped), is read in the background while the game loads;
/// isInitFinished tells Match3Application when it is ready. Words match in any letter case.
/// </summary>
public class FilterWord
{
    private readonly List<string> m_words = new List<string>();

    public FilterWord()
    {
        Instance = this;
        isInitFinished = false;
        string content = ResourceManager.Singleton.LoadTextFile("FilterWord");
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
            foreach (string line in content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string word = line.Trim();
                if (word.Length > 0 && !word.StartsWith("//"))
                {
                    m_words.Add(word);
                }
            }
        }, () =>
        {
            isInitFinished = true;
        });
    }

    public static FilterWord Instance { get; private set; }

    public static bool isInitFinished { get; private set; }

    /// <summary>
    /// Whether text holds one of the words.
    /// </summary>
    public bool IsIllegal(string text)
    {
        foreach (string word in m_words)
        {
            if (text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// text with every letter of each word in it replaced by mask.
    /// </summary>
    public string ReplaceBadWord(string text, char mask)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        foreach (string word in m_words)
        {
            int at = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            while (at >= 0)
            {
                text = text.Substring(0, at) + new string(mask, word.Length) + text.Substring(at + word.Length);
                at = text.IndexOf(word, at + word.Length, StringComparison.OrdinalIgnoreCase);
            }
        }
        return text;
    }
}
