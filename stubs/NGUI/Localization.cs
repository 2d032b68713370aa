// Stands in for NGUI: Localization, the text of each key in the current language.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The texts of the current language, by key. A language's texts are lines `key = value` (`\n`
/// in a value is a line break); they come from the shipped file Resources/&lt;language&gt;.txt, or
/// from Set. The language is the one saved under "Language" in PlayerPrefs, else English. A key
/// without a text reads as the key itself.
/// </summary>
public static class Localization
{
    private static string s_language;
    private static Dictionary<string, string> s_texts;
    private static readonly HashSet<string> s_missing = new HashSet<string>();

    public static string language
    {
        get
        {
            if (s_language == null)
            {
                s_language = PlayerPrefs.GetString("Language", "English");
            }
            return s_language;
        }
    }

    /// <summary>
    /// The text of the key, or the key itself (logged once as missing when warnIfMissing is set).
    /// </summary>
    public static string Get(string key, bool warnIfMissing = true)
    {
        if (s_texts == null)
        {
            TextAsset asset = Resources.Load(language) as TextAsset;
            s_texts = asset != null ? Parse(asset.bytes) : new Dictionary<string, string>();
        }
        string text;
        if (key != null && s_texts.TryGetValue(key, out text))
        {
            return text;
        }
        if (warnIfMissing && key != null && s_missing.Add(key))
        {
            Debug.LogWarning("Localization key not found: '" + key + "' for language " + language);
        }
        return key;
    }

    /// <summary>
    /// Makes these texts (lines `key = value`) the ones of that language, and that language the
    /// current one.
    /// </summary>
    public static void Set(string languageName, byte[] bytes)
    {
        s_language = languageName;
        PlayerPrefs.SetString("Language", languageName);
        s_texts = Parse(bytes);
    }

    private static Dictionary<string, string> Parse(byte[] bytes)
    {
        Dictionary<string, string> texts = new Dictionary<string, string>();
        string content = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        foreach (string rawLine in content.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            int eq = line.IndexOf('=');
            if (eq <= 0 || line.StartsWith("//"))
            {
                continue;
            }
            string key = line.Substring(0, eq).Trim();
            texts[key] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
        }
        return texts;
    }
}
