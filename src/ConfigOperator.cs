using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads the game's text config files from Resources/Config. A settings file (ConfigOperator(name) then
/// Read) holds one "Key Value" per line: the key is the first word, the value the rest of the
/// line. A table (ReadTextTable) holds one row per line, its columns split by the given
/// separators. In both, blank lines and lines starting with "//" are skipped.
/// </summary>
public class ConfigOperator
{
    private const string ConfigFolder = "Config/";

    private readonly string m_fileName;
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

    public ConfigOperator()
    {
    }

    public ConfigOperator(string fileName)
    {
        m_fileName = fileName;
    }

    /// <summary>
    /// The text of Resources/Config/&lt;name&gt;, or an empty string when no such text file is
    /// shipped.
    /// </summary>
    public static string LoadText(string name)
    {
        TextAsset asset = Resources.Load(ConfigFolder + name) as TextAsset;
        return asset == null ? string.Empty : asset.text;
    }

    public void Read()
    {
        m_values.Clear();
        foreach (string line in ReadLines(LoadText(m_fileName)))
        {
            string trimmed = line.Trim();
            int split = trimmed.IndexOfAny(new char[] { ' ', '\t' });
            if (split < 0)
            {
                m_values[trimmed] = string.Empty;
            }
            else
            {
                m_values[trimmed.Substring(0, split)] = trimmed.Substring(split + 1).Trim();
            }
        }
    }

    /// <summary>
    /// The value of the key, or an empty string when the file has no such key.
    /// </summary>
    public string GetStringValue(string key)
    {
        string value;
        return m_values.TryGetValue(key, out value) ? value : string.Empty;
    }

    /// <summary>
    /// The value of the key as a number, or 0 when the file has no such key.
    /// </summary>
    public int GetIntValue(string key)
    {
        string value = GetStringValue(key);
        return value.Length == 0 ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
    }

    public float GetFloatValue(string key)
    {
        string value = GetStringValue(key);
        return value.Length == 0 ? 0f : float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits the text of a table into rows of columns; empty columns are dropped.
    /// </summary>
    public List<string[]> ReadTextTable(string text, string[] separators)
    {
        List<string[]> rows = new List<string[]>();
        foreach (string line in ReadLines(text))
        {
            string[] columns = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            if (columns.Length > 0)
            {
                rows.Add(columns);
            }
        }
        return rows;
    }

    private static IEnumerable<string> ReadLines(string text)
    {
        using (StringReader reader = new StringReader(text ?? string.Empty))
        {
            string line = reader.ReadLine();
            while (line != null)
            {
                if (line.Trim().Length > 0 && !line.StartsWith("//"))
                {
                    yield return line;
                }
                line = reader.ReadLine();
            }
        }
    }
}
