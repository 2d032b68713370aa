using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short forms for moving an object along one axis, finding a component under an object and
/// setting a callback list.
/// </summary>
public static class UI_Extensions
{
    public static T FindChild<T>(Transform parent, string name) where T : Component
    {
        return UIToolkits.FindComponent<T>(parent, name);
    }

    public static void LocalPositionX(this Transform trans, float x)
    {
        Vector3 pos = trans.localPosition;
        trans.localPosition = new Vector3(x, pos.y, pos.z);
    }

    public static void LocalPositionY(this Transform trans, float y)
    {
        Vector3 pos = trans.localPosition;
        trans.localPosition = new Vector3(pos.x, y, pos.z);
    }

    public static void LocalPositionZ(this Transform trans, float z)
    {
        Vector3 pos = trans.localPosition;
        trans.localPosition = new Vector3(pos.x, pos.y, z);
    }

    public static void LocalPositionX(this Component component, float x)
    {
        LocalPositionX(component.transform, x);
    }

    public static void LocalPositionY(this Component component, float y)
    {
        LocalPositionY(component.transform, y);
    }

    public static void LocalPositionX(this GameObject go, float x)
    {
        LocalPositionX(go.transform, x);
    }

    public static void LocalPositionY(this GameObject go, float y)
    {
        LocalPositionY(go.transform, y);
    }

    /// <summary>
    /// Makes callback the only entry of the list (a tween's onFinished, a button's onClick).
    /// </summary>
    public static void Set(this List<EventDelegate> list, EventDelegate.Callback callback)
    {
        EventDelegate.Set(list, callback);
    }
}
