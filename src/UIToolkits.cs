using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers for the windows' object trees: finding children and their components by name, hooking
/// clicks, cloning list items and reading where an object is on the screen.
/// </summary>
public static class UIToolkits
{
    /// <summary>
    /// Finds the object named name anywhere under parent, or the object at a path ("A/B") under it.
    /// An object already under parent is found first; otherwise the name is asked for directly.
    /// </summary>
    public static Transform FindChild(Transform parent, string name)
    {
        if (parent == null)
        {
            return null;
        }
        if (name.IndexOf('/') < 0)
        {
            Transform found = FindDescendant(parent, name);
            if (found != null)
            {
                return found;
            }
        }
        return parent.Find(name);
    }

    private static Transform FindDescendant(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name)
            {
                return child;
            }
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform found = FindDescendant(parent.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T FindChild<T>(this Transform parent, string name) where T : Component
    {
        return FindComponent<T>(parent, name);
    }

    /// <summary>
    /// The T on the object named name under parent (see FindChild); without a name, the first T on
    /// parent or under it.
    /// </summary>
    public static T FindComponent<T>(this Transform parent, string name = null) where T : Component
    {
        if (name == null)
        {
            return parent.GetComponentInChildren<T>();
        }
        Transform child = FindChild(parent, name);
        if (child == null)
        {
            return null;
        }
        return child.GetComponent<T>();
    }

    /// <summary>
    /// Adds every T on root and under it, inactive ones too, to list.
    /// </summary>
    public static void FindComponents<T>(this Transform root, List<T> list) where T : Component
    {
        list.AddRange(root.GetComponentsInChildren<T>(true));
    }

    /// <summary>
    /// Makes callback the click handler of the object named name under parent. False when there is
    /// no such object.
    /// </summary>
    public static bool AddChildComponentMouseClick(this Transform parent, string name, EventDelegate.Callback callback)
    {
        Transform child = FindChild(parent, name);
        if (child == null)
        {
            return false;
        }
        AddChildComponentMouseClick(child.gameObject, () => callback());
        return true;
    }

    /// <summary>
    /// Makes callback the click handler of go's button, so that UIButton.current is set while it
    /// runs (an object of a prefab not shipped gets its UIButton here, as the prefab's would have one).
    /// </summary>
    public static void AddChildComponentMouseClick(this GameObject go, Action callback)
    {
        UIButton button = go.GetComponent<UIButton>();
        if (button == null)
        {
            button = go.AddComponent<UIButton>();
        }
        EventDelegate.Set(button.onClick, () => callback());
    }

    /// <summary>
    /// A copy of original beside it: same parent, same local position, rotation and scale, same
    /// name.
    /// </summary>
    public static GameObject Instantiate(GameObject original)
    {
        GameObject copy = UnityEngine.Object.Instantiate<GameObject>(original);
        Transform trans = copy.transform;
        trans.parent = original.transform.parent;
        trans.localPosition = original.transform.localPosition;
        trans.localRotation = original.transform.localRotation;
        trans.localScale = original.transform.localScale;
        copy.name = original.name;
        return copy;
    }

    /// <summary>
    /// Where trans is on the screen in UI units: x from 0 at the left edge to
    /// BaseApplication.Width at the right, y from 0 at the top edge down to -BaseApplication.Height
    /// at the bottom.
    /// </summary>
    public static Vector2 GetUIObjectScreenPos(this Transform trans, Camera camera)
    {
        Vector3 pixel = camera.WorldToScreenPoint(trans.position);
        float x = pixel.x * BaseApplication.BaseSingleton.Width / Screen.width;
        float y = (pixel.y - Screen.height) * BaseApplication.BaseSingleton.Height / Screen.height;
        return new Vector2(x, y);
    }
}
