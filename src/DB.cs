using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's key/value save, kept in PlayerPrefs. Arrays are stored as one string per key: int
/// arrays as "1,2,3", string arrays as JSON. The keys named in InitEncryptionField are not kept as
/// plain numbers: their int is masked with a value made from the key name and stored as text, so
/// GetInt/SetInt read them back unchanged while the save file does not show them.
/// </summary>
public class DB
{
    private static readonly HashSet<string> m_encryptedKeys = new HashSet<string>();

    public static void InitEncryptionField(string key1, string key2, string key3, string key4, string key5, string key6)
    {
        m_encryptedKeys.Add(key1);
        m_encryptedKeys.Add(key2);
        m_encryptedKeys.Add(key3);
        m_encryptedKeys.Add(key4);
        m_encryptedKeys.Add(key5);
        m_encryptedKeys.Add(key6);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static void DeleteAll()
    {
        PlayerPrefs.DeleteAll();
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        if (!m_encryptedKeys.Contains(key))
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }
        string stored = PlayerPrefs.GetString(key, string.Empty);
        int masked;
        if (!int.TryParse(stored, out masked))
        {
            return defaultValue;
        }
        return masked ^ KeyMask(key);
    }

    public static void SetInt(string key, int value)
    {
        if (!m_encryptedKeys.Contains(key))
        {
            PlayerPrefs.SetInt(key, value);
            return;
        }
        PlayerPrefs.SetString(key, (value ^ KeyMask(key)).ToString());
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    /// <summary>
    /// PlayerPrefs has no 64-bit number, so a long (for example DateTime ticks) is kept as text.
    /// </summary>
    public static long GetLong(string key, long defaultValue)
    {
        long value;
        if (long.TryParse(PlayerPrefs.GetString(key, string.Empty), out value))
        {
            return value;
        }
        return defaultValue;
    }

    public static void SetLong(string key, long value)
    {
        PlayerPrefs.SetString(key, value.ToString());
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// Returns the stored array, or null when the key is missing.
    /// </summary>
    public static int[] GetIntArray(string key)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return null;
        }
        string stored = PlayerPrefs.GetString(key, string.Empty);
        if (stored.Length == 0)
        {
            return new int[0];
        }
        string[] parts = stored.Split(',');
        int[] values = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            values[i] = int.Parse(parts[i]);
        }
        return values;
    }

    /// <summary>
    /// Returns an array of at least minCount entries: the stored values first, the rest filled
    /// with defaultValue (so a table that grew, such as the stage stars after new stages, still
    /// has a slot for every entry).
    /// </summary>
    public static int[] GetIntArray(string key, int defaultValue, int minCount)
    {
        int[] stored = GetIntArray(key);
        int storedCount = stored == null ? 0 : stored.Length;
        int[] values = new int[Math.Max(storedCount, minCount)];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = i < storedCount ? stored[i] : defaultValue;
        }
        return values;
    }

    public static void SetIntArray(string key, int[] values)
    {
        PlayerPrefs.SetString(key, string.Join(",", values));
    }

    /// <summary>
    /// Returns the stored strings, or an empty array when the key is missing.
    /// </summary>
    public static string[] GetStringArray(string key)
    {
        string stored = PlayerPrefs.GetString(key, string.Empty);
        if (stored.Length == 0)
        {
            return new string[0];
        }
        return JsonConvert.DeserializeObject<string[]>(stored);
    }

    public static void SetStringArray(string key, string[] values)
    {
        PlayerPrefs.SetString(key, JsonConvert.SerializeObject(values));
    }

    /// <summary>
    /// A fixed number per key name (string.GetHashCode changes between runs, so it is not used).
    /// </summary>
    private static int KeyMask(string key)
    {
        int mask = 0x5A3C96E1;
        for (int i = 0; i < key.Length; i++)
        {
            mask = mask * 31 + key[i];
        }
        return mask;
    }
}
