// Stands in for NGUI: the helpers NGUITools and NGUIMath.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Takes every child off the transform at once and destroys it.
    /// </summary>
    public static void DestroyChildren(Transform t)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            Transform child = t.GetChild(i);
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The first component of type T on the object of c, or null; unlike GetComponent it makes
    /// none on a placeholder.
    /// </summary>
    internal static T Find<T>(Component c) where T : class
    {
        T[] found = c.GetComponents<T>();
        return found.Length > 0 ? found[0] : null;
    }
}

public static class NGUIMath
{
    /// <summary>
    /// A colour written as 0xRRGGBBAA.
    /// </summary>
    public static Color HexToColor(uint val)
    {
        return new Color(((val >> 24) & 0xff) / 255f, ((val >> 16) & 0xff) / 255f,
            ((val >> 8) & 0xff) / 255f, (val & 0xff) / 255f);
    }

    /// <summary>
    /// A colour written as 0xRRGGBBAA, held in an int.
    /// </summary>
    public static Color IntToColor(int val)
    {
        return HexToColor(unchecked((uint)val));
    }
}
