using System;
using System.Collections.Generic;

/// <summary>
/// Enum names and values by cached maps, so animation names and Spine event names turn into states
/// (and back) without reflection on every call. LoadEnum registers a type up front; a type not
/// registered is registered on first use.
/// </summary>
public static class EnumHelper
{
    private class EnumMaps
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public readonly Dictionary<object, string> Names = new Dictionary<object, string>();
    }

    private static readonly Dictionary<Type, EnumMaps> s_maps = new Dictionary<Type, EnumMaps>();

    public static void LoadEnum(Type enumType)
    {
        Maps(enumType);
    }

    /// <summary>
    /// The value named name. A name not found is tried again without its trailing digits, so the
    /// event "Fire1" gives Fire; a name still not found throws ArgumentException.
    /// </summary>
    public static T GetEnum<T>(string name) where T : struct, Enum
    {
        EnumMaps maps = Maps(typeof(T));
        object value;
        if (maps.Values.TryGetValue(name, out value) || maps.Values.TryGetValue(name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9'), out value))
        {
            return (T)value;
        }
        throw new ArgumentException("No " + typeof(T).Name + " named " + name);
    }

    public static string GetEnumStr<T>(this T value) where T : struct, Enum
    {
        return Maps(typeof(T)).Names[value];
    }

    private static EnumMaps Maps(Type enumType)
    {
        EnumMaps maps;
        if (!s_maps.TryGetValue(enumType, out maps))
        {
            maps = new EnumMaps();
            foreach (object value in Enum.GetValues(enumType))
            {
                string name = Enum.GetName(enumType, value);
                maps.Values[name] = value;
                maps.Names[value] = name;
            }
            s_maps.Add(enumType, maps);
        }
        return maps;
    }
}
