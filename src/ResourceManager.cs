using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the game's text tables and keeps UI prefabs loaded ahead of the windows that use
/// them.
/// </summary>
public class ResourceManager
{
    private const string UIPrefabFolder = "UIPerfab/";

    private static ResourceManager s_singleton;
    private Dictionary<string, Object> m_bufferedPrefabs = new Dictionary<string, Object>();

    public static ResourceManager Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                s_singleton = new ResourceManager();
            }
            return s_singleton;
        }
    }

    /// <summary>
    /// The text of Resources/Config/&lt;name&gt;; string.Empty when no such table is shipped, which
    /// callers test for before parsing.
    /// </summary>
    public string LoadTextFile(string fileName)
    {
        return ConfigOperator.LoadText(fileName);
    }

    /// <summary>
    /// Loads the window prefab now and holds on to it, so opening the window later does not wait
    /// for the load. A prefab already held is not loaded again.
    /// </summary>
    public void BuffUIPrefab(string prefabName)
    {
        if (m_bufferedPrefabs.ContainsKey(prefabName))
        {
            return;
        }
        m_bufferedPrefabs.Add(prefabName, Resources.Load(UIPrefabFolder + prefabName));
    }
}
