using System;
using System.Globalization;

/// <summary>
/// Conversions used all over the game: numbers out of config text, enums and floats to int, the
/// challenge day key and a name with its first letter in upper case.
/// </summary>
public static class TypeExtend
{
    /// <summary>
    /// The number written in text; text that is not a whole number throws FormatException.
    /// </summary>
    public static int ToInt(this string text)
    {
        return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The whole part: 18.8 gives 18.
    /// </summary>
    public static int ToInt(this float value)
    {
        return (int)value;
    }

    public static int ToInt(this int value)
    {
        return value;
    }

    /// <summary>
    /// The number of an enum value.
    /// </summary>
    public static int ToInt<T>(this T value) where T : struct, Enum
    {
        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The key of a challenge day, "yyyy_MM_dd" (UIChallengeReward turns the underscores into dashes
    /// to read it back).
    /// </summary>
    public static string ToChallengeDay(this DateTime time)
    {
        return time.ToString("yyyy_MM_dd", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// text with its first letter in upper case: "collect1" gives "Collect1".
    /// </summary>
    public static string ToFirstUper(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return char.ToUpperInvariant(text[0]) + text.Substring(1);
    }
}
