using UnityEngine;

/// <summary>
/// A behaviour that exists once: Instance makes its object on first use, named after the type, and
/// makes it again if that object was destroyed.
/// </summary>
public class MBSingleton<TC> : MonoBehaviour where TC : MBSingleton<TC>, new()
{
    private static TC s_instance;

    public static TC Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject();
                go.name = typeof(TC).Name;
                s_instance = go.AddComponent<TC>();
            }
            return s_instance;
        }
    }
}
